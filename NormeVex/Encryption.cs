using System;
using System.IO;
using System.Security.Cryptography;

namespace NormeVex
{
    /// <summary>
    /// AES encryption with a fixed key and vector.
    /// </summary>
    public class Encryption
    {
        private readonly byte[] _key;
        private readonly byte[] _vector;

        public Encryption(byte[] key, byte[] vector)
        {
            _key = key;
            _vector = vector;
        }

        /// <summary>
        /// Aes.Create defaults to CBC with PKCS7 padding, so the output rounds up to whole 16-byte
        /// blocks: 10 bytes give 16, and 16 give 32.
        /// </summary>
        public byte[] Encrypt(byte[] data)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(_key, _vector))
                return Transform(encryptor, data);
        }

        /// <summary>
        /// Gives null when the data doesn't decrypt and catchErrors is set; else the error is thrown.
        /// </summary>
        public byte[] Decrypt(byte[] data, bool catchErrors)
        {
            try
            {
                using (var aes = Aes.Create())
                using (var decryptor = aes.CreateDecryptor(_key, _vector))
                    return Transform(decryptor, data);
            }
            catch (Exception)
            {
                if (!catchErrors)
                    throw;
                return null;
            }
        }

        /// <summary>
        /// The CryptoStream must be disposed before ToArray, since disposing writes the final
        /// padded block.
        /// </summary>
        private static byte[] Transform(ICryptoTransform transform, byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var stream = new CryptoStream(output, transform, CryptoStreamMode.Write))
                    stream.Write(data, 0, data.Length);
                return output.ToArray();
            }
        }
    }
}
