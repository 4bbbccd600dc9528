using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Belviro.Data
{
    /// <summary>
    /// Symmetric encryption of the text the game stores or ships (save data, game data). Text is
    /// encrypted with AES (CBC, PKCS7) under a 256 bit key made from the given key bytes with
    /// SHA-256, so a key of any length can be used. Every encryption takes a new random IV, which
    /// is written in front of the cypher text; the whole is returned as Base64.
    /// Text written with encryption switched off is stored as it is. Such text is never Base64
    /// (the game's data is JSON), so Decrypt hands back any text that is not Base64 unchanged.
    /// </summary>
    public class DataCypher
    {
        private const int BlockSizeInBytes = 16;

        private readonly bool m_isCryptEnabled;
        private readonly byte[] m_key;
        private string m_lastError = string.Empty;

        public DataCypher(bool isCryptEnabled, byte[] key)
        {
            m_isCryptEnabled = isCryptEnabled;
            using (SHA256 sha256 = SHA256.Create())
            {
                m_key = sha256.ComputeHash(key ?? new byte[0]);
            }
        }

        /// <summary>
        /// Why the last Encrypt or Decrypt failed; empty if it did not.
        /// </summary>
        public string LastError
        {
            get { return m_lastError; }
        }

        public string Encrypt(string data)
        {
            return Encrypt(data, m_isCryptEnabled);
        }

        /// <summary>
        /// Returns null if the text cannot be encrypted; LastError then says why.
        /// </summary>
        public string Encrypt(string data, bool isCryptEnabled)
        {
            m_lastError = string.Empty;
            if (!isCryptEnabled || data == null)
            {
                return data;
            }

            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = m_key;
                    aes.GenerateIV();
                    using (MemoryStream output = new MemoryStream())
                    {
                        output.Write(aes.IV, 0, aes.IV.Length);
                        using (CryptoStream cryptoStream = new CryptoStream(output, aes.CreateEncryptor(), CryptoStreamMode.Write))
                        {
                            byte[] plainBytes = Encoding.UTF8.GetBytes(data);
                            cryptoStream.Write(plainBytes, 0, plainBytes.Length);
                        }
                        return Convert.ToBase64String(output.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                m_lastError = "Encrypt failed: " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns null if the text is cypher text that does not decrypt with this key; LastError
        /// then says why.
        /// </summary>
        public string Decrypt(string data)
        {
            m_lastError = string.Empty;
            if (!m_isCryptEnabled || string.IsNullOrEmpty(data))
            {
                return data;
            }

            byte[] cypherBytes;
            try
            {
                cypherBytes = Convert.FromBase64String(data);
            }
            catch (FormatException)
            {
                // Not cypher text: it was stored with encryption switched off.
                return data;
            }

            if (cypherBytes.Length < 2 * BlockSizeInBytes || (cypherBytes.Length % BlockSizeInBytes) != 0)
            {
                m_lastError = "Decrypt failed: " + cypherBytes.Length + " bytes is not an IV and whole blocks";
                return null;
            }

            try
            {
                using (Aes aes = Aes.Create())
                {
                    aes.Key = m_key;
                    byte[] iv = new byte[BlockSizeInBytes];
                    Array.Copy(cypherBytes, iv, BlockSizeInBytes);
                    aes.IV = iv;
                    using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    {
                        byte[] plainBytes = decryptor.TransformFinalBlock(cypherBytes, BlockSizeInBytes, cypherBytes.Length - BlockSizeInBytes);
                        return Encoding.UTF8.GetString(plainBytes);
                    }
                }
            }
            catch (CryptographicException ex)
            {
                m_lastError = "Decrypt failed: " + ex.Message;
                return null;
            }
        }

        /// <summary>
        /// A second key of a fixed 16 bytes, made from the given key (the first half of its
        /// SHA-256), so it can also serve where an AES block sized value is wanted.
        /// </summary>
        public static byte[] GetSafeKey(byte[] key)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hash = sha256.ComputeHash(key ?? new byte[0]);
                byte[] safeKey = new byte[BlockSizeInBytes];
                Array.Copy(hash, safeKey, BlockSizeInBytes);
                return safeKey;
            }
        }

        /// <summary>
        /// Key strings are Base64; an unset key gives an empty key.
        /// </summary>
        public static byte[] DecodeKey(string encodedKey)
        {
            if (string.IsNullOrEmpty(encodedKey))
            {
                return new byte[0];
            }
            return Convert.FromBase64String(encodedKey);
        }
    }
}
