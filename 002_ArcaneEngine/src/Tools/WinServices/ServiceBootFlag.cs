/*
 * Windows service start types, from boot start (0) to disabled (4).
 */
namespace Arcane.Engine.Tools.WinServices
{
    internal enum ServiceBootFlag : int
    {
        Start         = 0,
        SystemStart   = 1,
        AutoStart     = 2,
        DemandStart   = 3,
        Disabled      = 4
    }
}
