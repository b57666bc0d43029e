/*
 * Encrypts text under a pass phrase: PBKDF2 with a random salt and 1000 iterations derives the
 * key, Rijndael in CBC mode with PKCS7 padding encrypts the UTF-8 bytes under a random IV, and
 * salt, IV and ciphertext are joined and returned as Base64.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace Briteto.ContentLibrary
{
    public static class StringCipher
    {
        /// <summary>
        /// Serves as both key size and block size in bits; divided by ByteSize it gives the 32-byte
        /// key length.
        /// </summary>
        private const int Keysize = 256;
        private const int ByteSize = 8;
        private const int DerivationIterations = 1000;

        /// <summary>
        /// Encrypts the string.
        /// </summary>
        /// <returns>The encrypted string.</returns>
        /// <param name="plainText">Text to be encrypted.</param>
        /// <param name="passPhrase">Pass phrase. The same pass phrase must be used to decrypt.</param>
        internal static string Encrypt(string plainText, string passPhrase)
        {
            // Salt and IV are new random values on each call, so encrypting the same text twice
            // gives different output.
            var saltStringBytes = Generate256BitsOfRandomEntropy();
            var ivStringBytes = Generate256BitsOfRandomEntropy();
            var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
            {
                var keyBytes = password.GetBytes(Keysize / ByteSize);
                using (var symmetricKey = new RijndaelManaged())
                {
                    // A 256-bit block needs a 32-byte IV, which the entropy helper supplies, and
                    // PKCS7 pads to a multiple of 32 bytes: 5 input bytes become 32, and 32 input
                    // bytes become 64.
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                                // Writes the final padded block; without it the last block would
                                // be missing when the memory stream is read just below.
                                cryptoStream.FlushFinalBlock();
                                // Output layout is salt (32 bytes), then IV (32 bytes), then
                                // ciphertext; a 5-byte input gives 96 bytes, encoded as 128 Base64
                                // characters.
                                var cipherTextBytes = saltStringBytes;
                                cipherTextBytes = cipherTextBytes.Concat(ivStringBytes).ToArray();
                                cipherTextBytes = cipherTextBytes.Concat(memoryStream.ToArray()).ToArray();
                                memoryStream.Close();
                                cryptoStream.Close();
                                return Convert.ToBase64String(cipherTextBytes);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Generates a 256-bit randomly-generated string.
        /// </summary>
        /// <returns>The string of random bytes.</returns>
        private static byte[] Generate256BitsOfRandomEntropy()
        {
            var randomBytes = new byte[32]; // 32 Bytes will give us 256 bits.
            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                // Fill the array with cryptographically secure random bytes.
                rngCsp.GetBytes(randomBytes);
            }
            return randomBytes;
        }

    }
}
