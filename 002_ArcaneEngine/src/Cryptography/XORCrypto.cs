using System;
using System.Text;

namespace Arcane.Engine.Cryptography
{
    /// <summary>
    /// Rolling XOR over a fixed key table: each byte is XORed with the table byte at Position, which
    /// then moves on and wraps at the table's end.
    /// </summary>
    public sealed class XORCrypto : iCryptography
    {
        /// <summary>
        /// Placeholder table: the client's table is not part of the project.
        /// </summary>
        private static readonly byte[] Table = Encoding.ASCII.GetBytes("PLACEHOLDER_XOR_TABLE");

        private static readonly Random Random = new Random();

        public ushort Position { get; set; }

        public bool UseEncryption { get; set; }
        public bool UseDecryption { get; set; }

        public XORCrypto()
        {
            lock (Random)
                this.Position = (ushort)Random.Next(Table.Length);
        }

        public void Encrypt(ref byte[] Data, int Offset, int Length)
        {
            for (int i = Offset; i < Offset + Length; i++)
            {
                Data[i] ^= Table[this.Position];
                this.Position = (ushort)((this.Position + 1) % Table.Length);
            }
        }

        public void Decrypt(ref byte[] Data, int Offset, int Length)
        {
            this.Encrypt(ref Data, Offset, Length);
        }
    }
}
