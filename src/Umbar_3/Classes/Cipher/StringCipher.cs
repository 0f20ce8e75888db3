/*
 * Encrypt derives two keys from the phrase and a fresh random salt, encrypts the UTF-8 text under
 * a new IV and appends an HMAC over salt, IV and cipher text. Decrypt splits the same layout,
 * derives the keys again from the stored salt, checks the HMAC first and only then decrypts. Both
 * methods catch every exception and return null.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Umbar_3.Classes.Cipher
{
    /// <summary>
    /// AES encryption of a string with a key derived from a pass phrase. The result is Base64 of
    /// salt, IV, cipher text and an HMAC over them, so a wrong phrase or a text that is no cipher
    /// is recognised and gives null.
    /// </summary>
    public static class StringCipher
    {
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int MacSize = 32;
        /// <summary>
        /// Decrypt derives its keys with these same values, so changing the rounds or any size
        /// makes earlier outputs undecryptable.
        /// </summary>
        private const int Iterations = 10000;

        public static string Encrypt(string plain, string passPhrase)
        {
            // An empty plain text is allowed: it pads to one 16-byte block, giving 16 + 16 + 16 +
            // 32 = 80 bytes, which Decrypt turns back into an empty string.
            if (plain == null || string.IsNullOrEmpty(passPhrase))
                return null;
            try
            {
                byte[] salt = RandomBytes(SaltSize);
                DeriveKeys(passPhrase, salt, out byte[] key, out byte[] macKey);
                using (var aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.GenerateIV();
                    byte[] cipher;
                    using (var encryptor = aes.CreateEncryptor())
                    {
                        byte[] data = Encoding.UTF8.GetBytes(plain);
                        cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    }
                    // The layout is salt (16) | IV (16) | cipher text | MAC (32), and Decrypt
                    // reads the parts back by these fixed offsets.
                    byte[] body = salt.Concat(aes.IV).Concat(cipher).ToArray();
                    using (var hmac = new HMACSHA256(macKey))
                    {
                        return Convert.ToBase64String(body.Concat(hmac.ComputeHash(body)).ToArray());
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        public static string Decrypt(string cipher, string passPhrase)
        {
            if (string.IsNullOrEmpty(cipher) || string.IsNullOrEmpty(passPhrase))
                return null;
            try
            {
                byte[] all = Convert.FromBase64String(cipher.Trim());
                // The smallest valid output is 80 bytes, because the cipher text holds at least
                // one padded block. Shorter input is rejected before the costly key derivation.
                if (all.Length < SaltSize + IvSize + MacSize + 16)
                    return null;
                byte[] body = all.Take(all.Length - MacSize).ToArray();
                byte[] mac = all.Skip(all.Length - MacSize).ToArray();
                byte[] salt = body.Take(SaltSize).ToArray();
                DeriveKeys(passPhrase, salt, out byte[] key, out byte[] macKey);
                using (var hmac = new HMACSHA256(macKey))
                {
                    // A wrong phrase yields a different MAC key, so the check fails here and
                    // returns null instead of reaching decryption with the wrong key.
                    if (!hmac.ComputeHash(body).SequenceEqual(mac))
                        return null;
                }
                using (var aes = Aes.Create())
                {
                    aes.Key = key;
                    aes.IV = body.Skip(SaltSize).Take(IvSize).ToArray();
                    using (var decryptor = aes.CreateDecryptor())
                    {
                        byte[] data = body.Skip(SaltSize + IvSize).ToArray();
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                    }
                }
            }
            catch
            {
                return null;
            }
        }

        private static void DeriveKeys(string passPhrase, byte[] salt, out byte[] key, out byte[] macKey)
        {
            using (var kdf = new Rfc2898DeriveBytes(passPhrase, salt, Iterations, HashAlgorithmName.SHA256))
            {
                // Two consecutive 32-byte reads from one derivation give different parts of its
                // output. The first is the AES-256 key and the second is the HMAC key.
                key = kdf.GetBytes(32);
                macKey = kdf.GetBytes(32);
            }
        }

        private static byte[] RandomBytes(int count)
        {
            byte[] bytes = new byte[count];
            using (var rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(bytes);
            }
            return bytes;
        }
    }
}
