using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace HandPunchServiceManager.Protector
{
    /// <summary>
    /// AES encryption of text with a fixed key, so values stored by the manager (application id,
    /// last load, download request) can be read back by the manager and by the HandPunch service.
    /// The result is Base64 text.
    /// </summary>
    public class Crypto
    {
        private const string _PASSPHRASE = "HandPunchServiceManager.Protector";
        private static readonly byte[] _Salt = Encoding.ASCII.GetBytes("HandPunch.Salt.2008");

        private readonly byte[] _Key;
        private readonly byte[] _IV;

        public Crypto()
        {
            using (var derive = new Rfc2898DeriveBytes(_PASSPHRASE, _Salt))
            {
                _Key = derive.GetBytes(32);
                _IV = derive.GetBytes(16);
            }
        }

        /// <summary>
        /// A null text (no access token yet) is encrypted as empty text.
        /// </summary>
        public string EncryptString(string text)
        {
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(_Key, _IV))
            {
                byte[] plain = Encoding.UTF8.GetBytes(text ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// Throws FormatException or CryptographicException when the text was not made by EncryptString.
        /// </summary>
        public string DecryptString(string encryptedText)
        {
            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(_Key, _IV))
            {
                byte[] cipher = Convert.FromBase64String(encryptedText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
