/*
 * A classification profile as stored in profile XML: the shares to watch, the file mask and the
 * templates whose patterns are searched for.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace XMLManager
{
    [XmlRoot("profile")]
    public class Profile
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string AgentHost { get; set; }
        public string Checksum { get; set; }
        public string ProfileChecksum { get; set; }
        public string ClassifyNow { get; set; }
        public string DistributedClassifier { get; set; }
        public string LastScanStartTime { get; set; }
        public string LastScanEndTime { get; set; }
        public string LastScanStatus { get; set; }
        public string LastScanError { get; set; }

        /// <summary>
        /// 1 counts every match of a pattern; any other value counts a pattern once per file.
        /// </summary>
        public int ShowRegexCount { get; set; }

        public Dataset Dataset { get; set; }
        public FileMask FileMask { get; set; }
        public Templates Templates { get; set; }
    }

    public class Dataset
    {
        /// <summary>
        /// File server kind, such as "windows", "netapp" or "linux".
        /// </summary>
        public string Component { get; set; }
        public string Username { get; set; }

        /// <summary>
        /// Encrypted with SysazoEncryption.
        /// </summary>
        public string Password { get; set; }
        public List<Sharefolder> Sharefolders { get; set; }
    }

    public class Sharefolder
    {
        public string Server { get; set; }
        public string FolderPath { get; set; }
    }

    public class FileMask
    {
        /// <summary>
        /// In KB; 0 means no limit.
        /// </summary>
        public long FileSizeLimit { get; set; }

        /// <summary>
        /// "Include Selected", "Exclude Selected" or "All".
        /// </summary>
        public string Mode { get; set; }
        public Masks Masks { get; set; }
    }

    public class Masks
    {
        public List<string> FileTypes { get; set; }
    }
}
