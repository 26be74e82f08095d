/*
 * Loads character-related game data at startup into concurrent dictionaries and exposes lookups
 * over them. Class names come from a binary SHN table, and each class then gets per-level
 * parameters from a text table named after its English name. A shared common table supplies
 * movement and level settings, the experience table and five free-stat bonus tables. Faces, hairs
 * and hair colours follow. Initialize must run before any lookup, and it has to load classes
 * before their params because the param loader walks the class dictionary.
 * InitializeDefaultCharacterData is a separate later step that also relies on map and item data.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Arcane.Engine.Data.Items;
using Arcane.Engine.Data.Maps;
using Arcane.Engine.IO;
using Oblivion.Collections;

namespace Arcane.Engine.Data.Characters {
    /// <summary>
    /// All state is static and shared process-wide; each loader replaces its dictionaries with new
    /// instances rather than clearing them, so calling Initialize again rebuilds everything from
    /// disk.
    /// </summary>
    public static class CharacterDataProvider {
        /// <summary>
        /// These stay null until Initialize runs, so the Get*ByID lookups below throw a
        /// NullReferenceException if called earlier.
        /// </summary>
        private static ConcurrentDictionary<byte, ClassInfo> ClassInfosByID;
        private static ConcurrentDictionary<byte, FaceInfo> FaceInfosByID;
        private static ConcurrentDictionary<byte, HairInfo> HairInfosByID;
        private static ConcurrentDictionary<byte, HairColorInfo> HairColorInfosByID;

        public static ChrCommonInfo ChrCommon { get; private set; }
        /// <summary>
        /// Keyed by level, holding the NextExp column from the common table's StatTable;
        /// GetEXPForNextLevel looks up the level being reached, not the current one.
        /// </summary>
        public static ConcurrentDictionary<byte, ulong> EXPTable { get; private set; }

        /// <summary>
        /// Keyed by the number of points placed in a stat; each value carries that stat count plus
        /// the derived bonuses read from the matching row. The END, SPR and STR names map to the
        /// Con, Men and Str tables in the common file.
        /// </summary>
        public static ConcurrentDictionary<byte, FreeStat> FreeStat_STR { get; private set; }
        public static ConcurrentDictionary<byte, FreeStat> FreeStat_END { get; private set; }
        public static ConcurrentDictionary<byte, FreeStat> FreeStat_DEX { get; private set; }
        public static ConcurrentDictionary<byte, FreeStat> FreeStat_INT { get; private set; }
        public static ConcurrentDictionary<byte, FreeStat> FreeStat_SPR { get; private set; }

        /// <summary>
        /// The warning counter is passed by reference through every loader and only reported in the
        /// final log line. A loader that throws (missing file, unparsable number) aborts the rest
        /// of the sequence.
        /// </summary>
        internal static void Initialize() {
            EngineLog.Write(EngineLogType.Startup, "Initializing character data...");
            int warnings = 0;
            DateTime start = DateTime.Now;

            LoadClasses(ref warnings);
            LoadClassParams(ref warnings);
            LoadChrCommon(ref warnings);
            LoadFaces(ref warnings);
            LoadHairs(ref warnings);

            TimeSpan ts = DateTime.Now - start;
            // ts.Seconds is only the seconds component, so a run of 1.25 s logs "1 secs. and
            // 250ms." while 65 s would log "5 secs. and …", dropping the minute.
            EngineLog.Write(EngineLogType.Startup, "Character data initialized in {0}{1}ms. with {2} warnings.{3}", ts.Seconds > 0 ? string.Format("{0} secs. and ", ts.Seconds) : "", ts.Milliseconds, warnings, Environment.NewLine);
        }
        /// <summary>
        /// Duplicate ClassIDs keep the first row read; later rows with the same ID are counted as
        /// warnings and discarded.
        /// </summary>
        private static void LoadClasses(ref int warnings) {
            ClassInfosByID = new ConcurrentDictionary<byte, ClassInfo>();
            ClassInfo CurrentInfo;
            using (SHNReader reader = new SHNReader(DataManager.DataDirectory + "ClassName.shn")) {
                while (reader.Read()) {
                    CurrentInfo = new ClassInfo(reader);
                    if (!ClassInfosByID.TryAdd(CurrentInfo.ID, CurrentInfo)) {
                        warnings++;
                        EngineLog.Write(EngineLogType.Warnings, "Duplicate class id found. ID: {0}", CurrentInfo.ID);
                    }
                }
            }
            EngineLog.Write(EngineLogType.Startup, "- Loaded {0} classes", ClassInfosByID.Count);
        }
        /// <summary>
        /// Looks for "Param{EnglishName}Server.txt" in the world directory for every loaded class.
        /// A missing file is a warning and leaves that class with an empty Params dictionary, so
        /// per-level lookups on it will find nothing.
        /// </summary>
        private static void LoadClassParams(ref int warnings) {
            string FileName;
            foreach (var item in ClassInfosByID) {
                FileName = string.Format("{0}Param{1}Server.txt", DataManager.WorldDirectory, item.Value.EnglishName);
                if (!File.Exists(FileName)) {
                    warnings++;
                    EngineLog.Write(EngineLogType.Warnings, "Can't find class params for class with id '{0}' ({1}).", item.Key, item.Value.EnglishName);
                    continue;
                }
                using (ShineTable table = new ShineTable(FileName)) {
                    using (AdvDataTableReader reader = new AdvDataTableReader(table.DataSet.Tables["Param"], true)) {
                        byte CurrentLevel;
                        while (reader.Read()) {
                            CurrentLevel = reader.GetByte("Level");
                            // TryAdd silently keeps the first row for a repeated Level, with no
                            // warning counted.
                            item.Value.Params.TryAdd(CurrentLevel, new ClassParam(reader));
                        }
                    }
                }
            }
            EngineLog.Write(EngineLogType.Startup, "- Class params loaded");
        }
        /// <summary>
        /// Unlike the other loaders, this one never raises the warning count: duplicates are
        /// skipped silently and any malformed number throws out of Initialize.
        /// </summary>
        private static void LoadChrCommon(ref int warnings) {
            using (ShineTable table = new ShineTable(DataManager.WorldDirectory + "ChrCommon.txt")) {
                ChrCommon = new ChrCommonInfo(table.DataSet.Tables["Common"]);
                EXPTable = new ConcurrentDictionary<byte, ulong>();
                using (AdvDataTableReader reader = new AdvDataTableReader(table.DataSet.Tables["StatTable"], true)) {
                    byte level;
                    ulong next_exp;
                    while (reader.Read()) {
                        // Level and NextExp are read as strings, trimmed and parsed, so padded
                        // cells such as " 12 " are accepted; a blank or non-numeric cell throws
                        // FormatException.
                        level = byte.Parse(reader.GetString("level").Trim());
                        next_exp = ulong.Parse(reader.GetString("NextExp").Trim());
                        EXPTable.TryAdd(level, next_exp);
                    }
                }

                FreeStat_STR = new ConcurrentDictionary<byte, FreeStat>();
                using (AdvDataTableReader reader = new AdvDataTableReader(table.DataSet.Tables["FreeStatStrTable"], true)) {
                    byte stat;
                    while (reader.Read()) {
                        stat = byte.Parse(reader.GetString("Stat").Trim());
                        // Only the first row for a given stat count is used; later rows with the
                        // same Stat value are ignored.
                        if (!FreeStat_STR.ContainsKey(stat)) {
                            FreeStat fs = new FreeStat();
                            fs.Stats.Str += stat;
                            uint absolute = uint.Parse(reader.GetString("WCAbsolute").Trim());
                            // MinMax is rebuilt instead of mutated so both Min and Max shift by
                            // the same WCAbsolute amount. For a fresh FreeStat whose damage is 0–0
                            // and an absolute of 12, the result is 12–12. The ushort cast wraps
                            // values above 65535.
                            fs.Stats.WeaponDamage = new MinMax<ushort>() { Min = (ushort)(fs.Stats.WeaponDamage.Min + absolute), Max = (ushort)(fs.Stats.WeaponDamage.Max + absolute) };
                            FreeStat_STR.TryAdd(stat, fs);
                        }
                    }
                }

                FreeStat_END = new ConcurrentDictionary<byte, FreeStat>();
                using (AdvDataTableReader reader = new AdvDataTableReader(table.DataSet.Tables["FreeStatConTable"], true)) {
                    byte stat;
                    while (reader.Read()) {
                        stat = byte.Parse(reader.GetString("Stat").Trim());
                        if (!FreeStat_END.ContainsKey(stat)) {
                            FreeStat fs = new FreeStat();
                            fs.Stats.End += stat;
                            // Constitution points feed physical defence, block rate and maximum
                            // HP, each added onto the fresh FreeStat's starting values.
                            fs.Stats.WeaponDefense += ushort.Parse(reader.GetString("ACAbsolute").Trim());
                            fs.Stats.BlockRate += ushort.Parse(reader.GetString("BlockRate").Trim());
                            fs.Stats.MaxHP += uint.Parse(reader.GetString("MaxHP").Trim());
                            FreeStat_END.TryAdd(stat, fs);
                        }
                    }
                }

                FreeStat_DEX = new ConcurrentDictionary<byte, FreeStat>();
                using (AdvDataTableReader reader = new AdvDataTableReader(table.DataSet.Tables["FreeStatDexTable"], true)) {
                    byte stat;
                    while (reader.Read()) {
                        stat = byte.Parse(reader.GetString("Stat").Trim());
                        if (!FreeStat_DEX.ContainsKey(stat)) {
                            FreeStat fs = new FreeStat();
                            fs.Stats.Dex += stat;
                            // THRate fills Aim and TBRate fills Evasion for the dexterity table.
                            fs.Stats.Aim += uint.Parse(reader.GetString("THRate").Trim());
                            fs.Stats.Evasion += uint.Parse(reader.GetString("TBRate").Trim());
                            FreeStat_DEX.TryAdd(stat, fs);
                        }
                    }
                }

                FreeStat_INT = new ConcurrentDictionary<byte, FreeStat>();
                using (AdvDataTableReader reader = new AdvDataTableReader(table.DataSet.Tables["FreeStatIntTable"], true)) {
                    byte stat;
                    while (reader.Read()) {
                        stat = byte.Parse(reader.GetString("Stat").Trim());
                        if (!FreeStat_INT.ContainsKey(stat)) {
                            FreeStat fs = new FreeStat();
                            fs.Stats.Int += stat;
                            uint absolute = uint.Parse(reader.GetString("MAAbsolute").Trim());
                            // Same construction as the STR table, but WCAbsolute is replaced by
                            // MAAbsolute and WeaponDamage by MagicDamage.
                            fs.Stats.MagicDamage = new MinMax<ushort>() { Min = (ushort)(fs.Stats.MagicDamage.Min + absolute), Max = (ushort)(fs.Stats.MagicDamage.Max + absolute) };
                            FreeStat_INT.TryAdd(stat, fs);
                        }
                    }
                }

                FreeStat_SPR = new ConcurrentDictionary<byte, FreeStat>();
                using (AdvDataTableReader reader = new AdvDataTableReader(table.DataSet.Tables["FreeStatMenTable"], true)) {
                    byte stat;
                    while (reader.Read()) {
                        stat = byte.Parse(reader.GetString("Stat").Trim());
                        if (!FreeStat_SPR.ContainsKey(stat)) {
                            FreeStat fs = new FreeStat();
                            fs.Stats.Spr += stat;
                            // Mental points feed magic defence, critical rate and maximum SP.
                            fs.Stats.MagicDefense += ushort.Parse(reader.GetString("MRAbsolute").Trim());
                            fs.Stats.CriticalRate += ushort.Parse(reader.GetString("CriRate").Trim());
                            fs.Stats.MaxSP += uint.Parse(reader.GetString("MaxSP").Trim());
                            FreeStat_SPR.TryAdd(stat, fs);
                        }
                    }
                }

                EngineLog.Write(EngineLogType.Startup, "- ChrCommon loaded.");
            }
        }
        /// <summary>
        /// Same duplicate-ID handling as LoadClasses: the first face with an ID wins and each
        /// repeat is a warning.
        /// </summary>
        private static void LoadFaces(ref int warnings) {
            FaceInfosByID = new ConcurrentDictionary<byte, FaceInfo>();
            FaceInfo CurrentInfo;
            using (SHNReader reader = new SHNReader(DataManager.DataDirectory + "FaceInfo.shn")) {
                while (reader.Read()) {
                    CurrentInfo = new FaceInfo(reader);
                    if (!FaceInfosByID.TryAdd(CurrentInfo.ID, CurrentInfo)) {
                        warnings++;
                        EngineLog.Write(EngineLogType.Warnings, "Duplicate face id found. ID: {0}", CurrentInfo.ID);
                    }
                }
            }
            EngineLog.Write(EngineLogType.Startup, "- Loaded {0} faces", FaceInfosByID.Count);
        }
        /// <summary>
        /// Hairs and hair colours are separate files with independent ID spaces; a duplicate in
        /// either keeps the first entry and adds a warning.
        /// </summary>
        private static void LoadHairs(ref int warnings) {
            HairInfosByID = new ConcurrentDictionary<byte, HairInfo>();
            HairInfo CurrentHairInfo;
            HairColorInfo CurrentHairColorInfo;
            using (SHNReader reader = new SHNReader(DataManager.DataDirectory + "HairInfo.shn")) {
                while (reader.Read()) {
                    CurrentHairInfo = new HairInfo(reader);
                    if (!HairInfosByID.TryAdd(CurrentHairInfo.ID, CurrentHairInfo)) {
                        warnings++;
                        EngineLog.Write(EngineLogType.Warnings, "Duplicate hair id found. ID: {0}", CurrentHairInfo.ID);
                    }
                }
            }
            EngineLog.Write(EngineLogType.Startup, "- Loaded {0} hairs", HairInfosByID.Count);

            HairColorInfosByID = new ConcurrentDictionary<byte, HairColorInfo>();
            using (SHNReader reader = new SHNReader(DataManager.DataDirectory + "HairColorInfo.shn")) {
                while (reader.Read()) {
                    CurrentHairColorInfo = new HairColorInfo(reader);
                    if (!HairColorInfosByID.TryAdd(CurrentHairColorInfo.ID, CurrentHairColorInfo)) {
                        warnings++;
                        EngineLog.Write(EngineLogType.Warnings, "Duplicate hair color id found. ID: {0}", CurrentHairColorInfo.ID);
                    }
                }
            }
            EngineLog.Write(EngineLogType.Startup, "- Loaded {0} hair colors", HairColorInfosByID.Count);
        }
        /// <summary>
        /// Kept separate from Initialize because the default data refers to classes, maps and
        /// items. All three providers must already be loaded, or the lines that need them are
        /// dropped.
        /// </summary>
        internal static void InitializeDefaultCharacterData() {
            LoadDefaultCharacterData();
        }
        private static void LoadDefaultCharacterData() {
            // The whole file is read into memory first. StreamReader then decodes it with its
            // default UTF-8 handling, which also honours a byte-order mark.
            var bytes = File.ReadAllBytes(DataManager.DataDirectory + "DefaultCharacterData.txt");
            using (MemoryStream ms = new MemoryStream(bytes))
            using (StreamReader sr = new StreamReader(ms)) {
                string line;
                while ((line = sr.ReadLine()) != null) {
                    // Collapses doubled tabs once, non-overlapping: two tabs become one, but three
                    // tabs become two, which still yields an empty field after splitting.
                    line = line.Replace("\t\t", "\t");
                    TrimLine(ref line);
                    var split = line.Split('\t');
                    if (split.Length < 1) continue;
                    string type = split[0].Trim().ToLower();
                    // The prefix test lets "skill" and "quest" lines through to the class check,
                    // but only exact "character" and "item" match a case below. Every kept line
                    // must have a second field for the class ID.
                    if (!type.StartsWith("character") && !type.StartsWith("item") && !type.StartsWith("skill") && !type.StartsWith("quest")) continue;
                    // Commas are stripped before conversion, so "3," becomes class 3; values
                    // outside 0–255 make Convert.ToByte throw.
                    byte ClassID = Convert.ToByte(split[1].Trim().Replace(",", ""));
                    ClassInfo ClassInfo;
                    if (!GetClassInfoByID(ClassID, out ClassInfo)) {
                        EngineLog.Write(EngineLogType.Warnings, "Can't find class for default character data. Class ID: {0}", ClassID);
                        continue;
                    }
                    switch (type) {
                        case "character":
                            // The map index is compared without quotes or commas, so "\"Rou\","
                            // and Rou name the same map.
                            string MapIndex = split[2].Replace("\"", "").Replace(",", "");
                            MapInfo MapInfo;
                            // A start map that MapDataProvider cannot find drops the line without
                            // a warning, leaving the class's default character info unset. This
                            // needs map data to be loaded before InitializeDefaultCharacterData runs.
                            if (!MapDataProvider.GetMapInfoByIndex(MapIndex, out MapInfo)) continue;
                            // A later "character" line for the same class overwrites the earlier
                            // one; the constructor reads fields 3 to 9 of the split line.
                            ClassInfo.DefaultCharacterInfo = new DefaultCharacterInfo(MapInfo, split);
                            break;
                        case "item":
                            ushort ItemID = Convert.ToUInt16(split[2].Replace(",", "").Trim());
                            // An item already listed for the class is skipped, so the first line
                            // for an item ID decides its default entry. Item IDs unknown to
                            // ItemDataProvider are dropped without a warning.
                            if (ClassInfo.DefaultCharacterItems.Find(i => i.ItemInfo.ID.Equals(ItemID)) != null) continue;
                            ItemInfo ItemInfo;
                            if (!ItemDataProvider.GetItemInfoByID(ItemID, out ItemInfo)) continue;
                            ClassInfo.DefaultCharacterItems.Add(new DefaultCharacterItem(ItemInfo, split));
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Cuts at the first ';' only when it is not the first character. A line starting with ';'
        /// keeps its text, but its first field then starts with ';' and fails the type filter, so
        /// it is still ignored.
        /// </summary>
        private static void TrimLine(ref string Line) {
            int p = Line.IndexOf(';');
            if (p > 0) {
                Line = Line.Substring(0, p);
            }
            Line = Line.Trim();
        }

        /// <summary>
        /// Each lookup returns false and a default out value for an unknown ID rather than
        /// throwing.
        /// </summary>
        public static bool GetClassInfoByID(byte ID, out ClassInfo ClassInfo) {
            return ClassInfosByID.TryGetValue(ID, out ClassInfo);
        }
        public static bool GetFaceInfoByID(byte ID, out FaceInfo FaceInfo) {
            return FaceInfosByID.TryGetValue(ID, out FaceInfo);
        }
        public static bool GetHairInfoByID(byte ID, out HairInfo HairInfo) {
            return HairInfosByID.TryGetValue(ID, out HairInfo);
        }
        public static bool GetHairColorInfoByID(byte ID, out HairColorInfo HairColorInfo) {
            return HairColorInfosByID.TryGetValue(ID, out HairColorInfo);
        }

        /// <summary>
        /// Returns the experience needed to reach CurrentLevel + 1, or 0 when that level is at or
        /// past LevelLimit or has no table entry. For example, with LevelLimit 100, level 98 yields
        /// the entry for 99, while level 99 yields 0. The byte addition wraps 255 to 0.
        /// </summary>
        public static ulong GetEXPForNextLevel(byte CurrentLevel) {
            byte NextLevel = (byte)(CurrentLevel + 1);
            ulong Value;
            if (NextLevel >= ChrCommon.LevelLimit || !EXPTable.TryGetValue(NextLevel, out Value))
                Value = 0;
            return Value;
        }
    }
    /// <summary>
    /// Built from key/argument rows of the common table. Keys are matched case-insensitively,
    /// unknown keys are ignored, and missing keys leave their property at its default of zero. When
    /// a key repeats, the last row wins.
    /// </summary>
    public sealed class ChrCommonInfo {
        public ushort RunSpeed {
            get; private set;
        }
        public ushort WalkSpeed {
            get; private set;
        }
        public TimeSpan AttackSpeed {
            get; private set;
        }
        public byte ShoutLevel {
            get; private set;
        }
        public TimeSpan ShoutDelay {
            get; private set;
        }
        public byte LevelLimit {
            get; private set;
        }
        public ChrCommonInfo(DataTable Table) {
            Load(Table);
        }
        private void Load(DataTable table) {
            using (AdvDataTableReader reader = new AdvDataTableReader(table, true)) {
                while (reader.Read()) {
                    string argument = reader.GetString("argument").Trim().ToLower();
                    switch (reader.GetString("key").Trim().ToLower()) {
                        case "runspeed": RunSpeed = ushort.Parse(argument); break;
                        case "walkspeed": WalkSpeed = ushort.Parse(argument); break;
                        // The table holds attack speed in milliseconds and shout delay in seconds;
                        // both are converted to TimeSpan here, so callers never see the raw units.
                        case "attackspeed": AttackSpeed = TimeSpan.FromMilliseconds(ushort.Parse(argument)); break;
                        case "shoutlevel": ShoutLevel = byte.Parse(argument); break;
                        case "shoutdelay": ShoutDelay = TimeSpan.FromSeconds(uint.Parse(argument)); break;
                        case "levellimit": LevelLimit = byte.Parse(argument); break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Identity fields come from the SHN row. Params and DefaultCharacterItems start empty and are
    /// filled later by LoadClassParams and LoadDefaultCharacterData.
    /// </summary>
    public sealed class ClassInfo {
        public byte ID {
            get; private set;
        }
        public string Prefix {
            get; private set;
        }
        public string EnglishName {
            get; private set;
        }
        public string LocalName {
            get; private set;
        }
        public ConcurrentDictionary<byte, ClassParam> Params {
            get; private set;
        }
        /// <summary>
        /// Publicly settable because the default-data loader assigns it after construction; it
        /// stays null for a class without a valid "character" line.
        /// </summary>
        public DefaultCharacterInfo DefaultCharacterInfo {
            get; set;
        }
        public SecureCollection<DefaultCharacterItem> DefaultCharacterItems {
            get; private set;
        }
        public ClassInfo(SHNReader reader) {
            ID = reader.GetByte("ClassID");
            Prefix = reader.GetString("acPrefix");
            EnglishName = reader.GetString("acEngName");
            LocalName = reader.GetString("acLocalName");
            Params = new ConcurrentDictionary<byte, ClassParam>();
            DefaultCharacterItems = new SecureCollection<DefaultCharacterItem>();
        }
    }
    /// <summary>
    /// Column names in the param table differ from the property names: Constitution fills End,
    /// MentalPower fills Spr, SoulHP/SoulSP fill the stone amounts, and MAXSoulHP/MAXSoulSP fill
    /// the stone caps.
    /// </summary>
    public sealed class ClassParam {
        public byte Level {
            get; private set;
        }
        public uint Str {
            get; private set;
        }
        public uint End {
            get; private set;
        }
        public uint Dex {
            get; private set;
        }
        public uint Int {
            get; private set;
        }
        public uint Spr {
            get; private set;
        }
        public uint StoneHP {
            get; private set;
        }
        public uint StoneSP {
            get; private set;
        }
        public ushort MaxHPStones {
            get; private set;
        }
        public ushort MaxSPStones {
            get; private set;
        }
        public uint PriceHPStone {
            get; private set;
        }
        public uint PriceSPStone {
            get; private set;
        }
        public uint MaxHP {
            get; private set;
        }
        public uint MaxSP {
            get; private set;
        }

        public ClassParam(AdvDataTableReader reader) {
            Level = reader.GetByte("Level");
            Str = reader.GetUInt32("Strength");
            End = reader.GetUInt32("Constitution");
            Dex = reader.GetUInt32("Dexterity");
            Int = reader.GetUInt32("Intelligence");
            Spr = reader.GetUInt32("MentalPower");
            StoneHP = reader.GetUInt32("SoulHP");
            StoneSP = reader.GetUInt32("SoulSP");
            MaxHPStones = reader.GetUInt16("MAXSoulHP");
            MaxSPStones = reader.GetUInt16("MAXSoulSP");
            PriceHPStone = reader.GetUInt32("PriceHPStone");
            PriceSPStone = reader.GetUInt32("PriceSPStone");
            MaxHP = reader.GetUInt32("MaxHP");
            MaxSP = reader.GetUInt32("MaxSP");
        }
    }
    /// <summary>
    /// Built from one tab-split "character" line of the default data file, using positional fields
    /// 3 to 9 after the type, class and map fields.
    /// </summary>
    public class DefaultCharacterInfo {
        public MapInfo StartMap {
            get; private set;
        }
        public Position StartPosition {
            get; private set;
        }
        public uint HP {
            get; private set;
        }
        public uint SP {
            get; private set;
        }
        public ushort HPStones {
            get; private set;
        }
        public ushort SPStones {
            get; private set;
        }
        public ulong Money {
            get; private set;
        }
        public DefaultCharacterInfo(MapInfo StartMap, string[] split) {
            this.StartMap = StartMap;
            // Fields 3 and 4 are the X and Y start coordinates; the third coordinate is always 0.
            StartPosition = new Position(Convert.ToUInt32(split[3].Replace(",", "").Trim()), Convert.ToUInt32(split[4].Replace(",", "").Trim()), 0);
            HP = Convert.ToUInt32(split[5].Replace(",", "").Trim());
            SP = Convert.ToUInt32(split[6].Replace(",", "").Trim());
            HPStones = Convert.ToUInt16(split[7].Replace(",", "").Trim());
            SPStones = Convert.ToUInt16(split[8].Replace(",", "").Trim());
            // Money is stored as ulong but parsed with Convert.ToUInt32, so the file value must
            // fit in 32 bits or conversion throws.
            Money = Convert.ToUInt32(split[9].Replace(",", "").Trim());
        }
    }
}
