/*
 * Keeps one shared cache of accounts in front of the auth database, indexed by ID, by name and by
 * e-mail, with the same instance stored under all three keys. Lookups try the cache first and on a
 * miss read a single row; creation inserts through a stored procedure. Both paths end in
 * FinalizeAccountLoad, which indexes the account and raises OnAccountLoaded. All database work
 * runs under ThreadLocker on one shared connection that is re-checked before each use. Failures
 * are logged and become InternalError or false instead of propagating.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SqlClient;

namespace Arcane.Engine.Game.Accounts
{
    /// <summary>Game-Engine Account-Manager</summary>
    public static class AccountManager
    {
        #region "Events"

        /// <summary>
        /// Raised only for accounts inserted by CreateAccount, always before OnAccountLoaded, with
        /// a null sender.
        /// </summary>
        public static event EventHandler<AccountEventArgs> OnAccountCreated;
        public static event EventHandler<AccountEventArgs> OnAccountLoaded;

        #endregion

        #region "Properties"

        /// <summary>
        /// The shown code only adds entries and never removes them, so loaded accounts stay cached.
        /// Keys use the default comparer, so name and e-mail lookups are case-sensitive.
        /// </summary>
        private static ConcurrentDictionary<long, iAccount>  AccountsByID  ;
        private static ConcurrentDictionary<string, iAccount> AccountsByName;
        private static ConcurrentDictionary<string, iAccount> AccountsByEMail;

        /// <summary>
        /// One connection shared by every call. CheckConnection takes it by ref and may replace it,
        /// so it is only touched while ThreadLocker is held.
        /// </summary>
        private static SqlConnection SQLCon;
        /// <summary>
        /// Taken by the public methods and again inside LoadAccountFromDatabase. Monitor locks are
        /// reentrant, so the nested lock on the same thread does not block.
        /// </summary>
        private static object        ThreadLocker;

        #endregion

        #region "Methods"

        /// <summary>
        /// Creates the maps, the connection and the lock. Until it has run they are null, and the
        /// other methods throw or report failure.
        /// </summary>
        [EngineStart(EngineStartStep.Logic)]
        public static void OnEngineStart()
        {
            AccountsByID = new ConcurrentDictionary<long, iAccount>();
            AccountsByName = new ConcurrentDictionary<string, iAccount>();
            AccountsByEMail = new ConcurrentDictionary<string, iAccount>();

            SQLCon = DatabaseManager.GetConnection(DatabaseType.Auth);
            ThreadLocker = new object();
        }
        
        /// <summary>
        /// Returns the status code from the stored procedure. Account is set only when that code is
        /// Success. Any exception, including a status that is not an int, yields InternalError.
        /// </summary>
        public static AccountCreateResponse CreateAccount(string Name, string EMail, string Password, string UserIP, out iAccount Account, bool IsActivated = false, bool IsBanned = false, bool IsOnline = false, byte AdminLevel = 0)
        {
            Account = null;

            try
            {
                lock(ThreadLocker)
                {
                    var Timestamp = GameEngine.InternalInstance.CurrentTime;
                    // The password is encoded with the engine's configured encoding and encrypted
                    // in place. The same encrypted bytes go to the database and into the cached
                    // Account.
                    var PasswordBytes = GameEngine.InternalInstance.Config.Encoding.GetBytes(Password);
                    Arcane.Engine.Game.Accounts.Account.Crypto.Encrypt(ref PasswordBytes, 0, PasswordBytes.Length);
                    DatabaseManager.CheckConnection(DatabaseType.Auth, ref SQLCon);
                    using(var QueryCommand = SQLCon.CreateCommand())
                    {
                        QueryCommand.CommandType = CommandType.StoredProcedure;
                        QueryCommand.CommandText = "dbo.Account_Insert";
                        QueryCommand.Parameters.Add(new SqlParameter("@pName"       , Name          ));
                        QueryCommand.Parameters.Add(new SqlParameter("@pEMail"      , EMail         ));
                        QueryCommand.Parameters.Add(new SqlParameter("@pPassword"   , PasswordBytes ));
                        QueryCommand.Parameters.Add(new SqlParameter("@pDate"       , Timestamp .Time));
                        QueryCommand.Parameters.Add(new SqlParameter("@pUserIP"     , UserIP        ));
                        QueryCommand.Parameters.Add(new SqlParameter("@pIsActivated", IsActivated   ));
                        QueryCommand.Parameters.Add(new SqlParameter("@pIsBanned"   , IsBanned      ));
                        QueryCommand.Parameters.Add(new SqlParameter("@pIsOnline"   , IsOnline      ));
                        QueryCommand.Parameters.Add(new SqlParameter("@pAdminLevel" , AdminLevel    ));
                        // The output parameter receives the new row's ID. It is read only after a
                        // Success status.
                        var IDParam = QueryCommand.Parameters.Add(new SqlParameter("@pID", SqlDbType.BigInt) { Direction = ParameterDirection.Output });

                        // ExecuteScalar returns the first column of the first row. Unboxing it to
                        // int throws if it is null or not an int, and the catch turns that into
                        // InternalError.
                        var Response = (AccountCreateResponse)(int)QueryCommand.ExecuteScalar();
                        if(Response == AccountCreateResponse.Success)
                        {
                            // Built from the arguments rather than re-read from the database. It
                            // uses the same timestamp that was sent as @pDate.
                            Account = new Account((long)IDParam.Value, Name, EMail, PasswordBytes, Timestamp.Time, UserIP, IsActivated, IsBanned, IsOnline, AdminLevel);
                            // Handlers run before FinalizeAccountLoad, so the new account is not
                            // in the cache yet when they see it.
                            if(OnAccountCreated != null)
                            {
                                var Args = new AccountEventArgs(Account);
                                OnAccountCreated(null, Args);
                            }
                            FinalizeAccountLoad(Account);
                        }

                        return Response;
                    }
                }
            }
            catch(Exception E)
            {
                EngineLog.Write(E, "Error creating account:");
                return AccountCreateResponse.InternalError;
            }
        }

        /// <summary>
        /// Holding the lock across the cache check and the load means two concurrent misses for the
        /// same ID load it once. The second caller then finds it cached. Returns false with Account
        /// null when no row exists or the load fails.
        /// </summary>
        public static bool GetAccountByID(long ID, out iAccount Account)
        {
            lock(ThreadLocker)
            {
                return AccountsByID.TryGetValue(ID, out Account) || LoadAccountFromDatabase("ID = @pID", out Account, new SqlParameter("@pID", ID));
            }
        }

        /// <summary>
        /// Same cache-then-database pattern as GetAccountByID, keyed by name.
        /// </summary>
        public static bool GetAccountByName(string Name, out iAccount Account)
        {
            lock(ThreadLocker)
            {
                return AccountsByName.TryGetValue(Name, out Account) || LoadAccountFromDatabase("Name = @pName", out Account, new SqlParameter("@pName", Name));
            }
        }

        /// <summary>
        /// Same cache-then-database pattern, keyed by e-mail.
        /// </summary>
        public static bool GetAccountByEMail(string EMail, out iAccount Account)
        {
            lock(ThreadLocker)
            {
                return AccountsByEMail.TryGetValue(EMail, out Account) || LoadAccountFromDatabase("EMail = @pEMail", out Account, new SqlParameter("@pEMail", EMail));
            }
        }
        
        /// <summary>
        /// Writes only the online flag, last login and last IP, and leaves the cache untouched.
        /// Errors are logged and swallowed, so callers cannot tell whether the write succeeded.
        /// </summary>
        public static void UpdateAccountState(iAccount Account)
        {
            try
            {
                lock(ThreadLocker)
                {
                    DatabaseManager.CheckConnection(DatabaseType.Auth, ref SQLCon);
                    using(var QueryCommand = SQLCon.CreateCommand())
                    {
                        QueryCommand.CommandType = CommandType.StoredProcedure;
                        QueryCommand.CommandText = "dbo.Account_UpdateState";
                        QueryCommand.Parameters.Add(new SqlParameter("@pID"       , Account.ID       ));
                        QueryCommand.Parameters.Add(new SqlParameter("@pIsOnline" , Account.IsOnline ));
                        QueryCommand.Parameters.Add(new SqlParameter("@pLastLogin", Account.LastLogin));
                        QueryCommand.Parameters.Add(new SqlParameter("@pLastIP"   , Account.LastIP   ));
                        QueryCommand.ExecuteNonQuery();
                    }
                }
            }
            catch(Exception E)
            {
                EngineLog.Write(E, "Error updating account state:");
            }
        }
        #endregion

        #region "Helpers"

        /// <summary>
        /// Called only with ThreadLocker held. TryAdd keeps an existing entry, so if a key is
        /// already taken the earlier instance stays indexed under it. OnAccountLoaded still fires
        /// for the new one.
        /// </summary>
        static void FinalizeAccountLoad(iAccount Account)
        {
            AccountsByID.TryAdd(Account.ID, Account);
            AccountsByName.TryAdd(Account.Name, Account);
            AccountsByEMail.TryAdd(Account.EMail, Account);
            
            if(OnAccountLoaded != null)
            {
                var Args = new AccountEventArgs(Account);
                OnAccountLoaded(null, Args);
            }
        }
        
        /// <summary>
        /// The Where text is joined into the SQL as given, while the values travel as parameters.
        /// TOP 1 means only the first matching row is used.
        /// </summary>
        static bool LoadAccountFromDatabase(string Where, out iAccount Account, params SqlParameter[] Parameters)
        {
            Account = null;

            try
            {
                lock(ThreadLocker)
                {
                    DatabaseManager.CheckConnection(DatabaseType.Auth, ref SQLCon);
                    using(var QueryCommand = SQLCon.CreateCommand())
                    {
                        QueryCommand.CommandText = "SELECT TOP 1 * FROM Accounts WHERE " + Where;
                        // A SqlParameter can belong to only one command, which is why each caller
                        // builds fresh parameters.
                        QueryCommand.Parameters.AddRange(Parameters);
                        using(var Reader = QueryCommand.ExecuteReader())
                        {
                            if(!Reader.Read())
                                return false;
                            // The Account constructor reads the current row before the reader is
                            // disposed.
                            Account = new Account(Reader);
                            FinalizeAccountLoad(Account);
                            return true;
                        }
                    }
                }
            }
            catch(Exception E)
            {
                EngineLog.Write(E, "Error loading account from database:");
                return false;
            }
        }

        #endregion
    }
}
