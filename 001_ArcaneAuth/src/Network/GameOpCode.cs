/*
 * Defines byte-sized opcodes. Client.H3 values tag game client requests matched by
 * GamePacketHandler, and Server.H3 values tag replies built by GamePacket. Both classes pair each
 * opcode with the fixed value 3.
 */
using System;
using Arcane.Engine;
using Arcane.Engine.Network;

namespace Arcane.Auth.Network
{
    public static class GameOpCode
    {
        public struct Client
        {
            /// <summary>
            /// Values are cast to byte in the packet constructors, so any new entry must stay
            /// within 0–255.
            /// </summary>
            public enum H3 : byte
            {
                Version = 1,
                FileHash = 4,
                WorldReRequest = 27,
                Login = 32,
                WorldSelect = 11
            }
        }

        public struct Server
        {
            public enum H3 : byte
            {
                VersionIncorrect = 2,
                VersionAllowed = 3,
                FilecheckAllow = 5,
                Error = 9,
                WorldlistResend = 28,
                WorldlistNew = 10,
                WorldServerIP = 12
            }
        }
    }
}
