/*
 * Encrypts strings into byte arrays and decrypts them back with RijndaelManaged, using a fixed key
 * and initialization vector taken from the UTF-8 bytes of two constants. The salted overloads
 * build a different key per salt by placing the MD5 digest of the salt ahead of a prefix of the
 * master key, so data encrypted with a salt must be decrypted with the same salt. Every encrypt
 * and decrypt call creates a fresh transform from the shared RijndaelManaged instance. Two helpers
 * also convert byte arrays to and from a string of three-digit decimal groups.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using DebuggerShared.Misc;

namespace SafeDebuggerShared.Helpers.License
{
    internal class AESEncryption
    {
        /// <summary>
        /// Its UTF-8 bytes are the key itself, so the byte count of this constant sets the key
        /// size, which Rijndael requires to be 16, 24 or 32 bytes.
        /// </summary>
        private const string _masterKey = "MASTER-KEY-PLACEHOLDER-32-CHARS!";
        private readonly byte[] _masterKeyBytes;

        /// <summary>
        /// Its UTF-8 bytes form the IV, which has to match the default 16-byte block size.
        /// </summary>
        private const string _vector = "IV-PLACEHOLDER16";
        private readonly byte[] _vectorBytes;

        private readonly RijndaelManaged _rijndaelManaged;

        private readonly UTF8Encoding _utfEncoder = new UTF8Encoding();

        /// <summary>
        /// Initializes the <see cref="AESEncryption"/> class.
        /// </summary>
        public AESEncryption()
        {
            _rijndaelManaged = new RijndaelManaged();
            _masterKeyBytes = _utfEncoder.GetBytes(_masterKey);
            _vectorBytes = _utfEncoder.GetBytes(_vector);
        }

        /// <summary>
        /// Encrypts the specified input string using the master key.
        /// </summary>
        /// <param name="input">The value to encrypt.</param>
        /// <returns></returns>
        public byte[] Encrypt(string input)
        {
            Guard.Assert(!String.IsNullOrEmpty(input), "Encrypted string must not be empty");
            return EncryptWithKey(input, _masterKeyBytes);
        }

        /// <summary>
        /// Encrypts the specified input string using the specified key.
        /// </summary>
        /// <param name="input">The value to encrypt.</param>
        /// <param name="salt">The salt value used to encrypt the specified input.</param>
        /// <returns></returns>
        public byte[] EncryptWithKey(string input, string salt)
        {
            Guard.Assert(!String.IsNullOrEmpty(input), "Encrypted string must not be empty");
            Guard.Assert(!String.IsNullOrEmpty(salt), "Salt string must not be empty");

            byte[] keyBytes = ConvertSaltToKey(salt);
            return EncryptWithKey(input, keyBytes);
        }

        /// <summary>
        /// Converts the salt to a valid key.
        /// </summary>
        /// <param name="salt">The salt to convert.</param>
        /// <returns></returns>
        private byte[] ConvertSaltToKey(string salt)
        {
            var md5 = MD5.Create();
            // MD5 always yields 16 bytes, which fill the start of the key, and the rest comes from
            // the start of the master key. With a 32-byte master key the result is the 16 digest
            // bytes followed by the first 16 master-key bytes, keeping the master key's length.
            var saltBytes = md5.ComputeHash(_utfEncoder.GetBytes(salt));
            var combinedKeyBytes = new byte[_masterKeyBytes.Length];

            if (_masterKeyBytes.Length > saltBytes.Length)
            {
                Buffer.BlockCopy(saltBytes, 0, combinedKeyBytes, 0, saltBytes.Length);
                Buffer.BlockCopy(_masterKeyBytes, 0, combinedKeyBytes, saltBytes.Length,
                                 _masterKeyBytes.Length - saltBytes.Length);
            }
            return combinedKeyBytes;
        }

        /// <summary>
        /// Encrypts the specified input string using the specified key.
        /// </summary>
        /// <param name="input">The value to encrypt.</param>
        /// <param name="key">The key used to encrypt the specified input.</param>
        /// <returns></returns>
        private byte[] EncryptWithKey(string input, byte[] key)
        {
            var encryptor = GetEncryptor(key);
            return Encrypt(input, encryptor);
        }

        /// <summary>
        /// Retrieves an encryptor of the specified type.
        /// </summary>
        /// <param name="key">The key used to create the encryptor.</param>
        /// <returns></returns>
        private ICryptoTransform GetEncryptor(byte[] key)
        {
            return _rijndaelManaged.CreateEncryptor(key, _vectorBytes);
        }

        private byte[] Encrypt(string TextValue, ICryptoTransform encryptorTransform)
        {
            var bytes = _utfEncoder.GetBytes(TextValue);

            var ms = new MemoryStream();
            var cs = new CryptoStream(ms, encryptorTransform, CryptoStreamMode.Write);
            cs.Write(bytes, 0, bytes.Length);
            // FlushFinalBlock writes the last padded block; reading before it would return the
            // ciphertext without that block.
            cs.FlushFinalBlock();
            // Rewinds so the whole ciphertext, written from position zero, can be copied out.
            ms.Position = 0;

            var encrypted = new byte[ms.Length];

            ms.Read(encrypted, 0, encrypted.Length);
            cs.Close();
            ms.Close();

            return encrypted;
        }

        #region Decrypt

        public string Decrypt(byte[] encryptedData)
        {
            return DecryptWithKey(encryptedData, _masterKeyBytes);
        }

        public string Decrypt(byte[] encryptedData, string salt)
        {
            Guard.Assert(encryptedData != null, "Encrypted data must not be empty");
            Guard.Assert(!String.IsNullOrEmpty(salt), "Salt string must not be empty");

            byte[] keyBytes = ConvertSaltToKey(salt);
            return DecryptWithKey(encryptedData, keyBytes);
        }

        private string DecryptWithKey(byte[] encryptedData, byte[] key)
        {
            var decryptor = GetDecryptor(key);
            return Decrypt(encryptedData, decryptor);
        }

        private string Decrypt(byte[] EncryptedValue, ICryptoTransform decryptorTransform)
        {
            #region Write the encrypted value to the decryption stream
            var encryptedStream = new MemoryStream();
            var decryptStream = new CryptoStream(encryptedStream, decryptorTransform, CryptoStreamMode.Write);
            decryptStream.Write(EncryptedValue, 0, EncryptedValue.Length);
            // Decryption also writes through the stream. Flushing the final block strips the
            // padding, and it can throw a CryptographicException when the padding does not check
            // out, for example with a wrong key or salt.
            decryptStream.FlushFinalBlock();
            #endregion

            #region Read the decrypted value from the stream.
            // After the flush the memory stream holds the plaintext bytes, which are read back
            // from the start and decoded as UTF-8.
            encryptedStream.Position = 0;
            var decryptedBytes = new byte[encryptedStream.Length];
            encryptedStream.Read(decryptedBytes, 0, decryptedBytes.Length);
            encryptedStream.Close();
            #endregion

            return _utfEncoder.GetString(decryptedBytes);
        }

        private ICryptoTransform GetDecryptor(byte[] key)
        {
            return _rijndaelManaged.CreateDecryptor(key, _vectorBytes);
        }

        #endregion

        public byte[] SpecialStringToByteArray(String str)
        {
            if (str.Length == 0)
                throw (new Exception("Invalid string value in StrToByteArray"));

            byte val;
            // Each byte takes three decimal digits, so "007255" yields the bytes 7 and 255. The
            // input length is expected to be a multiple of three, and a group above 255 makes
            // byte.Parse throw.
            var byteArr = new byte[str.Length / 3];
            var i = 0;
            var j = 0;
            do
            {
                val = byte.Parse(str.Substring(i, 3));
                byteArr[j++] = val;
                i += 3;
            }
            while (i < str.Length);
            return byteArr;
        }

        public String ByteArrToSpecialString(byte[] byteArr)
        {
            byte val;
            var tempStr = "";
            // Each byte is zero-padded to three digits: 7 becomes "007", 42 becomes "042" and 200
            // stays "200". An empty array yields an empty string, which SpecialStringToByteArray
            // rejects.
            for (var i = 0; i <= byteArr.GetUpperBound(0); i++)
            {
                val = byteArr[i];
                if (val < (byte)10)
                    tempStr += "00" + val.ToString();
                else if (val < (byte)100)
                    tempStr += "0" + val.ToString();
                else
                    tempStr += val.ToString();
            }
            return tempStr;
        }
    }
}
