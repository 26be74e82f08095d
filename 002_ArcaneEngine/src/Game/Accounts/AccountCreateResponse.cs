/*
 * Account creation results: zero means Success, and each failure has its own negative int code.
 */
namespace Arcane.Engine.Game.Accounts
{
    public enum AccountCreateResponse : int
    {
        NameTaken     = -1,
        EMailTaken    = -2,
        IPRegistered  = -3,
        IDOverflow    = -4,
        SQLError      = -5,
        InternalError = -6,
        Success       = 0
    }
}
