/*
 * Sends each player their character list once they have logged in. A single instance is created at
 * the data-load start step and hooks LoginManager's login event. On login, the client's characters
 * are reloaded from the database under the manager's lock, then written into one CharacterList
 * packet. New characters are built as world-server Character objects.
 */
using System;
using Arcane.Engine.Data.Characters;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Game.Characters;
using Arcane.Engine.Network.Clients;
using Arcane.World.Game.Authentication;
using Arcane.World.Network;

namespace Arcane.World.Game.Characters
{
    public sealed class CharacterManager : CharacterManagerBase<Character, GameClient, GameSession>
    {
        public static CharacterManager Instance { get; private set; }

        [GameStart(GameStartStep.DataLoad)]
        public static void OnGameStart()
        {
            // Instance is set before the handler is attached, because the handler reads Instance.
            Instance = new CharacterManager();
            LoginManager.OnClientLogin += On_GameClient_Login;
        }

        private CharacterManager()
        {
        }

        private static void On_GameClient_Login(object sender, ClientEventArgs<GameClient> args)
        {
            // The lock keeps concurrent logins from using the manager's one SQL connection at the
            // same time; sending happens after it is released.
            lock (Instance.ThreadLocker)
                args.Client.Characters.Refresh(Instance.SQLCon);

            SendCharacterList(args.Client);
        }

        private static void SendCharacterList(GameClient Client)
        {
            using (GamePacket Packet = new GamePacket(GameOpCode.Server.H3.CharacterList))
            {
                Packet.WriteUInt16(Client.ObjectID);
                // Layout: the client's object ID, a count byte, then one fixed-layout record per
                // character.
                Packet.WriteByte((byte)Client.Characters.Count);

                for (int i = 0; i < Client.Characters.Count; i++)
                {
                    Character Character = Client.Characters[i];
                    Packet.WriteByte(Character.Slot);
                    Packet.WriteInt32(Character.ID);
                    // Name in a field of length 20 and, below, the current map's index in a field
                    // of length 32.
                    Packet.WriteString(Character.Name, 20);
                    Packet.WriteByte(Character.Level);
                    Packet.WriteByte(Character.Class.ID);
                    Packet.WriteBool(Character.IsMale);
                    Packet.WriteByte(Character.Hair.ID);
                    Packet.WriteByte(Character.HairColor.ID);
                    Packet.WriteByte(Character.Face.ID);
                    Packet.WriteString(Character.Map.FieldInfo.MapInfo.Index, 32);
                }
                
                Client.Send(Packet);
            }
        }

        /// <summary>
        /// HP and SP are accepted but not passed on; creation always reports success.
        /// </summary>
        protected override bool CreateCharacterObject(int ID, iAccount Account, string Name, byte Slot, ClassInfo Class, bool IsMale, HairInfo Hair, HairColorInfo HairColor, FaceInfo Face, uint HP, uint SP, out Character Character)
        {
            Character = new Character(ID, Account, Name, Slot, Class, IsMale, Hair, HairColor, Face);
            return true;
        }
    }
}
