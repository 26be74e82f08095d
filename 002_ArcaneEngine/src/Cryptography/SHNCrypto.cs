namespace Arcane.Engine.Cryptography
{

    /// <summary>
    /// SHN암호화를 제공하는 클래스입니다.
    /// </summary>
    public sealed class SHNCrypto : iCryptography
    {
        /// <summary>
        /// Created on first access to Instance.
        /// </summary>
        private static SHNCrypto _Instance;

        /// <summary>
        /// <see cref="SHNCrypto"/>의 유일한 인스턴스를 반환합니다.
        /// </summary>
        public static SHNCrypto Instance
        {
            get
            {
                return _Instance ?? (_Instance = new SHNCrypto());
            }
        }

        bool iCryptography.UseDecryption { get; set; }

        bool iCryptography.UseEncryption { get; set; }

        /// <summary>
        /// Decrypt and Encrypt share Crypt because XOR with the same mask stream restores the
        /// bytes.
        /// </summary>
        void iCryptography.Decrypt(ref byte[] Data, int Offset, int Length)
        {
            Crypt(ref Data, Offset, Length);
        }

        void iCryptography.Encrypt(ref byte[] Data, int Offset, int Length)
        {
            Crypt(ref Data, Offset, Length);
        }

        /// <summary>
        /// 제공된 배열을 암호화(또는 복호화)합니다.
        /// </summary>
        /// <param name="Data">암호화(또는 복호화)된 데이터를 byte 배열로 가져옵니다.</param>
        /// <param name="Offset">암호화(또는 복호화)할 배열의 시작 인덱스입니다.</param>
        /// <param name="Length">암호화(또는 복호화)할 배열의 길이 입니다.</param>
        public void Crypt(ref byte[] Data, int Offset, int Length)
        {
            unchecked
            {
                // The mask stream is seeded from the low byte of Length, so both sides must pass
                // the same Length. For example, 300 gives a seed of 44.
                byte v = (byte)Length;

                // The loop runs from the last byte back, and each mask depends on the previous
                // one. Reversing the order changes the output.
                for (int j = Length - 1; j >= 0; j--)
                {
                    // Offset + Length must stay within Data.
                    Data[j + Offset] ^= v;

                    byte p = (byte)j;

                    p &= 0x0F;
                    p += 85; //!0x55
                    p ^= (byte)((byte)j * 11);
                    p ^= v;
                    p ^= 0xAA;
                    v = p;
                } 
            }
        }
    }
}
