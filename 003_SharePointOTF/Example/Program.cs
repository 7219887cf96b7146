/*
 * Walks the tagging flow on a document list built in code: make sure the four LSTag columns exist
 * on the web and in the list, merge two pattern tags with GetTagString, write the result to one
 * item with TagObject, then read it back and remove it, printing each step.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint.Client;
using SharePointOTF;
using XMLManager;

namespace Example
{
    /// <summary>
    /// Sets up a site of the in-memory SharePoint stand-in with a document list of two items,
    /// ensures the four tag columns, tags one item, reads the tag back and removes it.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            ClientContext context = new ClientContext("http://sharepoint.local/sites/demo");
            List list = context.Web.Lists.Add("Documents");
            ListItem report = list.AddItem("Documents/report.docx");
            list.AddItem("Documents/notes.txt");

            Tagging tagging = new Tagging();
            // Passed by ref to both column checks; whatever they leave in it is printed after each
            // result.
            string error = "";
            Console.WriteLine("Columns on the web: " + tagging.CheckAndCreateIfSysazoColumnNotExistinWeb(context, context.Web, ref error) + error);
            Console.WriteLine("Columns in the list: " + tagging.CheckAndAddIfSysazoColumnsNotExistInList(context, context.Web, list, ref error, context.Site.RootWeb.Id) + error);

            string tag = tagging.GetTagString(new List<string> { "<ps><p><n>SSN</n><rl>3</rl><c>2</c></p></ps>", "<ps><p><n>SSN</n><rl>3</rl><c>1</c></p><p><n>Top Secret</n><rl>2</rl><c>1</c></p></ps>" });
            Console.WriteLine("Tag: " + tag);
            // Modified time and editor handed to TagObject so that the item keeps them after
            // tagging.
            ModifyDetails modified = new ModifyDetails { ByTime = new DateTime(2026, 1, 2, 3, 4, 5), ByName = "editor" };
            // This checksum is the one given to RemoveTaxonomyTag below.
            Profile profile = new Profile { ProfileChecksum = "42" };
            Console.WriteLine("Tagged: " + tagging.TagObject(true, profile, context, list, report, "report.docx", "Documents/report.docx", context.Web, context.Url, tag, "", modified, false, "<compliant>"));
            // LSTag1 to LSTag4 are the four tag columns ensured above.
            for (int i = 1; i <= 4; i++)
            {
                Console.WriteLine("  LSTag" + i + " = " + report["LSTag" + i]);
            }

            string readBack = tagging.GetTaxonomyField(context, report, list, "report.docx", tag);
            Console.WriteLine("Read back: " + tagging.GeDDTag(readBack));

            tagging.RemoveTaxonomyTag(context, report, list, "report.docx", tag, "42", true);
            Console.WriteLine("After removal: LSTag1 = '" + report["LSTag1"] + "', LSTag2 = '" + report["LSTag2"] + "'");
        }
    }
}
