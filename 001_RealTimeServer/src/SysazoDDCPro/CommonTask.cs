using System.IO;
using System.Security.Cryptography;

namespace SysazoDDCPro
{
    public class CommonTask
    {
        /// <summary>
        /// Decrypts AES (CBC, PKCS7) cipher bytes into text with the given key and IV.
        /// </summary>
        public string DecryptStringFromBytes_Aes(byte[] CipherText, byte[] Key, byte[] IV)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.IV = IV;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                using (StreamReader reader = new StreamReader(new CryptoStream(new MemoryStream(CipherText), decryptor, CryptoStreamMode.Read)))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
