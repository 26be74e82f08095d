/*
 * Access-right bits for opening a single Windows service, from query and configuration to start,
 * stop and delete.
 */
using System;

namespace Arcane.Engine.Tools.WinServices
{
    [Flags]
    internal enum ServiceRights : int
    {
        QueryConfig         = 0x00001,
        ChangeConfig        = 0x00002,
        QueryStatus         = 0x00004,
        EnumerateDependants = 0x00008,
        Start               = 0x00010,
        Stop                = 0x00020,
        PauseContinue       = 0x00040,
        Interrogate         = 0x00080,
        UserDefinedControl  = 0x00100,

        /// <summary>
        /// Delete is bit 0x10000, which is also inside StandardRightsRequired (0xF0000).
        /// </summary>
        Delete              = 0x10000,

        StandardRightsRequired = 0xF0000,

        /// <summary>
        /// AllAccess = 0xF0000 | 0x1FF = 0xF01FF; Delete is not ORed in separately, but its bit is
        /// already part of 0xF0000.
        /// </summary>
        AllAccess = (StandardRightsRequired |
                         QueryConfig |
                         ChangeConfig |
                         QueryStatus |
                         EnumerateDependants |
                         Start |
                         Stop |
                         PauseContinue |
                         Interrogate |
                         UserDefinedControl)
	}
}
