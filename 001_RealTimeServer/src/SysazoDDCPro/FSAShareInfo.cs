namespace SysazoDDCPro
{
    /// <summary>
    /// One watched share: how to reach it and the last event record read from it.
    /// </summary>
    public class FSAShareInfo
    {
        public string DomainNameWithUserName { get; set; }
        public string Password { get; set; }
        public string LogicalPath { get; set; }
        public string SharePath { get; set; }
        public string ServerIP { get; set; }
        public string ServerName { get; set; }
        public int RecordID { get; set; }
    }
}
