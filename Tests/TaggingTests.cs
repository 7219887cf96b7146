using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Microsoft.SharePoint.Client;
using SharePointOTF;
using Xunit;
using XMLManager;

namespace Tests
{
    public class TaggingTests
    {
        private const string Tag = "<ps><p><n>SSN</n><rl>3</rl><c>2</c><cn>0</cn><mv>0</mv></p></ps>";

        private readonly Tagging m_Tagging = new Tagging();
        private readonly ClientContext m_Context = new ClientContext("http://site.local/" + Guid.NewGuid().ToString("N"));
        private readonly List m_List;
        private readonly ListItem m_Item;
        /// <summary>
        /// These ticks come back as "*636000000000000000;" in LSTag3 on the online path.
        /// </summary>
        private readonly ModifyDetails m_Modified = new ModifyDetails { ByTime = new DateTime(636000000000000000), ByName = "editor" };

        public TaggingTests()
        {
            m_List = m_Context.Web.Lists.Add("Docs");
            m_Item = m_List.AddItem("Docs/a.docx");
        }

        /// <summary>
        /// The web columns must exist before the list columns can be added;
        /// ListColumnsNeedWebColumns shows the list step failing otherwise. The error text is
        /// passed as the assertion message.
        /// </summary>
        private void EnsureColumns()
        {
            string error = "";
            Assert.True(m_Tagging.CheckAndCreateIfSysazoColumnNotExistinWeb(m_Context, m_Context.Web, ref error), error);
            Assert.True(m_Tagging.CheckAndAddIfSysazoColumnsNotExistInList(m_Context, m_Context.Web, m_List, ref error, m_Context.Site.RootWeb.Id), error);
        }

        /// <summary>
        /// Profile checksum "ck" ends up as "*ck;" in LSTag2, and "&lt;yes&gt;" ends up as "*yes;"
        /// in LSTag4.
        /// </summary>
        private bool TagObject(bool online, string tag)
        {
            return m_Tagging.TagObject(online, new Profile { ProfileChecksum = "ck" }, m_Context, m_List, m_Item, "a.docx", "Docs/a.docx", m_Context.Web, m_Context.Url, tag, "", m_Modified, false, "<yes>");
        }

        [Fact]
        public void TagObjectWritesFourColumnsOnline()
        {
            EnsureColumns();

            Assert.True(TagObject(true, Tag));

            Assert.Equal(m_Tagging.GetSPTag(Tag), m_Item["LSTag1"]);
            Assert.Equal("*ck;", m_Item["LSTag2"]);
            Assert.Equal("*636000000000000000;", m_Item["LSTag3"]);
            Assert.Equal("*yes;", m_Item["LSTag4"]);
            Assert.Null(m_Item["Modified"]);
        }

        [Fact]
        public void TagObjectOnPremisesKeepsModifiedAndEditor()
        {
            EnsureColumns();

            Assert.True(TagObject(false, Tag));

            Assert.Equal(m_Modified.ByTime, m_Item["Modified"]);
            Assert.Equal("editor", m_Item.FieldValues["Editor"]);
            Assert.Equal("*ck;", m_Item["LSTag2"]);
        }

        [Fact]
        public void TagObjectFailsWithoutTagOrColumns()
        {
            // With no columns the item indexer throws, and TagObject reports this as false. An
            // empty tag also gives false and leaves LSTag1 unset.
            Assert.False(TagObject(true, Tag));
            EnsureColumns();
            Assert.False(TagObject(true, ""));
            Assert.Null(m_Item["LSTag1"]);
        }

        [Fact]
        public void GetTaxonomyFieldReadsTagBackAndRemoveTaxonomyTagClearsIt()
        {
            EnsureColumns();
            TagObject(true, Tag);

            // For the matching file name GetTaxonomyField returns the stored LSTag1 form, and
            // GeDDTag turns it back into the original XML. Another file name gives "".
            Assert.Equal(Tag, m_Tagging.GeDDTag(m_Tagging.GetTaxonomyField(m_Context, m_Item, m_List, "a.docx", Tag)));
            Assert.Equal("", m_Tagging.GetTaxonomyField(m_Context, m_Item, m_List, "other.docx", Tag));

            // Clearing sets LSTag1 and LSTag2 to "" but leaves LSTag4 untouched.
            m_Tagging.RemoveTaxonomyTag(m_Context, m_Item, m_List, "a.docx", Tag, "ck", true);

            Assert.Equal("", m_Item["LSTag1"]);
            Assert.Equal("", m_Item["LSTag2"]);
            Assert.Equal("*yes;", m_Item["LSTag4"]);
        }

        [Fact]
        public void ColumnsAreCreatedOnWebCopiedToListAndFoundAgain()
        {
            EnsureColumns();
            EnsureColumns();

            // Running EnsureColumns twice adds no duplicates. The web holds the 4 tag columns, and
            // the list holds its 4 built-in columns plus those 4.
            Assert.Equal(4, new List<Field>(m_Context.Web.Fields).Count);
            Assert.Equal(8, new List<Field>(m_List.Fields).Count);
            Assert.True(m_Tagging.ListFieldExists("LSTag1", m_List, m_Context));
            Assert.False(m_Tagging.ListFieldExists("LSTag5", m_List, m_Context));
        }

        [Fact]
        public void ListColumnsNeedWebColumns()
        {
            string error = "";
            Assert.False(m_Tagging.CheckAndAddIfSysazoColumnsNotExistInList(m_Context, m_Context.Web, m_List, ref error, m_Context.Site.RootWeb.Id));
            Assert.StartsWith("Failed to Add column LSTag1 Exception: ", error);
        }

        [Fact]
        public void GetTagStringMergesPatternsByName()
        {
            List<string> tags = new List<string> { "<ps><p><n>A</n><rl>2</rl><c>1</c><cn>80</cn><mv>5</mv><t>T1</t></p></ps>", "", "<ps><p><n>A</n><rl>3</rl><c>4</c><cn>10</cn><mv>1</mv><t>T2</t></p><p><n>B</n><rl>1</rl><c>1</c></p><p><rl>9</rl></p></ps>" };

            // Patterns named A merge: rl 2+3=5 and c 1+4=5, while cn 80 and mv 5 come from the
            // first input, which is also the larger value. The empty string is skipped, and the
            // pattern without a name is dropped. Missing cn and mv become 0, and t values are
            // joined with a comma only when the flag is true.
            Assert.Equal("<ps><p><n>A</n><rl>5</rl><c>5</c><cn>80</cn><mv>5</mv><t>T1,T2</t></p><p><n>B</n><rl>1</rl><c>1</c><cn>0</cn><mv>0</mv><t></t></p></ps>", m_Tagging.GetTagString(tags, true));
            Assert.Equal("<ps><p><n>A</n><rl>5</rl><c>5</c><cn>80</cn><mv>5</mv></p><p><n>B</n><rl>1</rl><c>1</c><cn>0</cn><mv>0</mv></p></ps>", m_Tagging.GetTagString(tags));
        }

        [Fact]
        public void GetTagStringEdgeCases()
        {
            // A single non-XML input comes back unchanged, but among several inputs it yields "".
            // Input with no named pattern, or null input, also yields "".
            Assert.Equal("not xml", m_Tagging.GetTagString(new List<string> { "not xml" }));
            Assert.Equal("", m_Tagging.GetTagString(new List<string> { Tag, "not xml" }));
            Assert.Equal("", m_Tagging.GetTagString(new List<string> { "<ps></ps>", "<ps><p><rl>1</rl></p></ps>" }));
            Assert.Equal("", m_Tagging.GetTagString(null));
            Assert.Equal("<ps></ps>", m_Tagging.GetSerializeString(new Dictionary<string, PatternElement>()));
        }

        [Fact]
        public void TagFormHelpers()
        {
            Assert.Equal("ab", m_Tagging.GetComplianceTag(new List<string> { "a", "b" }));
            // GetSPTag maps '<' to '*' and '>' to ';'. GeDDTag maps them back, so every ';'
            // becomes '>'.
            Assert.Equal("*p;a*/p;", m_Tagging.GetSPTag("<p>a</p>"));
            Assert.Equal("<p>a>b", m_Tagging.GeDDTag("*p;a;b"));
            // GetTagsFromSP returns the text between the first '*' and the next ';', or up to the
            // end if no ';' follows. Without a '*' it returns "".
            Assert.Equal("123", m_Tagging.GetTagsFromSP("*123;"));
            Assert.Equal("x", m_Tagging.GetTagsFromSP("ab*x;y;"));
            Assert.Equal("12", m_Tagging.GetTagsFromSP("*12"));
            Assert.Equal("", m_Tagging.GetTagsFromSP("12;"));
            Assert.Equal(42L, m_Tagging.convertStringToLong("42"));
            // Null converts to 0, but a non-numeric string throws rather than giving 0.
            Assert.Equal(0L, m_Tagging.convertStringToLong(null));
            Assert.Throws<FormatException>(() => m_Tagging.convertStringToLong("x"));
        }

        [Fact]
        public void ExecuteQueryWithIncrementalRetryRetriesTimeouts()
        {
            Assert.Equal("Success", m_Tagging.ExecuteQueryWithIncrementalRetry(m_Context, 3, 1, "T"));

            m_Context.Failures.Enqueue(new WebException("The operation has timed out", WebExceptionStatus.Timeout));
            // A single timeout is retried and then succeeds.
            Assert.Equal("Success", m_Tagging.ExecuteQueryWithIncrementalRetry(m_Context, 3, 1, "T"));

            for (int i = 0; i < 3; i++)
            {
                m_Context.Failures.Enqueue(new WebException("The operation has timed out", WebExceptionStatus.Timeout));
            }
            // Three queued timeouts use up all three tries.
            Assert.Equal("Failed: Iteration count max reached.", m_Tagging.ExecuteQueryWithIncrementalRetry(m_Context, 3, 1, "T"));
        }

        [Fact]
        public void ExecuteQueryWithIncrementalRetryReportsOtherFailures()
        {
            m_Context.Failures.Enqueue(new WebException("Forbidden"));
            // A non-timeout failure is not retried and is reported as "Failed:" followed by its
            // message.
            Assert.Equal("Failed:Forbidden", m_Tagging.ExecuteQueryWithIncrementalRetry(m_Context, 3, 1, "T"));
            Assert.Equal("Failed: Provide a retry count greater than zero.", m_Tagging.ExecuteQueryWithIncrementalRetry(m_Context, 0, 1, "T"));
            Assert.Equal("Failed: Provide a delay greater than zero.", m_Tagging.ExecuteQueryWithIncrementalRetry(m_Context, 1, 0, "T"));

            m_Context.Failures.Enqueue(new WebException("Forbidden"));
            // When ExecuteQuery throws, ListFieldExists gives false rather than an exception.
            Assert.False(m_Tagging.ListFieldExists("LSTag1", m_List, m_Context));
        }

        [Fact]
        public void TestTaggingReadsTagOfFixedItem()
        {
            // testTagging opens this fixed URL itself. Through the static site dictionary it sees
            // the list and items set up here, and it returns LSTag1 of the item under the long
            // folder path.
            ClientContext context = new ClientContext("http://sharepoint.example:1856/");
            List list = context.Web.Lists.Add("MyDoc1");
            list.Fields.Add(new Field { InternalName = "LSTag1" });
            list.AddItem("MyDoc1/other.pages")["LSTag1"] = "*other;";
            list.AddItem("MyDoc1/regex data extensions (82) - Copy/data.pages")["LSTag1"] = "*ps;";

            Assert.Equal("*ps;", m_Tagging.testTagging());
        }

        [Fact]
        public void WriteErrorLogAppendsLine()
        {
            string message = "log " + Guid.NewGuid();

            m_Tagging.WriteErrorLog(message);

            // The log file sits in a Logs folder beside the Tagging assembly.
            Assert.Contains(message, System.IO.File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Tagging).Assembly.Location), "Logs", "SPLogs_.")));
        }
    }
}
