/*
 * Access-right bits for opening the Windows service control manager.
 */
using System;

namespace Arcane.Engine.Tools.WinServices
{
    [Flags]
    internal enum ServiceManagerRights : int
    {
        Connect             = 0x0001,
        CreateService       = 0x0002,
        EnumerateService    = 0x0004,
        Lock                = 0x0008,
        QueryLockStatus     = 0x0010,
        ModifyBootConfig    = 0x0020,

        StandardRightsRequired = 0xF0000,

        /// <summary>
        /// AllAccess ORs StandardRightsRequired with all six rights: 0xF0000 | 0x3F = 0xF003F.
        /// </summary>
        AllAccess = (StandardRightsRequired |
                         Connect |
                         CreateService |
                         EnumerateService |
                         Lock |
                         QueryLockStatus |
                         ModifyBootConfig)
	}
}
