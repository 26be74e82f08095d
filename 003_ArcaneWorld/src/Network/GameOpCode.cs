/*
 * Nested enums hold the type bytes for each header, kept in a Client set and a Server set; the
 * structs only group them. Each H number matches the header value in InternalOpType, and
 * ArcanePacket.GetOpCode combines the header and type into one opcode.
 */
namespace Arcane.World.Network
{
    /// <summary>
    /// Player opcodes by header; the values are the wire bytes.
    /// </summary>
    public static class GameOpCode
    {
        public struct Client
        {
            public enum H2 : byte
            {
            }

            public enum H3 : byte
            {
                /// <summary>
                /// Combined with header 3, this gives opcode 0x030F, which is 783.
                /// </summary>
                Login = 15
            }

            public enum H4 : byte
            {
            }

            public enum H5 : byte
            {
            }

            public enum H22 : byte
            {
            }

            public enum H28 : byte
            {
            }

            public enum H31 : byte
            {
            }
        }

        public struct Server
        {
            public enum H2 : byte
            {
            }

            public enum H3 : byte
            {
                CharacterList = 20
            }

            public enum H4 : byte
            {
            }

            public enum H5 : byte
            {
            }

            public enum H28 : byte
            {
            }

            public enum H31 : byte
            {
            }
        }
    }
}
