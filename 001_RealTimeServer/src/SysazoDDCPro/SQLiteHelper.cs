using System;
using System.Data.SQLite;
using System.IO;
using RealTimeServer;

namespace SysazoDDCPro
{
    /// <summary>
    /// Keeps a profile's error records in a local SQLite database while the central database
    /// cannot be reached. Inserts run inside a transaction that the caller commits.
    /// </summary>
    public class SQLiteHelper
    {
        private SQLiteConnection m_Connection = null;
        private SQLiteTransaction m_Transaction = null;

        /// <summary>
        /// Opens, creating it when missing, FolderPath\DataBaseName.sqlite with its error table.
        /// </summary>
        public void CreateDataBase(string FolderPath, string DataBaseName, ref ErrorDetail ObjErrorDetail)
        {
            try
            {
                CloseConnection();

                string DataBasePath = Path.Combine(FolderPath, DataBaseName + ".sqlite").Replace('\\', Path.DirectorySeparatorChar);
                m_Connection = new SQLiteConnection("Data Source=" + DataBasePath);
                m_Connection.Open();

                using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE IF NOT EXISTS " + Macro.ERRORTABLENAME + " (Id INTEGER, ClassifierType TEXT, AgentServer TEXT, FilePath TEXT, ErrorMessage TEXT, ErrorTime TEXT, Criticality TEXT, FileServer TEXT, ProfileId INTEGER, Reserve0 INTEGER, Reserve1 INTEGER, Reserve2 TEXT, Reserve3 TEXT)", m_Connection))
                {
                    cmd.ExecuteNonQuery();
                }

                ObjErrorDetail.bIsSuccess = true;
            }
            catch (Exception Ex)
            {
                ObjErrorDetail.bIsSuccess = false;
                ObjErrorDetail.strErrorMessage = Ex.Message;
            }
        }

        public void BeginTransaction()
        {
            if (m_Connection != null && m_Transaction == null)
            {
                m_Transaction = m_Connection.BeginTransaction();
            }
        }

        public void CommitTransaction()
        {
            if (m_Transaction != null)
            {
                m_Transaction.Commit();
                m_Transaction = null;
            }
        }

        /// <summary>
        /// Inserts one row; InsertValues is the comma-separated list of the row's SQL values.
        /// </summary>
        public void InsertIntoDb(string TableName, string InsertValues)
        {
            using (SQLiteCommand cmd = new SQLiteCommand("INSERT INTO " + TableName + " VALUES (" + InsertValues + ")", m_Connection))
            {
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Reads Count rows from row Start on.
        /// </summary>
        public SQLiteDataReader GetDataFromSQLite(string TableName, int Start, int Count, string Mode)
        {
            SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM " + TableName + " LIMIT @Count OFFSET @Start", m_Connection);
            cmd.Parameters.AddWithValue("@Count", Count);
            cmd.Parameters.AddWithValue("@Start", Start);
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Deletes the first RowCount rows, the ones that GetDataFromSQLite read from row 0.
        /// </summary>
        public void DeleteDataFromSQLite(string TableName, int RowCount)
        {
            using (SQLiteCommand cmd = new SQLiteCommand("DELETE FROM " + TableName + " WHERE rowid IN (SELECT rowid FROM " + TableName + " LIMIT @RowCount)", m_Connection))
            {
                cmd.Parameters.AddWithValue("@RowCount", RowCount);
                cmd.ExecuteNonQuery();
            }
        }

        public void CloseConnection()
        {
            CommitTransaction();
            if (m_Connection != null)
            {
                m_Connection.Close();
                m_Connection = null;
            }
        }
    }
}
