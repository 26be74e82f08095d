namespace Arcane.Engine.Data.Characters
{
    /// <summary>
    /// Gets the character state of a character
    /// </summary>
    public enum CharacterState : byte
    {
        /// <summary>
        /// No member is 0, so default(CharacterState) names no state; 2 is also unused.
        /// </summary>
        Player          = 1,

        Dead            = 3,
        Resting         = 4,
        Vendor          = 5,
        OnMount         = 6
    }
}
