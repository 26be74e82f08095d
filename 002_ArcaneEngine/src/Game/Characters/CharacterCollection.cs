/*
 * Keeps the characters of one client's account in memory, reachable by list position, ID, name and
 * slot. Refresh empties the lookups and reloads every row for the account from the Characters
 * table. Each row goes to the character manager for conversion and then to FinalizeCharacterLoad,
 * which indexes it and subscribes to its name changes. On_Character_NameChanged keeps the name
 * lookup current after that. ThreadLocker serializes reloads, rename updates and the keyed
 * lookups, and Dispose clears everything once.
 */
using System;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using System.Threading;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Sessions;
using Oblivion.Collections;

namespace Arcane.Engine.Game.Characters
{
    public sealed class CharacterCollection<pCharacterType, pClientType, pSessionType> : iCharacterCollection<pCharacterType, pClientType, pSessionType>, iCharacterCollection where pCharacterType : iCharacter<pCharacterType, pClientType, pSessionType>, new() where pClientType : iInGameClient<pCharacterType, pClientType, pSessionType> where pSessionType : iSession<pSessionType>
    {
        #region Variables

        #region IsDisposedInt
        /// <summary>
        /// This is 0 until Dispose runs and 1 afterwards. It is an int so that
        /// Interlocked.CompareExchange can flip it atomically.
        /// </summary>
        private int IsDisposedInt;
        #endregion

        #region CharacterList
        /// <summary>
        /// Refresh and FinalizeCharacterLoad are the only places that add characters to or remove
        /// them from this list and the three maps below.
        /// </summary>
        private SecureCollection<pCharacterType>? CharacterList;
        #endregion

        #region CharactersByID
        private ConcurrentDictionary<Int32, pCharacterType>? CharactersByID;
        #endregion

        #region CharactersByName
        /// <summary>
        /// Built with the default string comparer, so name lookups are ordinal and case-sensitive.
        /// </summary>
        private ConcurrentDictionary<String, pCharacterType>? CharactersByName;
        #endregion

        #region CharactersBySlot
        private ConcurrentDictionary<Byte, pCharacterType>? CharactersBySlot;
        #endregion

        #region ThreadLocker
        private Object? ThreadLocker;
        #endregion

        #region Client
        private pClientType ClientValue;
        #endregion

        #endregion

        #region Properties

        #region Client
        public pClientType Client
        {
            get => ClientValue;
            private set => ClientValue = value;
        }
        /// <summary>
        /// Explicit interface member that exposes the same client through the non-generic
        /// iCharacterCollection.
        /// </summary>
        iInGameClient iCharacterCollection.Client => Client;
        #endregion

        #region Count
        public int Count
        {
            get { return CharacterList.Count; }
        }
        #endregion

        #region IsDisposed
        public bool IsDisposed
        {
            get { return IsDisposedInt > 0; }
        }
        #endregion

        #endregion

        #region Constructors
        public CharacterCollection(pClientType Client)
        {
            this.Client = Client;
            CharacterList = new SecureCollection<pCharacterType>();
            CharactersByID = new ConcurrentDictionary<Int32, pCharacterType>();
            CharactersByName = new ConcurrentDictionary<String, pCharacterType>();
            CharactersBySlot = new ConcurrentDictionary<Byte, pCharacterType>();
            ThreadLocker = new Object();
        }
        #endregion

        #region Functions

        #region Disposers
        public void Dispose()
        {
            // Only the first caller sees 0 and runs the teardown. Later calls, including the one
            // from the finalizer, do nothing.
            if (Interlocked.CompareExchange(ref IsDisposedInt, 1, 0) == 0)
            {
                Client = default(pClientType);
                CharacterList.Dispose();
                CharacterList = null;
                CharactersByID.Clear();
                CharactersByID = null;
                CharactersByName.Clear();
                CharactersByName = null;
                CharactersBySlot.Clear();
                CharactersBySlot = null;
            }
        }

        ~CharacterCollection()
        {
            Dispose();
        }
        #endregion

        #region Refresh
        public bool Refresh(SqlConnection? SQLCon = null)
        {
            // A connection is opened here only when the caller passes none, and only that
            // connection is disposed in finally. A connection supplied by the caller is left open.
            var CloseConnection = SQLCon == null;

            if(CloseConnection)
            {
                SQLCon = DatabaseManager.GetConnection(DatabaseType.Game);
            }

            try
            {
                lock (ThreadLocker)
                {
                    // SQLCon is passed by ref, so this call can swap in a different connection
                    // object. The finally block disposes whichever object SQLCon holds at that
                    // point.
                    DatabaseManager.CheckConnection(DatabaseType.Game, ref SQLCon);

                    // The characters known so far are dropped, so a refresh holds only what the
                    // database holds now, under each character's current name and slot.
                    foreach (var Known in CharactersByID.Values)
                    {
                        // Unsubscribing before removal stops a dropped character's later renames
                        // from editing this collection's name map.
                        Known.OnNameChanged -= On_Character_NameChanged;
                        CharacterList.Remove(Known);
                    }
                    CharactersByID.Clear();
                    CharactersByName.Clear();
                    CharactersBySlot.Clear();

                    using (SqlCommand Command = SQLCon.CreateCommand())
                    {
                        // The account ID is sent as a SQL parameter rather than spliced into the
                        // command text.
                        Command.CommandText = "SELECT * FROM Characters WHERE AccountID = @pAccountID";
                        Command.Parameters.Add(new SqlParameter("@pAccountID", Client.Account.ID));
                        using (SqlDataReader Data = Command.ExecuteReader())
                        {
                            while (Data.Read())
                            {
                                pCharacterType NewCharacter;

                                // A row that cannot be converted throws. The catch logs it and
                                // Refresh returns false. Because the old entries were already
                                // cleared, the collection then holds only the rows loaded before
                                // the failing one.
                                if (!CharacterManagerBase<pCharacterType, pClientType, pSessionType>.InternalInstance.GetCharacterFromSQLDataReader(Data, out NewCharacter))
                                    throw new InvalidOperationException("Error refreshing character for client. See exception log for more informations.");

                                FinalizeCharacterLoad(NewCharacter);
                            }
                        }
                    }
                }
                // Reached only when every row converted. Rows that FinalizeCharacterLoad skips as
                // duplicates do not change this result.
                return true;
            }
            catch (Exception EX)
            {
                // Any exception, including a connection failure, is logged here and turned into
                // false instead of propagating to the caller.
                EngineLog.Write(EX, "Error refreshing characters for client:");
                return false;
            }
            finally
            {
                if (CloseConnection)
                {
                    SQLCon.Dispose();
                }
            }
        }
        #endregion

        #region FinalizeCharacterLoad
        private void FinalizeCharacterLoad(pCharacterType Character)
        {
            // && evaluates left to right and stops at the first TryAdd whose key is already
            // present. A character is added to the list and subscribed only when its ID, name and
            // slot are all new.
            if (CharactersByID.TryAdd(Character.ID, Character) && CharactersByName.TryAdd(Character.Name, Character) && CharactersBySlot.TryAdd(Character.Slot, Character))
            {
                CharacterList.Add(Character);
                Character.OnNameChanged += On_Character_NameChanged;   
            }
        }

        /// <summary>
        /// Runs under ThreadLocker so a keyed lookup never sees the name map between the remove and
        /// the add. If another character already holds the new name, TryAdd fails and the renamed
        /// character is no longer found by name.
        /// </summary>
        private void On_Character_NameChanged(object? sender, CharacterNameChangedEventArgs<pCharacterType> args)
        {
            lock (ThreadLocker)
            {
                CharactersByName.TryRemove(args.OldName, out var _);
                CharactersByName.TryAdd(args.Character.Name, args.Character);
            }
        }
        #endregion

        #region GetCharacterByIndex
        public pCharacterType this[int Index]
        {
            // Reads CharacterList directly, without taking ThreadLocker. Index is a position in
            // that list, not an ID or a slot.
            get { return CharacterList[Index]; }
        }
        iCharacter? iCharacterCollection.this[int Index] => this[Index];
        #endregion

        #region GetCharacterByID
        public Boolean GetCharacterByID(int ID, out pCharacterType Character)
        {
            // Refresh holds the same lock for its whole reload, so a lookup waits until the maps
            // are fully rebuilt.
            lock (ThreadLocker)
            {
                return CharactersByID.TryGetValue(ID, out Character!);
            }
        }

        bool iCharacterCollection.GetCharacterByID(int ID, out iCharacter? Character)
        {
            // On a miss, TempCharacter is the default of pCharacterType, and that default is
            // passed through as the interface result.
            Boolean Found = GetCharacterByID(ID, out pCharacterType TempCharacter);
            Character = TempCharacter;
            return Found;
        }
        #endregion

        #region GetCharacterByName
        public Boolean GetCharacterByName(String Name, out pCharacterType Character)
        {
            lock (ThreadLocker)
            {
                return CharactersByName.TryGetValue(Name, out Character!);
            }
        }

        bool iCharacterCollection.GetCharacterByName(string Name, out iCharacter? Character)
        {
            Boolean Found = GetCharacterByName(Name, out pCharacterType TempCharacter);
            Character = TempCharacter;
            return Found;
        }
        #endregion

        #region GetCharacterBySlot
        public Boolean GetCharacterBySlot(Byte Slot, out pCharacterType Character)
        {
            lock (ThreadLocker)
            {
                return CharactersBySlot.TryGetValue(Slot, out Character!);
            }
        }

        /// <summary>
        /// The non-generic lookups all wrap the typed ones in this way, so they use the same lock
        /// and the same maps.
        /// </summary>
        bool iCharacterCollection.GetCharacterBySlot(byte Slot, out iCharacter? Character)
        {
            Boolean Found = GetCharacterBySlot(Slot, out pCharacterType TempCharacter);
            Character = TempCharacter;
            return Found;
        }
        #endregion

        #endregion
    }
}
