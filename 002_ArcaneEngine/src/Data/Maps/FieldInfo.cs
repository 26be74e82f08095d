using Arcane.Engine.IO;
using System;
using System.Data;

namespace Arcane.Engine.Data.Maps
{
    /// <summary>
    /// This is the information of fields (fields are sub-maps).
    /// </summary>
    public sealed class FieldInfo
    {
        #region Variables
        /// <summary>
        /// The map instance of the field instance and both of them are provided from the client.
        /// </summary>
        public MapInfo MapInfo { get; set; }

        /// <summary>
        /// The serial of the field.
        /// </summary>
        public ushort Serial { get; private set; }

        /// <summary>
        /// Immortality time of the field.
        /// </summary>
        public TimeSpan ImmortalTime { get; private set; }

        /// <summary>
        /// The map that the field regenerates the user after being death or teleporting etc.
        /// </summary>
        public MapInfo RegenMap { get; set; }

        /// <summary>
        /// The position that the field regenerates.
        /// </summary>
        public Position RegenPosition { get; private set; }

        /// <summary>
        /// Determines the field can be chatted in.
        /// </summary>
        public bool CanChat { get; private set; }

        /// <summary>
        /// Determines the field can be shouted in.
        /// </summary>
        public bool CanShout { get; private set; }

        /// <summary>
        /// Determines a stone can be used in the field.
        /// </summary>
        public bool CanUseStone { get; private set; }

        /// <summary>
        /// Only the user may create a mini house if it is true, if not it cannot.
        /// </summary>
        public bool CanMiniHouse { get; private set; }

        /// <summary>
        /// This defines the user can use penalty(PK) or not, if it is in zone 1 it cannot or in zone 2 it can PK,
        /// if it is in zone 0 it may PK but cannot gather experience etc.
        /// </summary>
        public byte ZoneID { get; private set; }
        #endregion

        #region Constructors
        /// <summary>
        /// This is the constructor for FieldInfo which is called only from the MapDataProvider class after loading the MapInfo.
        /// </summary>
        /// <param name="row">The DataRow instance of the Table pointer of the MapInfo.shn file reader.</param>
        public FieldInfo(DataRow row)
        {
            Serial = Convert.ToUInt16(row["Serial"]);
            // Despite the column name, the number is used as milliseconds; for example 3000 gives
            // 3 seconds.
            ImmortalTime = TimeSpan.FromMilliseconds(Convert.ToUInt32(((string)row["immortalsec"]).Trim()));
            RegenPosition = new Position()
            {
                X = Convert.ToUInt32(((string)row["RegenX"]).Trim())
            ,
                Y = Convert.ToUInt32(((string)row["RegenY"]).Trim())
            };
            // Only the exact text "1" after trimming counts as true; "true" or "2" count as false.
            CanChat = ((string)row["Chat"]).Trim() == "1";
            CanShout = ((string)row["Shout"]).Trim() == "1";
            CanUseStone = ((string)row["CanStone"]).Trim() == "1";
            CanMiniHouse = ((string)row["CanMiniHouse"]).Trim() == "1";
            // Unlike the reader-based constructor, this one does not cap the zone at 2.
            ZoneID = Convert.ToByte(((string)row["Piesta"]).Trim());
        }

        /// <summary>
        /// This is the constructor for FieldInfo which is called only from the MapDataProvider class after loading the MapInfo.
        /// This constructor replaces the standard one which takes DataRow instance because this more fast (for major lookups).
        /// </summary>
        /// <param name="reader">The custom DataTable reader instance of the MapInfo.shn file.</param>
        public FieldInfo(AdvDataTableReader reader)
        {
            // The reader returns every column as text, so each number is trimmed and parsed; empty
            // or non-numeric text throws.
            Serial = Convert.ToUInt16(reader.GetString("Serial").Trim());
            ImmortalTime = TimeSpan.FromMilliseconds(Convert.ToUInt32(reader.GetString("immortalsec").Trim()));
            RegenPosition = new Position()
            {
                X = Convert.ToUInt32(reader.GetString("RegenX").Trim())
            ,
                Y = Convert.ToUInt32(reader.GetString("RegenY").Trim())
            };
            CanChat = reader.GetString("Chat").Trim() == "1";
            CanShout = reader.GetString("Shout").Trim() == "1";
            CanUseStone = reader.GetString("CanStone").Trim() == "1";
            CanMiniHouse = reader.GetString("CanMiniHouse").Trim() == "1";
            // Values above 2 are capped to 2, so the zone always lands in 0 to 2; a value over 255
            // still throws in Convert.ToByte.
            ZoneID = Math.Min((byte)2, Convert.ToByte(reader.GetString("Piesta").Trim()));
        }
        #endregion
    }
}
