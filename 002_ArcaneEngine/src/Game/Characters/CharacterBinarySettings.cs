/*
 * Holds a character's saved settings as five fixed-size byte blocks and converts them to and from
 * a single 1812-byte buffer. RefreshFromBinary splits an incoming buffer into the blocks in a
 * fixed order, and GetFullBinary joins them back in that same order, so the reads in one method
 * and the writes in the other must stay matched. The constructor calls Reset, so each block starts
 * zero-filled at its declared length.
 */
using Arcane.Engine.IO;

namespace Arcane.Engine.Game.Characters
{
    public sealed class CharacterBinarySettings
    {
        /// <summary>
        /// Sum of the five block lengths: 1024 + 24 + 308 + 64 + 392 = 1812. The blocks therefore
        /// start at offsets 0, 1024, 1048, 1356 and 1420 in the full buffer.
        /// </summary>
        public const int BinarySettingsLength = 1812;

        public const int QuickBarLength = 1024;

        public const int QuickBarStateLength = 24;

        public const int ShortcutsLength = 308;

        public const int GameSettingsLength = 64;

        public const int ClientSettingsLength = 392;

        #region Variables
        private byte[]? QuickBarBytes;
        #endregion

        #region Properties
        /// <summary>
        /// These setters accept an array of any length. Only Reset and RefreshFromBinary assign
        /// arrays of the declared lengths.
        /// </summary>
        public byte[]? QuickBar
        {
            get => QuickBarBytes;
            set => QuickBarBytes = value;
        }
        #endregion

        #region Variables
        private byte[]? QuickBarStateBytes;
        #endregion

        #region Properties
        public byte[]? QuickBarState
        {
            get => QuickBarStateBytes;
            set => QuickBarStateBytes = value;
        }
        #endregion

        #region Variables
        private byte[]? ShortcutsBytes;
        #endregion

        #region Properties
        public byte[]? Shortcuts
        {
            get => ShortcutsBytes;
            set => ShortcutsBytes = value;
        }
        #endregion

        #region Variables
        private byte[]? GameSettingsBytes;
        #endregion

        #region Properties
        public byte[]? GameSettings
        {
            get => GameSettingsBytes;
            set => GameSettingsBytes = value;
        }
        #endregion

        #region Variables
        private byte[]? ClientSettingsBytes;
        #endregion

        #region Properties
        public byte[]? ClientSettings
        {
            get => ClientSettingsBytes;
            set => ClientSettingsBytes = value;
        }
        #endregion

        #region Constructors
        public CharacterBinarySettings()
        {
            Reset();
        }
        #endregion

        #region Functions

        #region Dispose
        /// <summary>
        /// Drops all five arrays. The properties then return null until Reset or a successful
        /// RefreshFromBinary assigns new ones.
        /// </summary>
        public void Dispose()
        {
            QuickBar = null;
            QuickBarState = null;
            Shortcuts = null;
            GameSettings = null;
            ClientSettings = null;
        }
        #endregion

        #region Destructor
        ~CharacterBinarySettings()
        {
            Dispose();
        }
        #endregion

        #region Reset
        /// <summary>
        /// New byte arrays in C# are zero-filled, so Reset sets every block to all zeros at its
        /// declared length. It replaces the previous arrays rather than clearing them in place.
        /// </summary>
        public void Reset()
        {
            QuickBar = new byte[QuickBarLength];
            QuickBarState = new byte[QuickBarStateLength];
            Shortcuts = new byte[ShortcutsLength];
            GameSettings = new byte[GameSettingsLength];
            ClientSettings = new byte[ClientSettingsLength];
        }
        #endregion

        #region RefreshFromBinary
        public void RefreshFromBinary(byte[] Data)
        {
            using (MemoryReader Reader = new MemoryReader(Data, null))
            {
                byte[] TempQuickBar, TempQuickBarState, TempShortcuts, TempGameSettings, TempClientSetting;

                // All five blocks are read into locals first, and the || chain stops at the first
                // failed read. If any read fails, the method returns before assigning, so the
                // object keeps all its previous blocks rather than a mix of old and new. Bytes
                // after the first 1812 are never read.
                if (!Reader.ReadBytes(QuickBarLength, out TempQuickBar) || !Reader.ReadBytes(QuickBarStateLength, out TempQuickBarState) || !Reader.ReadBytes(ShortcutsLength, out TempShortcuts) || !Reader.ReadBytes(GameSettingsLength, out TempGameSettings) || !Reader.ReadBytes(ClientSettingsLength, out TempClientSetting))
                    return;

                QuickBar = TempQuickBar;
                QuickBarState = TempQuickBarState;
                Shortcuts = TempShortcuts;
                GameSettings = TempGameSettings;
                ClientSettings = TempClientSetting;
            }
        }
        #endregion

        #region GetFullBinary
        /// <summary>
        /// The result is 1812 bytes only while each block still has its declared length, since the
        /// property setters accept arrays of any size.
        /// </summary>
        public byte[] GetFullBinary()
        {
            using (MemoryWriter Writer = new MemoryWriter(null))
            {
                // The write order mirrors the read order in RefreshFromBinary. Changing one
                // without the other shifts every later block to a different offset.
                Writer.WriteBytes(QuickBar);
                Writer.WriteBytes(QuickBarState);
                Writer.WriteBytes(Shortcuts);
                Writer.WriteBytes(GameSettings);
                Writer.WriteBytes(ClientSettings);

                return Writer.ToArray();
            }
        }
        #endregion

        #endregion
    }
}
