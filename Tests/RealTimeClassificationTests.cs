/*
 * Runs RealTimeClassification on real files in a temp folder that each test instance creates,
 * since xUnit makes a new instance per test. The format tests build Office and OpenDocument zips
 * and plain text that all hold the same three matches, run GetSensitive, and check the named
 * streams, the cache file and the kept write time. The other tests call single helpers, down to a
 * server start with no reachable database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using DataAccessLayer;
using RealTimeServer;
using SysazoDDCPro;
using Xunit;
using XMLManager;

namespace Tests
{
    public class RealTimeClassificationTests
    {
        /// <summary>
        /// Holds exactly one match for each of the three patterns, which is why every count in
        /// FullTag is 1.
        /// </summary>
        private const string Text = "confidential report TOP SECRET 123-45-6789";
        /// <summary>
        /// Entries follow the pattern lists' order (regex, string, case string), not where the
        /// words sit in Text, where confidential comes first.
        /// </summary>
        private const string FullTag = "<ps><p><n>SSN</n><rl>3</rl><c>1</c></p><p><n>Confidential</n><rl>1</rl><c>1</c></p><p><n>Top Secret</n><rl>2</rl><c>1</c></p></ps>";

        /// <summary>
        /// A Guid per instance keeps tests that run in parallel out of each other's files.
        /// </summary>
        private readonly string m_Folder = Path.Combine(Path.GetTempPath(), "rtc-" + Guid.NewGuid().ToString("N"));
        private readonly List<Pattern> m_Regex = new List<Pattern> { new Pattern { Name = "SSN", Type = Macro.REGULAREXP, SearchFor = @"\d{3}-\d{2}-\d{4}", RiskLevel = 3 } };
        private readonly List<Pattern> m_String = new List<Pattern> { new Pattern { Name = "Confidential", Type = Macro.STRING, SearchFor = "confidential", RiskLevel = 1 } };
        private readonly List<Pattern> m_CaseString = new List<Pattern> { new Pattern { Name = "Top Secret", Type = Macro.CASESENSITIVESTRING, SearchFor = "TOP SECRET", RiskLevel = 2 } };

        public RealTimeClassificationTests()
        {
            Directory.CreateDirectory(m_Folder);
        }

        /// <summary>
        /// A new Guid name per call keeps the per-profile outputs apart, such as the
        /// RTCLogs_&lt;name&gt;.txt log and the SQLite file. DATE_SIZE and checkNewOrModified are
        /// checked against the checksum abc.
        /// </summary>
        private Profile NewProfile()
        {
            return new Profile
            {
                Name = "P" + Guid.NewGuid().ToString("N"), AgentHost = "host1", Checksum = "9", ProfileChecksum = "abc", ClassifyNow = "1", Description = "d",
                DistributedClassifier = "host1", LastScanStartTime = "", LastScanEndTime = "", LastScanStatus = "", LastScanError = "",
                Dataset = new Dataset { Component = Macro.windows, Username = "", Password = "", Sharefolders = new List<Sharefolder> { new Sharefolder { Server = "srv", FolderPath = "share" } } },
                FileMask = new FileMask { Mode = Macro.ALL, Masks = new Masks { FileTypes = new List<string>() } },
                Templates = new Templates { TemplateList = new List<Template> { new Template { Tags = new Tags { TagList = new List<Tag> { new Tag { Patterns = new Patterns { PatternList = m_Regex.Concat(m_String).Concat(m_CaseString).ToList() } } } } } } }
            };
        }

        private RealTimeClassification NewClassifier()
        {
            // The .ddc files checked in the format test are still read from beside the assembly,
            // where SqlHelper.CommitToFile writes them.
            return new RealTimeClassification { m_LogFolderpath = Path.Combine(m_Folder, "Logs"), m_ProfileFolderpath = Path.Combine(m_Folder, "Profiles"), m_CacheFolderPath = Path.Combine(m_Folder, "cache") };
        }

        /// <summary>
        /// entries alternates entry name and content, so an odd count would index past the end at i
        /// + 1; Create mode needs name to be new in the folder.
        /// </summary>
        private string Zip(string name, params string[] entries)
        {
            string path = Path.Combine(m_Folder, name);
            using (ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                for (int i = 0; i < entries.Length; i += 2)
                {
                    using (StreamWriter writer = new StreamWriter(archive.CreateEntry(entries[i]).Open()))
                    {
                        writer.Write(entries[i + 1]);
                    }
                }
            }
            return path;
        }

        private string MakeFile(string extension)
        {
            string odf = "<office:document-content xmlns:office=\"urn:oasis:names:tc:opendocument:xmlns:office:1.0\" xmlns:text=\"urn:oasis:names:tc:opendocument:xmlns:text:1.0\"><text:p>" + Text + "</text:p></office:document-content>";
            switch (extension)
            {
                case ".docx":
                    return Zip("a.docx", "word/document.xml", "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:t>" + Text + "</w:t></w:document>");
                case ".xlsx":
                    // The SSN is a numeric cell value, while the other two words are shared string
                    // 0, which the cell marked t="s" refers to by index.
                    return Zip("a.xlsx", "xl/worksheets/sheet1.xml", "<worksheet><sheetData><row><c><v>123-45-6789</v></c><c t=\"s\"><v>0</v></c></row></sheetData></worksheet>", "xl/sharedStrings.xml", "<sst><si><t>confidential TOP SECRET</t></si></sst>");
                case ".pptx":
                    return Zip("a.pptx", "ppt/slides/slide1.xml", "<sld xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><a:t>" + Text + "</a:t></sld>");
                case ".odt":
                case ".ods":
                case ".odp":
                    return Zip("a" + extension, "content.xml", odf);
                default:
                    string path = Path.Combine(m_Folder, "a" + extension);
                    File.WriteAllText(path, Text);
                    return path;
            }
        }

        private static List<FSADataCollection> Events(params string[] paths)
        {
            return paths.Select(p => new FSADataCollection { ObjFileInfo = new FileInfo(p), LogicalPath = p }).ToList();
        }

        /// <summary>
        /// With no name it reads RTCLogs_.txt, the file WriteParameters writes to even for a named
        /// profile; the server test passes its profile name instead.
        /// </summary>
        private string Log(string profileName = "")
        {
            return File.ReadAllText(Path.Combine(m_Folder, "Logs", "RTCLogs_" + profileName + ".txt"));
        }

        [Theory]
        [InlineData(".docx")]
        [InlineData(".xlsx")]
        [InlineData(".pptx")]
        [InlineData(".odt")]
        [InlineData(".ods")]
        [InlineData(".odp")]
        [InlineData(".txt")]
        [InlineData(".log")]
        public void GetSensitiveTagsFileAndRecordsResult(string extension)
        {
            string path = MakeFile(extension);
            DateTime lastWrite = new DateTime(2020, 1, 2, 3, 4, 5);
            // An old write time is set first so the check below shows that GetSensitive put it
            // back after writing the streams.
            File.SetLastWriteTime(path, lastWrite);

            // srv and 7 come back as the pi stream and as the srv and pr elements of the cache
            // file.
            NewClassifier().GetSensitive(NewProfile(), Events(path), m_Regex, m_String, m_CaseString, "srv", 7);

            Assert.Equal(FullTag, PInvokeWin32Api.ReadAlternateStream(path, "lp_ddc"));
            Assert.Equal("7", PInvokeWin32Api.ReadAlternateStream(path, "pi"));
            Assert.StartsWith("<PCHK>abc</PCHK><DATE>", PInvokeWin32Api.ReadAlternateStream(path, "DATE_SIZE"));
            Assert.Equal(lastWrite, File.GetLastWriteTime(path));
            string cache = Path.Combine(Path.GetDirectoryName(typeof(SqlHelper).Assembly.Location), "DDCModule", "cache");
            // The cache folder is shared by every run and test, so the check looks for any .ddc
            // file whose fp element names this test's file.
            Assert.Contains(Directory.GetFiles(cache, "*.ddc").Select(File.ReadAllText), c => c.Contains("<fp>" + path + "</fp>") && c.Contains("<srv>srv</srv><pr>7</pr><p><n>SSN</n>"));
        }

        [Fact]
        public void GetSensitiveLeavesUntaggedFileWithoutMatchesAndSkipsMissingFile()
        {
            string path = Path.Combine(m_Folder, "plain.txt");
            File.WriteAllText(path, "nothing to see");

            // The second event names a file that does not exist; the call must skip it without
            // throwing, and the two optional trailing arguments stay at their defaults.
            NewClassifier().GetSensitive(NewProfile(), Events(path, Path.Combine(m_Folder, "gone.txt")), m_Regex, m_String, m_CaseString);

            Assert.Equal("", PInvokeWin32Api.ReadAlternateStream(path, "lp_ddc"));
            // Checks the stream path directly, because ReadAlternateStream returns "" for a
            // missing file whether or not anything was written.
            Assert.False(File.Exists(Path.Combine(m_Folder, "gone.txt:lp_ddc")));
        }

        [Fact]
        public void CheckNewOrModifiedComparesStoredStream()
        {
            string path = MakeFile(".txt");
            Profile profile = NewProfile();
            RealTimeClassification classifier = NewClassifier();
            FSADataCollection file = Events(path)[0];
            Assert.True(classifier.checkNewOrModified(profile, file, "abc", true, "srv", 7));

            classifier.GetSensitive(profile, Events(path), m_Regex, m_String, m_CaseString, "srv", 7);

            // After classifying, the same checksum on the unchanged file reports no change.
            Assert.False(classifier.checkNewOrModified(profile, file, "abc", true, "srv", 7));
            // A different profile checksum alone is enough to report a change.
            Assert.True(classifier.checkNewOrModified(profile, file, "changed", true, "srv", 7));
            File.AppendAllText(path, "more");
            // A new event is built because FileInfo caches size and times from its first read, so
            // the old object would not see the appended text.
            Assert.True(classifier.checkNewOrModified(profile, Events(path)[0], "abc", true, "srv", 7));
        }

        [Fact]
        public void GetClassificationStatusFollowsStoredStream()
        {
            FileInfo file = new FileInfo(MakeFile(".txt"));
            RealTimeClassification classifier = NewClassifier();
            Assert.Equal(EClassificationStatus.Declassify, classifier.GetClassificationStatus("old", file, null));

            new PInvokeWin32Api().WriteAlternateStream(file.FullName, "SYSAZO_FSRM", "new");

            // A stored stream with no old value means Classify; with an old value that differs
            // from it, Reclassify.
            Assert.Equal(EClassificationStatus.Classify, classifier.GetClassificationStatus("", file, null));
            Assert.Equal(EClassificationStatus.Reclassify, classifier.GetClassificationStatus("old", file, null));
        }

        [Fact]
        public void ClassifyinChunksCountsOncePerPatternUnlessAllCountsAreAsked()
        {
            RealTimeClassification classifier = NewClassifier();
            ErrorDetail error = new ErrorDetail();
            int[] counts = new int[3];
            // The case-insensitive string matches twice and the SSN regex twice; the
            // case-sensitive TOP SECRET matches not at all, since this text has it in lower case.
            string content = "CONFIDENTIAL confidential 111-22-3333 222-33-4444 top secret";

            // By default each pattern counts at most once per call: {1, 1, 0}.
            classifier.ClassifyinChunks(content, "", m_Regex, m_String, m_CaseString, ref counts, ref error);
            Assert.Equal(new[] { 1, 1, 0 }, counts);

            classifier.bIsGetAllCount = true;
            Assert.True(classifier.ClassifyinChunks(content, "", m_Regex, m_String, m_CaseString, ref counts, ref error));
            // counts is passed by ref and added to, not reset: 1 from the first call plus 2
            // all-count matches gives 3 for both.
            Assert.Equal(new[] { 3, 3, 0 }, counts);
            Assert.True(error.bIsSuccess);
        }

        [Fact]
        public void ClassifyinChunksReportsBadRegex()
        {
            ErrorDetail error = new ErrorDetail();
            // One slot for the one pattern given; counts has one entry per pattern across the
            // three lists.
            int[] counts = new int[1];

            // An unclosed group makes the regex invalid; the failure comes back in error rather
            // than as an exception.
            NewClassifier().ClassifyinChunks("text", "", new List<Pattern> { new Pattern { SearchFor = "(" } }, new List<Pattern>(), new List<Pattern>(), ref counts, ref error);

            Assert.False(error.bIsSuccess);
            Assert.NotEmpty(error.strErrorMessage);
        }

        [Fact]
        public void PrepareTaggingStringKeepsMatchedPatternsOnly()
        {
            string content = "", risk = "";
            RealTimeClassification classifier = NewClassifier();

            // Counts {2, 0, 5} line up with SSN, Confidential and Top Secret; the zero drops
            // Confidential, and the others keep their count in c.
            string tag = classifier.PrepareTaggingString(NewProfile().Templates, m_Regex, m_String, m_CaseString, new[] { 2, 0, 5 }, ref content, ref risk);

            Assert.Equal("<ps><p><n>SSN</n><rl>3</rl><c>2</c></p><p><n>Top Secret</n><rl>2</rl><c>5</c></p></ps>", tag);
            // content and risk join the kept names and risk levels with <LEP_SEP>, in the same
            // order as the tag.
            Assert.Equal("SSN<LEP_SEP>Top Secret", content);
            Assert.Equal("3<LEP_SEP>2", risk);
            Assert.Equal("", classifier.PrepareTaggingString(NewProfile().Templates, m_Regex, m_String, m_CaseString, new[] { 0, 0, 0 }, ref content, ref risk));
        }

        [Fact]
        public void IsMatchWildCardTakesWildcardsAndRegexes()
        {
            RealTimeClassification classifier = NewClassifier();
            // ? stands for one character and the match ignores case, so .DOC fits *.do?.
            Assert.True(classifier.IsMatchWildCard(new List<string> { "*.do?" }, ".DOC"));
            Assert.True(classifier.IsMatchWildCard(new List<string> { @"\.xls[xm]$" }, ".xlsm"));
            // The match covers the whole extension, so *.do? misses .docx, and pdf does not match
            // either.
            Assert.False(classifier.IsMatchWildCard(new List<string> { "*.do?", "pdf" }, ".docx"));
        }

        [Fact]
        public void ParsePPTCountsEachSlide()
        {
            string slide = "<sld xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\"><a:t>TOP SECRET</a:t></sld>";
            string path = Zip("b.pptx", "ppt/slides/slide1.xml", slide, "ppt/slides/slide2.xml", slide, "ppt/notesSlides/notesSlide1.xml", slide);
            ErrorDetail error = new ErrorDetail();
            int[] counts = new int[3];

            NewClassifier().ParsePPT(path, m_Regex, m_String, m_CaseString, ref counts, ref error);

            // Only the two parts under ppt/slides count, once each; the notes slide adds nothing.
            Assert.Equal(new[] { 0, 0, 2 }, counts);
        }

        [Fact]
        public void WriteParametersLogsProfile()
        {
            NewClassifier().WriteParameters(NewProfile());

            string log = Log();
            Assert.Contains("AgentHost : host1", log);
            Assert.Contains("FolderPath : share", log);
            Assert.Contains(@"Regex : \d{3}-\d{2}-\d{4}", log);
            Assert.Contains("CaseString : TOP SECRET", log);
        }

        [Fact]
        public void GetLogicalPathFromSharePathReportsPathsItCannotResolve()
        {
            RealTimeClassification classifier = NewClassifier();
            // A UNC path with a server but no share cannot be resolved, and the message gives the
            // server without its leading backslashes.
            Assert.Equal("[UNRESOLVED UNC PATH: server]", classifier.GetLogicalPathFromSharePath(@"\\server", "", "", true, true));
            // With a share, a failure to resolve is returned as text that starts with the path and
            // is followed by the error message, not thrown.
            Assert.StartsWith("[ERROR RESOLVING UNC PATH: 127.0.0.1\\share\\dir: ", classifier.GetLogicalPathFromSharePath(@"\\127.0.0.1\share\dir", "", "", true, true));
        }

        [Fact]
        public void EnumerateDirectoryListsNestedFolders()
        {
            Directory.CreateDirectory(Path.Combine(m_Folder, "x", "y"));
            Directory.CreateDirectory(Path.Combine(m_Folder, "z"));

            IEnumerable<string> folders = NewClassifier().EnumerateDirectory(m_Folder, "*", SearchOption.AllDirectories);

            // Nested folders are included; cutting off the folder plus one separator leaves
            // relative paths, which are sorted before comparing.
            Assert.Equal(new[] { "x", Path.Combine("x", "y"), "z" }, folders.Select(f => f.Substring(m_Folder.Length + 1)).OrderBy(f => f));
        }

        [Fact]
        public void StartRealTimeServerLogsUnreachableDatabaseAndStops()
        {
            Profile profile = NewProfile();
            RealTimeClassification server = NewClassifier();
            bool started = true;
            Thread thread = new Thread(() => started = server.StartRealTimeServer(profile, new DatabaseInfo(), 3));
            thread.Start();

            // The server must give up by itself within a minute; stopping it only afterwards still
            // writes the stop entry to the log.
            Assert.True(thread.Join(60000));
            server.StopRealTimeClassification();

            string log = Log(profile.Name);
            Assert.Contains("Agent unable to connect to File Server database.", log);
            Assert.Contains("Enter in  StopRealTimeClassification", log);
            Assert.False(started);
            // The error store is a SQLite file named after the profile, in a SQLite folder beside
            // the assembly.
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(SQLiteHelper).Assembly.Location), "SQLite", profile.Name + ".sqlite")));
        }
    }
}
