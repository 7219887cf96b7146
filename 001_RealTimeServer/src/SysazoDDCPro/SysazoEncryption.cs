using System;
using System.Text;
using RealTimeServer;

namespace SysazoDDCPro
{
    public static class SysazoEncryption
    {
        /// <summary>
        /// Decrypts a Base64 string encrypted with the product key and IV of Macro.
        /// </summary>
        public static string DecryptString(string CipherText)
        {
            return new CommonTask().DecryptStringFromBytes_Aes(Convert.FromBase64String(CipherText), Encoding.UTF8.GetBytes(Macro.KEY), Encoding.UTF8.GetBytes(Macro.IV));
        }
    }
}
