/*
 * An in-game client adds a settable ushort object ID and its character collection to the game
 * client.
 */
using System;
using Arcane.Engine.Game.Characters;
using Arcane.Engine.Network.Sessions;

namespace Arcane.Engine.Network.Clients
{
    public interface iInGameClient : iGameClient, iClient
    {
        UInt16 ObjectID { get; set; }

        iCharacterCollection Characters { get; }
    }

    /// <summary>
    /// The generic form ties the character, client and session types together and returns
    /// Characters as the matching generic collection, hiding the base property.
    /// </summary>
    public interface iInGameClient<pCharacterType, pClientType, pSessionType> : iInGameClient, iGameClient, iClient<pClientType, pSessionType>, iClient where pCharacterType : iCharacter<pCharacterType, pClientType, pSessionType> where pClientType : iInGameClient<pCharacterType, pClientType, pSessionType> where pSessionType : iSession<pSessionType>
    {
        new iCharacterCollection<pCharacterType, pClientType, pSessionType> Characters { get; }
    }
}
