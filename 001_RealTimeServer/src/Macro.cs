/*
 * Holds constants only, so each value is fixed at compile time and copied into every place that
 * reads it. Nothing here keeps state or runs code.
 */
namespace RealTimeServer
{
    public static class Macro
    {


        /// <summary>
        /// Each flag sits in its own bit (1, 4 and 16), so the flags can be combined with bitwise
        /// OR and tested with AND.
        /// </summary>
        public const int CONNECT_UPDATE_PROFILE = 0x00000001;
        public const int CONNECT_TEMPORARY = 0x00000004;
        public const int CONNECT_PROMPT = 0x00000010;

        public const int CHUNKFILESIZEINKB = 105730000;
        public const int ONETIMEPROCESSFILESIZEINKB = 105730000;

        public const int LARGEFILESIZEINKB = 33554432; //32 MB

        public const string INCLUDE = "Include Selected";
        public const string EXCLUDE = "Exclude Selected";
        public const string ALL = "All";

        public const string STRING = "String";
        public const string CASESENSITIVESTRING = "Case Sensitive String";
        public const string REGULAREXP = "Regular Expression";

        /// <summary>
        /// In .NET custom format strings, MM is the two-digit month and HH is the 24-hour clock, so
        /// afternoon hours print as 13 to 23.
        /// </summary>
        public const string DATETIMEFORMATE = "MM/dd/yyyy HH:mm:ss";

        public const string ERRORTABLENAME = "tblErrorInfo";
        public const string REALTIMESENDATAINFOTABLE = "SysazoSensitiveDataInformation";

        public const int TOTALITEMTOMAINDB = 1000;
        public const int RECORDCOUNT = 100;

        public const string KEY = "<ENCRYPTION_KEY_PLACEHOLDER>";
        public const string IV = "<ENCRYPTION_IV_PLACEHOLDER>";

        public const string windows = "windows";
        public const string netapp = "netapp";
        public const string wincluster = "wincluster";
        public const string linux = "linux";
        public const string unix = "unix";


        public const string SEPARATOR = "<LEP_SEP>";
    }
}
