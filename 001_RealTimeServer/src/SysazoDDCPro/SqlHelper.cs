using System.IO;
using System.Reflection;

namespace SysazoDDCPro
{
    public static class SqlHelper
    {
        /// <summary>
        /// Writes classification results to a new file in the DDCModule\cache folder beside this
        /// assembly, where they wait to be loaded into the database, and returns that file's path.
        /// </summary>
        public static string CommitToFile(string Content)
        {
            string CacheFolderPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "DDCModule", "cache");
            Directory.CreateDirectory(CacheFolderPath);

            string FilePath = Path.Combine(CacheFolderPath, Path.GetRandomFileName().Replace(".", "") + ".ddc");
            File.WriteAllText(FilePath, Content);
            return FilePath;
        }
    }
}
