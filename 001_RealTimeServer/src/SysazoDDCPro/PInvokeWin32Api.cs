using System.IO;

namespace SysazoDDCPro
{
    /// <summary>
    /// Reads and writes a named stream of a file, opened as path + ":" + name: an NTFS alternate
    /// data stream on Windows, a file beside it elsewhere.
    /// </summary>
    public class PInvokeWin32Api
    {
        public void WriteAlternateStream(string FilePath, string StreamName, string Value)
        {
            using (StreamWriter writer = new StreamWriter(new FileStream(FilePath + ":" + StreamName, FileMode.Create, FileAccess.Write)))
            {
                writer.Write(Value);
            }
        }

        /// <summary>
        /// Returns the stream's text, or an empty string when the file has no such stream.
        /// </summary>
        public static string ReadAlternateStream(string FilePath, string StreamName)
        {
            if (!File.Exists(FilePath + ":" + StreamName))
            {
                return "";
            }

            using (StreamReader reader = new StreamReader(new FileStream(FilePath + ":" + StreamName, FileMode.Open, FileAccess.Read)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
