/*
 * Windows service error-control levels, from Ignore (0) to Critical (3).
 */
namespace Arcane.Engine.Tools.WinServices
{
    internal enum ServiceError : int
    {
        Ignore      = 0,
        Normal      = 1,
        Severe      = 2,
        Critical    = 3
    }
}
