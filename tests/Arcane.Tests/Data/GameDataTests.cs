/*
 * Checks the engine's game data: the shipped tables are counted and sampled, and the SHN reader
 * and map provider are given broken input written to a per-test temporary directory. Counts of
 * private static dictionaries on the providers are read by reflection. The map test points
 * DataManager's WorldDirectory at the temp directory, reinitializes the maps, and calls
 * DataManager.Initialize again in a finally block.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using Arcane.Engine.Cryptography;
using Arcane.Engine.Data;
using Arcane.Engine.Data.Characters;
using Arcane.Engine.Data.Items;
using Arcane.Engine.Data.Maps;
using Arcane.Engine.IO;
using Xunit;

namespace Arcane.Tests.Data
{
    [Collection("Engine")]
    public class GameDataTests : IDisposable
    {
        private static readonly string Shipped = TestEngine.Root + "GameData/";
        /// <summary>
        /// Each test instance gets its own randomly named temp directory, and Dispose deletes it
        /// with its contents.
        /// </summary>
        private readonly string Temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName + "/";

        public GameDataTests(EngineFixture Fixture)
        {
            // The engine fixture must have started, since the provider data the tests read comes
            // from its startup.
            Assert.NotNull(Fixture.Engine);
        }

        public void Dispose()
        {
            Directory.Delete(Temp, true);
        }

        private static int Count(Type Provider, string Field)
        {
            // Looks up a non-public static field by name and casts it to ICollection. Renaming the
            // field or changing it to a type that is not a collection breaks this only at run
            // time.
            return ((ICollection)Provider.GetField(Field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Count;
        }

        [Fact]
        public void ShippedDataIsLoaded()
        {
            // Expected sizes of the shipped tables, in the same order as the values: maps, fields,
            // items, upgrades, classes, faces, hairs and hair colors. They must change whenever
            // the shipped files do.
            Assert.Equal(new[] { 3, 3, 4, 1, 2, 2, 2, 2 }, new[] { MapDataProvider.MapInfos.Count, MapDataProvider.FieldInfos.Count,
                Count(typeof(ItemDataProvider), "ItemInfosByID"), Count(typeof(ItemDataProvider), "UpgradeInfosByID"),
                Count(typeof(CharacterDataProvider), "ClassInfosByID"), Count(typeof(CharacterDataProvider), "FaceInfosByID"),
                Count(typeof(CharacterDataProvider), "HairInfosByID"), Count(typeof(CharacterDataProvider), "HairColorInfosByID") });

            Assert.True(MapDataProvider.GetMapInfoByIndex("Keep", out var Keep) && Keep.IsKingdomMap);
            Assert.True(MapDataProvider.GetMapInfoByID(3, out var ByID) && ByID.Index == "Keep");

            Assert.True(CharacterDataProvider.GetClassInfoByID(1, out var Fighter));
            Assert.Equal(14u, Fighter.Params[1].Str);
            Assert.Equal(100u, Fighter.Params[1].MaxHP);
            Assert.Equal("Town", Fighter.DefaultCharacterInfo.StartMap.Index);
            Assert.Equal(5000u, Fighter.DefaultCharacterInfo.StartPosition.X);
            Assert.Equal(1000ul, Fighter.DefaultCharacterInfo.Money);
            Assert.Equal(1, Fighter.DefaultCharacterItems[0].ItemInfo.ID);

            Assert.True(ItemDataProvider.GetItemInfoByID(1, out var Sword));
            Assert.Equal("ShortSword", Sword.Index);
            Assert.Equal(8, Sword.Stats.WeaponDamage.Max);
            Assert.Single(Sword.UpgradeInfos);
        }

        [Fact]
        public void MissingShnFileThrows()
        {
            // The temp directory starts empty, so any file name in it is missing.
            Assert.Throws<FileNotFoundException>(() => new SHNReader(Temp + "MapInfo.shn"));
        }

        [Fact]
        public void UnknownShnColumnTypeThrows()
        {
            // The first column's type code sits after the 36-byte file header, 16 bytes of table
            // header and the column's 0x30-byte name.
            byte[] File = System.IO.File.ReadAllBytes(Shipped + "FaceInfo.shn");
            // The 36-byte header is kept as it is; only the bytes after it are copied out.
            byte[] Payload = new byte[File.Length - 36];
            Array.Copy(File, 36, Payload, 0, Payload.Length);
            // The same Crypt call decodes here and, after the edit, encodes again, so the test
            // relies on it being its own inverse.
            SHNCrypto.Instance.Crypt(ref Payload, 0, Payload.Length);
            // Overwrites the first column's type code with a value the reader rejects with the
            // message asserted below.
            Payload[16 + 0x30] = 0x07;
            SHNCrypto.Instance.Crypt(ref Payload, 0, Payload.Length);
            Array.Copy(Payload, 0, File, 36, Payload.Length);
            System.IO.File.WriteAllBytes(Temp + "FaceInfo.shn", File);

            Assert.Equal("New column type found", Assert.Throws<Exception>(() => new SHNReader(Temp + "FaceInfo.shn")).Message);
        }

        [Fact]
        public void FieldWithUnknownMapIsSkippedWithAWarning()
        {
            // A random map index that matches no map info.
            string Map = "Map" + Guid.NewGuid().ToString("N");
            // Changes the Forest record of the shipped field list to point at the unknown map.
            System.IO.File.WriteAllText(Temp + "Field.txt", System.IO.File.ReadAllText(Shipped + "World/Field.txt").Replace("#record\tForest", "#record\t" + Map));
            try
            {
                // Sets WorldDirectory by reflection so the provider reads the edited Field.txt
                // from the temp directory.
                typeof(DataManager).GetProperty("WorldDirectory").SetValue(null, Temp);
                MapDataProvider.Initialize();

                // Of the three shipped fields only two remain, and serial 2 is the record that was
                // skipped.
                Assert.Equal(2, MapDataProvider.FieldInfos.Count);
                Assert.False(MapDataProvider.GetFieldInfoBySerial(2, out _));
                Assert.Contains(TestEngine.Log("Engine", "Warnings"), l => l.EndsWith("Map index: '" + Map + "'."));
            }
            finally
            {
                // Runs even when an assertion above fails, so DataManager is initialized again for
                // the rest of the collection.
                DataManager.Initialize();
            }
        }
    }
}
