namespace DataAccessLayer
{
    /// <summary>
    /// Where and how to reach a SQL Server database.
    /// </summary>
    public class DatabaseInfo
    {
        public string ServerName { get; set; }
        public bool WindowsAuthentication { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string DatabaseName { get; set; }
    }
}
