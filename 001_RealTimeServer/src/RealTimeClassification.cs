/*
 * Polls an SQL Server event log for create, modify, move and rename events on configured shares,
 * maps logged local paths to UNC paths, and scans each changed file against decrypted regex and
 * string patterns. StartRealTimeServer prepares connections, a per-profile SQLite store, pattern
 * lists and share records, then loops until StopRealTimeClassification clears m_bIsThreadRunning.
 * GetSensitive scans files in parallel through the format parsers, ReadData and ClassifyinChunks,
 * whose count arrays are ordered regex, case-insensitive string, case-sensitive string, and writes
 * tags to NTFS alternate streams. Failures flow to the central database or SQLite; match rows go
 * to the FSA database or .rtc cache files.
 */
#pragma warning disable 618
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;
using System.Data.SQLite;
using DataAccessLayer;
using EPocalipse.IFilter;
using XMLManager;
using SysazoDDCPro;
using System.Security.Principal;

namespace RealTimeServer
{
    /// <summary>
    /// Instance fields are shared by the polling loop in StartRealTimeServer, the parallel workers
    /// of GetSensitive and the SQLiteToMainDB thread, and the Locker_ objects below guard the
    /// pieces the workers touch together. Per-run state such as profile name, record stamp file and
    /// share list lives in fields that StartRealTimeServer sets.
    /// </summary>
    public class RealTimeClassification
    {
        #region PrivateVariables

        /// <summary>
        /// Cache from share name to the local folder path reported by WMI, filled and read only by
        /// TranslateUncToLogicalPath. It is static, so every instance in the process shares it, and
        /// it is keyed by the share name token alone, so the server part of a path plays no role in
        /// a lookup.
        /// </summary>
        private static Dictionary<string, string> UNCToLogicalPath = new Dictionary<string, string>();

        private object Locker_TextReader = new object();
        /// <summary>
        /// Guards m_ScannedFilesCount and the iTempCount flush counter, which InsertFailedData and
        /// checkNewOrModified update from parallel scan workers.
        /// </summary>
        private object Locker_ScannedFilesCount = new object();
        /// <summary>
        /// Guards the running dScannedFileInGB total that each worker adds its file size to.
        /// </summary>
        private object Locker_FileSizeCount = new object();
        /// <summary>
        /// Guards the FailedFiles retry list, the InsertRowInDataTable calls made from workers, and
        /// the snapshot-and-clear of m_FailedDataTable in InsertFailedData. Monitor locks are
        /// re-entrant, so InsertFailedData can take this lock again while its caller already holds
        /// it.
        /// </summary>
        private object Locker_FailedFilesCount = new object();
        /// <summary>
        /// Guards writing m_TempFailedDataTable to SQLite or the central database, so two workers
        /// never write the same snapshot at once.
        /// </summary>
        private object Locker_FailedDataTable = new object();
        /// <summary>
        /// Serialises IFilter text extraction and the whole tagging block of GetSensitive (stream
        /// writes, cache batching, match rows), so those steps run for one file at a time even
        /// though up to 20 workers scan in parallel.
        /// </summary>
        private object Locker_Tags = new object();
        private object Locker_ReadToEnd = new object();

        /// <summary>
        /// Connection to the central database holding tblErrorInfo and tblProfileInfo;
        /// MakeSQLConnectionCentralDB replaces this object with a freshly opened one on every
        /// reconnect.
        /// </summary>
        private SqlConnection m_CentralSqlConnection = new SqlConnection();
        /// <summary>
        /// Connection to the FSA database holding the event log tables and the per-record match
        /// table; MakeSQLConnectionToFSADB replaces it, and queries reopen it when they find it
        /// closed.
        /// </summary>
        private SqlConnection m_FSASqlConnection = new SqlConnection();
        /// <summary>
        /// Pending error rows with the column layout from CreateColumnInFailedDataTable and the
        /// table name tblErrorInfo, which BulkErrorInfoInsertInMainDB uses as the bulk copy
        /// destination.
        /// </summary>
        private DataTable m_FailedDataTable = new DataTable();
        /// <summary>
        /// Pending match rows (event record number, pattern names, risk levels) built by
        /// InsertDataInRealTimeTable and sent by UpdateRealTimeData or written to the cache by
        /// DumpRealTimeData.
        /// </summary>
        private DataTable m_RealTimeDataTable = new DataTable();
        /// <summary>
        /// Staging table that InsertDataSQLiteToMainDB loads from the SQLite error store before
        /// bulk copying it to the central database.
        /// </summary>
        private DataTable m_FailedSQLiteTOMainDBDataTable = new DataTable();
        /// <summary>
        /// Snapshot of m_FailedDataTable, taken so the live table can be cleared and keep receiving
        /// rows while the snapshot is written out.
        /// </summary>
        private DataTable m_TempFailedDataTable = new DataTable();

        /// <summary>
        /// Sized to the total number of patterns once they are sorted; only its length is read, for
        /// the pattern count log line.
        /// </summary>
        private bool[] bMatchCount = null;

        /// <summary>
        /// Used to set ThreadIsRunning or stop for for the thread to exit
        /// </summary>
        private bool m_bIsThreadRunning = true;

        /// <summary>
        /// Counts InsertFailedData calls; when it passes 1000 it is reset and a GC, a snapshot
        /// request and a possible central reconnect follow.
        /// </summary>
        private int iTempCount = 0;
        /// <summary>
        /// Number of files tagged on a first pass, or found already classified by
        /// checkNewOrModified; retry passes do not add to it.
        /// </summary>
        private int m_ScannedFilesCount = 0;
        /// <summary>
        /// Number of distinct error rows added by InsertRowInDataTable; rows rejected as duplicates
        /// are not counted.
        /// </summary>
        private int m_FailedFilesCount = 0;

        /// <summary>
        /// Folder of the executing assembly; dbinfo.dat and the SQLite subfolder are located
        /// relative to it.
        /// </summary>
        private string m_DllFolderPath = "";

        /// <summary>
        /// To Determine if Count of all matches were to be returnned
        /// </summary>
        public bool bIsGetAllCount = false;

        /// <summary>
        /// True while the central connection is open and tblErrorInfo answers;
        /// BulkErrorInfoInsertInMainDB and UpdateErrorOfFSATOCentralDB do nothing while it is
        /// false, and a failed profile update sets it back to false.
        /// </summary>
        private bool m_bIsCentralMainSQLRunning = false;
        /// <summary>
        /// True while the FSA connection is usable; the main loop reconnects when it is false, and
        /// UpdateRealTimeData only uploads while it is true.
        /// </summary>
        private bool m_bIsFSAMainSQLRunning = false;
        /// <summary>
        /// Selects the flow for failed rows: when true they always go to SQLite first and the
        /// SQLiteToMainDB thread moves them to the central database; when false a direct bulk copy
        /// is tried first and SQLite only takes what fails.
        /// </summary>
        private bool m_bSQLiteToMainDB = true;

        /// <summary>
        /// Files that failed on their first scan in the current pass; the main loop rescans them
        /// once with bIsFirst false and then replaces the list, so a second failure becomes an
        /// error row instead.
        /// </summary>
        private List<FSADataCollection> FailedFiles = new List<FSADataCollection>();
        /// <summary>
        /// Extensions rejected before text extraction. Seeded in StartRealTimeServer and extended
        /// at run time whenever no IFilter exists for an extension; workers read and append to it
        /// under a lock on the list itself.
        /// </summary>
        private List<string> NotSupportedFileExtention = new List<string>();

        #endregion PrivateVariables
        #region PublicVariables

        /// <summary>
        /// Folder for RTCLogs_&lt;profile&gt;.txt and FailedFile.txt; when empty,
        /// StartRealTimeServer and WriteErrorLog both fall back to a Logs folder beside the
        /// assembly.
        /// </summary>
        public string m_LogFolderpath = "";

        /// <summary>
        /// Folder for the record stamp and change marker files; defaults to a Profiles folder
        /// beside the assembly.
        /// </summary>
        public string m_ProfileFolderpath = "";

        /// <summary>
        /// Cache folder path
        /// </summary>
        public string m_CacheFolderPath = "";

        /// <summary>
        /// Running total of scanned bytes in gigabytes, bytes / 1024 / 1024 / 1024, so a
        /// 5,368,709,120-byte file adds 5.
        /// </summary>
        private double dScannedFileInGB = 0;

        /// <summary>
        /// To Access error msg if any
        /// </summary>
        public string ErrorString = "";

        /// <summary>
        /// Per-profile SQLite error store. Callers keep one transaction open at all times: every
        /// CommitTransaction is followed at once by BeginTransaction.
        /// </summary>
        private SQLiteHelper ObjSQLiteHelper = new SQLiteHelper();

        /// <summary>
        /// Central database settings read from dbinfo.dat by ReadCentralDBInfo.
        /// </summary>
        private DataAccessLayer.DatabaseInfo m_CentralDBInfo = new DataAccessLayer.DatabaseInfo();

        /// <summary>
        /// FSA database settings; inside StartRealTimeServer the parameter of the same name hides
        /// this field, so the loop there connects with the caller's value.
        /// </summary>
        private DataAccessLayer.DatabaseInfo m_FSADBInfo = new DataAccessLayer.DatabaseInfo();

        /// <summary>
        /// Time of the last throttled reconnect check; CheckTimeIntervalInMin moves it to now each
        /// time more than 180 minutes have passed. It starts at construction time, so the first
        /// check can pass only about three hours later.
        /// </summary>
        private DateTime dLastWriteTime = DateTime.Now;

        /// <summary>
        /// Profile name used in the log file name, in the stamp and marker file names, and as the
        /// SQLite database name.
        /// </summary>
        private string m_ProfileName = "";

        /// <summary>
        /// Set once a snapshot is taken and cleared only when that snapshot has been written, so a
        /// failed write is tried again on the next InsertFailedData call.
        /// </summary>
        private bool m_TempFailedDT = false;

        /// <summary>
        /// Requests a snapshot of m_FailedDataTable; stays set while the live table is empty, so
        /// the next call that finds rows takes the snapshot.
        /// </summary>
        private bool m_CopyDataTable = false;

        #endregion PublicVariables

        /// <summary>
        /// Writes the lp_ddc, pi, DATE_SIZE and ct alternate streams onto each scanned file.
        /// </summary>
        private PInvokeWin32Api m_PInvokeWin32Api = new PInvokeWin32Api();

        /// <summary>
        /// Counts how many worker bodies saw the stop flag; past 10 it is reset and the parallel
        /// loop is told to stop outright.
        /// </summary>
        public int iLoopCount = 0;

        private bool bParallelLoopBreak = false;

        /// <summary>
        /// One entry per configured share folder, holding credentials, UNC and local paths, server,
        /// and the last event record number processed for that share.
        /// </summary>
        private List<FSAShareInfo> m_IFSAShareInfo = new List<FSAShareInfo>();

        /// <summary>
        /// Stamp file name, starting with a backslash so it can be appended to m_ProfileFolderpath;
        /// the file holds the last processed event number.
        /// </summary>
        private string m_RecordStamp = "";

        /// <summary>
        /// Marker file name; StopRealTimeClassification creates it and the next StartRealTimeServer
        /// consumes it to resume from a saved central down time.
        /// </summary>
        private string m_FSADBChange = "";
        /// <summary>
        /// Set at startup when both the marker and CentralSQLDownTime.txt exist; switches the start
        /// record query to the timestamp form.
        /// </summary>
        private bool m_bFSADBChange = false;

        /// <summary>
        /// Profile id, also used by MakeSQLConnectionToFSADB to clear the profile's stored error
        /// text.
        /// </summary>
        private int m_ProfileID = 0;

        /// <summary>
        /// Lower-cased component type from the profile; "windows" turns on WMI path resolution,
        /// local path rewriting in error rows and tag headers, and the temp-table update in
        /// UpdateRealTimeData.
        /// </summary>
        public string m_ComponentType = "windows";

        /// <summary>
        /// Server of the share being set up; after startup it holds the last share's server and
        /// fills FileServer in error rows whose caller passed an empty one.
        /// </summary>
        public string m_FileServer = "";

        /// <summary>
        /// Win32 LogonUser; returns nonzero on success and hands back a token through phToken,
        /// which the main loop impersonates.
        /// </summary>
        [DllImport("advapi32.DLL", SetLastError = true)]
        public static extern int LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        /// <summary>
        /// Closes the logon token handle after a failed share connection.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);


        #region Method

        /// <summary>
        /// To start real time classification.
        /// </summary>
        /// <param name="ObjProfile">Object of Profile</param>
        /// <param name="m_FSADBInfo">Database Information of File Server Auditor</param>
        /// <returns>Boolean true or false</returns>
        public bool StartRealTimeServer(Profile ObjProfile, DatabaseInfo m_FSADBInfo, int ProfileID = 0)
        {
            // Stays true unless the outer catch runs; the loop returns only after
            // StopRealTimeClassification, so true means a normal stop.
            bool bStatus = true;

            // Runs before m_ProfileName is set, so on a first call these lines go to RTCLogs_.txt;
            // pattern values are logged as stored, before the decryption below.
            WriteParameters(ObjProfile);

            this.m_ProfileID = ProfileID;

            // A null component keeps the current value, which is "windows" on a fresh instance.
            if (ObjProfile.Dataset.Component != null)
            {
                this.m_ComponentType = ObjProfile.Dataset.Component.ToLower();
            }

            try
            {
                m_DllFolderPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                List<string> IncludeOverrideCodeSigningCert = new List<string>();
                List<string> IncludeFileExtention = new List<string>();
                List<string> ExcludeFileExtention = new List<string>();
                List<string> IncludeWildCard = new List<string>();
                List<string> ExcludeWildCard = new List<string>();
                // A mask counts as a wildcard if any of these characters appears at index 1 or
                // later; index 0 is skipped so the leading '*' of "*.docx" alone does not count,
                // while "*.do?" has '?' at index 4 and does.
                string WildCardString = "&?[]!-#*%";

                List<Pattern> IRegexProfileCollection = new List<Pattern>();
                List<Pattern> IStringProfileCollection = new List<Pattern>();
                List<Pattern> ICaseStringProfileCollection = new List<Pattern>();

                // Byte limit used when the profile sets none; replaced below by the profile's
                // value times 1024 and then only logged.
                ulong FileSizeLimit = 99999999999999;

                m_ProfileName = ObjProfile.Name;
                Thread tSQLiteToMainDB = null;

                // With profile "P1" these become \P1_RecordStamp.txt and \P1FSADBChange, appended
                // to the profile folder.
                m_RecordStamp = "\\" + m_ProfileName + "_RecordStamp.txt";
                m_FSADBChange = "\\" + m_ProfileName + "FSADBChange";

                // One record number shared by every share: the first successful query sets it,
                // later shares copy it, and the stamp file stores it.
                int RecordID = 0;
                string CurrentTimeForFSADBChange = "";

                // Extensions GetSensitive rejects without opening the file; the list grows later
                // when an IFilter turns out to be missing.
                NotSupportedFileExtention.Add(".pdf");
                NotSupportedFileExtention.Add(".db");
                NotSupportedFileExtention.Add(".png");
                NotSupportedFileExtention.Add(".tif");
                NotSupportedFileExtention.Add(".tiff");
                NotSupportedFileExtention.Add(".bmp");
                NotSupportedFileExtention.Add(".jpg");
                NotSupportedFileExtention.Add(".jpeg");
                NotSupportedFileExtention.Add(".gif");

                try
                {
                    WriteErrorLog("Real Time Classification Start : ", "", m_LogFolderpath);
                    WriteErrorLog("Profile ID : " + ProfileID.ToString(), "", m_LogFolderpath);
                    WriteErrorLog("Component Type : " + m_ComponentType.ToString(), "", m_LogFolderpath);
                    WriteErrorLog("DistributedClassifier : " + ObjProfile.DistributedClassifier, "", m_LogFolderpath);

                    // The default is set here because the marker and stamp files checked below
                    // live in the profile folder.
                    if (string.IsNullOrEmpty(m_ProfileFolderpath))
                    {
                        string startupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        m_ProfileFolderpath = startupPath.TrimEnd(new char[] { '\\' }) + "\\Profiles";
                    }

                    if (string.IsNullOrEmpty(m_CacheFolderPath))
                    {
                        string startupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        m_CacheFolderPath = startupPath.TrimEnd(new char[] { '\\' }) + "\\DDCModule\\cache";

                        if (!Directory.Exists(m_CacheFolderPath))
                        {
                            Directory.CreateDirectory(m_CacheFolderPath);
                        }
                    }

                    // Both column layouts must exist before any error or match row is added.
                    CreateColumnInFailedDataTable();
                    CreateColumnInRealTimeDataTable();

                    // Central counts as usable only when all three steps succeed in this order:
                    // read dbinfo.dat, open the connection, then probe tblErrorInfo through that
                    // connection.
                    bool bCentralReadDBInfo = ReadCentralDBInfo(m_DllFolderPath + "\\dbinfo.dat");
                    bool bCentralMakeSQLConnection = MakeSQLConnectionCentralDB(m_CentralDBInfo);
                    bool bCentralCheckErrorTableExistance = CheckErrorTableExistance();
                    if (bCentralReadDBInfo && bCentralMakeSQLConnection && bCentralCheckErrorTableExistance)
                    {
                        m_bIsCentralMainSQLRunning = true;
                    }
                    else
                    {
                        m_bIsCentralMainSQLRunning = false;
                    }

                    // The parameter, not the field, supplies the FSA settings here.
                    m_bIsFSAMainSQLRunning = MakeSQLConnectionToFSADB(m_FSADBInfo);

                    if (m_bIsFSAMainSQLRunning)
                    {
                        // An empty message clears any earlier connection error stored against the
                        // profile.
                        UpdateErrorOfFSATOCentralDB("", ProfileID.ToString());

                        string FSADBChange = m_ProfileFolderpath + m_FSADBChange;
                        string CentralSQLDownTime = m_ProfileFolderpath + "\\CentralSQLDownTime.txt";

                        // Both files present means the FSA database changed: the start record is
                        // taken from the saved down time instead of the stamp, which is deleted
                        // for that reason.
                        if (File.Exists(FSADBChange) && File.Exists(CentralSQLDownTime))
                        {
                            m_bFSADBChange = true;

                            File.Delete(FSADBChange);

                            string CentralSQLDownTimeString = File.ReadAllText(CentralSQLDownTime);
                            DateTime CentralSQLDownTimes = DateTime.Now;
                            // If parsing fails, TryParse leaves DateTime.MinValue, so the query
                            // then starts from the earliest possible time.
                            DateTime.TryParse(CentralSQLDownTimeString.Trim(), out CentralSQLDownTimes);

                            // Formats as yyyy-MM-dd HH:mm:ss.000, whole seconds only, for the
                            // @LogTimeStamp parameter.
                            CurrentTimeForFSADBChange = CentralSQLDownTimes.ToString("yyyy") + "-" + CentralSQLDownTimes.ToString("MM") + "-" + CentralSQLDownTimes.ToString("dd") + " " + CentralSQLDownTimes.ToString("HH") + ":" + CentralSQLDownTimes.ToString("mm") + ":" + CentralSQLDownTimes.ToString("ss") + ".000";

                            File.Delete(m_ProfileFolderpath + m_RecordStamp);
                        }
                    }
                    else
                    {
                        m_bIsFSAMainSQLRunning = false;
                        WriteErrorLog("Agent unable to connect to File Server database. : " + m_bIsFSAMainSQLRunning.ToString(), "", m_LogFolderpath);
                        UpdateErrorOfFSATOCentralDB("Agent unable to connect to File Server database.", ProfileID.ToString());
                    }

                    // Reached with the marker still present when the FSA connection failed or when
                    // CentralSQLDownTime.txt was missing; marker and stamp are dropped, so the
                    // five-minute query below chooses the start record.
                    if (File.Exists(m_ProfileFolderpath + m_FSADBChange))
                    {
                        File.Delete(m_ProfileFolderpath + m_FSADBChange);
                        File.Delete(m_ProfileFolderpath + m_RecordStamp);
                    }

                    WriteErrorLog("Central SQL Running : " + m_bIsCentralMainSQLRunning.ToString(), "", m_LogFolderpath);
                    WriteErrorLog("FSA SQL Running : " + m_bIsFSAMainSQLRunning.ToString(), "", m_LogFolderpath);

                    // Folder for the per-profile SQLite error store.
                    string strSqliteFolderpath = m_DllFolderPath + "\\SQLite";
                    if (!Directory.Exists(strSqliteFolderpath))
                    {
                        Directory.CreateDirectory(strSqliteFolderpath);
                    }

                    ErrorDetail objSQLiteErrorDetails = new ErrorDetail();
                    WriteErrorLog("Enter CreateDataBase : " + m_bIsCentralMainSQLRunning.ToString(), "", m_LogFolderpath);
                    // Creates or opens <profile>.sqlite in that folder; success is reported
                    // through objSQLiteErrorDetails rather than by an exception.
                    ObjSQLiteHelper.CreateDataBase(strSqliteFolderpath, ObjProfile.Name, ref objSQLiteErrorDetails);
                    WriteErrorLog("Exist CreateDataBase : " + m_bIsCentralMainSQLRunning.ToString(), "", m_LogFolderpath);

                    if (objSQLiteErrorDetails.bIsSuccess)
                    {
                        // Without the drain thread, any backlog left from an earlier run is pushed
                        // once now, if central is reachable.
                        if (!m_bSQLiteToMainDB)
                        {
                            if (m_bIsCentralMainSQLRunning)
                            {
                                InsertDataSQLiteToMainDB(0, Macro.TOTALITEMTOMAINDB);
                            }
                        }
                    }
                }
                catch
                {
                    // The outer catch logs the error and reports it in ErrorString.
                    throw;
                }

                // Opens the first SQLite transaction; every later commit is paired with a new
                // BeginTransaction so inserts always run inside one.
                ObjSQLiteHelper.BeginTransaction();

                if (m_bSQLiteToMainDB)
                {
                    // The drain thread sleeps five minutes between rounds and is aborted after the
                    // loop; IsBackground is set only after the log lines, so the first one reports
                    // false.
                    tSQLiteToMainDB = new Thread(SQLiteToMainDB);
                    tSQLiteToMainDB.Start();

                    WriteErrorLog("tSQLiteToMainDB : " + tSQLiteToMainDB.IsBackground.ToString(), "", m_LogFolderpath);
                    WriteErrorLog("tSQLiteToMainDB.Start() : ", "", m_LogFolderpath);
                    tSQLiteToMainDB.IsBackground = true;
                }

                //To fetch filesize in bytes from profile
                if (ObjProfile.FileMask.FileSizeLimit != 0)
                {
                    // The profile limit is in kilobytes: 500 becomes 512,000 bytes.
                    FileSizeLimit = (ulong)(ObjProfile.FileMask.FileSizeLimit * 1024);
                }

                //To fetch ShowRegexCount From Profile
                if (ObjProfile.ShowRegexCount == 1)
                {
                    // Switches ClassifyinChunks from one hit per pattern per chunk to counting
                    // every match.
                    bIsGetAllCount = true;
                }

                // Earlier log calls with an empty folder already wrote to this same default
                // through WriteErrorLog's own fallback.
                if (string.IsNullOrEmpty(m_LogFolderpath))
                {
                    m_LogFolderpath = m_DllFolderPath.TrimEnd(new char[] { '\\' }) + "\\Logs";
                }
                if (!Directory.Exists(m_LogFolderpath))
                {
                    Directory.CreateDirectory(m_LogFolderpath);
                }

                WriteErrorLog("File Size in Byte : " + FileSizeLimit.ToString(), "", m_LogFolderpath);

                //To see modify selection in classifyall
                if (ObjProfile.FileMask.Mode == "Include Selected")
                {
                    // Blank masks and duplicates are dropped before parsing, so "*.txt" listed
                    // twice yields one entry.
                    ObjProfile.FileMask.Masks.FileTypes = ObjProfile.FileMask.Masks.FileTypes.Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList();
                    // Wildcard masks are kept in raw form for IsMatchWildCard.
                    IncludeWildCard = ObjProfile.FileMask.Masks.FileTypes.FindAll(x => !(x.IndexOfAny(WildCardString.ToCharArray(), 1) == -1));
                    // Every mask is normalised to a leading-dot extension: "*.docx" gives ".docx",
                    // ".txt" stays, "xlsx" gives ".xlsx".
                    for (int i = 0; i < ObjProfile.FileMask.Masks.FileTypes.Count(); i++)
                    {
                        if (ObjProfile.FileMask.Masks.FileTypes[i].StartsWith("*."))
                        {
                            IncludeFileExtention.Add(ObjProfile.FileMask.Masks.FileTypes[i].TrimStart(new char[] { '*' }));
                        }
                        else if (ObjProfile.FileMask.Masks.FileTypes[i].StartsWith("."))
                        {
                            IncludeFileExtention.Add(ObjProfile.FileMask.Masks.FileTypes[i]);
                        }
                        else
                        {
                            IncludeFileExtention.Add("." + ObjProfile.FileMask.Masks.FileTypes[i]);
                        }
                    }

                    // Except compares the normalised list with the raw wildcard masks, so only
                    // wildcard masks already written with a leading dot, such as ".do?", are
                    // removed, while "*.do?" stays in the list as ".do?".
                    IncludeFileExtention = IncludeFileExtention.Except(IncludeWildCard).ToList();
                }
                else if (ObjProfile.FileMask.Mode == "Exclude Selected")
                {
                    // Unlike include mode, blanks and duplicates are not removed before the masks
                    // are parsed.
                    ExcludeWildCard = ObjProfile.FileMask.Masks.FileTypes.FindAll(x => !(x.IndexOfAny(WildCardString.ToCharArray(), 1) == -1));
                    for (int i = 0; i < ObjProfile.FileMask.Masks.FileTypes.Count(); i++)
                    {
                        if (ObjProfile.FileMask.Masks.FileTypes[i].StartsWith("*."))
                        {
                            ExcludeFileExtention.Add(ObjProfile.FileMask.Masks.FileTypes[i].TrimStart(new char[] { '*' }));
                        }
                        else if (ObjProfile.FileMask.Masks.FileTypes[i].StartsWith("."))
                        {
                            ExcludeFileExtention.Add(ObjProfile.FileMask.Masks.FileTypes[i]);
                        }
                        else
                        {
                            ExcludeFileExtention.Add("." + ObjProfile.FileMask.Masks.FileTypes[i]);
                        }
                    }

                    ExcludeFileExtention = ExcludeFileExtention.Except(ExcludeWildCard).ToList();
                }

                // Pattern names already sorted; a name seen in an earlier template or tag wins, so
                // a repeated name is neither decrypted nor counted twice.
                List<string> tempTags = new List<string>();
                // Provides DecryptStringFromBytes_Aes for the stored pattern values.
                CommonTask objTask = new CommonTask();

                //Read the Pattern categorizes the reges and string patterns to IRegexProfileCollection
                //and IStringProfileCollection respectively
                const string key = "<AES_KEY_BASE64>";
                const string iv = "<AES_IV_BASE64>";
                // Key and IV are decoded once and reused for every encrypted pattern.
                byte[] keyBytes = Convert.FromBase64String(key);
                byte[] ivBytes = Convert.FromBase64String(iv);

                using (var aes = new System.Security.Cryptography.AesCryptoServiceProvider())
                {
                    // Walks templates, tags and patterns in profile order, so each collection's
                    // order, and with it each count index, follows the profile.
                    for (int i = 0; i < ObjProfile.Templates.TemplateList.Count(); i++)
                    {
                        for (int j = 0; j < ObjProfile.Templates.TemplateList[i].Tags.TagList.Count(); j++)
                        {
                            for (int k = 0; k < ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList.Count(); k++)
                            {
                                if (!tempTags.Contains(ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k].Name))
                                {
                                    byte[] bytePatternValue = null;
                                    tempTags.Add(ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k].Name);
                                    // Type chooses the collection: regular expressions,
                                    // case-sensitive strings, and everything else, which is
                                    // treated as a case-insensitive string.
                                    if (ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k].Type == "Regular Expression")
                                    {
                                        // Only SearchType "Default" values are stored
                                        // base64-encrypted; the plain text is written back onto
                                        // the Pattern object itself, the same object that goes
                                        // into the collection.
                                        if (ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k].SearchType == "Default")
                                        {
                                            bytePatternValue = Convert.FromBase64String(ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k].SearchFor);
                                            ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k].SearchFor = objTask.DecryptStringFromBytes_Aes(bytePatternValue, keyBytes, ivBytes);
                                        }
                                        // Adding order fixes the index of this pattern's count
                                        // inside every iMatchCount array.
                                        IRegexProfileCollection.Add(ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k]);
                                    }
                                    else if (ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k].Type == "Case Sensitive String")
                                    {
                                        if (ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k].SearchType == "Default")
                                        {
                                            bytePatternValue = Convert.FromBase64String(ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k].SearchFor);
                                            ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k].SearchFor = objTask.DecryptStringFromBytes_Aes(bytePatternValue, keyBytes, ivBytes);
                                        }
                                        ICaseStringProfileCollection.Add(ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k]);
                                    }
                                    else
                                    {
                                        if (ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k].SearchType == "Default")
                                        {
                                            bytePatternValue = Convert.FromBase64String(ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k].SearchFor);
                                            ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k].SearchFor = objTask.DecryptStringFromBytes_Aes(bytePatternValue, keyBytes, ivBytes);
                                        }
                                        IStringProfileCollection.Add(ObjProfile.Templates.TemplateList[i].Tags.TagList[j].Patterns.PatternList[k]);
                                    }
                                }
                            }
                        }
                    }
                }

                bool bIsRecordIDRead = false;
                // The share password is decrypted once and reused for WMI lookups and LogonUser on
                // every share.
                string sharePassword = SysazoEncryption.DecryptString(ObjProfile.Dataset.Password);
                //To iterate threw all the shares

                for (int Count1 = 0; Count1 < ObjProfile.Dataset.Sharefolders.Count(); Count1++)
                {
                    // Overwritten per share, so after this loop m_FileServer names the last
                    // share's server.
                    m_FileServer = ObjProfile.Dataset.Sharefolders[Count1].Server;

                    FSAShareInfo objFSAShareInfo = new FSAShareInfo();

                    objFSAShareInfo.DomainNameWithUserName = ObjProfile.Dataset.Username;
                    objFSAShareInfo.Password = sharePassword;

                    // A folder path may be a full UNC path or a share-relative path that is joined
                    // to the server name.
                    if (ObjProfile.Dataset.Sharefolders[Count1].FolderPath.StartsWith(@"\\"))
                    {
                        if (m_ComponentType == "windows")
                        {
                            // WMI resolves the share to its folder on the server, for example
                            // \\srv\Data to D:\Data, the form in which the event log stores paths.
                            objFSAShareInfo.LogicalPath = GetLogicalPathFromSharePath(ObjProfile.Dataset.Sharefolders[Count1].FolderPath, ObjProfile.Dataset.Username, sharePassword);
                        }
                        else
                        {
                            // Other component types keep the UNC path as both forms, so later
                            // prefix swaps change nothing.
                            objFSAShareInfo.LogicalPath = ObjProfile.Dataset.Sharefolders[Count1].FolderPath;
                        }

                        objFSAShareInfo.SharePath = ObjProfile.Dataset.Sharefolders[Count1].FolderPath;
                    }
                    else
                    {
                        if (m_ComponentType == "windows")
                        {
                            // Server "srv" and folder "Data\Sub" give \\srv\Data\Sub.
                            objFSAShareInfo.LogicalPath = GetLogicalPathFromSharePath(@"\\" + ObjProfile.Dataset.Sharefolders[Count1].Server + @"\" + ObjProfile.Dataset.Sharefolders[Count1].FolderPath, ObjProfile.Dataset.Username, sharePassword);
                        }
                        else
                        {
                            objFSAShareInfo.LogicalPath = @"\\" + ObjProfile.Dataset.Sharefolders[Count1].Server + @"\" + ObjProfile.Dataset.Sharefolders[Count1].FolderPath;
                        }

                        objFSAShareInfo.SharePath = @"\\" + ObjProfile.Dataset.Sharefolders[Count1].Server + @"\" + ObjProfile.Dataset.Sharefolders[Count1].FolderPath;
                    }

                    // The server value doubles as the host filter; the event query matches it
                    // against both host name and host IP.
                    objFSAShareInfo.ServerIP = ObjProfile.Dataset.Sharefolders[Count1].Server;

                    objFSAShareInfo.ServerName = ObjProfile.Dataset.Sharefolders[Count1].Server;

                    // Only the first share whose query succeeds reads a start record; later shares
                    // receive the same RecordID.
                    if (!bIsRecordIDRead)
                    {
                        try
                        {
                            string sqlQuery = "";

                            // After an FSA database change, start from the first event at or after
                            // the saved down time.
                            if (m_bFSADBChange)
                            {
                                sqlQuery = @"select  MIN(Num) as Num" + " from tblSysazoReportLogs where LOG_TIME_STAMP >= @LogTimeStamp ";
                            }
                            else
                            {
                                // Otherwise start from the first event within five minutes of the
                                // newest logged event, so events up to five minutes old are
                                // processed again after a restart.
                                sqlQuery = sqlQuery + "Declare @Start nvarchar(560)\r\n";
                                sqlQuery = sqlQuery + "Declare @MinusFiveMin nvarchar(560)\r\n";
                                sqlQuery = sqlQuery + "Set @Start = (select [LOG_TIME_STAMP] from [tblSysazoReportLogs] where num = (Select MAX(NUM) from [tblSysazoReportLogs]) )\r\n";
                                sqlQuery = sqlQuery + "Set @MinusFiveMin = (Select DATEADD(MINUTE,-5,@Start) )\r\n";
                                sqlQuery = sqlQuery + "Select Min(Num) as Num from [tblSysazoReportLogs] where LOG_TIME_STAMP > @MinusFiveMin";
                            }

                            // Reopens only a closed connection; a broken one surfaces as an
                            // exception in the catch below.
                            if (m_FSASqlConnection.State == ConnectionState.Closed)
                                m_FSASqlConnection.Open();

                            using (var cmd1 = m_FSASqlConnection.CreateCommand())
                            {
                                cmd1.CommandText = sqlQuery;
                                if (m_bFSADBChange)
                                {
                                    // Sent as a string; SQL Server converts it when comparing with
                                    // LOG_TIME_STAMP.
                                    cmd1.Parameters.AddWithValue("@LogTimeStamp", CurrentTimeForFSADBChange);
                                }
                                using (var dr1 = cmd1.ExecuteReader())
                                {
                                    if (dr1.HasRows)
                                    {
                                        if (dr1.Read())
                                        {
                                            bIsRecordIDRead = true;
                                            // MIN over no rows returns one row holding NULL, which
                                            // becomes "" and then 0, so an empty log starts from
                                            // record 0.
                                            objFSAShareInfo.RecordID = Convert.ToInt32(string.IsNullOrEmpty(dr1["Num"].ToString()) ? "0" : dr1["Num"].ToString());
                                            RecordID = objFSAShareInfo.RecordID;

                                            UpdateErrorOfFSATOCentralDB("", ProfileID.ToString());
                                        }
                                        else
                                        {
                                            objFSAShareInfo.RecordID = 0;
                                        }
                                    }
                                    else
                                    {
                                        objFSAShareInfo.RecordID = 0;
                                    }
                                }
                                cmd1.Dispose();
                            }
                        }
                        catch (Exception exx)
                        {
                            // A missing log table means the FSA database is not ready: wait 6
                            // seconds and run the whole startup again by recursion, returning that
                            // call's result.
                            if (exx.Message.Contains("Invalid object name 'tblSysazoReportLogs'."))
                            {
                                WriteErrorLog("Exception in Get Top Record Id: " + exx.Message, "", m_LogFolderpath);
                                Thread.Sleep(6000);
                                return StartRealTimeServer(ObjProfile, m_FSADBInfo, ProfileID);
                            }

                            // Any other failure marks the FSA connection down; this share gets
                            // RecordID 0 and the next share tries the query again.
                            m_bIsFSAMainSQLRunning = false;
                            WriteErrorLog("Agent unable to connect to File Server database. : " + exx.Message, "", m_LogFolderpath);
                            UpdateErrorOfFSATOCentralDB("Agent unable to connect to File Server database.", ProfileID.ToString());
                            objFSAShareInfo.RecordID = 0;
                        }
                    }
                    else
                    {
                        objFSAShareInfo.RecordID = RecordID;
                    }

                    m_IFSAShareInfo.Add(objFSAShareInfo);
                    WriteErrorLog("RecordID : " + objFSAShareInfo.RecordID.ToString(), "", m_LogFolderpath);
                }

                WriteErrorLog("FSAShare Count : " + m_IFSAShareInfo.Count.ToString(), "", m_LogFolderpath);

                if (string.IsNullOrEmpty(m_ProfileFolderpath))
                {
                    string startupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    m_ProfileFolderpath = startupPath.TrimEnd(new char[] { '\\' }) + "\\Profiles";
                }

                // A stamp from the previous run overrides every share's start record; a
                // non-numeric stamp makes Convert.ToInt32 throw into the outer catch and the
                // method return false.
                if (File.Exists(m_ProfileFolderpath + m_RecordStamp))
                {
                    string strStamp = File.ReadAllText(m_ProfileFolderpath + m_RecordStamp).Trim();
                    RecordID = Convert.ToInt32(strStamp);

                    for (int i = 0; i < m_IFSAShareInfo.Count(); i++)
                    {
                        m_IFSAShareInfo[i].RecordID = RecordID;
                        WriteErrorLog("New RecordID : " + m_IFSAShareInfo[i].RecordID, "", m_LogFolderpath);
                    }
                }

                // Only logged; GetSensitive sets its own parallelism of 20.
                int iTime = 20;
                WriteErrorLog("Thread Count : " + iTime.ToString(), "", m_LogFolderpath);
                WriteErrorLog("Get All Regex Count : " + bIsGetAllCount.ToString(), "", m_LogFolderpath);
                WriteErrorLog("Error Data Flow SQLite to Main DB : " + m_bSQLiteToMainDB.ToString(), "", m_LogFolderpath);
                // Total across the three collections, the same length every iMatchCount array
                // gets.
                bMatchCount = new bool[IRegexProfileCollection.Count() + IStringProfileCollection.Count() + ICaseStringProfileCollection.Count()];
                WriteErrorLog("Number of Patterns : " + bMatchCount.Count().ToString(), "", m_LogFolderpath);

                // Logon state lives outside the loop: once one share logs on and connects, that
                // impersonation stays in place for all later shares and passes.
                bool bIsLoggedOn = false;
                WindowsImpersonationContext context = null;
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                IntPtr userHandle = new IntPtr(0);

                // Each pass: reconnect, read new events per share, scan, retry failures, flush
                // error rows, persist the stamp, and sleep a minute when nothing changed.
                while (m_bIsThreadRunning)
                {
                    // Each connected pass clears the stored error text in the central profile row.
                    if (m_bIsFSAMainSQLRunning)
                    {
                        UpdateErrorOfFSATOCentralDB("", ProfileID.ToString());
                    }
                    else
                    {
                        // While the FSA database is down the pass waits 3 seconds and starts over
                        // without touching any share.
                        m_bIsFSAMainSQLRunning = MakeSQLConnectionToFSADB(m_FSADBInfo);
                        if (m_bIsFSAMainSQLRunning)
                        {
                            UpdateErrorOfFSATOCentralDB("", ProfileID.ToString());
                        }
                        else
                        {
                            m_bIsFSAMainSQLRunning = false;
                            WriteErrorLog("Agent unable to connect to File Server database ->1 " + "", "", m_LogFolderpath);
                            UpdateErrorOfFSATOCentralDB("Agent unable to connect to File Server database.", ProfileID.ToString());
                            Thread.Sleep(3000);
                            continue;
                        }
                    }

                    // Central reconnects are attempted on every pass here, unlike the 180-minute
                    // throttle in InsertFailedData.
                    if (!m_bIsCentralMainSQLRunning)
                    {
                        bool bCentralReadDBInfo = ReadCentralDBInfo(m_DllFolderPath + "\\dbinfo.dat");
                        bool bCentralMakeSQLConnection = MakeSQLConnectionCentralDB(m_CentralDBInfo);
                        bool bCentralCheckErrorTableExistance = CheckErrorTableExistance();
                        if (bCentralReadDBInfo && bCentralMakeSQLConnection && bCentralCheckErrorTableExistance)
                        {
                            m_bIsCentralMainSQLRunning = true;
                        }
                        else
                        {
                            m_bIsCentralMainSQLRunning = false;
                        }
                    }

                    // Cached .rtc rows from earlier failed uploads are reloaded first, so the next
                    // UpdateRealTimeData sends them with the new rows.
                    ReadRealTimeDumpData();

                    // bIsRecordFound decides the GC after the pass; iUnchangedShareCount decides
                    // the one-minute idle sleep.
                    bool bIsRecordFound = false;
                    int iUnchangedShareCount = 0;
                    for (int Count = 0; Count < m_IFSAShareInfo.Count(); Count++)
                    {
                        try
                        {
                            string SharepathSplit = "";

                            // \\srv\Data\Sub is trimmed to srv\Data\Sub, the server token is
                            // dropped, and Data\Sub remains; a path without leading backslashes is
                            // used as is.
                            string strPath = m_IFSAShareInfo[Count].SharePath;

                            if (strPath.StartsWith(@"\\"))
                            {
                                string[] strpath = strPath.TrimStart(new char[] { '\\' }).Split(new char[] { '\\' });
                                for (int i = 1; i < strpath.Count(); i++)
                                {
                                    SharepathSplit = SharepathSplit + "\\" + strpath[i];
                                }

                                SharepathSplit = SharepathSplit.TrimStart(new char[] { '\\' });
                            }
                            else
                            {
                                SharepathSplit = strPath;
                            }

                            Connection objConnection = new Connection();
                            ErrorDetail ErrorDetails = new ErrorDetail();

                            string strErrorMSG = "";

                            int ErrorCode = 0;

                            string[] strusername = m_IFSAShareInfo[Count].DomainNameWithUserName.Split(new char[] { '\\' });
                            string userForLogon = "";
                            // For a dotted domain only the part before the last dot is kept:
                            // "dom.loc" finds "loc", removes from there to get "dom.", then trims
                            // the dot to "dom"; "a.b.c" gives "a.b".
                            if (strusername.First().Contains("."))
                            {
                                userForLogon = (strusername.First().Remove(strusername.First().LastIndexOf(strusername.First().Split(new char[] { '.' }).Last()))).TrimEnd(new char[] { '.' });
                            }
                            else
                            {
                                userForLogon = strusername.First();
                            }

                            // Logon is attempted until it succeeds once; a failed LogonUser leaves
                            // bIsLoggedOn false and the share is still queried under the current
                            // identity.
                            if (!bIsLoggedOn)
                            {
                                if (LogonUser(strusername.Last(), userForLogon.TrimEnd(new char[] { '.' }), m_IFSAShareInfo[Count].Password, 9, 0, ref userHandle) != 0)
                                {
                                    // Impersonation starts on this thread before the share
                                    // connection is made with the same credentials.
                                    context = new System.Security.Principal.WindowsIdentity(userHandle).Impersonate();

                                    objConnection.CheckOrCreateConnection(strusername.First(), strusername.Last(), m_IFSAShareInfo[Count].Password, m_IFSAShareInfo[Count].ServerIP, ref strErrorMSG, SharepathSplit, ref ErrorCode, ref ErrorDetails);

                                    if (ErrorCode != 0)
                                    {
                                        // Error code 1219 is let through and the share is treated
                                        // as connected; any other nonzero code records the error
                                        // and skips this share.
                                        if (ErrorCode != 1219)
                                        {
                                            lock (Locker_FailedFilesCount)
                                            {
                                                UpdateErrorOfFSATOCentralDB("Not able to communicate with " + SharepathSplit + " Error Code " + ErrorCode.ToString(), ProfileID.ToString());

                                                WriteErrorLog("Not able to communicate with " + SharepathSplit + " Error Code " + ErrorCode.ToString(), "", m_LogFolderpath);
                                            }
                                            WriteErrorLog(m_IFSAShareInfo[Count].ServerIP + @"\" + SharepathSplit + "  Error Code : " + ErrorCode.ToString() + ErrorDetails.strErrorMessage, "", m_LogFolderpath);
                                            // Undoing impersonation and closing the token leaves
                                            // bIsLoggedOn false, so the next share tries the logon
                                            // again.
                                            context.Undo();
                                            CloseHandle(userHandle);
                                            continue;
                                        }
                                    }

                                    bIsLoggedOn = true;
                                }
                            }

                            string strShareFolder = @"\\" + m_IFSAShareInfo[Count].ServerIP + @"\" + SharepathSplit;
                            strShareFolder = GetWin32LongPath(strShareFolder);

                            if (string.IsNullOrEmpty(m_LogFolderpath))
                            {
                                string startupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                                m_LogFolderpath = startupPath.TrimEnd(new char[] { '\\' }) + "\\Logs";
                            }
                            if (!Directory.Exists(m_LogFolderpath))
                            {
                                Directory.CreateDirectory(m_LogFolderpath);
                            }

                            // Escapes LIKE wildcards in the local path, [ to [[], % to [%], _ to
                            // [_], so D:\a_b becomes D:\a[_]b; the bracket goes first so the
                            // brackets added for % and _ are not escaped again.
                            string Temp = m_IFSAShareInfo[Count].LogicalPath;
                            Temp = Temp.Replace("[", "[[]");
                            Temp = Temp.Replace("%", "[%]");
                            Temp = Temp.Replace("_", "[_]");

                            // Reads at most Macro.RECORDCOUNT events after the share's RecordID in
                            // ascending NUM order, limited to this host by name or IP, to the
                            // create, modify, move and rename codes with and without the Z suffix,
                            // and to paths or rename targets under the share's local path; the
                            // match table is left-joined, so events without a match row still
                            // appear.
                            string sqlQuery = "SELECT TOP " + Macro.RECORDCOUNT + @" tblSysazoReportLogs.LOG_TIME_STAMP,tblSysazoReportUser.USER_NAME,REPLACE(RIGHT(tblSysazoReportPath.PATH_NAME,CHARINDEX('',REVERSE(tblSysazoReportPath.PATH_NAME))),'','') ObjectName,LEFT(tblSysazoReportPath.PATH_NAME,(LEN(tblSysazoReportPath.PATH_NAME)-CHARINDEX('',REVERSE(tblSysazoReportPath.PATH_NAME)))) ObjectPath,SysazoSensitiveDataInformation.[ContentStream],SysazoSensitiveDataInformation.[RiskLevelStream],REPLACE(tblSysazoReportOperations.OperationTitle ,'(Denied)','') as OperationTitle,tblSysazoReportEventStatus.EventStatusTitle,tblSysazoReportProcess.PROCESS_NAME,tblSysazoReportClientHost.CLIENTHOST_NAME,tblSysazoReportLogs.SECURITY_INFO,tblSysazoReportLogs.EVENT_INFO,tblSysazoReportPath.PATH_NAME,tblSysazoReportLogs.RENAME_PATH,tblSysazoReportLogs.Num FROM tblSysazoReportLogs JOIN tblSysazoReportHost ON tblSysazoReportLogs.HOST_ID=tblSysazoReportHost.HOST_ID JOIN tblSysazoReportUser ON tblSysazoReportLogs.USER_ID=tblSysazoReportUser.USER_ID JOIN tblSysazoReportPath ON tblSysazoReportLogs.PATH_ID=tblSysazoReportPath.PATH_ID JOIN tblSysazoReportProcess ON tblSysazoReportLogs.PROCESS_ID=tblSysazoReportProcess.PROCESS_ID JOIN tblSysazoReportClientHost ON tblSysazoReportLogs.CLIENTHOST_ID=tblSysazoReportClientHost.CLIENTHOST_ID JOIN tblSysazoReportEventStatus ON tblSysazoReportLogs.EVENT_STS = tblSysazoReportEventStatus.EventStatusId JOIN tblSysazoReportOperations ON tblSysazoReportLogs.EVENT_INFO =tblSysazoReportOperations.OperationId LEFT OUTER JOIN SysazoSensitiveDataInformation ON SysazoSensitiveDataInformation.[Record_id] = tblSysazoReportLogs.[Num] WHERE (HOST_NAME = @ServerIP OR HOST_IP = @ServerIP) and (NUM>@RecordID)and (EVENT_INFO='CR' OR EVENT_INFO='MD' OR EVENT_INFO='CRZ' OR EVENT_INFO='MDZ' OR EVENT_INFO='MV' OR EVENT_INFO='MVZ' OR EVENT_INFO='RE' OR EVENT_INFO='REZ')and (PATH_NAME LIKE @PathPattern OR RENAME_PATH LIKE @PathPattern)ORDER BY NUM ASC";

                            List<FSADataCollection> ChangedFiles = new List<FSADataCollection>();
                            List<FileInfo> FilesLogicalPath = new List<FileInfo>();

                            IEnumerable<FSADataCollection> Files = null;
                            IEnumerable<FSADataCollection> IncludeDataFiles = null;
                            IEnumerable<FSADataCollection> ExcludeDataFiles = null;

                            try
                            {
                                //Start---to open SQL connection if it already closed.
                                if (m_FSASqlConnection.State == ConnectionState.Closed)
                                    m_FSASqlConnection.Open();

                                using (var cmd = m_FSASqlConnection.CreateCommand())
                                {
                                    cmd.CommandText = sqlQuery;
                                    // A null server is sent as an empty string.
                                    cmd.Parameters.AddWithValue("@ServerIP", m_IFSAShareInfo[Count].ServerIP ?? "");
                                    cmd.Parameters.AddWithValue("@RecordID", m_IFSAShareInfo[Count].RecordID);
                                    // Appending \% selects entries below the folder but not the
                                    // folder itself.
                                    cmd.Parameters.AddWithValue("@PathPattern", Temp + "\\%");
                                    using (var dr = cmd.ExecuteReader())
                                    {
                                        while (dr.Read())
                                        {
                                            FSADataCollection fileInf = new FSADataCollection();

                                            fileInf.CLIENTHOST_NAME = string.IsNullOrEmpty(dr["CLIENTHOST_NAME"].ToString()) ? "" : dr["CLIENTHOST_NAME"].ToString();
                                            fileInf.ContentStream = string.IsNullOrEmpty(dr["ContentStream"].ToString()) ? "" : dr["ContentStream"].ToString();
                                            fileInf.EVENT_INFO = string.IsNullOrEmpty(dr["EVENT_INFO"].ToString()) ? "" : dr["EVENT_INFO"].ToString();
                                            fileInf.EventStatusTitle = string.IsNullOrEmpty(dr["EventStatusTitle"].ToString()) ? "" : dr["EventStatusTitle"].ToString();

                                            DateTime dLogtime = DateTime.Now;
                                            // An empty or unparsable timestamp leaves
                                            // DateTime.MinValue from TryParse; the value is then
                                            // rewritten as yyyy-MM-dd HH:mm:ss.000.
                                            fileInf.LOG_TIME_STAMP = string.IsNullOrEmpty(dr["LOG_TIME_STAMP"].ToString()) ? "" : dr["LOG_TIME_STAMP"].ToString();

                                            DateTime.TryParse(fileInf.LOG_TIME_STAMP, out dLogtime);

                                            fileInf.LOG_TIME_STAMP = dLogtime.ToString("yyyy") + "-" + dLogtime.ToString("MM") + "-" + dLogtime.ToString("dd") + " " + dLogtime.ToString("HH") + ":" + dLogtime.ToString("mm") + ":" + dLogtime.ToString("ss") + ".000";

                                            fileInf.OperationTitle = string.IsNullOrEmpty(dr["OperationTitle"].ToString()) ? "" : dr["OperationTitle"].ToString();
                                            fileInf.PATH_NAME = string.IsNullOrEmpty(dr["PATH_NAME"].ToString()) ? "" : dr["PATH_NAME"].ToString();

                                            //Start-to remove pi, lp_ddc, ct time stamp from our datasource
                                            if (fileInf.PATH_NAME.EndsWith(":pi"))
                                            {
                                                // Events on the alternate streams this class writes
                                                // (:pi, :lp_ddc, :ct, :DATE_SIZE) map back to the
                                                // file by stripping 3, 7, 3 or 10 characters; only
                                                // one suffix is removed per path.
                                                fileInf.PATH_NAME = fileInf.PATH_NAME.Substring(0, fileInf.PATH_NAME.Length - 3);
                                            }
                                            else if (fileInf.PATH_NAME.EndsWith(":lp_ddc"))
                                            {
                                                fileInf.PATH_NAME = fileInf.PATH_NAME.Substring(0, fileInf.PATH_NAME.Length - 7);
                                            }
                                            else if (fileInf.PATH_NAME.EndsWith(":ct"))
                                            {
                                                fileInf.PATH_NAME = fileInf.PATH_NAME.Substring(0, fileInf.PATH_NAME.Length - 3);
                                            }
                                            else if (fileInf.PATH_NAME.EndsWith(":DATE_SIZE"))
                                            {
                                                fileInf.PATH_NAME = fileInf.PATH_NAME.Substring(0, fileInf.PATH_NAME.Length - 10);
                                            }

                                            fileInf.PROCESS_NAME = string.IsNullOrEmpty(dr["PROCESS_NAME"].ToString()) ? "" : dr["PROCESS_NAME"].ToString();
                                            // An empty Num becomes 0.
                                            fileInf.Num = Convert.ToInt32(string.IsNullOrEmpty(dr["Num"].ToString()) ? "0" : dr["Num"].ToString());
                                            fileInf.RENAME_PATH = string.IsNullOrEmpty(dr["RENAME_PATH"].ToString()) ? "" : dr["RENAME_PATH"].ToString();

                                            // The same suffix stripping for the rename target.
                                            if (fileInf.RENAME_PATH.EndsWith(":pi"))
                                            {
                                                fileInf.RENAME_PATH = fileInf.RENAME_PATH.Substring(0, fileInf.RENAME_PATH.Length - 3);
                                            }
                                            else if (fileInf.RENAME_PATH.EndsWith(":lp_ddc"))
                                            {
                                                fileInf.RENAME_PATH = fileInf.RENAME_PATH.Substring(0, fileInf.RENAME_PATH.Length - 7);
                                            }
                                            else if (fileInf.RENAME_PATH.EndsWith(":ct"))
                                            {
                                                fileInf.RENAME_PATH = fileInf.RENAME_PATH.Substring(0, fileInf.RENAME_PATH.Length - 3);
                                            }
                                            else if (fileInf.RENAME_PATH.EndsWith(":DATE_SIZE"))
                                            {
                                                fileInf.RENAME_PATH = fileInf.RENAME_PATH.Substring(0, fileInf.RENAME_PATH.Length - 10);
                                            }
                                            //End-to remove pi, lp_ddc, ct time stamp from our datasource

                                            if (fileInf.EVENT_INFO == "MV" || fileInf.EVENT_INFO == "MVZ" || fileInf.EVENT_INFO == "RE" || fileInf.EVENT_INFO == "REZ")
                                            {
                                                // For moves and renames the target path is scanned,
                                                // but only when it lies under this share's local
                                                // path; otherwise the row is skipped and, not being
                                                // in ChangedFiles, does not advance the share's
                                                // record number.
                                                if (fileInf.RENAME_PATH.StartsWith(m_IFSAShareInfo[Count].LogicalPath))
                                                {
                                                    fileInf.PATH_NAME = fileInf.RENAME_PATH;
                                                }
                                                else
                                                {
                                                    continue;
                                                }
                                            }

                                            // Temporary files and PDFs are skipped before any file
                                            // object is built.
                                            if (fileInf.PATH_NAME.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase) || fileInf.PATH_NAME.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                                            {
                                                continue;
                                            }

                                            // Splitting on ':' gives more than two parts only when
                                            // another colon follows the drive, as in D:\a\f.txt:s,
                                            // which becomes "D" + "\" + "\a\f.txt" = D\\a\f.txt;
                                            // the error paths in GetSensitive turn that form back
                                            // into D:\a\f.txt.
                                            string[] isUNCSyntax = fileInf.PATH_NAME.Split(new char[] { ':' });
                                            if (isUNCSyntax.Count() > 2)
                                            {
                                                fileInf.PATH_NAME = isUNCSyntax.First() + "\\" + isUNCSyntax[1];
                                            }
                                            fileInf.RiskLevelStream = string.IsNullOrEmpty(dr["RiskLevelStream"].ToString()) ? "" : dr["RiskLevelStream"].ToString();
                                            fileInf.USER_NAME = string.IsNullOrEmpty(dr["USER_NAME"].ToString()) ? "" : dr["USER_NAME"].ToString();
                                            // Despite its name, fileInf.LogicalPath receives the
                                            // UNC form: with local D:\Data and share \\srv\Data,
                                            // D:\Data\f.txt becomes \\srv\Data\f.txt. Replace
                                            // swaps every occurrence of the local prefix.
                                            fileInf.LogicalPath = fileInf.PATH_NAME.Replace(m_IFSAShareInfo[Count].LogicalPath, m_IFSAShareInfo[Count].SharePath);
                                            fileInf.UNCPath = fileInf.PATH_NAME;
                                            // GetSensitive checks existence, size and extension
                                            // through this FileInfo over the UNC path.
                                            fileInf.ObjFileInfo = new FileInfo(fileInf.LogicalPath);
                                            FilesLogicalPath.Add(fileInf.ObjFileInfo);
                                            ChangedFiles.Add(fileInf);
                                        }
                                    }
                                    cmd.Dispose();
                                }
                                // A completed read marks the FSA connection usable again.
                                m_bIsFSAMainSQLRunning = true;
                            }
                            catch (Exception exx)
                            {
                                // Rows read before the exception stay in ChangedFiles and are
                                // still scanned below.
                                WriteErrorLog("Query " + sqlQuery, "", m_LogFolderpath);
                                WriteErrorLog("Error In Query " + exx.Message, "", m_LogFolderpath);
                                m_bIsFSAMainSQLRunning = false;
                                UpdateErrorOfFSATOCentralDB("Agent unable to connect to File Server database.", ProfileID.ToString());
                            }

                            // A share with no qualifying rows counts toward the idle sleep; shares
                            // skipped by a failed connection or an exception do not.
                            if (ChangedFiles.Count() == 0)
                            {
                                WriteErrorLog("If no any changes occure at " + m_IFSAShareInfo[Count].LogicalPath, "", m_LogFolderpath);
                                WriteErrorLog("Share Path : " + m_IFSAShareInfo[Count].LogicalPath, "", m_LogFolderpath);
                                WriteErrorLog("Record ID : " + m_IFSAShareInfo[Count].RecordID, "", m_LogFolderpath);
                                iUnchangedShareCount++;
                            }
                            else
                            {
                                WriteErrorLog("Total Record Found  : " + ChangedFiles.Count().ToString() + " at Share " + m_IFSAShareInfo[Count].LogicalPath, "", m_LogFolderpath);
                                bIsRecordFound = true;

                                // The last row has the highest NUM because of ORDER BY NUM ASC, so
                                // the share resumes after it; RecordID ends with the value of the
                                // last share that had changes.
                                m_IFSAShareInfo[Count].RecordID = ChangedFiles.Last().Num;
                                RecordID = ChangedFiles.Last().Num;

                                Files = ChangedFiles;

                                try
                                {
                                    // These filters are lazy LINQ queries, evaluated as
                                    // GetSensitive enumerates them.
                                    if (ObjProfile.FileMask.Mode == "Include Selected")
                                    {
                                        // Include mode keeps files whose extension is listed,
                                        // ignoring case, and appends files matching a wildcard
                                        // mask; a file matching both is scanned twice.
                                        IncludeDataFiles = ChangedFiles.Where(file => IncludeFileExtention.Contains(file.ObjFileInfo.Extension, StringComparer.OrdinalIgnoreCase));
                                        // to include files which matches with wild card
                                        IncludeDataFiles = IncludeDataFiles.Concat(ChangedFiles.Where(file => IsMatchWildCard(IncludeWildCard, file.ObjFileInfo.Extension)));
                                    }
                                    else if (ObjProfile.FileMask.Mode == "Exclude Selected")
                                    {
                                        // Exclude mode drops listed extensions, then drops files
                                        // matching an exclude wildcard.
                                        ExcludeDataFiles = ChangedFiles.Where(file => !ExcludeFileExtention.Contains(file.ObjFileInfo.Extension, StringComparer.OrdinalIgnoreCase));
                                        IncludeDataFiles = ExcludeDataFiles.Where(file => !IsMatchWildCard(ExcludeWildCard, file.ObjFileInfo.Extension));
                                    }
                                    else
                                    {
                                        // Any other mode scans every changed file.
                                        IncludeDataFiles = Files;
                                    }

                                    //To run forloop for all the files in share folder and identify sensitive data in it
                                    if (IncludeDataFiles != null)
                                    {
                                        // First pass: failures go to the retry list instead of
                                        // straight into the error table.
                                        GetSensitive(ObjProfile, IncludeDataFiles, IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, m_IFSAShareInfo[Count].ServerIP, ProfileID, true);
                                    }
                                }
                                catch (Exception exx)
                                {
                                    WriteErrorLog(exx.Message, "", m_LogFolderpath);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on one share is logged and the loop moves on to the next
                            // share.
                            WriteErrorLog(ex.Message, "", m_LogFolderpath);
                        }
                    }

                    // Collection runs only after a pass that found rows to scan.
                    if (bIsRecordFound)
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                    }

                    // Retry pass with bIsFirst false, so failures now become error rows; the empty
                    // server argument makes those rows fall back to m_FileServer.
                    if (FailedFiles.Count > 0)
                    {
                        WriteErrorLog("Failed File Process : ", "", m_LogFolderpath);
                        GetSensitive(ObjProfile, FailedFiles, IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, "", ProfileID, false);
                    }

                    FailedFiles = new List<FSADataCollection>();

                    // GetSensitive has returned, so no worker adds rows while the table is copied
                    // and cleared.
                    m_TempFailedDataTable = m_FailedDataTable.Copy();
                    m_FailedDataTable.Clear();

                    if (m_TempFailedDataTable.Rows.Count > 0)
                    {
                        // Central first, SQLite second; if both fail, the snapshot is replaced by
                        // the next pass's copy.
                        if (!BulkErrorInfoInsertInMainDB(m_TempFailedDataTable))
                        {
                            if (InsertRowInSQLite(m_TempFailedDataTable))
                            {
                                m_TempFailedDataTable.Clear();
                            }
                        }
                    }

                    // Commits this pass's SQLite inserts and immediately reopens a transaction for
                    // the next.
                    ObjSQLiteHelper.CommitTransaction();
                    ObjSQLiteHelper.BeginTransaction();
                    // Drains SQLite here on every pass while central is up, in addition to the
                    // drain thread.
                    if (m_bIsCentralMainSQLRunning)
                    {
                        InsertDataSQLiteToMainDB(0, Macro.TOTALITEMTOMAINDB);
                    }


                    // The stamp is written only while running, so the deletion after the loop is
                    // not undone; delete plus append leaves just the current number in the file.
                    if (m_bIsThreadRunning)
                    {
                        if (m_IFSAShareInfo.Count() > 0)
                        {
                            if (string.IsNullOrEmpty(m_ProfileFolderpath))
                            {
                                string startupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                                m_ProfileFolderpath = startupPath.TrimEnd(new char[] { '\\' }) + "\\Profiles";
                            }
                            if (!Directory.Exists(m_ProfileFolderpath))
                            {
                                Directory.CreateDirectory(m_ProfileFolderpath);
                            }

                            if (File.Exists(m_ProfileFolderpath + m_RecordStamp))
                            {
                                File.Delete(m_ProfileFolderpath + m_RecordStamp);
                            }

                            File.AppendAllText(m_ProfileFolderpath + m_RecordStamp, RecordID.ToString());
                        }
                    }

                    // Sleep one minute only when every share reported no rows; with three shares
                    // and one failing to connect, at most two count as unchanged and no sleep
                    // happens.
                    if (iUnchangedShareCount == m_IFSAShareInfo.Count())
                    {
                        int IntervalTime = 60000;
                        WriteErrorLog("If no any changes occure at any Share of FSA then we wait for 1 minute", "", m_LogFolderpath);
                        Thread.Sleep(IntervalTime);
                    }
                }

                WriteErrorLog("End of While Loop ->  m_bIsThreadRunning : " + m_bIsThreadRunning, "", m_LogFolderpath);

                // A normal stop removes the stamp, so the next start uses the five-minute query
                // unless the change marker path applies.
                if (File.Exists(m_ProfileFolderpath + m_RecordStamp))
                {
                    File.Delete(m_ProfileFolderpath + m_RecordStamp);
                }

                // The drain thread is usually inside its five-minute sleep; Abort ends it and its
                // catch does not log the abort message.
                if (tSQLiteToMainDB.IsAlive)
                {
                    tSQLiteToMainDB.Abort();
                }

                // Closes the SQLite connection once the drain thread is gone.
                ObjSQLiteHelper.CloseConnection();

                WriteErrorLog("Real Time Classification End : ", "", m_LogFolderpath);
                WriteErrorLog("", "", m_LogFolderpath);

                if (m_CentralSqlConnection != null)
                {
                    m_CentralSqlConnection.Close();
                }
            }
            catch (Exception Ex)
            {
                // Any unhandled error ends the run, stores its message in ErrorString and returns
                // false.
                lock (Locker_FailedFilesCount)
                {
                    WriteErrorLog("StartRealTimeServer Error: " + Ex.Message, "", m_LogFolderpath);
                    ErrorString = Ex.Message;
                    bStatus = false;
                }
            }

            return bStatus;
        }

        /// <summary>
        /// To scan the given files against the patterns and tag the sensitive ones
        /// </summary>
        /// <param name="Files">It contains the files to scan</param>
        /// <param name="IRegexProfileCollection">It contains List<Pattern></param>
        /// <param name="IStringProfileCollection">It contains List<Pattern></param>
        public void GetSensitive(Profile ObjProfile, IEnumerable<FSADataCollection> Files, List<Pattern> IRegexProfileCollection, List<Pattern> IStringProfileCollection, List<Pattern> ICaseStringProfileCollection, string FileServer = "", int ProfileID = 0, bool bIsFirst = true)
        {
            // Scans each file once: reject missing or unsupported files, extract text by
            // extension, accumulate counts, and under Locker_Tags write tag streams, error or
            // match rows and batched tag lines. bIsFirst decides whether a failure is queued for
            // retry or recorded as an error row.
            try
            {
                // Tag lines gathered across workers, each behind a path header; only touched under
                // Locker_Tags.
                string strInterimFileContent = string.Empty;

                // Tagged files since the last cache commit, also changed only under Locker_Tags.
                int iLocalFileCount = 0;

                // Up to 20 files are processed at once; Files may be a lazy LINQ filter over
                // ChangedFiles or the FailedFiles list.
                Parallel.ForEach(Files, new ParallelOptions { MaxDegreeOfParallelism = 20 }, (FSADataCollection objFileInfo, ParallelLoopState state) =>
                {
                    try
                    {
                        // On stop, Break lets started bodies finish and this body also goes on
                        // with its file; after more than 10 such calls Stop is called, which
                        // throws the Stop-after-Break exception that the catch below ignores.
                        if (!m_bIsThreadRunning)
                        {
                            iLoopCount++;
                            ErrorString = "Last scan stopped before completion ";
                            WriteErrorLog("Stop Working ! ", "", m_LogFolderpath);
                            state.Break();
                            bParallelLoopBreak = true;
                            if (iLoopCount > 10)
                            {
                                iLoopCount = 0;
                                state.Stop();
                            }
                        }

                        // A missing file becomes an error row and ends this body; the classifier
                        // type is "RC" when the process runs from the checked executable name and
                        // "RTC" otherwise.
                        if (!objFileInfo.ObjFileInfo.Exists)
                        {
                            lock (Locker_FailedFilesCount)
                            {
                                if (FileServer == "")
                                {
                                    FileServer = this.m_FileServer;
                                }

                                Assembly a = Assembly.GetExecutingAssembly();

                                if (a.Location.EndsWith("SysazoDDCExt.exe"))
                                {
                                    // The D\\a\f.txt form built in the event reader, a path with
                                    // an inner double backslash but no leading one, is turned back
                                    // into D:\a\f.txt.
                                    if (objFileInfo.LogicalPath.Contains(@"\\") && !objFileInfo.LogicalPath.StartsWith(@"\\"))
                                    {
                                        string uncPath = objFileInfo.LogicalPath.Replace(@"\\", @":\");
                                        InsertRowInDataTable("RC", ObjProfile.DistributedClassifier, uncPath, "Could not reclassify file. Selected file could not be found.", DateTime.Now, "", FileServer, ProfileID);
                                    }
                                    else
                                    {
                                        InsertRowInDataTable("RC", ObjProfile.DistributedClassifier, objFileInfo.LogicalPath, "Could not reclassify file. Selected file could not be found.", DateTime.Now, "", FileServer, ProfileID);
                                    }
                                }
                                else
                                {
                                    if (objFileInfo.LogicalPath.Contains(@"\\") && !objFileInfo.LogicalPath.StartsWith(@"\\"))
                                    {
                                        string uncPath = objFileInfo.LogicalPath.Replace(@"\\", @":\");
                                        InsertRowInDataTable("RTC", ObjProfile.DistributedClassifier, uncPath, "Selected file(s) could not be found.", DateTime.Now, "", FileServer, ProfileID);
                                    }
                                    else
                                    {
                                        InsertRowInDataTable("RTC", ObjProfile.DistributedClassifier, objFileInfo.LogicalPath, "Selected file(s) could not be found.", DateTime.Now, "", FileServer, ProfileID);
                                    }
                                }
                            }
                            return;
                        }

                        // Size is added before the support check, so files rejected as unsupported
                        // still count toward the scanned total.
                        lock (Locker_FileSizeCount)
                        {
                            double fFileSize = objFileInfo.ObjFileInfo.Length / 1024F / 1024F;

                            dScannedFileInGB = dScannedFileInGB + (fFileSize / 1024);
                        }

                        //To check in the file narrow scans file list, if any matches it returns
                        bool bIsNotSupported;
                        // Read under a lock on the list because other workers may append to it
                        // after an IFilter failure; the comparison is case-sensitive, so .PDF
                        // passes this check.
                        lock (NotSupportedFileExtention)
                        {
                            bIsNotSupported = NotSupportedFileExtention.Contains(objFileInfo.ObjFileInfo.Extension);
                        }
                        if (bIsNotSupported)
                        {
                            lock (Locker_FailedFilesCount)
                            {
                                if (FileServer == "")
                                {
                                    FileServer = this.m_FileServer;
                                }

                                InsertRowInDataTable("RTC", ObjProfile.DistributedClassifier, objFileInfo.ObjFileInfo.FullName, "File type is not supported.", DateTime.Now, "", FileServer, ProfileID);
                            }
                            return;
                        }

                        //Track timestamp of the scanning file
                        DateTime dLastWriteTime = objFileInfo.ObjFileInfo.LastWriteTime;

                        // Each file gets its own count array, sized and ordered like the three
                        // pattern collections.
                        ErrorDetail ErrorDetails = new ErrorDetail();
                        int[] iMatchCount = new int[IRegexProfileCollection.Count() + IStringProfileCollection.Count() + ICaseStringProfileCollection.Count()];
                        // Office Open XML and OpenDocument files are opened as zip archives and
                        // only their text parts are read; other files except .txt go through
                        // IFilter.
                        if (objFileInfo.ObjFileInfo.Extension == ".docx" || objFileInfo.ObjFileInfo.Extension == ".xlsx" || objFileInfo.ObjFileInfo.Extension == ".pptx" || objFileInfo.ObjFileInfo.Extension == ".odt" || objFileInfo.ObjFileInfo.Extension == ".ods" || objFileInfo.ObjFileInfo.Extension == ".odp" || objFileInfo.ObjFileInfo.Extension == ".pptm" || objFileInfo.ObjFileInfo.Extension == ".docm" || objFileInfo.ObjFileInfo.Extension == ".xlsm")
                        {
                            if (objFileInfo.ObjFileInfo.Extension == ".docx" || objFileInfo.ObjFileInfo.Extension == ".docm")
                            {
                                // Zero-length documents are not opened, leaving all counts at
                                // zero.
                                if (objFileInfo.ObjFileInfo.Length > 0)
                                {
                                    ParseData(objFileInfo.ObjFileInfo.FullName, "word/document.xml", IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ErrorDetails);
                                }
                            }
                            else if (objFileInfo.ObjFileInfo.Extension == ".xlsx" || objFileInfo.ObjFileInfo.Extension == ".xlsm")
                            {
                                // Spreadsheets are parsed whatever their size; an empty one fails
                                // to open as an archive, and that exception reaches this body's
                                // catch and later the error-message mapping in
                                // InsertRowInDataTable.
                                ParseDataXl(objFileInfo.ObjFileInfo.FullName, "xl/sharedStrings.xml", IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ErrorDetails);
                            }
                            else if (objFileInfo.ObjFileInfo.Extension == ".pptx" || objFileInfo.ObjFileInfo.Extension == ".pptm")
                            {
                                // Zero-length presentations are skipped the same way.
                                if (objFileInfo.ObjFileInfo.Length > 0)
                                {
                                    ParsePPT(objFileInfo.ObjFileInfo.FullName, IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ErrorDetails);
                                }
                            }
                            else if (objFileInfo.ObjFileInfo.Extension == ".ods" || objFileInfo.ObjFileInfo.Extension == ".odp" || objFileInfo.ObjFileInfo.Extension == ".odt")
                            {
                                // OpenDocument text, spreadsheets and presentations all keep their
                                // text in content.xml.
                                ParseDataOds(objFileInfo.ObjFileInfo.FullName, "content.xml", IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ErrorDetails);
                            }
                            else
                            {
                                ParseData(objFileInfo.ObjFileInfo.FullName, "content.xml", IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ErrorDetails);
                            }
                        }
                        else if (objFileInfo.ObjFileInfo.Extension == ".txt")
                        {
                            string sText = "";
                            // Small text files are read whole; larger ones are read line by line
                            // into chunks, and because ReadLine drops line breaks, consecutive
                            // lines are joined without a separator.
                            if (objFileInfo.ObjFileInfo.Length < Macro.ONETIMEPROCESSFILESIZEINKB)
                            {
                                using (var txtReader = new StreamReader(objFileInfo.ObjFileInfo.FullName))
                                {
                                    sText = txtReader.ReadToEnd();
                                }

                                ReadData(sText, IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ErrorDetails);
                            }
                            else
                            {
                                using (var objReader = new StreamReader(objFileInfo.ObjFileInfo.FullName))
                                {
                                    string line = "";
                                    while ((line = objReader.ReadLine()) != null)
                                    {
                                        sText = sText + line;
                                        // A chunk is classified once it exceeds
                                        // Macro.CHUNKFILESIZEINKB characters, then restarted
                                        // empty.
                                        if (sText.Length > Macro.CHUNKFILESIZEINKB)
                                        {
                                            ReadData(sText, IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ErrorDetails);
                                            sText = "";
                                        }
                                    }
                                }
                                // The remainder after the last full chunk is classified too;
                                // ReadData ignores an empty string.
                                ReadData(sText, IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ErrorDetails);
                            }
                        }
                        else
                        {
                            try
                            {
                                // IFilter extraction runs under Locker_Tags, one file at a time,
                                // and the whole text is read before classification.
                                lock (Locker_Tags)
                                {
                                    using (TextReader reader = new FilterReader(objFileInfo.ObjFileInfo.FullName))
                                    {
                                        ReadData(reader.ReadToEnd(), IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ErrorDetails);
                                        reader.Close();
                                        reader.Dispose();
                                    }
                                }
                            }
                            catch (Exception Ex)
                            {
                                // No IFilter for the extension: it joins the not-supported list,
                                // so later files with it are rejected up front, and one error row
                                // is recorded.
                                if (Ex.Message.Contains("No IFilter defined for"))
                                {
                                    if (File.Exists(objFileInfo.ObjFileInfo.FullName))
                                    {
                                        ErrorDetails.bIsSuccess = false;
                                        ErrorDetails.strErrorMessage = Ex.Message;

                                        lock (NotSupportedFileExtention)
                                        {
                                            NotSupportedFileExtention.Add(objFileInfo.ObjFileInfo.Extension);
                                        }

                                        lock (Locker_FailedFilesCount)
                                        {
                                            if (FileServer == "")
                                            {
                                                FileServer = this.m_FileServer;
                                            }

                                            if (Ex.Message.Contains("No IFilter defined for "))
                                            {
                                                InsertRowInDataTable("RTC", ObjProfile.DistributedClassifier, objFileInfo.ObjFileInfo.FullName, "File type is not supported.", DateTime.Now, "", FileServer, ProfileID);
                                            }
                                            else
                                            {
                                                InsertRowInDataTable("RTC", ObjProfile.DistributedClassifier, objFileInfo.ObjFileInfo.FullName, Ex.Message, DateTime.Now, "", FileServer, ProfileID);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // The file disappeared between the existence check and
                                        // extraction.
                                        ErrorDetails.bIsSuccess = false;
                                        ErrorDetails.strErrorMessage = "File not found " + objFileInfo.ObjFileInfo.FullName;
                                        lock (Locker_FailedFilesCount)
                                        {
                                            if (FileServer == "")
                                            {
                                                FileServer = this.m_FileServer;
                                            }

                                            InsertRowInDataTable("RTC", ObjProfile.DistributedClassifier, objFileInfo.ObjFileInfo.FullName, "File not found " + objFileInfo.ObjFileInfo.FullName, DateTime.Now, "", FileServer, ProfileID);
                                        }
                                        return;
                                    }
                                }
                                else
                                {
                                    // Other extraction errors mark the file failed; the branch
                                    // after tagging queues it for retry or records it.
                                    ErrorDetails.bIsSuccess = false;
                                    ErrorDetails.strErrorMessage = Ex.Message;
                                }
                            }
                        }

                        // Parsers report failure through ErrorDetails instead of throwing, so this
                        // flag decides between tagging and failure handling.
                        if (ErrorDetails.bIsSuccess)
                        {
                            bool bIsTagging = false;
                            try
                            {
                                // Monitor.Enter with a ref flag lets finally release the lock only
                                // when it was actually taken.
                                System.Threading.Monitor.Enter(Locker_Tags, ref bIsTagging);

                                iLocalFileCount++;
                                string ContentStream = "";
                                string RiskLevelStream = "";
                                // Builds the compact tag XML plus the separator-joined pattern
                                // names and risk levels from this file's counts.
                                string ReplacedTags = PrepareTaggingString(ObjProfile.Templates, IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, iMatchCount, ref ContentStream, ref RiskLevelStream);
                                // A tag string this short holds no match, so it becomes empty; the
                                // streams below are then written with empty tags and no match row
                                // is added.
                                if (ReplacedTags.Length < 10)
                                {
                                    ReplacedTags = "";
                                }
                                // Uses the write time captured before the streams were written,
                                // formatted MM/dd/yyyy HH:mm:ss.
                                string strLastWriteTime = dLastWriteTime.ToString("MM") + "/" + dLastWriteTime.ToString("dd") + "/" + dLastWriteTime.ToString("yyyy") + " " + dLastWriteTime.ToString("HH") + ":" + dLastWriteTime.ToString("mm") + ":" + dLastWriteTime.ToString("ss");

                                // The same <PCHK>…</PCHK><DATE>…</DATE><SIZE>…</SIZE> layout that
                                // checkNewOrModified rebuilds and compares to decide whether a
                                // file needs another scan.
                                string strExtendAttribute = "<PCHK>" + ObjProfile.ProfileChecksum + "</PCHK><DATE>" + strLastWriteTime + "</DATE><SIZE>" + objFileInfo.ObjFileInfo.Length.ToString() + "</SIZE>";

                                //Write dump details in alternate information stream of scanning file
                                //and use them as input while writing log in Database
                                m_PInvokeWin32Api.WriteAlternateStream(objFileInfo.ObjFileInfo.FullName, "lp_ddc", ReplacedTags);
                                // The event reader strips :pi, :lp_ddc, :ct and :DATE_SIZE from
                                // logged paths, so events recorded against these streams resolve
                                // to this file.
                                m_PInvokeWin32Api.WriteAlternateStream(objFileInfo.ObjFileInfo.FullName, "pi", ProfileID.ToString());

                                m_PInvokeWin32Api.WriteAlternateStream(objFileInfo.ObjFileInfo.FullName, "DATE_SIZE", strExtendAttribute);

                                DateTime dCurrentTime = DateTime.Now;
                                string dLastModificationTimeStamp = dCurrentTime.ToString("MM") + "/" + dCurrentTime.ToString("dd") + "/" + dCurrentTime.ToString("yyyy") + " " + dCurrentTime.ToString("HH") + ":" + dCurrentTime.ToString("mm") + ":" + dCurrentTime.ToString("ss");

                                // ct holds the scan time; afterwards the file's original last
                                // write time is restored, so the stream writes do not change its
                                // modification time.
                                m_PInvokeWin32Api.WriteAlternateStream(objFileInfo.ObjFileInfo.FullName, "ct", dLastModificationTimeStamp);

                                //MatchCount
                                iMatchCount = new int[IRegexProfileCollection.Count()];

                                //Update LastWriteTime of scanning file
                                File.SetLastWriteTime(objFileInfo.ObjFileInfo.FullName, dLastWriteTime);

                                // Counts the scanned file and may flush queued error rows, all
                                // while Locker_Tags is held.
                                InsertFailedData(objFileInfo.ObjFileInfo, ReplacedTags, bIsFirst, ref m_TempFailedDT, ref m_CopyDataTable, ErrorDetails);

                                // Only files with at least one match get a row keyed by their
                                // event record number.
                                if (ReplacedTags != "")
                                {
                                    InsertDataInRealTimeTable(objFileInfo.Num, ContentStream, RiskLevelStream);
                                }

                                // yyyy_MM_dd_HH_mm_ss_tt keeps a 24-hour time and still appends
                                // the AM/PM designator.
                                string FSClassifiedId = "{0}_{1}_{2}_{3}_{4}_{5}_{6}";
                                string scannedDateTime = string.Format(FSClassifiedId, dCurrentTime.ToString("yyyy"), dCurrentTime.ToString("MM"), dCurrentTime.ToString("dd"), dCurrentTime.ToString("HH"), dCurrentTime.ToString("mm"), dCurrentTime.ToString("ss"), dCurrentTime.ToString("tt"));

                                // Last access is read in UTC, while the scan time above is local.
                                DateTime LastAccessTimeNew = File.GetLastAccessTimeUtc(objFileInfo.ObjFileInfo.FullName);
                                string LogTimeStamp = string.Empty;
                                string LogTimeStampFormat = "{0}_{1}_{2}_{3}_{4}_{5}_{6}";
                                LogTimeStamp = string.Format(LogTimeStampFormat, LastAccessTimeNew.ToString("yyyy"), LastAccessTimeNew.ToString("MM"), LastAccessTimeNew.ToString("dd"), LastAccessTimeNew.ToString("HH"), LastAccessTimeNew.ToString("mm"), LastAccessTimeNew.ToString("ss"), LastAccessTimeNew.ToString("tt"));

                                //ignore malformed file path
                                string strFileLogicalPath = objFileInfo.ObjFileInfo.FullName.Replace(@"\\?\UNC\", @"\\");

                                // For windows components the UNC prefix of the first share that
                                // starts the path is swapped for its local path; if no share
                                // matches, First throws and the empty catch keeps the path
                                // unchanged.
                                if (m_ComponentType == "windows")
                                {
                                    var file = m_IFSAShareInfo.Where(f => strFileLogicalPath.StartsWith(f.SharePath));

                                    try
                                    {
                                        string spath = file.First().SharePath;
                                        string lpath = file.First().LogicalPath;

                                        int index = strFileLogicalPath.IndexOf(spath, StringComparison.OrdinalIgnoreCase);

                                        strFileLogicalPath = strFileLogicalPath.Remove(index, spath.Length);
                                        strFileLogicalPath = strFileLogicalPath.Insert(index, lpath);
                                    }
                                    catch
                                    {

                                    }
                                }

                                // A leading ?\UNC\ still present at this point is rewritten to \\.
                                if (strFileLogicalPath.StartsWith("?"))
                                {
                                    strFileLogicalPath = strFileLogicalPath.Replace(@"?\UNC\", @"\\");
                                }

                                // This header replaces "<ps>" in the tag string, adding path, scan
                                // time, last access, server and profile id.
                                string sRename = string.Format("<ps><fp>{0}</fp><lmdt>{1}</lmdt><lat>{2}</lat><srv>{3}</srv><pr>{4}</pr>", strFileLogicalPath, scannedDateTime, LogTimeStamp, FileServer, ProfileID);

                                strInterimFileContent = strInterimFileContent + ReplacedTags.Replace("<ps>", sRename) + Environment.NewLine;

                                //Dump the data in cache in bunches of 100

                                if (iLocalFileCount != 0 && iLocalFileCount > 100)
                                {
                                    // Every 101st tagged file flushes: the batch goes to
                                    // SqlHelper.CommitToFile, then pending match rows are
                                    // uploaded.
                                    WriteErrorLog("Insert Data in Waiting List : ", "", m_LogFolderpath);
                                    iLocalFileCount = 0;

                                    SqlHelper.CommitToFile(strInterimFileContent);

                                    strInterimFileContent = string.Empty;

                                    UpdateRealTimeData();

                                    GC.Collect();
                                }
                            }
                            finally
                            {
                                if (bIsTagging)
                                {
                                    System.Threading.Monitor.Exit(Locker_Tags);
                                }
                            }
                        }
                        else
                        {
                            // Missing-IFilter failures were already recorded; other failures are
                            // queued for one retry on the first pass or recorded on the retry
                            // pass.
                            if (!ErrorDetails.strErrorMessage.Contains("No IFilter defined for"))
                            {
                                if (bIsFirst)
                                {
                                    lock (Locker_FailedFilesCount)
                                    {
                                        //To add files in list failed for rescan
                                        if (!this.FailedFiles.Contains(objFileInfo))
                                        {
                                            this.FailedFiles.Add(objFileInfo);
                                        }
                                    }
                                }
                                else
                                {
                                    lock (Locker_FailedFilesCount)
                                    {
                                        if (FileServer == "")
                                        {
                                            FileServer = this.m_FileServer;
                                        }
                                        InsertRowInDataTable("RTC", ObjProfile.DistributedClassifier, objFileInfo.ObjFileInfo.FullName, ErrorDetails.strErrorMessage, DateTime.Now, "", FileServer, ProfileID);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception Ex)
                    {
                        // The Stop-after-Break exception is expected during shutdown; any other
                        // exception gets the same retry-or-record handling.
                        if (!Ex.Message.Contains("Stop was called after Break was called"))
                        {
                            if (bIsFirst)
                            {
                                lock (Locker_FailedFilesCount)
                                {
                                    //To add files in list failed for rescan
                                    if (!this.FailedFiles.Contains(objFileInfo))
                                    {
                                        this.FailedFiles.Add(objFileInfo);
                                    }
                                }
                            }
                            else
                            {
                                lock (Locker_FailedFilesCount)
                                {
                                    if (FileServer == "")
                                    {
                                        FileServer = this.m_FileServer;
                                    }
                                    InsertRowInDataTable("RTC", ObjProfile.DistributedClassifier, objFileInfo.ObjFileInfo.FullName, Ex.Message, DateTime.Now, "", FileServer, ProfileID);
                                }
                            }
                        }
                    }
                });

                // Remaining tag lines and match rows are written after all workers finish; here
                // the upload comes before the cache write, the reverse of the in-loop order.
                if (!string.IsNullOrEmpty(strInterimFileContent))
                {
                    UpdateRealTimeData();
                    SqlHelper.CommitToFile(strInterimFileContent);

                    strInterimFileContent = string.Empty;

                    GC.Collect();
                }
            }
            catch (Exception Ex)
            {
                // An aggregate exception from Parallel.ForEach is recorded once, against the
                // folder of the last file in the input.
                if (Ex.Message.StartsWith("One or more errors occurred"))
                {
                    lock (Locker_FailedFilesCount)
                    {
                        InsertRowInDataTable("RTC", ObjProfile.DistributedClassifier, Files.Last().ObjFileInfo.DirectoryName, Ex.Message, DateTime.Now, "", FileServer, ProfileID);
                    }
                }

                WriteErrorLog("Get GetSensitive Function : ", Ex.Message, m_LogFolderpath);
            }
        }

        /// <summary>
        /// To Translate UNCPath to local path
        /// </summary>
        /// <param name="uncPath">It contains UNC path</param>
        /// <param name="userName">Domain with username</param>
        /// <param name="password">Encrypted password for domain user name combination</param>
        /// <returns>It contains translated path</returns>
        private static string TranslateUncToLogicalPath(string uncPath, string userName, string password)
        {
            // Expects the long-path form: \\?\UNC\srv\Data\a loses every double backslash and
            // becomes ?\UNC\srv\Data\a, so the tokens are ?, UNC, srv, Data, a, with the server at
            // index 2 and the share at index 3.
            try
            {
                uncPath = uncPath.Replace(@"\\", "");

                string[] tokens = uncPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);

                // Fewer than four tokens: the path is returned with its double backslashes
                // removed.
                if (tokens.Length < 4) return uncPath;

                // A cached share root plus the remaining tokens: root D:\Data and token a give
                // D:\Data\a.
                if (UNCToLogicalPath.ContainsKey(tokens[3]))
                {
                    string logicalPath = UNCToLogicalPath[tokens[3]];
                    logicalPath = logicalPath.TrimEnd(new char[] { '\\' }) + @"\";
                    for (int i = 4; i < tokens.Length; i++)
                    {
                        logicalPath = logicalPath.EndsWith(@"\") ? logicalPath + tokens[i] : logicalPath + @"\" + tokens[i];
                    }
                    return logicalPath;

                }

                // The first WMI attempt uses the current identity; its errors are swallowed and
                // lead to the credential retry.
                ManagementScope objScope = new ManagementScope(@"\\" + tokens[2] + @"\root\cimv2");
                // Second Name alternative built from server and share, with backslashes doubled
                // for the WQL string literal.
                string sPathWithDollarSign = @"\\\\" + tokens[2] + @"\\" + tokens[3].Replace("'", @"\'");
                // Single quotes in the share name are backslash-escaped for the WQL literal.
                SelectQuery sQuery = new SelectQuery("Select * From Win32_Share Where Name = '" + tokens[3].Replace("'", @"\'") + "' or Name = '" + sPathWithDollarSign + "'");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(objScope, sQuery);
                ManagementObjectCollection generalInfo = null;

                try
                {
                    generalInfo = searcher.Get();
                }
                catch { }

                // Retry with explicit credentials; the password arrives encrypted and is decrypted
                // here.
                if (generalInfo == null || generalInfo.Count <= 0)
                {
                    objScope = new ManagementScope(@"\\" + tokens[2] + @"\root\cimv2");

                    ConnectionOptions co = new ConnectionOptions();
                    co.Impersonation = ImpersonationLevel.Impersonate;
                    co.Username = userName;
                    co.Password = SysazoEncryption.DecryptString(password);

                    objScope.Options = co;

                    sQuery = new SelectQuery("Select * From Win32_Share Where Name = '" + tokens[3].Replace("'", @"\'") + "' or Name = '" + sPathWithDollarSign + "'");
                    searcher = new ManagementObjectSearcher(objScope, sQuery);

                    generalInfo = searcher.Get();
                }

                string path = string.Empty;
                string originalPath = string.Empty;
                // If several shares match, the last one's path wins; with none, path stays empty.
                foreach (ManagementObject mo in generalInfo)
                {
                    path = mo["path"].ToString();
                    originalPath = mo["path"].ToString();
                }

                if (tokens.Length > 4)
                {
                    for (int i = 4; i < tokens.Length; i++)
                    {
                        path = path.EndsWith(@"\") ? path + tokens[i] : path + @"\" + tokens[i];
                    }
                }
                // Caches the share root, not the extended path; Add throws if the key was added
                // meanwhile, and the catch then returns the stripped input.
                UNCToLogicalPath.Add(tokens[3], originalPath);
                return path;
            }
            catch (Exception ex)
            {
                return uncPath;
            }
        }

        /// <summary>
        /// To convert UNCPath to LogicalPath  
        /// </summary>
        /// <param name="UNCPath">It contains UNC path of folder</param>
        /// <param name="DomainNameWithUserName">Domain with user name</param>
        /// <param name="Password">Password for domain user name combination</param>
        /// <returns>LogicalPath of the given UNC path</returns>
        public string GetLogicalPathFromSharePath(string UNCPath, string DomainNameWithUserName, string Password, bool bIsFirst = false, bool bIsLocal = false)
        {
            // Resolves \\srv\Data\Sub to the server's local folder for share Data plus the
            // remaining tokens, trying the given credentials first and falling back once; failures
            // return a bracketed marker string that callers store as the share's LogicalPath.
            string LogicalPath = string.Empty;
            try
            {
                if (!bIsLocal)
                {
                    // \\srv\Data\Sub becomes srv\Data\Sub and splits into srv, Data, Sub.
                    UNCPath = UNCPath.Replace(@"\\", "");

                    string[] tokens = UNCPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    if (tokens.Length < 2)
                        return "[UNRESOLVED UNC PATH: " + UNCPath + "]";

                    ConnectionOptions co = new ConnectionOptions();
                    co.Username = DomainNameWithUserName;
                    co.Password = Password;

                    ManagementScope objScope = new ManagementScope(@"\\" + tokens[0] + @"\root\cimv2", co);
                    SelectQuery sQuery = new SelectQuery("Select * From Win32_Share Where Name = '" + tokens[1].Replace("'", @"\'") + "'");
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(objScope, sQuery);
                    // No matching share leaves LogicalPath empty, and appending then gives \Sub.
                    foreach (ManagementObject generalInfo in searcher.Get())
                    {
                        LogicalPath = generalInfo["path"].ToString();
                    }
                    if (tokens.Length > 2)
                    {
                        // D:\Data plus Sub gives D:\Data\Sub; D:\ plus Sub gives D:\Sub.
                        for (int i = 2; i < tokens.Length; i++)
                            LogicalPath = LogicalPath.EndsWith(@"\") ? LogicalPath + tokens[i] : LogicalPath + @"\" + tokens[i];
                    }
                }
                else
                {
                    // Local variant: the same query without credentials, used when WMI refuses
                    // credentials on a local connection.
                    UNCPath = UNCPath.Replace(@"\\", "");

                    string[] tokens = UNCPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    if (tokens.Length < 2)
                        return "[UNRESOLVED UNC PATH: " + UNCPath + "]";

                    ManagementScope objScope = new ManagementScope(@"\\" + tokens[0] + @"\root\cimv2");
                    SelectQuery sQuery = new SelectQuery("Select * From Win32_Share Where Name = '" + tokens[1].Replace("'", @"\'") + "'");
                    ManagementObjectSearcher searcher = new ManagementObjectSearcher(objScope, sQuery);
                    foreach (ManagementObject generalInfo in searcher.Get())
                    {
                        LogicalPath = generalInfo["path"].ToString();
                    }
                    if (tokens.Length > 2)
                    {
                        for (int i = 2; i < tokens.Length; i++)
                            LogicalPath = LogicalPath.EndsWith(@"\") ? LogicalPath + tokens[i] : LogicalPath + @"\" + tokens[i];
                    }
                }

                return LogicalPath;
            }
            catch (Exception ex)
            {
                WriteErrorLog("GetLogicalPathFromSharePath  Error : " + ex.Message, "", m_LogFolderpath);

                // Exactly one retry: the recursive call passes bIsFirst true, so its own failure
                // returns the error marker. The retry receives the already stripped path, which
                // the Replace leaves unchanged.
                if (!bIsFirst)
                {
                    if (ex.Message.Contains("User credentials cannot be used for local connections"))
                    {
                        bIsLocal = true;
                        return GetLogicalPathFromSharePath(UNCPath, "", "", true, bIsLocal);
                    }
                    else
                    {
                        string strusername = DomainNameWithUserName.Split(new char[] { '\\' }).Last();
                        return GetLogicalPathFromSharePath(UNCPath, strusername, Password, true);
                    }
                }
                else
                {
                    return "[ERROR RESOLVING UNC PATH: " + UNCPath + ": " + ex.Message + "]";
                }
            }
        }

        /// <summary>
        /// Count the scanned file and flush collected failed file details to SQLite or DB
        /// </summary>
        /// <param name="objFileInfo">It contains FileInfo object</param>
        /// <param name="Tags">It contains rules</param>
        /// <param name="bIsFirst">To rescan failed deatils</param>
        private void InsertFailedData(FileInfo objFileInfo, string Tags, bool bIsFirst, ref bool TempFailedDT, ref bool CopyDataTable, ErrorDetail ObjErrorDetails)
        {
            // Called after each tagged file: counts it, and every 1001st call triggers a GC, a
            // throttled central reconnect and a snapshot request; then any pending snapshot is
            // written.
            try
            {
                lock (Locker_ScannedFilesCount)
                {
                    if (bIsFirst)
                    {
                        m_ScannedFilesCount++;
                    }

                    iTempCount++;
                    // Past 1000 calls the counter resets; the snapshot request stays set until a
                    // snapshot is actually taken.
                    if (iTempCount > 1000)
                    {
                        GC.Collect();
                        GC.WaitForPendingFinalizers();

                        iTempCount = 0;

                        CopyDataTable = true;

                        // At most once per 180 minutes a lost central connection is re-established
                        // here.
                        if (CheckTimeIntervalInMin(180, ref dLastWriteTime))
                        {
                            if (!m_bIsCentralMainSQLRunning)
                            {
                                bool bCentralReadDBInfo = ReadCentralDBInfo(m_DllFolderPath + "\\dbinfo.dat");
                                bool bCentralMakeSQLConnection = MakeSQLConnectionCentralDB(m_CentralDBInfo);
                                bool bCentralCheckErrorTableExistance = CheckErrorTableExistance();
                                if (bCentralReadDBInfo && bCentralMakeSQLConnection && bCentralCheckErrorTableExistance)
                                {
                                    m_bIsCentralMainSQLRunning = true;
                                    if (!m_bSQLiteToMainDB)
                                    {
                                        SQLiteToMainDB();
                                    }
                                }
                                else
                                {
                                    m_bIsCentralMainSQLRunning = false;
                                }
                            }
                        }
                    }
                }

                // Snapshot only when there are rows; otherwise the request stays pending.
                if (CopyDataTable)
                {
                    lock (Locker_FailedFilesCount)
                    {
                        if (m_FailedDataTable.Rows.Count > 0)
                        {
                            m_TempFailedDataTable = m_FailedDataTable.Copy();
                            m_FailedDataTable.Clear();
                            TempFailedDT = true;
                            CopyDataTable = false;
                        }
                    }
                }

                // A pending snapshot is written on every call until it succeeds, so a failed write
                // is retried with the next file.
                if (TempFailedDT)
                {
                    lock (Locker_FailedDataTable)
                    {
                        if (m_TempFailedDataTable.Rows.Count > 0)
                        {
                            //Dataflow with Down Time
                            if (m_bSQLiteToMainDB)
                            {
                                // Drain-thread mode: rows always go to SQLite and the thread moves
                                // them on.
                                if (InsertRowInSQLite(m_TempFailedDataTable))
                                {
                                    m_TempFailedDataTable.Clear();
                                    TempFailedDT = false;
                                }
                            }
                            //Bulk not Downtime dataflow
                            else
                            {
                                // Direct mode: central bulk copy first, SQLite only if that fails.
                                if (!BulkErrorInfoInsertInMainDB(m_TempFailedDataTable))
                                {
                                    if (InsertRowInSQLite(m_TempFailedDataTable))
                                    {
                                        m_TempFailedDataTable.Clear();
                                        TempFailedDT = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
            }
        }

        /// <summary>
        /// Same flush as the counting overload but unconditional: called from InsertRowInDataTable
        /// once over 100 error rows are pending, it always requests a snapshot and runs the
        /// throttled reconnect check.
        /// </summary>
        private void InsertFailedData(ref bool TempFailedDT, ref bool CopyDataTable)
        {
            try
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();

                CopyDataTable = true;

                if (CheckTimeIntervalInMin(180, ref dLastWriteTime))
                {
                    if (!m_bIsCentralMainSQLRunning)
                    {
                        bool bCentralReadDBInfo = ReadCentralDBInfo(m_DllFolderPath + "\\dbinfo.dat");
                        bool bCentralMakeSQLConnection = MakeSQLConnectionCentralDB(m_CentralDBInfo);
                        bool bCentralCheckErrorTableExistance = CheckErrorTableExistance();
                        if (bCentralReadDBInfo && bCentralMakeSQLConnection && bCentralCheckErrorTableExistance)
                        {
                            m_bIsCentralMainSQLRunning = true;
                            if (!m_bSQLiteToMainDB)
                            {
                                SQLiteToMainDB();
                            }
                        }
                        else
                        {
                            m_bIsCentralMainSQLRunning = false;
                        }
                    }
                }

                if (CopyDataTable)
                {
                    lock (Locker_FailedFilesCount)
                    {
                        if (m_FailedDataTable.Rows.Count > 0)
                        {
                            m_TempFailedDataTable = m_FailedDataTable.Copy();
                            m_FailedDataTable.Clear();
                            TempFailedDT = true;
                            CopyDataTable = false;
                        }
                    }
                }

                if (TempFailedDT)
                {
                    lock (Locker_FailedDataTable)
                    {
                        if (m_TempFailedDataTable.Rows.Count > 0)
                        {
                            //Dataflow with Down Time
                            if (m_bSQLiteToMainDB)
                            {
                                if (InsertRowInSQLite(m_TempFailedDataTable))
                                {
                                    m_TempFailedDataTable.Clear();
                                    TempFailedDT = false;
                                }
                            }
                            //Bulk not Downtime dataflow
                            else
                            {
                                if (!BulkErrorInfoInsertInMainDB(m_TempFailedDataTable))
                                {
                                    if (InsertRowInSQLite(m_TempFailedDataTable))
                                    {
                                        m_TempFailedDataTable.Clear();
                                        TempFailedDT = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
            }
        }

        /// <summary>
        /// Check if scanning file is New or Modified
        /// </summary>
        /// <param name="ObjProfile">Profile instance to access Checksum</param>
        /// <param name="ObjFileInfo">It contains FileInfo object</param>
        /// <returns>true if file is New or Modified else false</returns>
        public bool checkNewOrModified(Profile ObjProfile, FSADataCollection ObjFileInfo, string ProfileCheckSum, bool bIsFirst, string FileServer, int ProfileId)
        {
            // True means scan the file; false means its DATE_SIZE stream already holds this
            // profile checksum with the current write time and size.
            bool b_Status = true;
            try
            {
                long FileSize = ObjFileInfo.ObjFileInfo.Length;
                string LastWriteTime = ObjFileInfo.ObjFileInfo.LastWriteTime.ToString("MM") + "/" + ObjFileInfo.ObjFileInfo.LastWriteTime.ToString("dd") + "/" + ObjFileInfo.ObjFileInfo.LastWriteTime.ToString("yyyy") + " " + ObjFileInfo.ObjFileInfo.LastWriteTime.ToString("HH") + ":" + ObjFileInfo.ObjFileInfo.LastWriteTime.ToString("mm") + ":" + ObjFileInfo.ObjFileInfo.LastWriteTime.ToString("ss");

                // Rebuilds exactly the string GetSensitive writes, so a change of profile
                // checksum, write time or size makes the comparison fail.
                string strExtendattribute = "<PCHK>" + ProfileCheckSum + "</PCHK><DATE>" + LastWriteTime + "</DATE><SIZE>" + FileSize.ToString() + "</SIZE>";
                string strNTFSProperty = PInvokeWin32Api.ReadAlternateStream(ObjFileInfo.ObjFileInfo.FullName, "DATE_SIZE");

                // Compared whenever the stream has content or the file is non-empty; a match
                // counts the file as scanned and returns false, a mismatch falls through to true,
                // and an empty stream on a zero-byte file returns true at once.
                if (strNTFSProperty != "" || FileSize != 0)
                {
                    if (strExtendattribute == strNTFSProperty)
                    {
                        lock (Locker_ScannedFilesCount)
                        {
                            if (bIsFirst)
                            {
                                m_ScannedFilesCount++;
                            }
                        }

                        return false;
                    }
                }
                else
                {
                    return true;
                }
            }
            catch (Exception Ex)
            {
                // On error the file is queued for retry or recorded, and the method still returns
                // true.
                if (bIsFirst)
                {
                    lock (Locker_FailedFilesCount)
                    {
                        //To add files in list failed for rescan
                        if (!this.FailedFiles.Contains(ObjFileInfo))
                        {
                            this.FailedFiles.Add(ObjFileInfo);
                        }
                    }
                }
                else
                {
                    lock (Locker_FailedFilesCount)
                    {
                        InsertRowInDataTable("RTC", ObjProfile.DistributedClassifier, ObjFileInfo.ObjFileInfo.FullName, Ex.Message, DateTime.Now, "", FileServer, ProfileId);
                    }
                }
            }

            return b_Status;
        }

        /// <summary>
        /// To parse the content of xlsx and xlsm file
        /// </summary>
        /// <param name="filePath">It contains file path</param>
        /// <param name="IRegexProfileCollection">It contains a list of reges pattern names</param>
        /// <param name="IStringProfileCollection">It contains list of string pattern names</param>
        private void ParseDataXl(string filePath, string loc, List<Pattern> IRegexProfileCollection, List<Pattern> IStringProfileCollection, List<Pattern> ICaseStringProfileCollection, ref int[] iMatchCount, ref ErrorDetail ObjErrorDetails)
        {
            // Opened outside the try, so an unreadable or empty archive throws to the caller,
            // whose catch queues or records the file.
            ZipArchive archive = ZipFile.OpenRead(filePath);

            // Worksheet parts are classified first, then the shared strings part named by loc.
            IEnumerable<ZipArchiveEntry> worksheetEntries = from b in archive.Entries
                                                 where (b.FullName.Contains("xl/worksheets") && b.FullName.EndsWith(".xml"))
                                                 select b;
            try
            {
                foreach (ZipArchiveEntry entry in worksheetEntries)
                {
                    Stream stream = entry.Open();
                    XmlTextReader oReader = new XmlTextReader(stream);

                    //Fetch all the FileName nodes : XmlDocument
                    XDocument doc = XDocument.Load(oReader, LoadOptions.SetBaseUri);
                    XNamespace ns = doc.Root.Name.Namespace;
                    // Takes cell values (<v>) whose cell has no t attribute, which in
                    // SpreadsheetML are plain numbers; typed cells such as shared-string indexes
                    // are skipped because their text comes from the shared strings part below.
                    IEnumerable<string> list = from s in (from x in doc.Descendants(ns + "v")
                                                          where x.Parent.Attribute("t") == null
                                                          select x)
                                               select (Environment.NewLine + s.Value);

                    // Each value already starts with a newline and the join adds another, so
                    // values are separated by blank lines and never run together.
                    string sUnion = string.Join(Environment.NewLine, list);

                    ReadData(sUnion, IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ObjErrorDetails);

                    //Dispose the open object
                    stream.Dispose();
                    oReader.Dispose();
                }

                // Disposes and reopens the archive before reading the shared strings part.
                archive.Dispose();
                archive = ZipFile.OpenRead(filePath);
                IEnumerable<ZipArchiveEntry> sharedStringsEntries = archive.Entries.Where(b => b.FullName == loc);

                // The part is read only if exactly one entry has that name.
                if (sharedStringsEntries.Count() == 1)
                {
                    Stream stream = sharedStringsEntries.First().Open();
                    XmlTextReader oReader = new XmlTextReader(stream);

                    //Fetch all the FileName nodes : XmlDocument
                    XDocument doc = XDocument.Load(oReader, LoadOptions.SetBaseUri);
                    XNamespace ns = doc.Root.Name.Namespace;
                    // Every <t> text element of the shared strings part.
                    IEnumerable<string> list = from s1 in doc.Descendants(ns + "t")
                                               select (Environment.NewLine + s1.Value);

                    string sUnion = string.Join(Environment.NewLine, list);

                    ReadData(sUnion, IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ObjErrorDetails);

                    //Dispose the open object
                    stream.Dispose();
                    oReader.Dispose();
                }
            }
            catch (Exception Ex)
            {
                // Errors inside the try mark the file failed instead of throwing.
                ObjErrorDetails.bIsSuccess = false;
                ObjErrorDetails.strErrorMessage = Ex.Message;
            }
            archive.Dispose();
        }

        /// <summary>
        /// Reads the single part named by loc (word/document.xml for Word files) and classifies the
        /// text of all &lt;t&gt; elements in the root element's namespace; no or several matching
        /// parts means nothing is read. The archive opens outside the try, so open failures reach
        /// the caller.
        /// </summary>
        private void ParseData(string filePath, string loc, List<Pattern> IRegexProfileCollection, List<Pattern> IStringProfileCollection, List<Pattern> ICaseStringProfileCollection, ref int[] iMatchCount, ref ErrorDetail ObjErrorDetails)
        {
            ZipArchive archive = ZipFile.OpenRead(filePath);
            IEnumerable<ZipArchiveEntry> entries = archive.Entries.Where(b => b.FullName == loc);

            try
            {
                if (entries.Count() == 1)
                {
                    Stream stream = entries.First().Open();
                    XmlTextReader oReader = new XmlTextReader(stream);

                    //Fetch all the FileName nodes : XmlDocument
                    XDocument doc = XDocument.Load(oReader, LoadOptions.SetBaseUri);
                    XNamespace ns = doc.Root.Name.Namespace;
                    IEnumerable<string> list = from s1 in doc.Descendants(ns + "t")
                                               select (Environment.NewLine + s1.Value);

                    string sUnion = string.Join(Environment.NewLine, list);

                    ReadData(sUnion, IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ObjErrorDetails);

                    //Dispose the open object
                    stream.Dispose();
                    oReader.Dispose();
                }
            }
            catch (Exception Ex)
            {
                ObjErrorDetails.bIsSuccess = false;
                ObjErrorDetails.strErrorMessage = Ex.Message;
            }
            archive.Dispose();
        }

        /// <summary>
        /// To parse the content of docx file
        /// </summary>
        /// <param name="filePath">It contains file path</param>
        /// <param name="IRegexProfileCollection">It contains a list of reges pattern names</param>
        /// <param name="IStringProfileCollection">It contains list of string pattern names</param>
        private void ParseDataDocx(string filePath, string loc, List<Pattern> IRegexProfileCollection, List<Pattern> IStringProfileCollection, List<Pattern> ICaseStringProfileCollection, ref int[] iMatchCount, ref ErrorDetail ObjErrorDetails)
        {
            // Same steps as ParseData: one named part, all <t> elements in the root namespace,
            // joined with blank lines and passed to ReadData.
            ZipArchive archive = ZipFile.OpenRead(filePath);
            IEnumerable<ZipArchiveEntry> entries = archive.Entries.Where(b => b.FullName == loc);

            try
            {
                if (entries.Count() == 1)
                {
                    Stream stream = entries.First().Open();
                    XmlTextReader oReader = new XmlTextReader(stream);

                    //Fetch all the FileName nodes : XmlDocument
                    XDocument doc = XDocument.Load(oReader, LoadOptions.SetBaseUri);
                    XNamespace ns = doc.Root.Name.Namespace;
                    IEnumerable<string> list = from s1 in doc.Descendants(ns + "t")
                                               select (Environment.NewLine + s1.Value);

                    string sUnion = string.Join(Environment.NewLine, list);

                    ReadData(sUnion, IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ObjErrorDetails);

                    //Dispose the open object
                    stream.Dispose();
                    oReader.Dispose();
                }
            }
            catch (Exception Ex)
            {
                ObjErrorDetails.bIsSuccess = false;
                ObjErrorDetails.strErrorMessage = Ex.Message;
            }
            archive.Dispose();
        }

        /// <summary>
        /// To parse the content of ods, odp and odt file
        /// </summary>
        /// <param name="filePath">It contains file path</param>
        /// <param name="IRegexProfileCollection">It contains a list of reges pattern names</param>
        /// <param name="IStringProfileCollection">It contains list of string pattern names</param>
        private void ParseDataOds(string filePath, string loc, List<Pattern> IRegexProfileCollection, List<Pattern> IStringProfileCollection, List<Pattern> ICaseStringProfileCollection, ref int[] iMatchCount, ref ErrorDetail ObjErrorDetails)
        {
            // Reads content.xml of an OpenDocument file; as in the other parsers, opening happens
            // outside the try.
            ZipArchive archive = ZipFile.OpenRead(filePath);
            IEnumerable<ZipArchiveEntry> entries = archive.Entries.Where(b => b.FullName == loc);

            try
            {
                if (entries.Count() == 1)
                {
                    Stream stream = entries.First().Open();
                    XmlTextReader oReader = new XmlTextReader(stream);

                    //Fetch all the FileName nodes : XmlDocument
                    XDocument doc = XDocument.Load(oReader, LoadOptions.SetBaseUri);
                    // OpenDocument paragraphs (<text:p>) carry the visible text of documents,
                    // spreadsheet cells and slides.
                    XNamespace ns = "urn:oasis:names:tc:opendocument:xmlns:text:1.0";
                    IEnumerable<string> list = from s1 in doc.Descendants(ns + "p")
                                               select (Environment.NewLine + s1.Value);

                    string sUnion = string.Join(Environment.NewLine, list);

                    ReadData(sUnion, IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ObjErrorDetails);

                    //Dispose the open object
                    stream.Dispose();
                    oReader.Dispose();
                }
            }
            catch (Exception Ex)
            {
                ObjErrorDetails.bIsSuccess = false;
                ObjErrorDetails.strErrorMessage = Ex.Message;
            }
            archive.Dispose();
        }

        /// <summary>
        /// To parse the content of pptx file
        /// </summary>
        /// <param name="strFileName">It contains file path</param>
        /// <param name="IRegexProfileCollection">It contains a list of reges pattern names</param>
        /// <param name="IStringProfileCollection">It contains list of string pattern names</param>
        public void ParsePPT(string strFileName, List<Pattern> IRegexProfileCollection, List<Pattern> IStringProfileCollection, List<Pattern> ICaseStringProfileCollection, ref int[] iMatchCount, ref ErrorDetail ObjErrorDetails)
        {
            // Each slide's DrawingML <a:t> runs are classified slide by slide into the same count
            // array, so counts add up across slides.
            ZipArchive archive = null;
            try
            {
                //Iterate over all the entries
                archive = ZipFile.OpenRead(strFileName);
                // Matches the slide parts under ppt/slides; relationship parts end in .rels and
                // fail the .xml suffix check.
                var slideEntries = from b in archive.Entries
                            where (b.FullName.Contains("ppt/slides") && b.FullName.EndsWith(".xml"))
                            select b;

                foreach (ZipArchiveEntry entry in slideEntries)
                {
                    Stream stream = entry.Open();
                    XmlTextReader oReader = new XmlTextReader(stream);

                    //Fetch all the FileName nodes : XmlDocument
                    XDocument doc = XDocument.Load(oReader, LoadOptions.SetBaseUri);

                    //Fetch the text
                    XNamespace ns = "http://schemas.openxmlformats.org/drawingml/2006/main";
                    var list = from s in doc.Descendants(ns + "t")
                               select (Environment.NewLine + s.Value);

                    string sUnion = string.Join(Environment.NewLine, list);

                    ReadData(sUnion, IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ObjErrorDetails);

                    //Dispose slide entries
                    stream.Dispose();
                    oReader.Dispose();
                }

                //Dispose archive object
                archive.Dispose();
            }
            catch (Exception Ex)
            {
                ObjErrorDetails.bIsSuccess = false;
                ObjErrorDetails.strErrorMessage = Ex.Message;
                // The archive is disposed on the error path too, since the normal dispose was
                // skipped.
                if (archive != null)
                {
                    archive.Dispose();
                }
            }
        }

        /// <summary>
        /// To run the patterns against the content and add up the matches of each pattern
        /// </summary>
        /// <param name="Content">It contains string to search the patterns in</param>
        /// <param name="IRegexProfileCollection">It contains rules</param>
        /// <param name="IStringProfileCollection">It contains template</param>
        /// <param name="ICaseStringProfileCollection">It contains template</param>
        /// <returns>true if sensitive data found else false</returns>
        public bool ClassifyinChunks(string Content, string CommonContent, List<Pattern> IRegexProfileCollection, List<Pattern> IStringProfileCollection, List<Pattern> ICaseStringProfileCollection, ref int[] iMatchCount, ref ErrorDetail ObjErrorDetail)
        {
            // Adds this chunk's hits per pattern to iMatchCount, replacing the array with a new
            // one; regex patterns run as written, string patterns are escaped and matched with or
            // without case.
            bool bIsMatched = false;
            try
            {
                List<int> AllMatches = new List<int>();

                // Default mode adds at most 1 per pattern per chunk: a pattern found 3 times in
                // each of 4 chunks ends at 4.
                if (!bIsGetAllCount)
                {
                    //to count each pattern once if it matches in this content
                    int[] iRegexCount = null;
                    int[] iStringCount = null;
                    int[] iCaseStringCount = null;

                    // A hit is a match of nonzero length, so a pattern that only matches the empty
                    // string counts as no hit.
                    iRegexCount = IRegexProfileCollection.Select(reg => Regex.Match(Content, reg.SearchFor)).Select(reg1 => reg1.Length > 0 ? 1 : 0).ToArray();
                    iStringCount = IStringProfileCollection.Select(reg => Regex.Match(Content, Regex.Escape(reg.SearchFor), RegexOptions.IgnoreCase)).Select(reg1 => reg1.Length > 0 ? 1 : 0).ToArray();
                    iCaseStringCount = ICaseStringProfileCollection.Select(reg => Regex.Match(Content, Regex.Escape(reg.SearchFor))).Select(reg1 => reg1.Length > 0 ? 1 : 0).ToArray();

                    AllMatches.AddRange(iRegexCount);
                    AllMatches.AddRange(iStringCount);
                    AllMatches.AddRange(iCaseStringCount);

                    // Zip adds by position, so the three collections must be concatenated in the
                    // order the count array was sized for.
                    iMatchCount = iMatchCount.Zip(AllMatches.ToArray(), (x, y) => x + y).ToArray();
                }
                else
                {
                    //to count all matches of each pattern
                    int[] iRegexCount = null;
                    int[] iStringCount = null;
                    int[] iCaseStringCount = null;

                    // All-count mode adds every match: 3 matches in each of 4 chunks give 12.
                    iRegexCount = IRegexProfileCollection.Select(reg => Regex.Matches(Content, reg.SearchFor).Count).ToArray();
                    iStringCount = IStringProfileCollection.Select(reg => Regex.Matches(Content, Regex.Escape(reg.SearchFor), RegexOptions.IgnoreCase).Count).ToArray();
                    iCaseStringCount = ICaseStringProfileCollection.Select(reg => Regex.Matches(Content, Regex.Escape(reg.SearchFor))).Select(reg1 => reg1.Count).ToArray();

                    IEnumerable<int> AllcurrentIterationMatches = iRegexCount.Concat(iStringCount).Concat(iCaseStringCount);
                    iMatchCount = iMatchCount.Zip(AllcurrentIterationMatches, (x, y) => x + y).ToArray();

                    // True when any pattern has a nonzero total so far, including totals from
                    // earlier chunks.
                    if (iMatchCount.Max() > 0)
                    {
                        bIsMatched = true;
                    }
                }
            }
            catch (Exception ExC)
            {
                // An invalid regular expression throws here and marks the file failed.
                ObjErrorDetail.bIsSuccess = false;
                ObjErrorDetail.strErrorMessage = ExC.Message;
            }

            return bIsMatched;
        }

        /// <summary>
        /// To check whether file extention match with wildcards configured in configuration file for exclusion
        /// </summary>
        /// <param name="IWildcard">It contains wildcards configured in configuration file</param>
        /// <param name="FileExtention">Entension of signed file</param>
        /// <returns>true if wild card match else false</returns>
        public bool IsMatchWildCard(List<string> IWildcard, string FileExtention)
        {
            // True as soon as one mask matches the extension; an exception is swallowed and
            // returns what was found so far.
            bool bIsMatched = false;
            try
            {
                for (int i = 0; i < IWildcard.Count(); i++)
                {
                    // Masks with * or ? go through the Wildcard helper, ignoring case.
                    if (IWildcard[i].Contains("*") || IWildcard[i].Contains("?"))
                    {
                        Wildcard auditTrailWildcard = new Wildcard(IWildcard[i], RegexOptions.IgnoreCase);
                        if (auditTrailWildcard.IsMatch(FileExtention))
                        {
                            return bIsMatched = true;
                        }
                    }
                    else
                    {
                        // Other masks are used directly as a regular expression, unanchored and
                        // case-insensitive: ".d[oa]c" matches ".doc" and also ".docx", since only
                        // a substring must match.
                        if (Regex.IsMatch(FileExtention, IWildcard[i], RegexOptions.IgnoreCase))
                            return bIsMatched = true;
                    }
                }
            }
            catch
            {

            }
            return bIsMatched;
        }

        /// <summary>
        /// To Prepare sensitive information string and assign it to alternate data stream
        /// </summary>
        /// <param name="ObjTemplates">It contains Current object from Templates class</param>
        /// <param name="iMatchCount">It contains current count of each pattern after running it against current file</param>
        /// <returns>Sensitive information as per format</returns>
        public string PrepareTaggingString(Templates ObjTemplates, List<Pattern> IRegexProfileCollection, List<Pattern> IStringProfileCollection, List<Pattern> ICaseStringProfileCollection, int[] iMatchCount, ref string ContentStream, ref string RiskLevelStream)
        {
            // Returns "" when no pattern has a count or on any error; otherwise the compact tag
            // XML, plus, through the ref parameters, matched names and risk levels joined by
            // <LEP_SEP>.
            string TaggedString = "";
            try
            {
                List<string> TagsName = new List<string>();

                List<Pattern> iCollection = new List<Pattern>();
                List<Pattern> patterns = new List<Pattern>();

                iCollection.AddRange(IRegexProfileCollection);
                iCollection.AddRange(IStringProfileCollection);
                iCollection.AddRange(ICaseStringProfileCollection);

                // Writes each count onto the shared Pattern object at the same combined index, so
                // these objects keep the counts of the last tagged file.
                iCollection = iCollection.Select((item, index) =>
                {

                    item.MatchCount = iMatchCount[index];
                    return item;
                }).ToList();

                // The copies carry only name, risk level and count into the XML.
                patterns = iCollection.Select(o => new Pattern { MatchCount = o.MatchCount, Name = o.Name, RiskLevel = o.RiskLevel }).ToList();

                patterns = patterns.Where(patt => patt.MatchCount > 0).ToList();

                if (patterns.Count > 0)
                {
                    Patterns Pattern = new Patterns();
                    Pattern.PatternList = patterns;

                    for (int j = 0; j < patterns.Count(); j++)
                    {
                        TagsName.Add(patterns[j].Name);
                        // Two matched patterns A and B give "A<LEP_SEP>B<LEP_SEP>", trimmed below
                        // to "A<LEP_SEP>B".
                        ContentStream = ContentStream + patterns[j].Name + "<LEP_SEP>";
                        RiskLevelStream = RiskLevelStream + patterns[j].RiskLevel + "<LEP_SEP>";
                    }
                    ContentStream = TrimEnd(ContentStream, "<LEP_SEP>");
                    RiskLevelStream = TrimEnd(RiskLevelStream, "<LEP_SEP>");
                    // Serialises the matched patterns and shortens their element names with
                    // ReplaceTag.
                    TaggedString = ReplaceTag(XMLGenerator.CreateXMLString(Pattern, typeof(Patterns)), TagsName);
                }
            }
            catch (Exception ExT)
            {

            }

            return TaggedString;
        }

        /// <summary>
        /// To replace tag to short one
        /// </summary>
        /// <param name="TaggedString">It contains Sensitive string</param>
        /// <param name="TagsName">It contains tags name</param>
        /// <returns>Sensitive string with short tag</returns>
        public string ReplaceTag(string TaggedString, List<string> TagsName)
        {
            string ReplacedTag = "";

            try
            {
                // Shortens the serialised XML: name to n, pattern to p, tag to tg, risklevel to
                // rl, matchcount to c, template to tp, removing the declaration, wrappers,
                // namespace declarations, newlines and every space. Because pattern becomes p
                // first, the <patterns value="0"> wrapper has turned into <ps value="0"> by the
                // time it is removed.
                ReplacedTag = TaggedString.Replace("name", "n").Trim().Replace("pattern", "p").Trim().Replace("tag", "tg").Trim().Replace("risklevel", "rl").Trim().Replace("matchcount", "c").Trim().Replace("<ps value=\"0\">", "").Trim().Replace("<tgs value=\"0\">", "").Trim().Replace("</ps>", "").Trim().Replace("</tgs>", "").Trim().Replace("<?xml version=\"1.0\" encoding=\"utf-16\"?>", "").Trim().Replace("templates xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" value=\"0\"", "tps").Replace("template", "tp").Replace("<patterns value=\"0\">", "").Replace("</patterns>", "").Replace(" xmlns:xsi=", "").Replace("\"http://www.w3.org/2001/XMLSchema-instance\"", "").Replace(" xmlns:xsd=", "").Replace("\"http://www.w3.org/2001/XMLSchema\"", "").Replace("value=\"0\"", "").Replace(" association=\"OR\" value=\"0\"", "").Replace(Environment.NewLine, "").Trim().Replace(" ", "");
                for (int i = 0; i < TagsName.Count(); i++)
                {
                    // Restores spaces in tag names: "Credit Card" was squeezed to "CreditCard",
                    // and >CreditCard< goes back to >Credit Card<. A name containing a replaced
                    // word, such as "Tag name", was altered further and is not restored.
                    string sourceText = TagsName[i].Replace(" ", "");
                    string targetText = TagsName[i];
                    ReplacedTag = ReplacedTag.Replace(">" + sourceText + "<", ">" + targetText + "<");
                }
                // An empty input therefore returns just "</ps>", which falls under the
                // 10-character cut in GetSensitive.
                ReplacedTag = ReplacedTag + "</ps>";
            }
            catch (Exception ExT)
            {

            }
            return ReplacedTag;
        }

        /// <summary>
        /// To copy data to memory
        /// </summary>
        /// <param name="input">It contains input stream</param>
        /// <returns>Converted byte array</returns>
        public byte[] StreamToByteArray(Stream input)
        {
            // Copies the stream to memory in 16 KB reads until Read returns 0.
            MemoryStream ms = new MemoryStream();
            try
            {
                byte[] buffer = new byte[16384];

                using (ms = new MemoryStream())
                {
                    int read;
                    while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        ms.Write(buffer, 0, read);
                    }
                    return ms.ToArray();
                }
            }
            catch (Exception ex)
            {
            }
            return ms.ToArray();
        }

        /// <summary>
        /// To read the all tags to identify Sensitive string
        /// </summary>
        /// <param name="Value">It contains the text to search</param>
        /// <param name="IRegexProfileCollection">It contains rules</param>
        /// <param name="IStringProfileCollection">It contains template</param>
        /// <returns>true to if he files have sensitive data else false</returns>
        private bool ReadData(string Value, List<Pattern> IRegexProfileCollection, List<Pattern> IStringProfileCollection, List<Pattern> ICaseStringProfileCollection, ref int[] iMatchCount, ref ErrorDetail ObjErrorDetails)
        {
            // Routes text to ClassifyinChunks whole when shorter than
            // Macro.ONETIMEPROCESSFILESIZEINKB characters, otherwise in chunks; empty text does
            // nothing and returns false.
            bool bStatus = false;
            try
            {
                if (Value.Length > 0)
                {
                    if (Value.Length < Macro.ONETIMEPROCESSFILESIZEINKB)
                    {
                        if (ClassifyinChunks(Value, "", IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ObjErrorDetails))
                        {
                            bStatus = true;
                        }
                    }
                    else
                    {
                        string ContentString = "";

                        // Lines are split on Environment.NewLine and glued back without
                        // separators, so text broken only by a bare line feed stays one line.
                        string[] sLines = Regex.Split(Value, Environment.NewLine);
                        for (int i = 0; i < sLines.Count(); i++)
                        {
                            // Lines are appended until the chunk reaches Macro.CHUNKFILESIZEINKB
                            // characters; the next line then classifies the chunk and empties it.
                            if (ContentString.Length < Macro.CHUNKFILESIZEINKB)
                            {
                                ContentString = ContentString + sLines[i];
                            }
                            else
                            {
                                if (ClassifyinChunks(ContentString, "", IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ObjErrorDetails))
                                {
                                    bStatus = true;
                                }
                                ContentString = "";
                            }
                        }

                        // Classifies whatever remains after the last full chunk.
                        if (ContentString != "")
                        {
                            if (ClassifyinChunks(ContentString, "", IRegexProfileCollection, IStringProfileCollection, ICaseStringProfileCollection, ref iMatchCount, ref ObjErrorDetails))
                            {
                                bStatus = true;
                            }
                            ContentString = "";
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                ObjErrorDetails.bIsSuccess = false;
                ObjErrorDetails.strErrorMessage = Ex.Message;
            }
            return bStatus;
        }

        /// <summary>
        /// To write error log and exceptions raised while tagginng files
        /// </summary>
        /// <param name="FilePath">It contains file path</param>
        /// <param name="Error">It contains error</param>
        public void WriteErrorLog(string FilePath, string Error, string LogFolderpath = "", bool bIsFailed = false)
        {
            // Appends one line of timestamp, first argument and second argument separated by three
            // spaces; every error is swallowed.
            try
            {
                if (string.IsNullOrEmpty(LogFolderpath))
                {
                    string startupPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                    LogFolderpath = startupPath.TrimEnd(new char[] { '\\' }) + "\\Logs";
                }

                if (!Directory.Exists(LogFolderpath))
                {
                    Directory.CreateDirectory(LogFolderpath);
                }

                // Failed-file lines go to FailedFile.txt, everything else to
                // RTCLogs_<profile>.txt.
                if (bIsFailed)
                {
                    string sLogpath = LogFolderpath + "\\FailedFile.txt";
                    File.AppendAllText(sLogpath, DateTime.Now.ToString() + "   " + FilePath + "   " + Error + Environment.NewLine);
                }
                else
                {
                    string sLogpath = LogFolderpath + "\\RTCLogs_" + m_ProfileName + ".txt";
                    File.AppendAllText(sLogpath, DateTime.Now.ToString() + "   " + FilePath + "   " + Error + Environment.NewLine);
                }

                // The profile log is deleted outright once it passes 1 MB, so logging restarts
                // with an empty file; FailedFile.txt has no such limit.
                if (File.Exists(LogFolderpath + "\\RTCLogs_" + m_ProfileName + ".txt"))
                {
                    if (GetFileSizeInMB(LogFolderpath + "\\RTCLogs_" + m_ProfileName + ".txt") > 1)
                    {
                        File.Delete(LogFolderpath + "\\RTCLogs_" + m_ProfileName + ".txt");
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Column order matters twice: SqlBulkCopy without mappings copies by ordinal into
        /// tblErrorInfo, and the duplicate check in InsertRowInDataTable addresses columns by
        /// index. A second call throws on the first existing name and the catch leaves the table as
        /// it was.
        /// </summary>
        private bool CreateColumnInFailedDataTable()
        {
            bool bStatus = true;
            try
            {
                m_FailedDataTable.TableName = "tblErrorInfo";

                // Index 0 Id, 1 ClassifierType, 2 AgentServer, 3 FilePath, 4 ErrorMessage, 5
                // ErrorTime, 6 Criticality, 7 FileServer, 8 ProfileId, 9 to 12 Reserve0 to
                // Reserve3.
                DataColumn DataColumn = new DataColumn("Id");
                DataColumn.DataType = System.Type.GetType("System.Int32");
                m_FailedDataTable.Columns.Add(DataColumn);

                DataColumn = new DataColumn("ClassifierType");
                DataColumn.DataType = System.Type.GetType("System.Object");
                m_FailedDataTable.Columns.Add(DataColumn);

                DataColumn = new DataColumn("AgentServer");
                DataColumn.DataType = System.Type.GetType("System.Object");
                m_FailedDataTable.Columns.Add(DataColumn);

                DataColumn = new DataColumn("FilePath");
                DataColumn.DataType = System.Type.GetType("System.Object");
                m_FailedDataTable.Columns.Add(DataColumn);
                DataColumn = new DataColumn("ErrorMessage");
                DataColumn.DataType = System.Type.GetType("System.Object");
                m_FailedDataTable.Columns.Add(DataColumn);
                DataColumn = new DataColumn("ErrorTime");
                DataColumn.DataType = System.Type.GetType("System.DateTime");
                m_FailedDataTable.Columns.Add(DataColumn);
                DataColumn = new DataColumn("Criticality");
                DataColumn.DataType = System.Type.GetType("System.Object");
                m_FailedDataTable.Columns.Add(DataColumn);
                DataColumn = new DataColumn("FileServer");
                DataColumn.DataType = System.Type.GetType("System.Object");
                m_FailedDataTable.Columns.Add(DataColumn);
                DataColumn = new DataColumn("ProfileId");
                DataColumn.DataType = System.Type.GetType("System.Object");
                m_FailedDataTable.Columns.Add(DataColumn);
                DataColumn = new DataColumn("Reserve0");
                DataColumn.DataType = System.Type.GetType("System.Int32");
                m_FailedDataTable.Columns.Add(DataColumn);
                DataColumn = new DataColumn("Reserve1");
                DataColumn.DataType = System.Type.GetType("System.Int32");
                m_FailedDataTable.Columns.Add(DataColumn);
                DataColumn = new DataColumn("Reserve2");
                DataColumn.DataType = System.Type.GetType("System.Object");
                m_FailedDataTable.Columns.Add(DataColumn);
                DataColumn = new DataColumn("Reserve3");
                DataColumn.DataType = System.Type.GetType("System.Object");
                m_FailedDataTable.Columns.Add(DataColumn);

                // Reports true even when the catch ran.
                bStatus = true;
            }
            catch { }
            return bStatus;
        }

        /// <summary>
        /// Doubles single quotes for an SQL string literal, so O'Neil becomes O''Neil; null becomes
        /// an empty string.
        /// </summary>
        private static string EscapeSqlValue(string Value)
        {
            return Value == null ? "" : Value.Replace("'", "''");
        }

        private void InsertRowInSQLite(int ID, string ClassifierType, string AgentServer, string FilePath, string ErrorMessage, DateTime ErrorTime, string Criticality, string FileServer, int ProfileId, int Reserve0, int Reserve1, string Reserve2, string Reserve3)
        {
            try
            {
                string TableName = "tblErrorInfo";

                // Builds the value list in the error table's column order; strings are quoted and
                // escaped, numbers written bare, and ErrorTime uses the current culture's ToString
                // format.
                string InsertValues = ID + ",'" + EscapeSqlValue(ClassifierType) + "','" + EscapeSqlValue(AgentServer) + "','" + EscapeSqlValue(FilePath) + "','" + EscapeSqlValue(ErrorMessage) + "','" + ErrorTime.ToString() + "','" + EscapeSqlValue(Criticality) + "','" + EscapeSqlValue(FileServer) + "'," + ProfileId + "," + Reserve0 + "," + Reserve1 + ",'" + EscapeSqlValue(Reserve2) + "','" + EscapeSqlValue(Reserve3) + "'";

                ObjSQLiteHelper.InsertIntoDb(TableName, InsertValues);
            }
            catch (Exception Ex)
            {
            }
        }

        /// <summary>
        /// Returns true once every row was handed to SQLite and committed, including when the table
        /// was empty; rows without a file path are skipped.
        /// </summary>
        private bool InsertRowInSQLite(DataTable FailedDataTable)
        {
            bool bStatus = false;

            try
            {
                String TableName = "tblErrorInfo";

                foreach (DataRow Row in FailedDataTable.Rows)
                {
                    if (Row["FilePath"].ToString() != "")
                    {
                        // Id and the two integer reserves are written as 0 whatever the row holds.
                        int ID = 0;
                        string ClassifierType = Row["ClassifierType"].ToString();
                        string AgentServer = Row["AgentServer"].ToString();
                        string FilePath = Row["FilePath"].ToString();
                        string ErrorMessage = Row["ErrorMessage"].ToString();
                        string ErrorTime = Row["ErrorTime"].ToString();
                        string Criticality = Row["Criticality"].ToString();
                        string FileServer = Row["FileServer"].ToString();
                        int ProfileId = Convert.ToInt32(Row["ProfileId"]);
                        int Reserve0 = 0;
                        int Reserve1 = 0;
                        string Reserve2 = Row["Reserve2"].ToString();
                        string Reserve3 = Row["Reserve3"].ToString();

                        string InsertValues = ID + ",'" + EscapeSqlValue(ClassifierType) + "','" + EscapeSqlValue(AgentServer) + "','" + EscapeSqlValue(FilePath) + "','" + EscapeSqlValue(ErrorMessage) + "','" + EscapeSqlValue(ErrorTime) + "','" + EscapeSqlValue(Criticality) + "','" + EscapeSqlValue(FileServer) + "'," + ProfileId + "," + Reserve0 + "," + Reserve1 + ",'" + EscapeSqlValue(Reserve2) + "','" + EscapeSqlValue(Reserve3) + "'";

                        ObjSQLiteHelper.InsertIntoDb(TableName, InsertValues);

                    }
                }

                // Commits this batch and reopens a transaction, keeping one transaction open.
                ObjSQLiteHelper.CommitTransaction();
                ObjSQLiteHelper.BeginTransaction();

                bStatus = true;
            }
            catch (Exception Ex)
            {
            }

            return bStatus;
        }

        /// <summary>
        /// To insert error detail in DataTable
        /// </summary>
        /// <param name="ClassifierType"></param>
        /// <param name="AgentServer"></param>
        /// <param name="FilePath"></param>
        /// <param name="ErrorMessage"></param>
        /// <param name="ErrorTime"></param>
        /// <param name="Criticality"></param>
        /// <param name="FileServer"></param>
        /// <param name="ProfileId"></param>
        /// <param name="Reserve0"></param>
        /// <param name="Reserve1"></param>
        /// <param name="Reserve2"></param>
        /// <param name="Reserve3"></param>
        private void InsertRowInDataTable(string ClassifierType, string AgentServer, string FilePath, string ErrorMessage, DateTime ErrorTime, string Criticality, string FileServer, int ProfileId, int Reserve0 = 0, int Reserve1 = 0, string Reserve2 = "", string Reserve3 = "")
        {
            // Adds one error row unless an equal one is already pending, after normalising path
            // and message; once more than 100 rows are pending it starts a flush.
            try
            {
                // Single quotes are removed from the message, and the long-path prefix \\?\UNC\ is
                // turned back into \\ in both message and path.
                ErrorMessage = ErrorMessage.Replace(@"'", "").Replace(@"\\?\UNC\", @"\\");
                FilePath = FilePath.Replace(@"\\?\UNC\", @"\\");

                // Windows components report local paths: \\srv\Data\f.txt under share \\srv\Data
                // with local D:\Data becomes D:\Data\f.txt, and the same swap runs on the message.
                if (m_ComponentType == "windows")
                {
                    var file = m_IFSAShareInfo.Where(f => FilePath.StartsWith(f.SharePath));
                    if (file.Count() > 0)
                    {
                        var spath = file.First().SharePath;
                        var lpath = file.First().LogicalPath;

                        FilePath = FilePath.Replace(spath, lpath);
                        ErrorMessage = ErrorMessage.Replace(spath, lpath);
                    }
                }

                // Zip archive errors starting with these phrases are reported with one generic
                // message.
                if (ErrorMessage.StartsWith("End of Central", StringComparison.OrdinalIgnoreCase) || ErrorMessage.StartsWith("Offset to Central", StringComparison.OrdinalIgnoreCase))
                {
                    ErrorMessage = "File cannot be processed.";
                }

                // NewRow only creates a detached row with the table's schema; it is added after
                // the duplicate check.
                DataRow Row = m_FailedDataTable.NewRow();

                Row["ClassifierType"] = ClassifierType;
                Row["AgentServer"] = AgentServer;
                Row["FilePath"] = FilePath;
                Row["ErrorMessage"] = ErrorMessage;
                Row["ErrorTime"] = ErrorTime;
                Row["Criticality"] = Criticality;
                Row["FileServer"] = FileServer;
                Row["ProfileId"] = ProfileId;
                Row["Reserve0"] = Reserve0;
                Row["Reserve1"] = Reserve1;
                Row["Reserve2"] = Reserve2;
                Row["Reserve3"] = Reserve3;

                bool bFaileddataRepeat = false;

                if (m_FailedDataTable.Rows.Count > 0)
                {
                    foreach (DataRow rw in m_FailedDataTable.AsEnumerable())
                    {
                        // Duplicate test on ClassifierType, AgentServer, FilePath, FileServer and
                        // ProfileId; columns 1, 2 and 7 are compared with == on object, which is
                        // reference equality, FilePath uses Equals, and ProfileId is compared as
                        // an integer.
                        if (rw[1] == Row[1] && rw[2] == Row[2] && rw[3].Equals(Row[3]) && rw[7] == Row[7] && Convert.ToInt32(rw[8]) == Convert.ToInt32(Row[8]))
                        {
                            bFaileddataRepeat = true;
                            break;
                        }
                    }
                }

                if (!bFaileddataRepeat)
                {
                    m_FailedFilesCount++;
                    m_FailedDataTable.Rows.Add(Row);
                }

                // More than 100 pending rows start a flush through the non-counting
                // InsertFailedData.
                if (m_FailedDataTable.Rows.Count > 100)
                {
                    InsertFailedData(ref m_TempFailedDT, ref m_CopyDataTable);
                }
            }
            catch (Exception Ex)
            {
            }
        }

        /// <summary>
        /// Moves error rows from SQLite to the central database in batches of
        /// Macro.TOTALITEMTOMAINDB: load, bulk copy, delete the copied rows from SQLite, then
        /// recurse for the next batch until a batch is empty or a copy fails.
        /// </summary>
        private bool InsertDataSQLiteToMainDB(int Start, int Range)
        {
            bool bStatus = false;

            try
            {
                SQLiteDataReader dr = ObjSQLiteHelper.GetDataFromSQLite("tblErrorInfo", Start, Macro.TOTALITEMTOMAINDB, "limit");

                if (dr.HasRows)
                {
                    // Load appends to the staging table; a successful bulk copy clears it again.
                    m_FailedSQLiteTOMainDBDataTable.Load(dr);
                    dr.Close();

                    int iRowCount = m_FailedSQLiteTOMainDBDataTable.Rows.Count;

                    if (iRowCount > 0)
                    {
                        if (BulkErrorInfoInsertInMainDB(m_FailedSQLiteTOMainDBDataTable))
                        {
                            // Rows leave SQLite only after a successful copy.
                            ObjSQLiteHelper.DeleteDataFromSQLite("tblErrorInfo", iRowCount);
                            Start = Start + Macro.TOTALITEMTOMAINDB;
                            InsertDataSQLiteToMainDB(Start, Macro.TOTALITEMTOMAINDB);

                            bStatus = true;
                        }
                    }
                    else   //Delete data sqlite when its size exceeds the limit
                    {
                        // A reader that reported rows but loaded none leads to a size check of the
                        // SQLite file.
                        ErrorDetail objSQLiteErrorDetails = new ErrorDetail();
                        string strSqliteFolderpath = m_DllFolderPath + "\\SQLite";
                        if (!Directory.Exists(strSqliteFolderpath))
                        {
                            Directory.CreateDirectory(strSqliteFolderpath);
                        }

                        FileInfo ObjFileInfo = new FileInfo(strSqliteFolderpath + "\\" + m_ProfileName + ".sqlite");
                        // bytes / 1024 / 1024 / 1024: past 1 GB the file is deleted and recreated,
                        // dropping whatever it held.
                        double Filesize = ObjFileInfo.Length / 1024F / 1024F;
                        Filesize = Filesize / 1024;
                        if (Filesize > 1)
                        {
                            File.Delete(ObjFileInfo.FullName);
                            ObjSQLiteHelper.CreateDataBase(strSqliteFolderpath, m_ProfileName, ref objSQLiteErrorDetails);
                        }

                        return bStatus = true;
                    }
                }
                dr.Close();
            }
            catch (Exception ex)
            {
                WriteErrorLog("InsertDataSQLiteToMainDB : " + ex.Message, "", m_LogFolderpath);
            }
            return bStatus;
        }

        /// <summary>
        /// Bulk copies the table into the central table of the same name and clears it on success,
        /// so callers see an empty table afterwards; returns false without trying while central is
        /// marked down.
        /// </summary>
        private bool BulkErrorInfoInsertInMainDB(DataTable FailedDataTable)
        {
            bool bStatus = false;
            try
            {
                if (!m_bIsCentralMainSQLRunning)
                {
                    return bStatus;
                }

                // Reopens the central connection if it was closed.
                if (m_CentralSqlConnection.State.ToString() == "Closed")
                {
                    m_CentralSqlConnection.Open();
                }

                using (SqlBulkCopy sqlbulkcopy = new SqlBulkCopy(m_CentralSqlConnection))
                {
                    sqlbulkcopy.DestinationTableName = FailedDataTable.TableName;

                    try
                    {
                        sqlbulkcopy.WriteToServer(FailedDataTable);

                        bStatus = true;
                        FailedDataTable.Clear();

                    }
                    catch (Exception Ex1)
                    {
                        // A failed copy leaves the table intact and the central flag unchanged.
                        WriteErrorLog("Bulk Insertion Failed : " + Ex1.Message, "", m_LogFolderpath);
                    }
                }
            }
            catch (Exception Ex)
            {
                WriteErrorLog("BulkErrorInfoInsertInMainDB : " + Ex.Message, "", m_LogFolderpath);
            }

            return bStatus;
        }

        /// <summary>
        /// Returns true and moves the stamp to now when more than iTimeIntervalInMin minutes have
        /// passed; with 180, a stamp 181 minutes old passes and any call within the next three
        /// hours fails.
        /// </summary>
        private bool CheckTimeIntervalInMin(int iTimeIntervalInMin, ref DateTime dLastWriteTime)
        {
            bool bStatus = false;

            try
            {
                if ((DateTime.Now - dLastWriteTime).TotalMinutes > iTimeIntervalInMin)
                {
                    bStatus = true;
                    dLastWriteTime = DateTime.Now;
                }
            }
            catch (Exception Ex)
            {
            }

            return bStatus;
        }

        /// <summary>
        /// Maps a few network-related Win32 error codes to the messages in the switch; any other
        /// code, 0 included, gives the generic folder message.
        /// </summary>
        private string WindowsErrorCode(int ErrorCode)
        {
            string WindowsErrorCode = "";
            try
            {
                switch (ErrorCode)
                {
                    case 53:
                        WindowsErrorCode = "The network path was not found.";
                        break;
                    case 54:
                        WindowsErrorCode = "The network is busy.";
                        break;
                    case 64:
                        WindowsErrorCode = "The specified network name is no longer available.";
                        break;
                    case 65:
                        WindowsErrorCode = "Network access is denied.";
                        break;
                    case 66:
                        WindowsErrorCode = "The network resource type is not correct.";
                        break;
                    case 67:
                        WindowsErrorCode = "The network name cannot be found.";
                        break;
                    case 71:
                        WindowsErrorCode = "No more connections can be made to this remote computer at this time because there are already as many connections as the computer can accept.";
                        break;
                    case 85:
                        WindowsErrorCode = "The local device name is already in use.";
                        break;
                    case 86:
                        WindowsErrorCode = "The specified network password is not correct.";
                        break;
                    case 87:
                        WindowsErrorCode = "The parameter is incorrect.";
                        break;
                    case 112:
                        WindowsErrorCode = "There is not enough space on the disk.";
                        break;
                    default:
                        WindowsErrorCode = "One or more folders failed to scan.";
                        break;
                }
            }
            catch (Exception ExC)
            {
            }

            return WindowsErrorCode;
        }

        /// <summary>
        /// Lists files of the top folder only, lazily, dropping not-supported extensions (ignoring
        /// case) and, with a nonzero limit, files not smaller than it: with limit 1024 a 1024-byte
        /// file is dropped. Errors caught here are recorded against the folder and null is
        /// returned.
        /// </summary>
        private IEnumerable<FileInfo> EnumerateFiles(Profile ObjProfile, string FolderPath, List<string> NotSupportedFileExtention, double FileSizeLimit, string FileServer, int ProfileId)
        {
            //to return all files except the not supported extensions
            IEnumerable<FileInfo> ObjFilesInFolder = null;

            try
            {
                DirectoryInfo ObjDirectoryInfo = new DirectoryInfo(FolderPath);

                if (FileSizeLimit != 0)
                {
                    ObjFilesInFolder = ObjDirectoryInfo.EnumerateFiles("*", SearchOption.TopDirectoryOnly).Where(file => !NotSupportedFileExtention.Contains(file.Extension, StringComparer.OrdinalIgnoreCase) && (ulong)file.Length < FileSizeLimit);
                }
                else
                {
                    ObjFilesInFolder = ObjDirectoryInfo.EnumerateFiles("*", SearchOption.TopDirectoryOnly).Where(file => !NotSupportedFileExtention.Contains(file.Extension, StringComparer.OrdinalIgnoreCase));
                }
            }
            catch (Exception Ex)
            {
                lock (Locker_FailedFilesCount)
                {
                    InsertRowInDataTable("RTC", ObjProfile.DistributedClassifier, FolderPath, Ex.Message, DateTime.Now, "", FileServer, ProfileId);
                }
            }

            return ObjFilesInFolder;
        }

        /// <summary>
        /// Depth-first collection of every subfolder into DirectoryList, each parent before its
        /// children; a folder that cannot be listed ends only its own level, since each recursion
        /// has its own catch.
        /// </summary>
        private List<string> DirSearch(Profile ObjProfile, string RootDir, ref List<string> DirectoryList)
        {
            try
            {
                foreach (string folderpath in Directory.EnumerateDirectories(RootDir))
                {
                    DirectoryList.Add(folderpath);
                    DirSearch(ObjProfile, folderpath, ref DirectoryList);
                }
            }
            catch (Exception ExS)
            {
            }
            return DirectoryList;
        }

        /// <summary>
        /// Lists all subfolders in one recursive call; an UnauthorizedAccessException or
        /// PathTooLongException anywhere aborts the whole listing and returns an empty list.
        /// </summary>
        public IEnumerable<string> EnumerateDirectory(string FolderPath, string searchPattern, SearchOption searchOpt)
        {
            List<string> folders = new List<string>();

            try
            {
                folders = new List<string>(Directory.EnumerateDirectories(FolderPath, "*", SearchOption.AllDirectories));

                for (int i = 0; i < folders.Count(); i++)
                {
                    try
                    {
                        Directory.GetDirectories(folders[i]);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (PathTooLongException)
            {
            }
            return folders;
        }

        /// <summary>
        /// Adds the long-path prefix to UNC paths, so \\srv\Data becomes \\?\UNC\srv\Data; every
        /// double backslash is replaced, not only the leading one, and already prefixed paths are
        /// left alone.
        /// </summary>
        private string GetWin32LongPath(string path)
        {
            try
            {
                if (!path.StartsWith(@"\\?\UNC\"))
                {
                    path = path.Replace(@"\\", @"\\?\UNC\");
                }
            }
            catch (Exception Ex)
            {
            }
            return path;
        }

        /// <summary>
        /// Size in megabytes, bytes / 1024 / 1024: 1,572,864 bytes give 1.5; a missing or
        /// unreadable file gives 0.
        /// </summary>
        private double GetFileSizeInMB(string str_FilePath)
        {
            double dFileSize = 0;
            try
            {
                FileInfo ObjFileInfo = new FileInfo(str_FilePath);
                dFileSize = ObjFileInfo.Length / 1024.0F / 1024.0F;
            }
            catch (Exception ex)
            {
            }
            return dFileSize;
        }

        private bool ReadFSADBInfo(string FSASQLInfoFilePath)
        {
            bool bStatus = false;
            try
            {
                string[] sReadMyText = File.ReadAllLines(FSASQLInfoFilePath, Encoding.Unicode);
                if (sReadMyText.Length > 5)
                {
                    m_FSADBInfo = new DatabaseInfo();
                    m_FSADBInfo.ServerName = sReadMyText[1];
                    m_FSADBInfo.WindowsAuthentication = true;
                    if (int.Parse(sReadMyText[2]) == 0)
                    {
                        m_FSADBInfo.WindowsAuthentication = false;
                        m_FSADBInfo.UserName = sReadMyText[3];
                        m_FSADBInfo.Password = SysazoEncryption.DecryptString(sReadMyText[4]);
                    }
                    m_FSADBInfo.DatabaseName = sReadMyText[5];
                    bStatus = true;
                }
            }
            catch (Exception Ex)
            {
                WriteErrorLog("Error ReadDBInfo : " + Ex.Message, "", m_LogFolderpath);
            }
            return bStatus;
        }

        /// <summary>
        /// Same layout as ReadFSADBInfo, filling m_CentralDBInfo; the password is decrypted here,
        /// so MakeSQLConnectionCentralDB uses it as is.
        /// </summary>
        private bool ReadCentralDBInfo(string SQLInfoFilePath)
        {
            bool bStatus = false;
            try
            {
                string[] sReadMyText = File.ReadAllLines(SQLInfoFilePath, Encoding.Unicode);
                if (sReadMyText.Length > 5)
                {
                    m_CentralDBInfo = new DatabaseInfo();
                    m_CentralDBInfo.ServerName = sReadMyText[1];
                    m_CentralDBInfo.WindowsAuthentication = true;
                    if (int.Parse(sReadMyText[2]) == 0)
                    {
                        m_CentralDBInfo.WindowsAuthentication = false;
                        m_CentralDBInfo.UserName = sReadMyText[3];
                        m_CentralDBInfo.Password = SysazoEncryption.DecryptString(sReadMyText[4]);
                    }
                    m_CentralDBInfo.DatabaseName = sReadMyText[5];
                    bStatus = true;
                }
            }
            catch (Exception Ex)
            {
                WriteErrorLog("Error ReadDBInfo : " + Ex.Message, "", m_LogFolderpath);
            }
            return bStatus;
        }

        /// <summary>
        /// Builds a connection string with a 300-second connect timeout and opens a new connection
        /// into m_CentralSqlConnection; any error returns false without logging.
        /// </summary>
        private bool MakeSQLConnectionCentralDB(DatabaseInfo ObjDatabaseInfo)
        {
            bool bStatus = false;

            try
            {
                SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder();
                sqlBuilder.InitialCatalog = ObjDatabaseInfo.DatabaseName;
                sqlBuilder.DataSource = ObjDatabaseInfo.ServerName;
                sqlBuilder.ConnectTimeout = 300;

                WriteErrorLog("Central Database IP : " + ObjDatabaseInfo.ServerName, "", m_LogFolderpath);
                WriteErrorLog("Central Database Name  : " + ObjDatabaseInfo.DatabaseName, "", m_LogFolderpath);

                // Adds TLS 1.2 to the process-wide ServicePointManager protocols.
                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

                if (ObjDatabaseInfo.WindowsAuthentication)
                {
                    sqlBuilder.IntegratedSecurity = true;
                }
                else
                {
                    sqlBuilder.UserID = ObjDatabaseInfo.UserName;
                    sqlBuilder.Password = ObjDatabaseInfo.Password;
                }

                string ConnectionString = sqlBuilder.ConnectionString;
                if (ObjDatabaseInfo.WindowsAuthentication)
                {
                    // SSPI and True are equivalent values for Integrated Security.
                    ConnectionString = ConnectionString.Replace("Integrated Security=True", "Integrated Security=SSPI");
                }

                m_CentralSqlConnection = new SqlConnection(ConnectionString);
                m_CentralSqlConnection.Open();

                bStatus = true;
            }
            catch (Exception ex)
            {
            }
            return bStatus;
        }

        /// <summary>
        /// Same as the central variant, except the password is decrypted here, so callers pass it
        /// encrypted, and a successful open clears the profile's stored error text in the central
        /// database.
        /// </summary>
        private bool MakeSQLConnectionToFSADB(DatabaseInfo ObjDatabaseInfo)
        {
            bool bStatus = false;

            try
            {
                SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder();
                sqlBuilder.InitialCatalog = ObjDatabaseInfo.DatabaseName;
                sqlBuilder.DataSource = ObjDatabaseInfo.ServerName;
                sqlBuilder.ConnectTimeout = 300;

                WriteErrorLog("FSA Database IP : " + ObjDatabaseInfo.ServerName, "", m_LogFolderpath);
                WriteErrorLog("FSA Database Name  : " + ObjDatabaseInfo.DatabaseName, "", m_LogFolderpath);

                System.Net.ServicePointManager.SecurityProtocol |= System.Net.SecurityProtocolType.Tls12;

                if (ObjDatabaseInfo.WindowsAuthentication)
                {
                    sqlBuilder.IntegratedSecurity = true;
                }
                else
                {
                    sqlBuilder.UserID = ObjDatabaseInfo.UserName;
                    sqlBuilder.Password = SysazoEncryption.DecryptString(ObjDatabaseInfo.Password);
                }

                string ConnectionString = sqlBuilder.ConnectionString;
                if (ObjDatabaseInfo.WindowsAuthentication)
                {
                    ConnectionString = ConnectionString.Replace("Integrated Security=True", "Integrated Security=SSPI");
                }

                m_FSASqlConnection = new SqlConnection(ConnectionString);
                m_FSASqlConnection.Open();

                bStatus = true;
                UpdateErrorOfFSATOCentralDB("", m_ProfileID.ToString());
            }
            catch (Exception ex)
            {
            }
            return bStatus;
        }

        /// <summary>
        /// Probes tblErrorInfo with COUNT(*) on the central connection; a missing table, a closed
        /// connection or any other failure returns false.
        /// </summary>
        private bool CheckErrorTableExistance()
        {
            bool bStatus = false;
            try
            {
                using (SqlCommand cmd = new SqlCommand("SELECT COUNT(*) FROM " + "tblErrorInfo", m_CentralSqlConnection))
                {
                    cmd.ExecuteScalar();
                    bStatus = true;
                }
            }
            catch
            {
                bStatus = false;
            }
            return bStatus;
        }

        /// <summary>
        /// Body of the drain thread: sleep five minutes, move SQLite rows to central, commit and
        /// reopen the SQLite transaction. The stop flag is checked only after each sleep, so
        /// StartRealTimeServer aborts the thread rather than waiting, and the abort message is not
        /// logged.
        /// </summary>
        private void SQLiteToMainDB()
        {
            try
            {
                while (m_bIsThreadRunning)
                {
                    Thread.Sleep(300000);
                    InsertDataSQLiteToMainDB(0, Macro.TOTALITEMTOMAINDB);
                    ObjSQLiteHelper.CommitTransaction();
                    ObjSQLiteHelper.BeginTransaction();
                }
            }
            catch (Exception ex)
            {
                if (!ex.Message.Contains("Thread was being aborted"))
                {
                    WriteErrorLog("SQLiteToMainDB : " + ex.Message, "", m_LogFolderpath);
                }
            }
        }

        /// <summary>
        /// Compares the previous classification text with the named alternate stream: stream empty
        /// but old text present gives Declassify, old empty but stream present gives Classify, both
        /// empty or both present give Reclassify, any exception gives None.
        /// </summary>
        public EClassificationStatus GetClassificationStatus(string OldClassificationData, FileInfo ObjFileInfo, string[] RegexType)
        {
            string ntfsStreamClassificationData;
            EClassificationStatus classificationStatus;
            try
            {
                ntfsStreamClassificationData = PInvokeWin32Api.ReadAlternateStream(ObjFileInfo.FullName, "SYSAZO_FSRM");
                if (ntfsStreamClassificationData == "" && OldClassificationData != "")
                {
                    classificationStatus = EClassificationStatus.Declassify;
                }
                else if (OldClassificationData == "" && ntfsStreamClassificationData != "")
                {
                    classificationStatus = EClassificationStatus.Classify;
                }
                else
                {
                    classificationStatus = EClassificationStatus.Reclassify;
                }
            }
            catch
            {
                classificationStatus = EClassificationStatus.None;
            }
            return classificationStatus;
        }

        /// <summary>
        /// Deletes the record stamp, optionally creates the empty change marker, then clears
        /// m_bIsThreadRunning; the main loop notices only at its next check, after the current pass
        /// and any one-minute idle sleep.
        /// </summary>
        public void StopRealTimeClassification(bool bFSADBChange = false)
        {
            try
            {
                if (File.Exists(m_ProfileFolderpath + m_RecordStamp))
                {
                    File.Delete(m_ProfileFolderpath + m_RecordStamp);
                }

                if (bFSADBChange)
                {
                    // Create returns an open stream; disposing it releases the handle and leaves
                    // an empty file.
                    File.Create(m_ProfileFolderpath + m_FSADBChange).Dispose();
                    WriteErrorLog("bFSADBChange : " + bFSADBChange, "", m_LogFolderpath);
                }

                WriteErrorLog("Enter in  StopRealTimeClassification : ", "", m_LogFolderpath);
                m_bIsThreadRunning = false;
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Logs the profile's settings, shares and each pattern's stored search value by type; a
        /// null property throws and the empty catch skips the remaining lines.
        /// </summary>
        public void WriteParameters(Profile ObjProfile)
        {
            try
            {
                WriteErrorLog("******************************************************************************** : " + ObjProfile.AgentHost.ToString(), "", m_LogFolderpath);
                WriteErrorLog("AgentHost : " + ObjProfile.AgentHost.ToString(), "", m_LogFolderpath);
                WriteErrorLog("Checksum : " + ObjProfile.Checksum.ToString(), "", m_LogFolderpath);
                WriteErrorLog("ClassifyNow : " + ObjProfile.ClassifyNow.ToString(), "", m_LogFolderpath);
                WriteErrorLog("Dataset Start : ", "", m_LogFolderpath);
                for (int Count = 0; Count < ObjProfile.Dataset.Sharefolders.Count(); Count++)
                {
                    WriteErrorLog("Server : " + ObjProfile.Dataset.Sharefolders[Count].Server, "", m_LogFolderpath);
                    WriteErrorLog("FolderPath : " + ObjProfile.Dataset.Sharefolders[Count].FolderPath, "", m_LogFolderpath);
                }
                WriteErrorLog("Dataset End : ", "", m_LogFolderpath);
                WriteErrorLog("Description : " + ObjProfile.Description.ToString(), "", m_LogFolderpath);
                WriteErrorLog("DistributedClassifier : " + ObjProfile.DistributedClassifier.ToString(), "", m_LogFolderpath);
                WriteErrorLog("LastScanEndTime : " + ObjProfile.LastScanEndTime.ToString(), "", m_LogFolderpath);
                WriteErrorLog("LastScanError : " + ObjProfile.LastScanError.ToString(), "", m_LogFolderpath);
                WriteErrorLog("LastScanStartTime : " + ObjProfile.LastScanStartTime.ToString(), "", m_LogFolderpath);
                WriteErrorLog("LastScanStatus : " + ObjProfile.LastScanStatus.ToString(), "", m_LogFolderpath);
                WriteErrorLog("Name : " + ObjProfile.Name.ToString(), "", m_LogFolderpath);
                WriteErrorLog("ProfileChecksum : " + ObjProfile.ProfileChecksum.ToString(), "", m_LogFolderpath);
                WriteErrorLog("Templates : " + ObjProfile.Templates.ToString(), "", m_LogFolderpath);
                for (int Count = 0; Count < ObjProfile.Templates.TemplateList.Count(); Count++)
                {
                    for (int Count1 = 0; Count1 < ObjProfile.Templates.TemplateList[Count].Tags.TagList.Count(); Count1++)
                    {
                        for (int Count2 = 0; Count2 < ObjProfile.Templates.TemplateList[Count].Tags.TagList[Count1].Patterns.PatternList.Count(); Count2++)
                        {
                            if (ObjProfile.Templates.TemplateList[Count].Tags.TagList[Count1].Patterns.PatternList[Count2].Type == "Regular Expression")
                            {
                                WriteErrorLog("Regex : " + ObjProfile.Templates.TemplateList[Count].Tags.TagList[Count1].Patterns.PatternList[Count2].SearchFor, "", m_LogFolderpath);
                            }
                            else if (ObjProfile.Templates.TemplateList[Count].Tags.TagList[Count1].Patterns.PatternList[Count2].Type == "Case Sensitive String")
                            {
                                WriteErrorLog("CaseString : " + ObjProfile.Templates.TemplateList[Count].Tags.TagList[Count1].Patterns.PatternList[Count2].SearchFor, "", m_LogFolderpath);
                            }
                            else
                            {
                                WriteErrorLog("String : " + ObjProfile.Templates.TemplateList[Count].Tags.TagList[Count1].Patterns.PatternList[Count2].SearchFor, "", m_LogFolderpath);
                            }
                        }
                    }
                }
                WriteErrorLog("******************************************************************************** : " + ObjProfile.AgentHost.ToString(), "", m_LogFolderpath);
                WriteErrorLog(Environment.NewLine, "", m_LogFolderpath);
                WriteErrorLog(Environment.NewLine, "", m_LogFolderpath);
                WriteErrorLog(Environment.NewLine, "", m_LogFolderpath);
                WriteErrorLog(Environment.NewLine, "", m_LogFolderpath);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Removes one trailing occurrence of value: "A&lt;LEP_SEP&gt;B&lt;LEP_SEP&gt;" becomes
        /// "A&lt;LEP_SEP&gt;B"; since the string ends with value, its last occurrence is that
        /// suffix.
        /// </summary>
        public string TrimEnd(string source, string value)
        {
            if (!source.EndsWith(value))
                return source;

            return source.Remove(source.LastIndexOf(value));
        }

        /// <summary>
        /// Record_id, ContentStream, RiskLevelStream in this order, which SqlBulkCopy maps by
        /// ordinal into TmpTable or the match table.
        /// </summary>
        private bool CreateColumnInRealTimeDataTable()
        {
            bool bStatus = true;
            try
            {
                m_RealTimeDataTable.TableName = "SysazoSensitiveDataInformation";

                DataColumn DataColumn = new DataColumn("Record_id");
                DataColumn.DataType = System.Type.GetType("System.Int32");
                m_RealTimeDataTable.Columns.Add(DataColumn);


                DataColumn = new DataColumn("ContentStream");
                DataColumn.DataType = System.Type.GetType("System.Object");
                m_RealTimeDataTable.Columns.Add(DataColumn);

                DataColumn = new DataColumn("RiskLevelStream");
                DataColumn.DataType = System.Type.GetType("System.Object");
                m_RealTimeDataTable.Columns.Add(DataColumn);

                bStatus = true;
            }
            catch
            {

            }
            return bStatus;
        }

        /// <summary>
        /// Writes pending match rows to one new randomly named .rtc file in the cache folder, one
        /// line per row as id&lt;LEP_RTC_SEP&gt;names&lt;LEP_RTC_SEP&gt;risks, then clears the
        /// table; ReadRealTimeDumpData reads this format back.
        /// </summary>
        private void DumpRealTimeData()
        {
            // GetRandomFileName gives an 8.3 name; removing the dot leaves 11 characters.
            string RTCFileName = Path.GetRandomFileName().Replace(".", "") + ".rtc";
            try
            {
                if (!Directory.Exists(m_CacheFolderPath))
                {
                    Directory.CreateDirectory(m_CacheFolderPath);
                }

                foreach (DataRow Row in m_RealTimeDataTable.Rows)
                {
                    string Record_id = Row["Record_id"].ToString();
                    string ContentStream = Row["ContentStream"].ToString();
                    string RiskLevelStream = Row["RiskLevelStream"].ToString();
                    File.AppendAllText(m_CacheFolderPath + "\\" + RTCFileName, Record_id + "<LEP_RTC_SEP>" + ContentStream + "<LEP_RTC_SEP>" + RiskLevelStream + Environment.NewLine);
                }

                m_RealTimeDataTable.Clear();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Stores the message in reservedStr2 of the profile's tblProfileInfo row, and an empty
        /// message clears it; nothing happens while central is down, and a failed update marks
        /// central down so the main loop reconnects.
        /// </summary>
        private void UpdateErrorOfFSATOCentralDB(string ErrorMSG, string ProfileID)
        {
            try
            {
                if (m_bIsCentralMainSQLRunning)
                {
                    using (SqlCommand SqlCommand = new SqlCommand("", m_CentralSqlConnection))
                    {
                        try
                        {
                            SqlCommand.CommandTimeout = 300;
                            SqlCommand.CommandText = "Update [" + "tblProfileInfo" + "] set reservedStr2 = @ErrorMSG where id = @ProfileID;";
                            SqlCommand.Parameters.AddWithValue("@ErrorMSG", ErrorMSG ?? "");
                            SqlCommand.Parameters.AddWithValue("@ProfileID", ProfileID ?? "");
                            SqlCommand.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            WriteErrorLog("UpdateErrorOfFSATOCentralDB " + ex.Message, "", m_LogFolderpath);
                            m_bIsCentralMainSQLRunning = false;
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Uploads pending match rows to the FSA database, first reloading cached .rtc rows so they
        /// go in the same batch; on failure the FSA connection is marked down and the rows are
        /// written back to the cache.
        /// </summary>
        private void UpdateRealTimeData()
        {
            try
            {
                if (m_bIsFSAMainSQLRunning)
                {
                    ReadRealTimeDumpData();

                    using (SqlCommand SqlCommand = new SqlCommand("", m_FSASqlConnection))
                    {
                        try
                        {
                            if (m_ComponentType == "windows")
                            {
                                // Windows components update existing match rows: the rows go into
                                // TmpTable, an UPDATE joins it on Record_id, then the table is
                                // dropped. Creating TmpTable when it already exists throws, and
                                // that error is ignored.
                                SqlCommand.CommandText = "CREATE TABLE TmpTable(Record_id int,ContentStream nvarchar(MAX),RiskLevelStream nvarchar(MAX))";
                                try
                                {
                                    SqlCommand.ExecuteNonQuery();
                                }
                                catch { }

                                using (SqlBulkCopy sqlbulkcopy = new SqlBulkCopy(m_FSASqlConnection))
                                {
                                    sqlbulkcopy.BulkCopyTimeout = 660;
                                    sqlbulkcopy.DestinationTableName = "TmpTable";
                                    sqlbulkcopy.WriteToServer(m_RealTimeDataTable);
                                    sqlbulkcopy.Close();
                                    m_RealTimeDataTable.Clear();
                                }

                                SqlCommand.CommandTimeout = 300;
                                SqlCommand.CommandText = "UPDATE T SET T.ContentStream=Temp.ContentStream,T.RiskLevelStream=Temp.RiskLevelStream FROM SysazoSensitiveDataInformation T INNER JOIN TmpTable Temp ON T.Record_id = Temp.Record_id; DROP TABLE TmpTable;";
                                SqlCommand.ExecuteNonQuery();
                            }
                            else
                            {
                                // Other components insert the rows directly into the match table.
                                using (SqlBulkCopy sqlbulkcopy = new SqlBulkCopy(m_FSASqlConnection))
                                {
                                    sqlbulkcopy.BulkCopyTimeout = 660;
                                    sqlbulkcopy.DestinationTableName = "SysazoSensitiveDataInformation";
                                    sqlbulkcopy.WriteToServer(m_RealTimeDataTable);
                                    sqlbulkcopy.Close();
                                    m_RealTimeDataTable.Clear();
                                }
                            }
                        }
                        catch (Exception Ex4)
                        {
                            m_bIsFSAMainSQLRunning = false;
                            DumpRealTimeData();
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Loads every .rtc cache file back into m_RealTimeDataTable and deletes each file after
        /// its lines are loaded, ordering files by creation day of year, then time of day, with the
        /// year ignored. A line that fails to parse ends the whole read, leaving that file and
        /// later ones in the cache while rows already loaded stay in the table.
        /// </summary>
        private void ReadRealTimeDumpData()
        {
            try
            {
                if (Directory.Exists(m_CacheFolderPath))
                {
                    DirectoryInfo objDirectoryInfo = new DirectoryInfo(m_CacheFolderPath);
                    FileInfo[] objFileInfos = objDirectoryInfo.GetFiles("*.rtc");
                    List<FileInfo> objFileInfo = objFileInfos.OrderBy(file => file.CreationTime.DayOfYear).ThenBy(file => file.CreationTime.TimeOfDay).ToList();

                    foreach (FileInfo ObjFileInfo in objFileInfo)
                    {
                        string strContent = System.IO.File.ReadAllText(ObjFileInfo.FullName);
                        string[] sLines = Regex.Split(strContent, Environment.NewLine);
                        for (int i = 0; i < sLines.Count(); i++)
                        {
                            if (sLines[i] != "")
                            {
                                // First field is the record id, second the pattern names, last the
                                // risk levels.
                                string[] sLine = Regex.Split(sLines[i], "<LEP_RTC_SEP>");
                                int RecordID = Convert.ToInt32(sLine.First());
                                InsertDataInRealTimeTable(RecordID, sLine[1], sLine.Last());
                            }
                        }
                        System.IO.File.Delete(ObjFileInfo.FullName);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Appends a match row without checking for an existing row with the same record id; errors
        /// are ignored.
        /// </summary>
        private void InsertDataInRealTimeTable(int RecordId, string ContentStream, string RiskLevelStream)
        {
            try
            {
                DataRow Row = m_RealTimeDataTable.NewRow();

                Row["Record_id"] = RecordId;
                Row["ContentStream"] = ContentStream;
                Row["RiskLevelStream"] = RiskLevelStream;

                m_RealTimeDataTable.Rows.Add(Row);
            }
            catch
            {

            }
        }

        #endregion Method
    }
}
