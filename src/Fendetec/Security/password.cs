/*
 * Provides two separate kinds of cryptography: reversible AES encryption of short text under a key
 * from configuration, and one-way salted PBKDF2 password hashing. createpassword and
 * decodepassword share getkey and an IV-then-cipher-text layout. hashpassword and checkpassword
 * share derive and a four-part stored format that carries its own iteration count and salt.
 */
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Fendetec.Security
{
    /// <summary>
    /// Encrypts the data of e-mailed links (AES, keyed by appSettings "passwordkey") and hashes user
    /// passwords (PBKDF2 with a salt of their own).
    /// </summary>
    public class password
    {
        #region variables
        /// <summary>
        /// Applies only to new hashes; checkpassword uses the count written in the stored string,
        /// so changing this leaves existing hashes checkable.
        /// </summary>
        private const int int_iterations = 10000;
        #endregion variables

        #region link data
        /// <summary>
        /// Encrypts str_data into base64 text (a fresh IV leads the cipher text).
        /// </summary>
        public void createpassword(string str_data, ref string str_encrypted)
        {
            using (Aes obj_aes = Aes.Create())
            {
                obj_aes.Key = getkey();
                // A random IV per call makes two encryptions of the same text differ;
                // decodepassword reads it back from the leading bytes.
                obj_aes.GenerateIV();
                using (MemoryStream obj_stream = new MemoryStream())
                {
                    obj_stream.Write(obj_aes.IV, 0, obj_aes.IV.Length);
                    using (CryptoStream obj_crypto = new CryptoStream(obj_stream, obj_aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] byte_data = Encoding.UTF8.GetBytes(str_data);
                        obj_crypto.Write(byte_data, 0, byte_data.Length);
                    }
                    // ToArray runs after the CryptoStream's using block has closed it, which
                    // writes the final padded block; reading earlier would lose it.
                    str_encrypted = Convert.ToBase64String(obj_stream.ToArray());
                }
            }
        }

        /// <summary>
        /// Decrypts what createpassword made; str_data becomes "" when str_encrypted is not such text.
        /// </summary>
        public void decodepassword(string str_encrypted, ref string str_data)
        {
            str_data = "";
            try
            {
                byte[] byte_all = Convert.FromBase64String(str_encrypted);
                using (Aes obj_aes = Aes.Create())
                {
                    obj_aes.Key = getkey();
                    // AES has a 128-bit block, so the IV is 16 bytes; input shorter than that
                    // makes Array.Copy throw and ends in the catch.
                    byte[] byte_iv = new byte[obj_aes.BlockSize / 8];
                    Array.Copy(byte_all, byte_iv, byte_iv.Length);
                    obj_aes.IV = byte_iv;
                    using (ICryptoTransform obj_decryptor = obj_aes.CreateDecryptor())
                    {
                        byte[] byte_data = obj_decryptor.TransformFinalBlock(byte_all, byte_iv.Length, byte_all.Length - byte_iv.Length);
                        str_data = Encoding.UTF8.GetString(byte_data);
                    }
                }
            }
            catch (Exception)
            {
                // Bad base64, a different key or broken padding all end here, so callers cannot
                // tell these failures apart.
                str_data = "";
            }
        }

        private static byte[] getkey()
        {
            using (SHA256 obj_sha = SHA256.Create())
            {
                // SHA-256 turns configured text of any length into exactly 32 bytes, an AES-256
                // key.
                return obj_sha.ComputeHash(Encoding.UTF8.GetBytes(ConfigurationManager.AppSettings["passwordkey"] ?? ""));
            }
        }
        #endregion link data

        #region password hash
        /// <summary>
        /// The stored form of a password: pbkdf2$iterations$salt$hash (base64).
        /// </summary>
        public string hashpassword(string str_password)
        {
            byte[] byte_salt = new byte[16];
            using (RandomNumberGenerator obj_random = RandomNumberGenerator.Create())
            {
                obj_random.GetBytes(byte_salt);
            }
            // Example: the 16-byte salt gives 24 base64 characters and the 32-byte hash 44, so the
            // result is pbkdf2$10000$, the salt, $, then the hash.
            return "pbkdf2$" + int_iterations + "$" + Convert.ToBase64String(byte_salt) + "$" + Convert.ToBase64String(derive(str_password, byte_salt, int_iterations));
        }

        /// <summary>
        /// True when str_password is the password whose stored form is str_stored.
        /// </summary>
        public bool checkpassword(string str_stored, string str_password)
        {
            string[] str_parts = (str_stored ?? "").Split('$');
            int int_count = 0;
            // Input that does not split into exactly four parts, is not tagged pbkdf2, or has a
            // non-numeric count is rejected before any hashing.
            if (str_parts.Length != 4 || str_parts[0] != "pbkdf2" || !int.TryParse(str_parts[1], out int_count))
            {
                return false;
            }
            // Convert.FromBase64String throws FormatException on a malformed salt or hash part
            // instead of returning false.
            byte[] byte_expected = Convert.FromBase64String(str_parts[3]);
            byte[] byte_actual = derive(str_password ?? "", Convert.FromBase64String(str_parts[2]), int_count);
            // Seeding with the length difference keeps hashes of unequal length from matching, and
            // the loop checks every byte without stopping early, so timing does not show where
            // they first differ.
            int int_diff = byte_expected.Length ^ byte_actual.Length;
            for (int i = 0; i < byte_expected.Length && i < byte_actual.Length; i++)
            {
                int_diff |= byte_expected[i] ^ byte_actual[i];
            }
            return int_diff == 0;
        }

        private static byte[] derive(string str_password, byte[] byte_salt, int int_count)
        {
            using (Rfc2898DeriveBytes obj_derive = new Rfc2898DeriveBytes(str_password, byte_salt, int_count))
            {
                // This Rfc2898DeriveBytes constructor uses HMAC-SHA1; 32 bytes is the hash length
                // that is stored and compared.
                return obj_derive.GetBytes(32);
            }
        }
        #endregion password hash
    }
}
