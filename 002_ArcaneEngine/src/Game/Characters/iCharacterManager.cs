/*
 * Creates and finds characters. CreateCharacter takes an account, name, slot, class, gender and
 * appearance, and hands back either the new character or a CharacterCreationError through out
 * parameters. Lookups by ID or by name take a RefreshCharacter flag that defaults to false. Events
 * announce when characters are created and loaded.
 */
using System;
using Arcane.Engine.Data.Characters;
using Arcane.Engine.Game.Accounts;

namespace Arcane.Engine.Game.Characters
{
    public interface iCharacterManager
    {
        event System.EventHandler<CharacterEventArgs> OnCharacterCreated;
        event System.EventHandler<CharacterEventArgs> OnCharacterLoaded;

        Boolean CreateCharacter(iAccount Account, String Name, Byte Slot, ClassInfo Class, Boolean IsMale, HairInfo Hair, HairColorInfo HairColor, FaceInfo Face, out iCharacter Character, out CharacterCreationError Error);
        Boolean GetCharacterByID(Int32 ID, out iCharacter Character, Boolean RefreshCharacter = false);
        Boolean GetCharacterByName(String Name, out iCharacter Character, Boolean RefreshCharacter = false);
    }
}
