/*
 * Encrypts and decrypts strings with AES from BouncyCastle, using a key held in a static field.
 * Plaintext is handled as UTF-8 and ciphertext as Base64, and null input gives null output.
 */
using System;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Paddings;

namespace Nortetec.Helper
{
    public class EncryptionHelper
    {
        // ATTRIBUTES
        static String _key = "YOUR_16_BYTE_KEY";
        private static readonly Encoding _encoding = Encoding.UTF8;
        [ThreadStatic]
        private static PaddedBufferedBlockCipher _cipher;

        // METHODS
        public static string Encrypt(string plain)
        {
            if (plain != null)
            {
                // Encrypt returns the Base64 form of the padded cipher bytes, so Decrypt must be
                // given exactly that string form.
                return Convert.ToBase64String(BouncyCastleCrypto(true, _encoding.GetBytes(plain)));
            }
            return null;
        }

        public static string Decrypt(string cipher)
        {
            if (cipher != null)
            {
                byte[] cipherBytes = BouncyCastleCrypto(false, Convert.FromBase64String(cipher));
                return _encoding.GetString(cipherBytes, 0, cipherBytes.Length);
            }
            return null;
        }

        /*
         * Called from encryption and decryption methods
         */
        private static byte[] BouncyCastleCrypto(bool forEncrypt, byte[] input)
        {
            // Builds and initializes a new padded cipher on each call, in encrypt or decrypt mode
            // depending on forEncrypt. The key's UTF-8 bytes must be 16, 24 or 32 long for AES.
            // DoFinal processes the whole input and adds or strips the padding.
            _cipher = new PaddedBufferedBlockCipher(new AesLightEngine());
            byte[] keyBytes = _encoding.GetBytes(_key);
            _cipher.Init(forEncrypt, new KeyParameter(keyBytes));
            return _cipher.DoFinal(input);
        }

    }
}
