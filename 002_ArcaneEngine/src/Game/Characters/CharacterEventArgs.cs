/*
 * Event data carrying the character that an event concerns, in a base form typed as iCharacter and
 * a generic form typed as the concrete character. The generic constructor passes the same object
 * to the base, so both forms refer to one character.
 */
using System;

namespace Arcane.Engine.Game.Characters
{
    public class CharacterEventArgs : EventArgs
    {
        #region Variables
        private iCharacter? CharacterValue;
        #endregion

        #region Properties
        public iCharacter? Character
        {
            get => CharacterValue;
            private set => CharacterValue = value;
        }
        #endregion

        #region Constructors

        public CharacterEventArgs(iCharacter? Character)
        {
            this.Character = Character;
        }
        #endregion

        #region Functions

        #region Destructor
        ~CharacterEventArgs()
        {
            Character = null;
        }
        #endregion

        #endregion
    }

    public class CharacterEventArgs<pCharacterType> : CharacterEventArgs where pCharacterType : iCharacter
    {
        #region Variables
        private pCharacterType CharacterValue;
        #endregion

        #region Properties
        /// <summary>
        /// Declared with new, so a reader holding a CharacterEventArgs reference gets the base
        /// iCharacter value. A reader holding this generic type gets pCharacterType instead.
        /// </summary>
        public new pCharacterType Character
        {
            get => CharacterValue;
            private set => CharacterValue = value;
        }
        #endregion

        #region Constructors
        public CharacterEventArgs(pCharacterType Character) : base((iCharacter?)Character)
        {
            this.Character = Character;
        }
        #endregion

        #region Functions

        #region Destructors
        ~CharacterEventArgs()
        {
            Character = default(pCharacterType);
        }
        #endregion

        #endregion
    }
}
