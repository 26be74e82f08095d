using System;
using System.Data.SqlClient;
using Arcane.Engine.Cryptography;

namespace Arcane.Engine.Game.Accounts
{
    /// <summary>
    /// <para>Represents an account stored in the Accounts database.</para>
    /// </summary>
    public class Account : iAccount
    {
        /// <summary>
        /// A static instance of the Shine account crypto field.
        /// </summary>
        public readonly static AES256Crypto Crypto = new AES256Crypto();

        #region Get's / Set's / Properties

        /// <summary>
        /// <para>Gets the account ID from the database.</para>
        /// <para>This field is unique and will be assigned automatically by the database.</para> 
        /// <para>This field can not be modified.</para>
        /// </summary>
        public Int64 ID { get; private set; }

        /// <summary>
        /// <para>Gets or sets the account name.</para>
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// <para>Gets or sets the account email.</para>
        /// </summary>
        public String EMail { get; set; }

        /// <summary>
        /// <para>Gets or sets the account's password.</para>
        /// </summary>
        public String Password
        {
            // Passwords are stored encrypted; reading the password decrypts a copy of the stored bytes.
            get
            {
                // Decrypt works in place, so it runs on a copy; decrypting PasswordBinary directly
                // would leave the stored bytes in plain form.
                Byte[] passwordEncrypted = (Byte[])PasswordBinary.Clone();
                Crypto.Decrypt(ref passwordEncrypted, 0, passwordEncrypted.Length);
                // The same configured encoding must be used in the setter, or the decoded text
                // will not match what was stored.
                return GameEngine.InternalInstance.Config.Encoding.GetString(passwordEncrypted); // Parse into a string
            }
            set
            {
                // Setting the password encrypts the value automatically.
                byte[] passwordBytes = GameEngine.InternalInstance.Config.Encoding.GetBytes(value);
                // The encoded buffer is fresh, so encrypting it in place touches no shared data
                // before it becomes PasswordBinary.
                Crypto.Encrypt(ref passwordBytes, 0, passwordBytes.Length);
                PasswordBinary = passwordBytes;
            }
        }

        /// <summary>
        /// <para>Gets or sets the account's raw password represented in its encrypted byte form.</para>
        /// </summary>
        public Byte[] PasswordBinary { get; set; }


        /// <summary>
        /// <para>Gets the account creation time (from database.)</para>
        /// <para>This field can not be modified.</para>
        /// </summary>
        public DateTime CreationDate { get; private set; }

        /// <summary>
        /// <para>Gets the account creation IP (from the database.)</para>
        /// <para>This field can not be modified.</para>
        /// </summary>
        public String CreationIP { get; private set; }

        /// <summary>
        /// <para>Gets or sets if the account is activated or not.</para>
        /// </summary>
        public Boolean IsActivated { get; set; }

        /// <summary>
        /// <para>Gets or sets if the account is banned or not.</para>
        /// <para>If 1, login server will disallow account from logging in.</para>
        /// </summary>
        public Boolean IsBanned { get; set; }

        /// <summary>
        /// <para>Gets or sets if the account is online or not.</para>
        /// <para>If 1, login server will disallow new logins to this account.</para>
        /// </summary>
        public Boolean IsOnline { get; set; }

        /// <summary>
        /// <para>Gets the account last login time (from database.)</para>
        /// </summary>
        public DateTime LastLogin { get; set; }

        /// <summary>
        /// <para>Gets the account last login IP (from database.)</para>
        /// </summary>
        public String LastIP { get; set; }

        /// <summary>
        /// <para>Gets or sets the account admin level (value should be between 0 (normal) and 255 (highest)).</para>
        /// </summary>
        public Byte AdminLevel { get; set; }
        #endregion

        #region Constructor(s)

        /// <summary>
        /// <para>Constructs a new Account from reader results.</para>
        /// </summary>
        /// <param name="reader">The reader to create the account from.</param>
        public Account(SqlDataReader reader)
        {
            // Column order must match RefreshFromSQLDataReader's fixed ordinals.
            RefreshFromSQLDataReader(this, reader);
        }

        /// <summary>
        /// <para>Constructs a new Account.</para>
        /// </summary>
        /// <param name="ID">ID</param>
        /// <param name="Name">Username</param>
        /// <param name="EMail">Account email address</param>
        /// <param name="PasswordBinary">Password encrypted binary</param>
        /// <param name="Time">Account creation date/time</param>
        /// <param name="UserIP">Account creation IP address</param>
        /// <param name="IsActivated">Whether the account is activated</param>
        /// <param name="IsBanned">Whether the account is banned</param>
        /// <param name="IsOnline">Whether the account is online</param>
        /// <param name="AdminLevel">Account admin level</param>
        public Account(Int64 ID, String Name, String EMail, Byte[] PasswordBinary, DateTime Time, String UserIP, Boolean IsActivated, Boolean IsBanned, Boolean IsOnline, Byte AdminLevel)
        {
            this.ID = ID;
            this.Name = Name;
            this.EMail = EMail;
            this.PasswordBinary = PasswordBinary;

            CreationDate = Time;
            CreationIP = UserIP;
            this.IsActivated = IsActivated;
            this.IsBanned = IsBanned;
            this.IsOnline = IsOnline;
            // A new account's last login and last IP start out equal to its creation time and IP.
            LastLogin = Time;
            LastIP = UserIP;
            this.AdminLevel = AdminLevel;
        }
        #endregion

        #region Static Method(s)
        /// <summary>
        /// <para>Refreshes an Account instance by reader results.</para>
        /// <para>Note: The reader should be selecting all columns in the tblAccount so that we don't get arbitrary errors.</para>
        /// </summary>
        /// <param name="Account">The Account instance to refresh.</param>
        /// <param name="reader">The reader to create the account from.</param>
        public static void RefreshFromSQLDataReader(Account Account, SqlDataReader reader)
        {
            // Columns are read by position 0 to 11, so the SELECT must return them in exactly this
            // order. A NULL in any of them throws, because these typed getters and the byte[] cast
            // do not accept DBNull.
            Account.ID = reader.GetInt64(0);
            Account.Name = reader.GetString(1);
            Account.EMail = reader.GetString(2);
            Account.PasswordBinary = (byte[])reader.GetValue(3);
            Account.CreationDate = reader.GetDateTime(4);
            Account.CreationIP = reader.GetString(5);
            Account.IsActivated = reader.GetBoolean(6);
            Account.IsBanned = reader.GetBoolean(7);
            Account.IsOnline = reader.GetBoolean(8);
            Account.LastLogin = reader.GetDateTime(9);
            Account.LastIP = reader.GetString(10);
            Account.AdminLevel = reader.GetByte(11);
        }
        #endregion
    }
}
