/*
 * Lists the characters of one in-game client, with a Count, indexed access, and lookups by ID,
 * name or slot. Each lookup returns a Boolean and hands back the character through an out
 * parameter. Refresh reloads from the database and takes an optional connection that defaults to
 * null.
 */
using System;
using System.Data.SqlClient;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Network.Sessions;

namespace Arcane.Engine.Game.Characters
{
    public interface iCharacterCollection
    {
		Boolean Refresh(SqlConnection SQLCon = null);

        iInGameClient Client { get; }

        Int32 Count { get; }

        iCharacter this[Int32 Index] { get; }

        Boolean GetCharacterByID(Int32 ID, out iCharacter Character);
        Boolean GetCharacterByName(String Name, out iCharacter Character);
        Boolean GetCharacterBySlot(Byte Slot, out iCharacter Character);

        Boolean IsDisposed { get; }
        void Dispose();
    }

    /// <summary>
    /// The new members hide the non-generic ones, returning the concrete character and client types
    /// fixed by the same three-way constraint as iCharacter.
    /// </summary>
    public interface iCharacterCollection<pCharacterType, pClientType, pSessionType> : iCharacterCollection where pCharacterType : iCharacter<pCharacterType, pClientType, pSessionType> where pClientType : iInGameClient<pCharacterType, pClientType, pSessionType> where pSessionType : iSession<pSessionType>
    {
        new pClientType Client { get; }

        new pCharacterType this[Int32 Index] { get; }

        new Boolean GetCharacterByID(Int32 ID, out pCharacterType Character);
        new Boolean GetCharacterByName(String Name, out pCharacterType Character);
        new Boolean GetCharacterBySlot(Byte Slot, out pCharacterType Character);
    }
}
