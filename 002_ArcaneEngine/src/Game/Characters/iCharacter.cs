/*
 * Models a character as the engine sees it: its client and account, identity and slot, map
 * placement, class and level, appearance, money and lifecycle state. The non-generic iCharacter
 * lets any code handle a character, and the generic form narrows the client and event types to
 * concrete ones. Loading, saving and refreshing all work with SqlClient types, so callers supply
 * either a connection or an open reader. iWorldCharacter adds binary settings on top of the base
 * interface.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics.CodeAnalysis;
using Arcane.Engine.Data.Characters;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Game.Maps;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Sessions;

namespace Arcane.Engine.Game.Characters
{
    public interface iCharacter
    {
        iGameClient Client { get; set; }
        Boolean IsConnected { get; }

        /// <summary>
        /// ObjectID is a settable ushort, so at most 65536 distinct values.
        /// </summary>
        UInt16 ObjectID { get; set; }

        iAccount Account { get; }
        Int32 ID { get; }
        string Name { get; set; }
        event System.EventHandler<CharacterNameChangedEventArgs> OnNameChanged;

        byte Slot { get; set; }

        iMap Map { get; }
        Boolean IsOnMap { get; }
        Position Position { get; set; }

        ClassInfo Class { get; set; }

        Byte Level { get; set; }
        ClassParam ClassParam { get; }
        Boolean IsMale { get; set; }

        HairInfo Hair { get; set; }
        HairColorInfo HairColor { get; set; }
        FaceInfo Face { get; set; }

        UInt64 Money { get; set; }

        DateTime LastLogin { get; set; }
        Boolean IsOnline { get; set; }

        Boolean IsLoaded { get; }
        event System.EventHandler<CharacterEventArgs> OnDispose;

        Boolean IsDisposed { get; }

        /// <summary>
        /// ThreadLocker is an object that callers can lock on; the shown code does not say what it
        /// guards.
        /// </summary>
        Object ThreadLocker { get; }

        void Dispose();
        void FinalizeLoad(SqlConnection SQLCon);
        /// <summary>
        /// SQLCon defaults to null, so callers may omit the connection, and the Boolean reports the
        /// outcome.
        /// </summary>
        Boolean Save(SqlConnection SQLCon = null);

        /// <summary>
        /// These attributes silence analyzer rule CA1806 about ignored return values for the four
        /// listed SqlDataReader getters.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Data.SqlClient.SqlDataReader.GetInt32(System.Int32)")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Data.SqlClient.SqlDataReader.GetByte(System.Int32)")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Data.SqlClient.SqlDataReader.GetString(System.Int32)")]
        [SuppressMessage("Microsoft.Usage", "CA1806:DoNotIgnoreMethodResults", MessageId = "System.Data.SqlClient.SqlDataReader.GetDateTime(System.Int32)")]
        void RefreshFromSQLDataReader(SqlDataReader reader);
    }

    /// <summary>
    /// The constraints make character, client and session types refer back to each other, so a
    /// concrete character, client and session are declared as a matching trio; the new members hide
    /// the base ones with those concrete types.
    /// </summary>
    public interface iCharacter<pCharacterType, pClientType, pSessionType> : iCharacter where pCharacterType : iCharacter<pCharacterType, pClientType, pSessionType> where pClientType : iInGameClient<pCharacterType, pClientType, pSessionType> where pSessionType : iSession<pSessionType>
    {
        new pClientType Client { get; set; }
        new event System.EventHandler<CharacterNameChangedEventArgs<pCharacterType>> OnNameChanged;
        new event System.EventHandler<CharacterEventArgs<pCharacterType>> OnDispose;
    }

    public interface iWorldCharacter : iCharacter
    {
        CharacterBinarySettings BinarySettings { get; }
    }
}
