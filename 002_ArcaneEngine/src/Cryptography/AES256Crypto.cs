namespace Arcane.Engine.Cryptography
{
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// RijndaelManaged 암호화 서비스를 제공하는 클래스입니다.
    /// AES256비트 암호화를 제공합니다.
    /// </summary>
    public sealed class AES256Crypto : iCryptography, IDisposable
    {

        /// <summary>
        /// <see cref="AES256Crypto"/>에서 사용하는 기본 IV를 정의합니다.
        /// </summary>
        public static readonly byte[] IV_256Bit   = Convert.FromBase64String("UExBQ0VIT0xERVJfS0VZMQ==");

        /// <summary>
        /// <see cref="AES256Crypto"/>에서 사용하는 기본 키 값을 정의합니다.
        /// </summary>
        public static readonly byte[] Key_256Bit   = Convert.FromBase64String("UExBQ0VIT0xERVJfS0VZMQ==");

        /// <summary>
        /// IV byte배열의 길이를 정의합니다.
        /// </summary>
        public const int IVLength = 16;

        /// <summary>
        /// Key byte배열의 길이를 정의합니다.
        /// </summary>
        public const int KeyLength = 16;

        private const string AES_256Bit_As_Base64 = "UExBQ0VIT0xERVJfS0VZMQ==";

        private RijndaelManaged Rijndael;

        /// <summary>
        /// 암호화하기 위한 IV byte를 설정하거나 불러옵니다.
        /// </summary>
        public byte[] IV { get; private set; }

        /// <summary>
        /// 암호화 하기 위한 Key byte를 설정하거나 불러옵니다.
        /// </summary>
        public byte[] Key { get; private set; }

        bool iCryptography.UseDecryption { get; set; }

        bool iCryptography.UseEncryption { get; set; }

        /// <summary>
        /// <see cref="AES256Crypto"/>의 새 인스턴스를 초기화합니다.
        /// </summary>
        public AES256Crypto() : this(IV_256Bit, Key_256Bit) { }

        /// <summary>
        /// 지정된 IV 및 Key를 사용하여 <see cref="AES256Crypto"/>의 새 인스턴스를 초기화합니다.
        /// </summary>
        /// <param name="IV">암호화하기 위한 IV를 설정합니다.</param>
        /// <param name="Key">암호화하기 위한 Key 값을 설정합니다.</param>
        public AES256Crypto(byte[] IV, byte[] Key)
        {
            // These properties hold the caller's array references as passed.
            this.IV = IV;
            this.Key = Key;

            // Created once per instance, so the Key and IV stay fixed for its lifetime. CBC with
            // PKCS7 always pads to a 16-byte block: 20 plaintext bytes give 32, and 16 give 32
            // too.
            Rijndael = new RijndaelManaged
            {
                KeySize      = 256,
                BlockSize    = 128,
                Mode         = CipherMode.CBC,
                Padding      = PaddingMode.PKCS7,
                IV           = IV,
                Key          = Key,
            };
        }

        /// <summary>
        /// [개체 소멸화 서비스 처리]
        /// 현재 인스턴스의 모든 리소스를 정리합니다.
        /// </summary>
        public void Dispose()
        {
            // After this, Rijndael is null, so Encrypt and Decrypt must not be called again. The
            // null check lets Dispose run more than once.
            IV = null;
            Key = null;

            if (Rijndael != null)
                Rijndael.Dispose();

            Rijndael = null;
        }

        /// <summary>
        /// 지정된 매개변수로 byte배열을 암호화합니다.
        /// </summary>
        /// <param name="Data">암호화된 데이터를 byte배열로 가져옵니다.</param>
        /// <param name="Offset">암호화할 배열의 시작 인덱스입니다.</param>
        /// <param name="Length">암호화할 byte배열의 길이입니다.</param>
        public void Encrypt(ref byte[] Data, int Offset, int Length)
        {
            // A new encryptor is made per call. Data is replaced by a new array holding only the
            // transformed range, starting at index 0. The caller's original array is left as it
            // was.
            using (var encryptor = Rijndael.CreateEncryptor())
            {
                Data = encryptor.TransformFinalBlock(Data, Offset, Length);
            }
        }

        /// <summary>
        /// 지정된 매개변수로 byte배열을 복호화합니다.
        /// </summary>
        /// <param name="Data">복호화된 데이터를 byte배열로 가져옵니다.</param>
        /// <param name="Offset">복호화할 배열의 시작 인덱스입니다.</param>
        /// <param name="Length">복호화할 byte배열의 길이입니다.</param>
        public void Decrypt(ref byte[] Data, int Offset, int Length)
        {
            using (var decryptor = Rijndael.CreateDecryptor())
            {
                // Length must be a whole number of 16-byte blocks. A wrong key or damaged data
                // fails the padding check and throws.
                Data = decryptor.TransformFinalBlock(Data, Offset, Length);
            }
        }
    }
}
