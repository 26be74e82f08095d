// ReSharper disable InconsistentNaming
namespace Arcane.Engine.Game.Characters
{
    /// <summary>
    /// Error codes reported through CreateCharacter's out parameter; NameInUse (385) stands apart
    /// from the 130 to 133 block.
    /// </summary>
    public enum CharacterCreationError : ushort
    {
        FailedToCreate = 130,
        WrongClass     = 131,
        NameTaken      = 132,
        ErrorInMaxSlot = 133,
        NameInUse      = 385
    }
}
