/*
 * Classifies every top-level file of the folder named by args[0] with three patterns, one per
 * search kind, and prints the tag stream each file got. It then runs StartRealTimeServer on a
 * worker thread for two seconds, stops it from the main thread and reports whether it ran or why
 * not. Both classifier objects log to a Logs folder inside the scanned folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DataAccessLayer;
using RealTimeServer;
using SysazoDDCPro;
using XMLManager;

namespace Example
{
    /// <summary>
    /// Classifies the files of the folder given on the command line, prints each file's tag, then
    /// starts the real-time server for a moment and stops it.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // The three lists go both into the profile's single tag and, separately, into
            // GetSensitive; their order (regex, string, case-sensitive string) is the order of the
            // count and tag entries.
            List<Pattern> regexPatterns = new List<Pattern> { new Pattern { Name = "SSN", Type = Macro.REGULAREXP, SearchFor = @"\d{3}-\d{2}-\d{4}", RiskLevel = 3 } };
            List<Pattern> stringPatterns = new List<Pattern> { new Pattern { Name = "Confidential", Type = Macro.STRING, SearchFor = "confidential", RiskLevel = 1 } };
            List<Pattern> caseStringPatterns = new List<Pattern> { new Pattern { Name = "Top Secret", Type = Macro.CASESENSITIVESTRING, SearchFor = "TOP SECRET", RiskLevel = 2 } };
            Profile profile = new Profile
            {
                Name = "Example", AgentHost = "localhost", Checksum = "1", ProfileChecksum = "1", ClassifyNow = "1", Description = "Example profile",
                DistributedClassifier = "localhost", LastScanStartTime = "", LastScanEndTime = "", LastScanStatus = "", LastScanError = "",
                Dataset = new Dataset { Component = Macro.windows, Username = "", Password = "", Sharefolders = new List<Sharefolder>() },
                FileMask = new FileMask { Mode = Macro.ALL, Masks = new Masks { FileTypes = new List<string>() } },
                Templates = new Templates { TemplateList = new List<Template> { new Template { Tags = new Tags { TagList = new List<Tag> { new Tag { Patterns = new Patterns { PatternList = regexPatterns.Concat(stringPatterns).Concat(caseStringPatterns).ToList() } } } } } } }
            };

            // Names with a colon are left out because, off Windows, a named stream is a sibling
            // file called path:stream, and classifying those would tag the tag files themselves.
            List<FSADataCollection> files = Directory.GetFiles(args[0]).Where(f => !Path.GetFileName(f).Contains(":"))
                .Select(f => new FSADataCollection { ObjFileInfo = new FileInfo(f), LogicalPath = f }).ToList();

            RealTimeClassification classifier = new RealTimeClassification { m_LogFolderpath = Path.Combine(args[0], "Logs") };
            classifier.GetSensitive(profile, files, regexPatterns, stringPatterns, caseStringPatterns, "localhost", 1);
            foreach (FSADataCollection file in files)
            {
                Console.WriteLine(file.ObjFileInfo.Name + ": " + PInvokeWin32Api.ReadAlternateStream(file.ObjFileInfo.FullName, "lp_ddc"));
            }

            RealTimeClassification server = new RealTimeClassification { m_LogFolderpath = Path.Combine(args[0], "Logs") };
            bool started = false;
            // started is written by the worker and read only after Join, which makes the write
            // visible to the main thread; with an empty DatabaseInfo the call fails and returns
            // false.
            Thread serverThread = new Thread(() => started = server.StartRealTimeServer(profile, new DatabaseInfo(), 1));
            serverThread.Start();
            Thread.Sleep(2000);
            server.StopRealTimeClassification();
            serverThread.Join();
            Console.WriteLine("Real-time server stopped: " + (started ? "ran" : server.ErrorString));
        }
    }
}
