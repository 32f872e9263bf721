using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CalmeTec
{
    /// <summary>
    /// Licence keys are Base64 text of IV (16 bytes), AES-256-CBC cipher text and an HMAC-SHA256
    /// of both, with the AES and HMAC keys derived from the calling program's assembly Guid.
    /// </summary>
    public static class Encryption
    {
        private const int IVLength = 16;
        private const int MacLength = 32;

        /// <summary>
        /// Turns a licence key into the licence text; throws when the key is not such a cipher
        /// text for this Guid.
        /// </summary>
        public static string Decrypt(string Key, string CoverBaseGuid)
        {
            byte[] data = Convert.FromBase64String(Key);
            if (data.Length < IVLength + MacLength + 16)
                throw new CryptographicException("The key is too short");

            byte[] salt = Encoding.UTF8.GetBytes(CoverBaseGuid);
            byte[] aesKey, macKey;
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(CoverBaseGuid, salt, 1000))
            {
                aesKey = derive.GetBytes(32);
                macKey = derive.GetBytes(32);
            }

            int bodyLength = data.Length - MacLength;
            using (HMACSHA256 hmac = new HMACSHA256(macKey))
            {
                byte[] mac = hmac.ComputeHash(data, 0, bodyLength);
                if (!mac.SequenceEqual(data.Skip(bodyLength)))
                    throw new CryptographicException("The key does not belong to this Guid");
            }

            using (Aes aes = Aes.Create())
            {
                aes.Key = aesKey;
                aes.IV = data.Take(IVLength).ToArray();
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    byte[] plain = decryptor.TransformFinalBlock(data, IVLength, bodyLength - IVLength);
                    return Encoding.UTF8.GetString(plain);
                }
            }
        }
    }
}
