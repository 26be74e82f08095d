/*
 * Provides the shared base for a character bound to a client, an account and a map, which fills
 * itself from a database row, saves through a subclass hook and tears itself down once. Each event
 * exists twice: a typed public event, and an explicit interface event backed by a handler list
 * guarded by ThreadLocker. Raising an event runs the typed event first, then the list. Dispose
 * runs only on its first call, whether explicit or from the finalizer. It nulls references
 * including ThreadLocker itself, so later calls that lock throw or, in Save, are logged and return
 * false.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading;
using Arcane.Engine.Data.Characters;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Game.Maps;
using Arcane.Engine.Network.Sessions;
using Arcane.Engine.Network.Clients;

namespace Arcane.Engine.Game.Characters
{
    /// <summary>
    /// pCharacterType is constrained to the deriving class itself, so `this as pCharacterType`
    /// yields the typed instance for the typed event arguments.
    /// </summary>
    public abstract class CharacterBase<pCharacterType, pClientType, pSessionType, pMapType>
        : iCharacter<pCharacterType, pClientType, pSessionType>
        where pCharacterType : CharacterBase<pCharacterType, pClientType, pSessionType, pMapType>
        where pClientType : iInGameClient<pCharacterType, pClientType, pSessionType>
        where pSessionType : iSession<pSessionType>
        where pMapType : iMap
    {
        #region "Events"

        public event EventHandler<CharacterNameChangedEventArgs<pCharacterType>> OnNameChanged;
        /// <summary>
        /// Interface subscribers are kept in a locked list rather than a delegate, so add and
        /// remove are safe across threads.
        /// </summary>
        event EventHandler<CharacterNameChangedEventArgs> iCharacter.OnNameChanged
        {
            add
            {
                lock(ThreadLocker)
                    OnNameChangedHandlers.Add(value);
            }
            remove
            {
                // A disposed character drops every handler and its lock, so there is nothing to remove.
                if(IsDisposed)
                    return;
                lock(ThreadLocker)
                    OnNameChangedHandlers.Remove(value);
            }
        }
        private List<EventHandler<CharacterNameChangedEventArgs>> OnNameChangedHandlers;

        public event EventHandler<CharacterEventArgs<pCharacterType>> OnDispose;
        event EventHandler<CharacterEventArgs> iCharacter.OnDispose
        {
            add
            {
                lock(ThreadLocker)
                    OnDisposeHandlers.Add(value);
            }
            remove
            {
                if(IsDisposed)
                    return;
                lock(ThreadLocker)
                    OnDisposeHandlers.Remove(value);
            }
        }
        private List<EventHandler<CharacterEventArgs>> OnDisposeHandlers;
        #endregion

        #region "Constructors/Destructors"

        /// <summary>
        /// Runs before any subclass constructor, so the handler lists and the lock already exist
        /// when derived code subscribes.
        /// </summary>
        protected CharacterBase()
        {
            OnNameChangedHandlers = new List<EventHandler<CharacterNameChangedEventArgs>>();
            OnDisposeHandlers = new List<EventHandler<CharacterEventArgs>>();
            ThreadLocker = new object();
        }

        /// <summary>
        /// CompareExchange swaps 0 for 1 and returns the old value. Only the first caller sees 0
        /// and proceeds; a second or finalizer call sees 1 and does nothing. Handlers run before
        /// DisposeInternal and before any field is cleared, so they still see a complete character.
        /// </summary>
        public void Dispose()
        {
            if(Interlocked.CompareExchange(ref this.IsDisposedInt, 1, 0) == 0)
            {
                InvokeOnDispose();
                DisposeInternal();

                // Unbind
                Client = default(pClientType);
                Account = null;

                // Clear Events
                _Name = null;
                OnNameChanged = null;
                OnNameChangedHandlers.Clear();
                OnNameChangedHandlers = null;

                // Instances
                Map = default(pMapType);
                Class = null;
                Hair = null;
                HairColor = null;
                Face = null;
                // Cleared last. Any later lock on it, such as setting Name or subscribing, throws
                // because the lock target is null.
                ThreadLocker = null;
            }
        }

        ~CharacterBase()
        {
            Dispose();
        }

        /// <summary>
        /// The typed event is raised outside the lock; the interface handlers run while it is held.
        /// Both are then dropped so no handler is kept alive.
        /// </summary>
        void InvokeOnDispose()
        {
            if(OnDispose != null)
            {
                var Args = new CharacterEventArgs<pCharacterType>(this as pCharacterType);
                OnDispose(this, Args);
            }
            lock(ThreadLocker)
            {
                var Args = new CharacterEventArgs(this);
                for(int i = 0; i < OnDisposeHandlers.Count; ++i)
                    OnDisposeHandlers[i].Invoke(this, Args);
            }
            OnDispose = null;
            OnDisposeHandlers.Clear();
            OnDisposeHandlers = null;
        }

        #endregion

        #region "Properties"

        #region "MU-Relevant"

        public pClientType Client { get; set; }
        iGameClient iCharacter.Client
        {
            get { return Client; }
            // A value that is not a pClientType, including null, is ignored, so Client cannot be
            // cleared through the interface.
            set
            {
                if(value is pClientType)
                    Client = (pClientType)value;
            }
        }
        public bool IsConnected
        {
            get
            {
                return Client != null && !Client.IsDisposed;
            }
        }

        public ushort ObjectID { get; set; }
        public iAccount Account { get; protected set; }

        #endregion

        #region "Data"

        public int ID { get; protected set; }

        protected string _Name;
        /// <summary>
        /// Raises the change event on every assignment, even when the value is unchanged. The first
        /// assignment reports an OldName of null.
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                var OldName = _Name;
                _Name = value;
                InvokeOnNameChanged(OldName);
            }
        }
        void InvokeOnNameChanged(string OldName)
        {
            if(OnNameChanged != null)
            {
                var Args = new CharacterNameChangedEventArgs<pCharacterType>(this as pCharacterType, OldName);
                OnNameChanged(this, Args);
            }
            lock(ThreadLocker)
            {
                var Args = new CharacterNameChangedEventArgs(this, OldName);
                for(int i = 0; i < OnNameChangedHandlers.Count; ++i)
                    OnNameChangedHandlers[i].Invoke(this, Args);
            }
        }

        public byte Slot { get; set; }

        public pMapType Map { get; set; }
        iMap iCharacter.Map
        {
            get { return Map; }
        }

        public bool IsOnMap
        {
            get
            {
                return Map != null;
            }
        }

        public Position Position { get; set; }

        public ClassInfo Class { get; set; }

        public byte Level { get; set; }
        /// <summary>
        /// Level is used directly as the index, so level 5 reads Params[5]. It throws if Class is
        /// null, as it is after Dispose.
        /// </summary>
        public ClassParam ClassParam
        {
            get
            {
                return Class.Params[Level];
            }
        }

        public bool IsMale { get; set; }

        public HairInfo Hair { get; set; }
        public HairColorInfo HairColor { get; set; }

        public FaceInfo Face { get; set; }

        public ulong Money { get; set; }

        public DateTime LastLogin { get; set; }
        public bool IsOnline { get; set; }

        #endregion

        #region "Internally"

        public bool IsLoaded { get; private set; }
        /// <summary>
        /// IsLoaded becomes true only if the subclass FinalizeLoad returns without throwing.
        /// </summary>
        void iCharacter.FinalizeLoad(SqlConnection SQLCon)
        {
            FinalizeLoad(SQLCon);
            IsLoaded = true;
        }

        /// <summary>
        /// An int rather than a bool so Interlocked.CompareExchange can flip it atomically.
        /// </summary>
        private int IsDisposedInt;
        public bool IsDisposed
        {
            get
            {
                return IsDisposedInt > 0;
            }
        }

        public object ThreadLocker { get; private set; }

        #endregion
        #endregion

        #region "Methods"
        #region "Abstract"
        protected abstract void DisposeInternal();

        protected abstract pMapType GetSpawnMap(string Index);

        protected abstract void FinalizeLoad(SqlConnection SQLCon);
        protected abstract bool SaveInternal(SqlConnection SQLCon);
        protected abstract void FinalizeRefresh(SqlDataReader reader);
        #endregion

        #region "Public"

        /// <summary>
        /// Without a connection argument it opens a Game connection and disposes it in finally. A
        /// connection passed in is left for the caller. Returns the result of SaveInternal, or
        /// false after logging any exception.
        /// </summary>
        public bool Save(SqlConnection SQLCon = null)
        {
            var CreateConnection = SQLCon == null;
            if(CreateConnection)
            {
                SQLCon = DatabaseManager.GetConnection(DatabaseType.Game);
            }
            try
            {
                bool Success;
                lock(ThreadLocker)
                {
                    DatabaseManager.CheckConnection(DatabaseType.Game, ref SQLCon);
                    Success = SaveInternal(SQLCon);
                }
                return Success;
            }
            catch(Exception E)
            {
                EngineLog.Write(E, "Error saving character:");
                return false;
            }
            finally
            {
                if(CreateConnection)
                {
                    SQLCon.Dispose();
                    SQLCon = null;
                }
            }
        }

        /// <summary>
        /// Reads fixed column ordinals, so a change to the table's column order changes what is
        /// loaded. The character lock is held while AccountManager takes its own lock, giving a
        /// character-then-account lock order. A failed lookup throws with earlier fields already
        /// assigned.
        /// </summary>
        void iCharacter.RefreshFromSQLDataReader(SqlDataReader reader)
        {
            lock(ThreadLocker)
            {
                ID = reader.GetInt32(0);
                // Goes through the Name property, so name-change handlers run here while the lock
                // is held.
                Name = reader.GetString(2);
                Slot = reader.GetByte(3);

                var AccountID = reader.GetInt64(1);
                iAccount Account;
                if(!AccountManager.GetAccountByID(AccountID, out Account))
                    throw new InvalidOperationException(string.Format("Can't find account with ID '{0}' for character '{1}' (ID: {2})", AccountID, Name, ID));
                this.Account = Account;

                Map = GetSpawnMap(reader.GetString(4));
                // Negative stored coordinates wrap when cast to uint, for example -1 becomes
                // 4294967295.
                Position = new Position((uint)reader.GetInt32(5), (uint)reader.GetInt32(6), reader.GetByte(7));

                var ClassID = reader.GetByte(8);
                ClassInfo Class;
                if(!CharacterDataProvider.GetClassInfoByID(ClassID, out Class))
                    throw new InvalidOperationException(string.Format("Can't find class with ID '{0}' for character '{1}' (ID: {2})", ClassID, Name, ID));
                this.Class = Class;

                Level = reader.GetByte(9);

                // A negative stored amount wraps the same way when cast to ulong.
                Money = (ulong)reader.GetInt64(15);

                IsMale = reader.GetBoolean(18);
                var HairID = reader.GetByte(19);
                HairInfo Hair;
                if(!CharacterDataProvider.GetHairInfoByID(HairID, out Hair))
                    throw new InvalidOperationException(string.Format("Can't find hair with ID '{0}' for character '{1}' (ID: {2})", HairID, Name, ID));
                this.Hair = Hair;
                var HairColorID = reader.GetByte(20);
                HairColorInfo HairColor;
                if(!CharacterDataProvider.GetHairColorInfoByID(HairColorID, out HairColor))
                    throw new InvalidOperationException(string.Format("Can't find hair color with ID '{0}' for character '{1}' (ID: {2})", HairColorID, Name, ID));
                this.HairColor = HairColor;

                var FaceID = reader.GetByte(21);
                FaceInfo Face;
                if(!CharacterDataProvider.GetFaceInfoByID(FaceID, out Face))
                    throw new InvalidOperationException(string.Format("Can't find face with ID '{0}' for character '{1}' (ID: {2})", FaceID, Name, ID));
                this.Face = Face;

                LastLogin = reader.GetDateTime(30);
                IsOnline = reader.GetBoolean(31);

                // Called last so the subclass reads its remaining columns after the base fields
                // are set.
                FinalizeRefresh(reader);
            }
        }

        #endregion

        #endregion
    }
}
