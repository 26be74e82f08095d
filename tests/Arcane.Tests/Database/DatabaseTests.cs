/*
 * Tests account creation, lookup and state updates through AccountManager, character creation,
 * saving and collection refresh through CharacterManager and GameClient, and stopping and
 * restarting a map. Many results are checked against direct SQL reads. MapManager and
 * CharacterManager are started once for the process, under a lock, by whichever test instance is
 * built first. Each test creates accounts and characters under its own names, so its checks do not
 * meet rows from other tests in the same run.
 */
using System;
using System.Data.SqlClient;
using Arcane.Engine.Data.Characters;
using Arcane.Engine.Data.Maps;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Game.Characters;
using Arcane.World.Game.Characters;
using Arcane.World.Game.Maps;
using Arcane.World.Network;
using Xunit;

namespace Arcane.Tests.Database
{
    /// <summary>
    /// The engine's account and character code against the SQL Server stand-in, and the world's maps they use.
    /// </summary>
    [Collection("Engine")]
    public class DatabaseTests
    {
        private static readonly object Gate = new object();
        private static CharacterManager Characters;

        public DatabaseTests(EngineFixture Fixture)
        {
            // xUnit builds a new instance for every test. The lock and the null check make the
            // game start run only once, whichever constructor runs first.
            lock (Gate)
            {
                if (Characters == null)
                {
                    MapManager.OnGameStart();
                    CharacterManager.OnGameStart();
                    Characters = CharacterManager.Instance;
                }
            }
        }

        /// <summary>
        /// Reads the row by ID directly from the Auth database, so assertions see what was stored
        /// rather than a cached object.
        /// </summary>
        private static iAccount FreshAccount(long ID)
        {
            using (var Con = DatabaseManager.GetConnection(DatabaseType.Auth))
            using (var Command = new SqlCommand("SELECT TOP 1 * FROM Accounts WHERE ID = @pID", Con))
            {
                Command.Parameters.AddWithValue("@pID", ID);
                using (var Reader = Command.ExecuteReader())
                {
                    Assert.True(Reader.Read());
                    return new Account(Reader);
                }
            }
        }

        /// <summary>
        /// Asserts the creation succeeded. A database that already holds the name would fail here
        /// with NameTaken.
        /// </summary>
        private static iAccount NewAccount(string Name)
        {
            iAccount Account;
            Assert.Equal(AccountCreateResponse.Success, AccountManager.CreateAccount(Name, Name + "@localhost", "secret", "127.0.0.1", out Account));
            return Account;
        }

        [Fact]
        public void CreatedAccountIsFoundByNameIDAndEMailAndItsNameIsThenTaken()
        {
            iAccount Created = NewAccount("alice"), Found;
            Assert.True(AccountManager.GetAccountByName("alice", out Found));
            // The name lookup returns the very object that creation handed out.
            Assert.Same(Created, Found);
            Assert.Equal("alice", FreshAccount(Created.ID).Name);
            Assert.True(AccountManager.GetAccountByEMail("alice@localhost", out Found));
            Assert.True(AccountManager.GetAccountByID(Created.ID, out Found));
            Assert.Equal(AccountCreateResponse.NameTaken, AccountManager.CreateAccount("alice", "other@localhost", "x", "127.0.0.1", out Found));
            // A failed creation leaves the out account null.
            Assert.Null(Found);
            // The e-mail must be unique too: a new name with a used e-mail is refused.
            Assert.Equal(AccountCreateResponse.EMailTaken, AccountManager.CreateAccount("alice2", "alice@localhost", "x", "127.0.0.1", out Found));
        }

        [Fact]
        public void UpdatedAccountStateIsSeenByAFreshLookup()
        {
            iAccount Account = NewAccount("bob");
            Account.IsOnline = true;
            Account.LastIP = "127.0.0.9";
            Account.LastLogin = new DateTime(2026, 1, 2, 3, 4, 5);
            // Writes the online flag, IP and login time. The fresh read below shows all three were
            // stored.
            AccountManager.UpdateAccountState(Account);
            iAccount Fresh = FreshAccount(Account.ID);
            Assert.True(Fresh.IsOnline);
            Assert.Equal("127.0.0.9", Fresh.LastIP);
            Assert.Equal(Account.LastLogin, Fresh.LastLogin);
        }

        /// <summary>
        /// Every character gets hair, hair color and face ID 1, with the caller's class. On failure
        /// the returned character is null and Error gives the reason.
        /// </summary>
        private static Character Create(iAccount Account, string Name, byte Slot, byte ClassID, out CharacterCreationError Error)
        {
            ClassInfo Class; HairInfo Hair; HairColorInfo Color; FaceInfo Face;
            Assert.True(CharacterDataProvider.GetClassInfoByID(ClassID, out Class));
            Assert.True(CharacterDataProvider.GetHairInfoByID(1, out Hair));
            Assert.True(CharacterDataProvider.GetHairColorInfoByID(1, out Color));
            Assert.True(CharacterDataProvider.GetFaceInfoByID(1, out Face));
            Character Character;
            Characters.CreateCharacter(Account, Name, Slot, Class, false, Hair, Color, Face, out Character, out Error);
            return Character;
        }

        [Fact]
        public void CreatedCharacterIsFoundAndItsNameIsThenInUse()
        {
            iAccount Account = NewAccount("carol");
            CharacterCreationError Error;
            Character Created = Create(Account, "Carol", 0, 2, out Error);
            Assert.NotNull(Created);
            Character Found;
            Assert.True(Characters.GetCharacterByID(Created.ID, out Found, true));
            Assert.Equal("Carol", Found.Name);
            Assert.Equal(2, Found.Class.ID);
            using (var Con = DatabaseManager.GetConnection(DatabaseType.Game))
            using (var Command = new SqlCommand("SELECT * FROM Characters WHERE ID = @pID", Con))
            {
                Command.Parameters.AddWithValue("@pID", Created.ID);
                using (var Reader = Command.ExecuteReader())
                {
                    Assert.True(Reader.Read());
                    // The stored SPStones must equal the class default, which shows creation
                    // writes the class defaults into the row.
                    Assert.Equal(Found.Class.DefaultCharacterInfo.SPStones, Convert.ToUInt16(Reader["SPStones"]));
                }
            }
            Assert.True(Characters.GetCharacterByName("Carol", out Found));
            Assert.Equal(Created.ID, Found.ID);
            // Another slot does not help: the same name is refused with NameInUse, and no
            // character is returned.
            Assert.Null(Create(Account, "Carol", 1, 1, out Error));
            Assert.Equal(CharacterCreationError.NameInUse, Error);
        }

        [Fact]
        public void SavedCharacterChangesWhatARefreshReads()
        {
            CharacterCreationError Error;
            Character Character = Create(NewAccount("dave"), "Dave", 0, 1, out Error);
            Assert.True(Characters.GetCharacterByID(Character.ID, out Character, true));
            HairInfo Hair;
            CharacterDataProvider.GetHairInfoByID(0, out Hair);
            Character.Hair = Hair;
            Character.IsMale = true;
            // Save must write the changed hair and sex, since the next lookup by ID must read hair
            // 0 and male.
            Assert.True(Character.Save());
            Character Fresh;
            Assert.True(Characters.GetCharacterByID(Character.ID, out Fresh, true));
            Assert.Equal(0, Fresh.Hair.ID);
            Assert.True(Fresh.IsMale);
        }

        [Fact]
        public void CollectionRefreshLoadsExactlyTheCharactersOfItsAccount()
        {
            CharacterCreationError Error;
            iAccount Other = NewAccount("erin");
            Create(Other, "Erin", 0, 1, out Error);
            iAccount Tester;
            Assert.True(AccountManager.GetAccountByName("tester", out Tester));
            // The client's account is set to tester, so Refresh loads that account's characters.
            // Erin's character, made just above, must not appear, and tester must own exactly two.
            var Client = new GameClient(new GameSession()) { Account = Tester };
            Assert.True(Client.Characters.Refresh());
            Assert.Equal(2, Client.Characters.Count);
            Assert.All(new[] { Client.Characters[0], Client.Characters[1] }, c => Assert.Equal(Tester.ID, c.Account.ID));
        }

        [Fact]
        public void CollectionRefreshedAgainHoldsACharacterUnderItsNewSlotOnly()
        {
            CharacterCreationError Error;
            iAccount Account = NewAccount("frank");
            Character Frank = Create(Account, "Frank", 0, 1, out Error);
            var Client = new GameClient(new GameSession()) { Account = Account };
            Assert.True(Client.Characters.Refresh());
            // The slot changes only on the object and is not saved. The second Refresh must then
            // list the character under slot 2, not under slot 0, and still count one character.
            Frank.Slot = 2;
            Assert.True(Client.Characters.Refresh());
            Character Found;
            Assert.True(Client.Characters.GetCharacterBySlot(2, out Found));
            Assert.False(Client.Characters.GetCharacterBySlot(0, out Found));
            Assert.Equal(1, Client.Characters.Count);
        }

        [Fact]
        public void StoppedMapLeavesItsTablesAndStartsAgain()
        {
            FieldInfo Field = null;
            // Walks FieldInfos from the start until it finds a field whose map is not a kingdom
            // map. If there is none, the index runs out of range and throws.
            for (int i = 0; Field == null || Field.MapInfo.IsKingdomMap; i++)
                Field = MapDataProvider.FieldInfos[i];
            Map Started, Found;
            Assert.True(MapManager.GetNormalMapByID(Field.MapInfo.ID, out Started));
            Assert.True(MapManager.StopMap(Started, false));
            // Once stopped, the map can no longer be found by its index.
            Assert.False(MapManager.GetNormalMapByIndex(Field.MapInfo.Index, out Found));
            Assert.True(MapManager.StartMap(Field, out Found, false));
            Assert.True(MapManager.GetNormalMapByID(Field.MapInfo.ID, out Started));
            // The restarted map is the one now registered under its ID.
            Assert.Same(Found, Started);
        }
    }
}
