/*
 * World-server character built on the shared character base, adding a settings blob. The full
 * constructor places a new character on its class's start map and position, at level 1 with the
 * class's starting money. A refresh fills the settings blob from the character row. A save sends
 * look, settings and last login to one stored procedure. The blob object lives from construction
 * until DisposeInternal sets it to null.
 */
using System.Data.SqlClient;
using Arcane.Engine.Data.Characters;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Game.Characters;
using Arcane.World.Game.Maps;
using Arcane.World.Network;

namespace Arcane.World.Game.Characters
{
    public sealed class Character : CharacterBase<Character, GameClient, GameSession, Map>
    {
        public CharacterBinarySettings BinarySettings { get; private set; }
        
        /// <summary>
        /// Both constructors end up here, so BinarySettings exists before any load, refresh or
        /// save.
        /// </summary>
        public Character()
        {
            BinarySettings = new CharacterBinarySettings();
        }

        /// <summary>
        /// Throws through GetSpawnMap if the class's start map is not a running normal map, so no
        /// half-built character is returned.
        /// </summary>
        public Character(int ID, iAccount Account, string Name, byte Slot,  ClassInfo Class, bool IsMale, HairInfo Hair, HairColorInfo HairColor, FaceInfo Face) : this()
        {
            this.ID         = ID;
            this.Account    = Account;
            this._Name      = Name;
            this.Slot       = Slot;
            this.Class      = Class;
            this.IsMale     = IsMale;
            this.Hair       = Hair;
            this.HairColor  = HairColor;
            this.Face       = Face;

            Map             = GetSpawnMap(Class.DefaultCharacterInfo.StartMap.Index);
            Position        = Class.DefaultCharacterInfo.StartPosition;
            Level           = 1;
            Money           = Class.DefaultCharacterInfo.Money;
        }

        protected override void DisposeInternal()
        {
            BinarySettings.Dispose();
            // After disposal any refresh or save on this object throws, since BinarySettings is
            // null.
            BinarySettings = null;
        }

        protected override Map GetSpawnMap(string Index)
        {
            Map Map;
            // Only maps MapManager registered as normal maps by index are found; the error message
            // names the index, character and ID.
            if (! MapManager.GetNormalMapByIndex(Index, out Map))
                throw new System.InvalidOperationException(string.Format("Can't find map with index '{0}' for character '{1}' (ID: {2})", Index, Name, ID));
            
            return Map;
        }

        /// <summary>
        /// Nothing is loaded beyond what the base class reads.
        /// </summary>
        protected override void FinalizeLoad(SqlConnection SQLCon)
        {
        }
        
        protected override void FinalizeRefresh(SqlDataReader reader)
        {
            // Column 29 of the row must hold a byte array; a NULL value fails the cast and throws.
            BinarySettings.RefreshFromBinary((byte[])reader.GetValue(29));
        }

        protected override bool SaveInternal(SqlConnection SQLCon)
        {
            // Only these seven values go to the procedure; level, money, map and position are not
            // written here.
            using (SqlCommand sqlComm = SQLCon.CreateCommand())
            {
                sqlComm.CommandType = System.Data.CommandType.StoredProcedure;
                sqlComm.CommandText = "dbo.Character_Update_World";

                sqlComm.Parameters.Add(new SqlParameter("@pID",             ID));
                sqlComm.Parameters.Add(new SqlParameter("@pIsMale",         IsMale));
                sqlComm.Parameters.Add(new SqlParameter("@pHair",           Hair.ID));
                sqlComm.Parameters.Add(new SqlParameter("@pHairColor",      HairColor.ID));
                sqlComm.Parameters.Add(new SqlParameter("@pFace",           Face.ID));
                sqlComm.Parameters.Add(new SqlParameter("@pBinarySettings", BinarySettings.GetFullBinary()));
                sqlComm.Parameters.Add(new SqlParameter("@pLastLogin",      LastLogin));

                sqlComm.ExecuteNonQuery();
            }

            // Returns true whenever the command does not throw; the affected row count is not
            // checked.
            return true;
        }
    }
}
