/*
 * Packet cipher over Data from Offset for Length bytes, with a separate switch for each direction.
 */
using System;

namespace Arcane.Engine.Cryptography
{
    public interface iCryptography
    {
        bool UseEncryption { get; set; }
        bool UseDecryption { get; set; }

        void Encrypt(ref byte[] Data, Int32 Offset, Int32 Length);
        void Decrypt(ref byte[] Data, Int32 Offset, Int32 Length);
    }
}
