/*
 * Describes a stored account: its name, e-mail, password as text and bytes, creation date and IP,
 * activation, ban and online flags, last login data and an admin level. ID and the creation fields
 * are read-only.
 */
using System;

namespace Arcane.Engine.Game.Accounts
{
    public interface iAccount
    {
        Int64 ID { get; }
        String Name { get; set; }
        String EMail { get; set; }
        String Password { get; set; }
        Byte[] PasswordBinary { get; set; }
        DateTime CreationDate { get; }
        String CreationIP { get; }
        Boolean IsActivated { get; set; }
        Boolean IsBanned { get; set; }
        Boolean IsOnline { get; set; }
        DateTime LastLogin { get; set; }
        String LastIP { get; set; }
        Byte AdminLevel { get; set; }
    }
}
