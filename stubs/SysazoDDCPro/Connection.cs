/*
 * Stand-in for the SMB connection to a file server's share, which logs on to the share with
 * Windows networking. This one only checks that the share's folder can be reached.
 */
using System.IO;

namespace SysazoDDCPro
{
    public class Connection
    {
        /// <summary>
        /// Sets ErrorCode to 0 when \\ServerIP\SharePath exists, else to 53 (network path not found).
        /// </summary>
        public void CheckOrCreateConnection(string Domain, string UserName, string Password, string ServerIP, ref string ErrorMessage, string SharePath, ref int ErrorCode, ref ErrorDetail ObjErrorDetail)
        {
            ErrorCode = Directory.Exists(@"\\" + ServerIP + @"\" + SharePath) ? 0 : 53;
            if (ErrorCode != 0)
            {
                ErrorMessage = "The network path was not found.";
                ObjErrorDetail.bIsSuccess = false;
                ObjErrorDetail.strErrorMessage = ErrorMessage;
            }
        }
    }
}
