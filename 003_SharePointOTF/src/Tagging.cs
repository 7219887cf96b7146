/*
 * Stores and maintains four hidden text columns, LSTag1 to LSTag4, on SharePoint document library
 * items through CSOM. TagObject calls SetTaxonomyField, which turns a pattern tag and a compliance
 * tag into stored form with GetSPTag and wraps the profile checksum and modification ticks as
 * "*value;". Online it saves with SystemUpdate; on-premises it uses Update and sets Modified and
 * Editor explicitly. The column-check methods first create missing columns on a web, then copy
 * them from the root web into a list. GetTagString merges several pattern XML strings by pattern
 * name, and GetSerializeString writes the merged set back out; most failures come back as false,
 * empty strings, "Failed:" strings or a log line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.OleDb;
using System.Data;
using Microsoft.SharePoint.Client;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Threading;
using System.Reflection;
using System.ComponentModel;
using System.Xml.Serialization;


namespace SharePointOTF
{
    /// <summary>
    /// Keeps no per-call state apart from the Component it owns; each public method works only on
    /// the CSOM objects passed in, and TagObject even creates its own short-lived instance to do
    /// the write.
    /// </summary>
    public class Tagging:IDisposable
    {
         /// <summary>
         /// Set once Dispose(bool) has run, so the owned Component is disposed no more than once
         /// however often Dispose is called.
         /// </summary>
         bool disposed = false;
        /// <summary>
        /// Created with every instance and released in Dispose(bool).
        /// </summary>
        private Component component = new Component();
     
        #region Local function

        #region Function to tag date in list items 
        /// <summary>
        /// Loads the item, then overwrites all four columns in one request and returns true, or
        /// logs the error and returns false. LSTag1 and LSTag4 get the GetSPTag forms of TagValue
        /// and TagCompliance, LSTag2 gets "*" + checksum + ";" and LSTag3 gets "*" + ticks + ";",
        /// the wrapper that GetTagsFromSP strips again. A null TagValue or TagCompliance throws
        /// inside GetSPTag and so ends in the logged false branch.
        /// </summary>
        public bool SetTaxonomyField(bool bisOnline, Microsoft.SharePoint.Client.ClientContext context, Microsoft.SharePoint.Client.ListItem listItem, Microsoft.SharePoint.Client.List list, string strfileName, string TagValue, string strProfileCheckSum, Web web, ModifyDetails objModifyDetails, bool IsReClass, string TagCompliance)
        {
            try
            {
                string strLastModifyTime = string.Empty;
                string strExistingProfiles = string.Empty;
                string strPreviousMaxItemRiskScore = string.Empty;
                // Three minutes, in milliseconds, for each request sent on this context, including
                // the two below.
                context.RequestTimeout = (180 * 1000);
                // The item must be loaded before its existing column values are read; this
                // ExecuteQuery is not retried, so a throttled call ends in the outer catch.
                context.Load(listItem);
                context.ExecuteQuery();
                // The stored time is ByTime as ticks: a ByTime whose Ticks are 636000000000000000
                // is written to LSTag3 as "*636000000000000000;".
                strLastModifyTime = objModifyDetails.ByTime.Ticks.ToString();
                string StrXMLTagNamesPatterns = GetSPTag(TagValue);
                string strTagCompliance = GetSPTag(TagCompliance);
                string strListTitle = list.Title;

                try
                {
                    // A missing column or null value makes the indexer or ToString throw, which
                    // the catch treats as empty, so reading never stops the method; a missing
                    // column fails later, at the write, and lands in the logged false branch.
                    if (!string.IsNullOrEmpty(listItem["LSTag2"].ToString()))
                    { 
                        strExistingProfiles = listItem["LSTag2"].ToString();
                        strExistingProfiles = GetTagsFromSP(strExistingProfiles);
                    }
                    else
                    {
                        strExistingProfiles = "";
                    }
                }
                catch
                {
                    strExistingProfiles = "";
                }

                try
                {
                    // Same unwrap of the stored "*value;" form; text that is not a number is kept
                    // as it is, because the conversion's exception is swallowed.
                    if (!string.IsNullOrEmpty(listItem["LSTag3"].ToString()))
                    {
                        strPreviousMaxItemRiskScore = listItem["LSTag3"].ToString();
                        strPreviousMaxItemRiskScore = GetTagsFromSP(strPreviousMaxItemRiskScore);
                        try
                        {
                            Convert.ToDouble(strPreviousMaxItemRiskScore);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else
                    {
                        strPreviousMaxItemRiskScore = "";
                    }
                }
                catch
                {
                    strPreviousMaxItemRiskScore = "";
                }

                // Online items are written with SystemUpdate, which in CSOM leaves Modified and
                // Editor as they are, so tagging does not appear as a user edit.
                if (bisOnline)
                {
                    listItem["LSTag1"] = StrXMLTagNamesPatterns;
                    listItem["LSTag2"] = "*" + strProfileCheckSum + ";";
                    listItem["LSTag3"] = "*" + strLastModifyTime + ";";
                    listItem["LSTag4"] = strTagCompliance;
                    listItem.SystemUpdate();
                    context.ExecuteQuery();
                }
                else
                {
                    // Update would stamp the current account and time, so Modified and Editor are
                    // set back from objModifyDetails in the same request before it is sent.
                    listItem["Modified"] = objModifyDetails.ByTime;
                    listItem["Editor"] = objModifyDetails.ByName;
                    listItem["LSTag1"] = StrXMLTagNamesPatterns;
                    listItem["LSTag2"] = "*" + strProfileCheckSum + ";";
                    listItem["LSTag3"] = "*" + strLastModifyTime + ";";
                    listItem["LSTag4"] = strTagCompliance;
                    listItem.Update();
                    context.ExecuteQuery();
                }
                System.GC.Collect();
                return true;
            }
            catch (Exception Ex)
            {
                // The message names the file from strfileName, not the list, and is appended
                // through WriteErrorLog.
                WriteErrorLog("Error in SetTaxonomy Field on List : " + strfileName + ". Error: " + Ex.Message);
                System.GC.Collect();
                return false;
            }
        }
        #endregion

        #region Helper functions
        /// <summary>
        /// Returns 0 for null, throws FormatException for non-numeric text and OverflowException
        /// outside long's range, as Convert.ToInt64 does; "42" gives 42.
        /// </summary>
        public long convertStringToLong(string str)
        {
            return Convert.ToInt64(str);
        }

        /// <summary>
        /// Appends one line, local time then the message, to a file named SPLogs_. in a Logs folder
        /// beside the executing assembly, creating the folder when needed; any I/O failure is
        /// swallowed so logging never throws to the caller.
        /// </summary>
        public void WriteErrorLog(string Error)
        {
            try
            {
                string strLogPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                strLogPath = strLogPath.TrimEnd('\\') + "\\Logs";
                if (!System.IO.Directory.Exists(strLogPath))
                {
                    System.IO.Directory.CreateDirectory(strLogPath);
                }
                System.IO.File.AppendAllText(strLogPath + "\\SPLogs_.", DateTime.Now.ToString() + "   " + Error + Environment.NewLine);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sends the pending batch, retrying only on HTTP 429, HTTP 503 or a timeout, sleeping
        /// before each retry with the delay doubled every time. With retryCount 5 and delay 30000
        /// the waits are 30, 60, 120, 240 and 480 seconds, 930 in all, before "Failed: Iteration
        /// count max reached." is returned. Nothing throws out of it, so callers must compare the
        /// result with "Success".
        /// </summary>
        public string ExecuteQueryWithIncrementalRetry(ClientContext context, int retryCount, int delay, string FunctionName)
        {
            string strResult = string.Empty;
            try
            {
                int retryAttempts = 0;
                int backoffInterval = delay;
                // Zero or negative arguments return at once, without sending the batch.
                if (retryCount <= 0)
                {
                    return "Failed: Provide a retry count greater than zero.";
                }
                if (delay <= 0)
                {
                    return "Failed: Provide a delay greater than zero.";
                }
                while (retryAttempts < retryCount)
                {
                    try
                    {
                        context.ExecuteQuery();
                        return "Success";
                    }
                    catch (WebException wex)
                    {
                        // Response is null when no HTTP answer arrived, which falls through to the
                        // message check below.
                        HttpWebResponse response = wex.Response as HttpWebResponse;
                        if (response != null && (response.StatusCode == (HttpStatusCode)429 || response.StatusCode == HttpStatusCode.ServiceUnavailable))
                        {
                            Thread.Sleep(backoffInterval);
                            retryAttempts++;
                            backoffInterval = backoffInterval * 2;
                        }
                        else if (wex.Message.Contains("The operation has timed out"))
                        {
                            Thread.Sleep(backoffInterval);
                            retryAttempts++;
                            backoffInterval = backoffInterval * 2;
                        }
                        else
                        {
                            // Any other web error ends at once; exceptions that are not
                            // WebException reach the outer catch and come back as "Failed: Outer
                            // Exception, ...".
                            return "Failed:" + wex.Message;
                        }
                    }
                }
                strResult = "Failed: Iteration count max reached.";
            }
            catch (Exception Ex)
            {
                strResult = "Failed: Outer Exception, " + Ex.Message;
            }
            return strResult;
        }

        /// <summary>
        /// Returns the text between the first "*" and the next ";" after it: "*123;" gives "123",
        /// "ab*x;y;" gives "x", text with "*" but no ";" gives everything after the "*", and null,
        /// empty or text without "*" gives an empty string.
        /// </summary>
        public string GetTagsFromSP(string oldValue)
        {
            string strResult = string.Empty;
            try
            {
                int startIndex = 0;
                int endIndex = 0;
                if (!string.IsNullOrEmpty(oldValue))
                {
                    startIndex = oldValue.IndexOf("*");
                    if (startIndex >= 0)
                    {
                        strResult = oldValue.Substring(startIndex + 1);
                        endIndex = strResult.IndexOf(";");
                        if (endIndex >= 0)
                        {
                            strResult = strResult.Substring(0, endIndex);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return strResult;
        }

        /// <summary>
        /// Loads the list, the item and its file in three retried batches of up to five tries
        /// starting at 30 seconds, then returns the text of one fixed column when the file name
        /// equals strfileName, otherwise an empty string. The retry results are not checked and
        /// there is no catch here, so a load that still failed shows up as an exception when
        /// File.Name or the column is read.
        /// </summary>
        public string GetTaxonomyField(Microsoft.SharePoint.Client.ClientContext context, Microsoft.SharePoint.Client.ListItem listItem, Microsoft.SharePoint.Client.List list, string strfileName, string TagValue)
        {
            string strResult = string.Empty;
            context.Load(list);
            ExecuteQueryWithIncrementalRetry(context, 5, 30000, "GetTaxonomyField1");
            context.Load(listItem);
            ExecuteQueryWithIncrementalRetry(context, 5, 30000, "GetTaxonomyField2");
            context.Load(listItem.File);
            ExecuteQueryWithIncrementalRetry(context, 5, 30000, "GetTaxonomyField3");
            GetSPTag(TagValue);
            if (listItem.File.Name == strfileName)
            {
                // A null value in this column throws here rather than returning an empty string.
                strResult = listItem["LSTag1"].ToString();
            }
            context.Load(listItem);
            ExecuteQueryWithIncrementalRetry(context, 5, 30000, "GetTaxonomyField4");
            return strResult;
        }
        #endregion

        #region Function to check and Create If Sysazo Columns Not Exist In List 
        /// <summary>
        /// Makes sure the list has all four columns, returning true when they already exist or have
        /// been added, and false with ErrorString set otherwise. Missing columns are not created
        /// here: each is fetched by name from the fields of the web with RootWebID and added to the
        /// list. CheckAndCreateIfSysazoColumnNotExistinWeb must therefore have created them on
        /// that web first, or the lookup fails.
        /// </summary>
        public bool CheckAndAddIfSysazoColumnsNotExistInList(Microsoft.SharePoint.Client.ClientContext context, Web web, List list, ref string ErrorString, Guid RootWebID)
        {
            try
            {
                context.RequestTimeout = (180 * 1000);

                context.Load(web);
                context.Load(web.Fields);
                context.Load(list);
                context.Load(list.Fields);
                context.ExecuteQuery();
                bool LSTag1 = false;
                bool LSTag2 = false;
                bool LSTag3 = false;
                bool LSTag4 = false;


                string[] fieldInternalNames = { "LSTag1", "LSTag2", "LSTag3", "LSTag4" };//Field Names in List 
                FieldCollection lstFields = list.Fields;
                // A field counts when its internal, static or display name matches. The check
                // after each field returns as soon as all four have been seen, while a list with
                // none of them runs through every field and then tries all four additions.
                foreach (var field in lstFields)
                {
                    string internalName = field.InternalName;
                    string staticName = field.StaticName;
                    string displayName = field.Title;
                    if (internalName == fieldInternalNames[0] || staticName == fieldInternalNames[0] || displayName == fieldInternalNames[0])
                    {
                        LSTag1 = true;
                    }
                    if (internalName == fieldInternalNames[1] || staticName == fieldInternalNames[1] || displayName == fieldInternalNames[1])
                    {
                        LSTag2 = true;
                    }
                    if (internalName == fieldInternalNames[2] || staticName == fieldInternalNames[2] || displayName == fieldInternalNames[2])
                    {
                        LSTag3 = true;
                    }
                    if (internalName == fieldInternalNames[3] || staticName == fieldInternalNames[3] || displayName == fieldInternalNames[3])
                    {
                        LSTag4 = true;
                    }
                    if (LSTag1 == true)
                    {
                        if (LSTag2 == true)
                        {
                            if (LSTag3 == true)
                            {
                                if (LSTag4 == true)
                                {

                                    System.GC.Collect();
                                    return true;


                                }
                            }
                        }
                    }

                }


                //Now adding those not in list from web, but exist in web
                if (LSTag1 == false)
                {
                    // Each missing column gets its own batches and the method stops at the first
                    // failure, so columns added before it stay on the list and a later call adds
                    // only what is still missing.
                    try
                    {
                        Web RootWeb = context.Site.OpenWebById(RootWebID);
                        context.Load(RootWeb);
                        context.ExecuteQuery();
                        context.Load(RootWeb.Fields);
                        context.ExecuteQuery();
                        FieldCollection webFields = RootWeb.Fields;
                        context.Load(webFields);
                        context.ExecuteQuery();
                        // The name is resolved on the server, so a name absent from the root web
                        // surfaces as an exception in the ExecuteQuery below.
                        Field WebField = webFields.GetByInternalNameOrTitle(fieldInternalNames[0]);
                        context.Load(WebField);
                        context.ExecuteQuery();
                        // Adding the site column links it to the list; list.Update and the reload
                        // go out in the same batch.
                        list.Fields.Add(WebField);
                        list.Update();
                        context.Load(list);
                        context.ExecuteQuery();
                    }
                    catch (Exception Ex)
                    {
                        ErrorString = "Failed to Add column LSTag1 Exception: " + Ex.Message;
                        System.GC.Collect();
                        return false;
                    }
                }
                // Same steps for the second name; the root web is opened and its fields reloaded
                // again for each missing column.
                if (LSTag2 == false)
                {
                    try
                    {
                        Web RootWeb = context.Site.OpenWebById(RootWebID);
                        context.Load(RootWeb);
                        context.ExecuteQuery();
                        context.Load(RootWeb.Fields);
                        context.ExecuteQuery();
                        FieldCollection webFields = RootWeb.Fields;
                        context.Load(webFields);
                        context.ExecuteQuery();
                        Field WebField = webFields.GetByInternalNameOrTitle(fieldInternalNames[1]);
                        context.Load(WebField);
                        context.ExecuteQuery();
                        list.Fields.Add(WebField);
                        list.Update();
                        context.Load(list);
                        context.ExecuteQuery();
                    }
                    catch (Exception Ex)
                    {
                        ErrorString = "Failed to Add column LSTag2 Exception: " + Ex.Message;
                        System.GC.Collect();
                        return false;
                    }
                }
                if (LSTag3 == false)
                {
                    try
                    {
                        Web RootWeb = context.Site.OpenWebById(RootWebID);
                        context.Load(RootWeb);
                        context.ExecuteQuery();
                        context.Load(RootWeb.Fields);
                        context.ExecuteQuery();
                        FieldCollection webFields = RootWeb.Fields;
                        context.Load(webFields);
                        context.ExecuteQuery();
                        Field WebField = webFields.GetByInternalNameOrTitle(fieldInternalNames[2]);
                        context.Load(WebField);
                        context.ExecuteQuery();
                        list.Fields.Add(WebField);
                        list.Update();
                        context.Load(list);
                        context.ExecuteQuery();
                    }
                    catch (Exception Ex)
                    {
                        ErrorString = "Failed to Add column LSTag3 Exception: " + Ex.Message;
                        System.GC.Collect();
                        return false;
                    }

                }
                if (LSTag4 == false)
                {
                    try
                    {
                        Web RootWeb = context.Site.OpenWebById(RootWebID);
                        context.Load(RootWeb);
                        context.ExecuteQuery();
                        context.Load(RootWeb.Fields);
                        context.ExecuteQuery();
                        FieldCollection webFields = RootWeb.Fields;
                        context.Load(webFields);
                        context.ExecuteQuery();
                        Field WebField = webFields.GetByInternalNameOrTitle(fieldInternalNames[3]);
                        context.Load(WebField);
                        context.ExecuteQuery();
                        list.Fields.Add(WebField);
                        list.Update();
                        context.Load(list);
                        context.ExecuteQuery();
                    }
                    catch (Exception Ex)
                    {
                        ErrorString = "Failed to Add column LSTag4 Exception: " + Ex.Message;
                        System.GC.Collect();
                        return false;
                    }
                }
                System.GC.Collect();
                return true;

            }
            catch (System.Exception Ex)
            {
                // Failures outside the per-column blocks, such as the first load, return only the
                // exception message.
                ErrorString = Ex.Message;
                System.GC.Collect();
                return false;
            }
        }
        #endregion 
       
        #region Function to check and Create Sysazo columns in web
        /// <summary>
        /// Creates on the given web any of the four columns it lacks, returning true, or false with
        /// the full exception text in ErrorString at the first creation that fails. Detection
        /// matches internal, static or display name just as the list check does, and returns early
        /// once all four are found.
        /// </summary>
        public bool CheckAndCreateIfSysazoColumnNotExistinWeb(Microsoft.SharePoint.Client.ClientContext context, Web web, ref string ErrorString)
        {
            try
            {

                bool LSTag4 = false;
                string[] fieldInternalNames = { "LSTag1", "LSTag2", "LSTag3", "LSTag4" };//Field Names 
                bool LSTag1 = false;
                bool LSTag2 = false;
                bool LSTag3 = false;
                context.RequestTimeout = (180 * 1000);

                context.Load(web);
                context.Load(web.Fields);//Load web fields
                context.ExecuteQuery();
                FieldCollection collField = web.Fields;
                foreach (var field in collField)
                {
                    string internalName = field.InternalName;
                    string staticName = field.StaticName;
                    string displayName = field.Title;
                    if (internalName == fieldInternalNames[0] || staticName == fieldInternalNames[0] || displayName == fieldInternalNames[0])
                    {
                        LSTag1 = true;
                    }
                    if (internalName == fieldInternalNames[1] || staticName == fieldInternalNames[1] || displayName == fieldInternalNames[1])
                    {
                        LSTag2 = true;
                    }
                    if (internalName == fieldInternalNames[2] || staticName == fieldInternalNames[2] || displayName == fieldInternalNames[2])
                    {
                        LSTag3 = true;
                    }
                    if (internalName == fieldInternalNames[3] || staticName == fieldInternalNames[3] || displayName == fieldInternalNames[3])
                    {
                        LSTag4 = true;
                    }
                    if (LSTag1 == true)
                    {
                        if (LSTag2 == true)
                        {
                            if (LSTag3 == true)
                            {
                                if (LSTag4 == true)
                                {
                                    System.GC.Collect();
                                    return true;
                                }
                            }
                        }
                    }
                }
                if (LSTag1 == false)
                {
                    try
                    {
                        // Each column gets a fresh GUID, so running this again after a partial
                        // failure cannot collide with an ID created earlier.
                        Guid id = System.Guid.NewGuid();
                        // Declares a hidden, unsortable, multi-line rich-text note field, so long
                        // tag strings fit and the column is kept out of forms.
                        string strXMLField = "<Field ID='{" + id.ToString() + "}' Type='Note' Name='LSTag1' StaticName='LSTag1' DisplayName='LSTag1' NumLines='6' RichText='TRUE' RichTextMode='FullHtml' IsolateStyles='TRUE' Sortable='FALSE' Hidden='TRUE' />";
                        // The internal-name hint makes the internal name follow Name='LSTag1',
                        // which the item code addresses directly; the true flag adds it to the
                        // default view and AddToAllContentTypes adds it to every content type in
                        // the same call.
                        web.Fields.AddFieldAsXml(strXMLField, true, AddFieldOptions.AddFieldInternalNameHint | AddFieldOptions.AddToAllContentTypes);
                        context.RequestTimeout = (180 * 1000);
                        context.ExecuteQuery();
                    }
                    catch (Exception Ex)
                    {
                        // Here and in the blocks below ErrorString carries Ex.ToString(), stack
                        // trace included, while the list method stores only the message.
                        ErrorString = "Failed to create column LSTag1. Error: " + Ex.ToString();
                        System.GC.Collect();
                        return false;
                    }
                }
                if (LSTag2 == false)
                {
                    try
                    {
                        Guid id = System.Guid.NewGuid();
                        string strXMLField = "<Field ID='{" + id.ToString() + "}' Type='Note' Name='LSTag2' StaticName='LSTag2' DisplayName='LSTag2' NumLines='6' RichText='TRUE' RichTextMode='FullHtml' IsolateStyles='TRUE' Sortable='FALSE' Hidden='TRUE' />";
                        web.Fields.AddFieldAsXml(strXMLField, true, AddFieldOptions.AddFieldInternalNameHint | AddFieldOptions.AddToAllContentTypes);
                        context.RequestTimeout = (180 * 1000);
                        context.ExecuteQuery();
                    }
                    catch (Exception Ex)
                    {
                        ErrorString = "Failed to create column LSTag2" + Ex.ToString();
                        System.GC.Collect();
                        return false;
                    }
                }
                if (LSTag3 == false)
                {
                    try
                    {
                        Guid id = System.Guid.NewGuid();
                        string strXMLField = "<Field ID='{" + id.ToString() + "}' Type='Note' Name='LSTag3' StaticName='LSTag3' DisplayName='LSTag3' NumLines='6' RichText='TRUE' RichTextMode='FullHtml' IsolateStyles='TRUE' Sortable='FALSE' Hidden='TRUE' />";
                        web.Fields.AddFieldAsXml(strXMLField, true, AddFieldOptions.AddFieldInternalNameHint | AddFieldOptions.AddToAllContentTypes);
                        context.RequestTimeout = (180 * 1000);
                        context.ExecuteQuery();
                    }
                    catch (Exception Ex)
                    {
                        ErrorString = "Failed to create column LSTag3" + Ex.ToString();
                        System.GC.Collect();
                        return false;
                    }
                }
                if (LSTag4 == false)
                {
                    try
                    {
                        Guid id = System.Guid.NewGuid();
                        string strXMLField = "<Field ID='{" + id.ToString() + "}' Type='Note' Name='LSTag4' StaticName='LSTag4' DisplayName='LSTag4' NumLines='6' RichText='TRUE' RichTextMode='FullHtml' IsolateStyles='TRUE' Sortable='FALSE' Hidden='TRUE' />";
                        web.Fields.AddFieldAsXml(strXMLField, true, AddFieldOptions.AddFieldInternalNameHint | AddFieldOptions.AddToAllContentTypes);
                        context.RequestTimeout = (180 * 1000);
                        context.ExecuteQuery();
                    }
                    catch (Exception Ex)
                    {
                        ErrorString = "Failed to create column LSTag4" + Ex.ToString();
                        System.GC.Collect();
                        return false;
                    }
                }
                System.GC.Collect();
                return true;

            }
            catch (System.Exception Ex)
            {
                ErrorString = Ex.Message;
                System.GC.Collect();
                return false;
            }
        }
        #endregion
        
        #region Check If field exist in List 
        /// <summary>
        /// Returns true when loading the list's field collection reports Success through the retry
        /// helper and a field has TagfieldNames as its internal name, and false otherwise or on any
        /// exception.
        /// </summary>
        public bool ListFieldExists(string TagfieldNames, List list, ClientContext clientContext)
        {
            try
            {
                FieldCollection fields = list.Fields;
                clientContext.Load(list.Fields);
                string Result = ExecuteQueryWithIncrementalRetry(clientContext, 5, 30000, "ListFieldExists1");
                if (Result == "Success")
                    return fields.Any(f => f.InternalName == TagfieldNames);
                else
                    return false;
            }
            catch (Exception)
            {

                return false;
            }
        }
        #endregion

        #region Check If field existing for Web collection 
        /// <summary>
        /// Filters by exact internal name on the server, so only matching fields come back; the
        /// query runs on the list's own context without retry, and any error propagates to the
        /// caller.
        /// </summary>
        private bool ContainsField(string fieldName, List list)
        {
            var ctx = list.Context;
            var fields = ctx.LoadQuery(list.Fields.Where(f => f.InternalName == fieldName));
            ctx.ExecuteQuery();
            return fields.Any();
        }
        #endregion

        #region Generate Compliant & Non-compliant string
        /// <summary>
        /// Genarating compliant or non-compliant string
        /// </summary>
        /// <param name="listTagString"></param>
        public string GetComplianceTag(List<string> listTagString)
        {
            {
                string strMatchString = string.Empty;
                // Joins the entries in list order with no separator; an empty list gives an empty
                // string and a null list throws in the foreach.
                foreach (string strCompliant in listTagString)
                {
                      strMatchString = strMatchString + strCompliant;

                }
                
                return strMatchString;
            }
        }
        #endregion

        /// <summary>
        /// Genarating tag string
        /// </summary>
        /// <param name="listTagString"></param>
        
        #region Generate tag string 
        public string GetTagString(List<string> listTagString, bool bForDB = false)
        {
            // The result stays empty until the end, so an exception anywhere during parsing
            // returns an empty string through the catch rather than a partial merge.
            string strMatchString = string.Empty;
            Dictionary<string, PatternElement> mapPatternCollection = new Dictionary<string, PatternElement>();
            PatternElement patternElement = new PatternElement();
            try
            {
                if (listTagString != null)
                {
                    // A single entry is returned untouched, without parsing or removing template
                    // names, so bForDB has no effect in that case.
                    if (listTagString.Count == 1)
                    {
                        strMatchString = listTagString[0];
                        return strMatchString;
                    }
                    foreach (string strTag in listTagString)
                    {
                        
                        // Empty entries are skipped; every other entry must be XML with a <ps>
                        // root, or the deserializer throws and the whole call returns empty.
                        if (!string.IsNullOrEmpty(strTag))
                        {
                            PatternSPDDCSet patternSet = null;
                            // The root override lets the serializer accept <ps> as the root
                            // element whatever root name PatternSPDDCSet declares itself.
                            XmlRootAttribute xRoot = new XmlRootAttribute();
                            xRoot.ElementName = "ps";
                            xRoot.IsNullable = true;
                            XmlSerializer serializer = new XmlSerializer(typeof(PatternSPDDCSet), xRoot);
                            using (StringReader reader = new StringReader(strTag))
                            {
                                patternSet = (PatternSPDDCSet)serializer.Deserialize(reader);
                                foreach (PatternSPDDC pattern in patternSet.PatternsSP)
                                {
                                    // Patterns without a name are ignored.
                                    if (!string.IsNullOrEmpty(pattern.Name))
                                    {
                                        patternElement.RiskLevel = pattern.RiskLevel;
                                        patternElement.Confidence = pattern.Confidence;
                                        patternElement.count = pattern.Count;
                                        patternElement.Monetary = pattern.Monetary;
                                        // Template names are carried only for the database form,
                                        // matching the <t> element that GetSerializeString writes
                                        // only then.
                                        if (bForDB == true )
                                        {
                                            patternElement.TemplateNames = pattern.TemplateNames;

                                        }
                                        // The first occurrence of a name is stored as read. Later
                                        // ones with the same name add their RiskLevel and count
                                        // onto the stored entry and append their template names,
                                        // comma-separated, while Confidence and Monetary keep the
                                        // first values.
                                        if (!mapPatternCollection.ContainsKey(pattern.Name))
                                        {
                                            mapPatternCollection.Add(pattern.Name, patternElement);
                                        }
                                        else
                                        {
                                            PatternElement patternElement1;
                                            if (mapPatternCollection.TryGetValue(pattern.Name, out patternElement1))
                                            {
                                                patternElement1.RiskLevel = patternElement1.RiskLevel + patternElement.RiskLevel;
                                                patternElement1.count = patternElement1.count + patternElement.count;
                                                // An empty stored list takes the incoming names
                                                // without a leading comma; an empty incoming list
                                                // adds nothing.
                                                if (string.IsNullOrEmpty(patternElement1.TemplateNames))
                                                {
                                                    patternElement1.TemplateNames = patternElement1.TemplateNames + patternElement.TemplateNames;

                                                    }
                                            else
                                            {
                                                if(!string.IsNullOrEmpty(patternElement.TemplateNames))
                                                    patternElement1.TemplateNames = patternElement1.TemplateNames + "," + patternElement.TemplateNames;
                                            }
                                                // Writing the entry back keeps the dictionary
                                                // current even if PatternElement is a value type,
                                                // where TryGetValue would hand back a copy.
                                                mapPatternCollection[pattern.Name] = patternElement1;
                                            }
                                        }

                                    }

                                }
                            }
                        }
                    }
                    // No named patterns at all gives an empty string, not "<ps></ps>".
                    if (mapPatternCollection.Count > 0)
                    {
                        strMatchString = GetSerializeString(mapPatternCollection,bForDB);
                    }
                    return strMatchString;
                }
                else
                {
                    // A null list gives an empty string.
                    return strMatchString;
                }
            }
            catch (Exception)
            {
                return strMatchString;
            }
        }
        #endregion

        #region Function to Generate Serialize string 
        /// <summary>
        /// Writes each entry as a &lt;p&gt; holding name, risk level, count, confidence and
        /// monetary value, plus template names when bForDB is true, all inside one &lt;ps&gt; root
        /// in dictionary enumeration order. For key "A" with RiskLevel 2, count 1, Confidence 80
        /// and Monetary 0 the result is
        /// "&lt;ps&gt;&lt;p&gt;&lt;n&gt;A&lt;/n&gt;&lt;rl&gt;2&lt;/rl&gt;&lt;c&gt;1&lt;/c&gt;&lt;cn&gt;80&lt;/cn&gt;&lt;mv&gt;0&lt;/mv&gt;&lt;/p&gt;&lt;/ps&gt;";
        /// an empty map gives "&lt;ps&gt;&lt;/ps&gt;".
        /// </summary>
        public string GetSerializeString(Dictionary<string, PatternElement> mapPatternCollection, bool bForDB = false)
        {
            string strPatternName = string.Empty;
            foreach (var pattern in mapPatternCollection)
            {
                strPatternName = strPatternName + "<p><n>" + new System.Xml.Linq.XText(pattern.Key).ToString() + "</n><rl>" + pattern.Value.RiskLevel.ToString() + "</rl><c>" + pattern.Value.count.ToString() + "</c><cn>" + pattern.Value.Confidence.ToString() + "</cn><mv>" + pattern.Value.Monetary.ToString() + "</mv>";
                if (bForDB == true)
                {
                    strPatternName = strPatternName + "<t>" + new System.Xml.Linq.XText(pattern.Value.TemplateNames ?? "").ToString() + "</t>";
                }
                strPatternName = strPatternName + "</p>";
            }
            string strResult = "<ps>" + strPatternName + "</ps>";
            return strResult;
        }
        #endregion

        #region Get SP Tag 
        public string GetSPTag(string strTag)
        {
            string strResult = string.Empty;
            strResult = strTag.Replace('<', '*');
            strResult = strResult.Replace('>', ';');
            return strResult;
        }
        #endregion

        #region Get DD Tag 
        /// <summary>
        /// Reverses GetSPTag, but every '*' and ';' becomes a bracket, including any that were
        /// already in the text, so "*p;a;b" gives "&lt;p&gt;a&gt;b".
        /// </summary>
        public string GeDDTag(string strTag)
        {
            string strResult = string.Empty;
            strResult = strTag.Replace("*", "<");
            strResult = strResult.Replace(";", ">");
            return strResult;
        }
        #endregion

        #region Remove The SP tag 
        /// <summary>
        /// Removing taxonomy item
        /// </summary>
        /// <param name="context"></param>
        /// <param name="listItem"></param>
        /// <param name="list"></param>
        /// <param name="strfileName"></param>
        /// <param name="TagValue"></param>
        /// <param name="strProfileCheckSum"></param>
        public void RemoveTaxonomyTag(Microsoft.SharePoint.Client.ClientContext context, Microsoft.SharePoint.Client.ListItem listItem, Microsoft.SharePoint.Client.List list, string strfileName, string TagValue, string strProfileCheckSum, bool bisOnline)
        {

            // listItem.File must already be loaded, since CSOM throws when a property that was
            // never requested is read. Only LSTag1 and LSTag2 are blanked; LSTag3 and LSTag4 keep
            // their values.
            if (listItem.File.Name == strfileName)
            {
                listItem["LSTag1"] = string.Empty;
                listItem["LSTag2"] = string.Empty;
                // SystemUpdate online keeps Modified and Editor; Update on-premises stamps the
                // current account and time, because, unlike SetTaxonomyField, nothing sets them
                // back here.
                if (bisOnline)
                {
                    listItem.SystemUpdate();
                }
                else
                {
                    listItem.Update();
                }

            }
            // The batch is sent even when the name did not match, and the retry result is not
            // returned, so callers get no sign of whether the clearing worked.
            context.Load(listItem);
            ExecuteQueryWithIncrementalRetry(context, 5, 30000, "RemoveTaxonomyTag1");
        }
        #endregion

        #region Test - cross check the sp file tagging using scanning 
        /// <summary>
        /// Walks every item of one fixed list on one fixed site, loading each item in its own
        /// request. Returns the LSTag1 value of the item whose FileRef equals one fixed path, or an
        /// empty string when none matches or any step throws.
        /// </summary>
        public string testTagging()
        {
            string strResult = string.Empty;
            int itemCount = 0;
            ClientContext context = null;
            try
            {
                NetworkCredential credential = new NetworkCredential("administrator", "<password>", "EXAMPLEDOMAIN");
                string ssiteCollectionName = "http://sharepoint.example:1856/";
                context = new ClientContext(ssiteCollectionName);
                context.Credentials = credential;
                context.AuthenticationMode = ClientAuthenticationMode.Default;
                // The handler adds its header to every request this context sends.
                context.ExecutingWebRequest +=
                        new EventHandler<WebRequestEventArgs>(clientContext_ExecutingWebRequest);
                context.Load(context.Web);
                context.ExecuteQuery();
                ListItemCollectionPosition itemPosition = null;
                Microsoft.SharePoint.Client.List WebList = context.Web.Lists.GetByTitle("MyDoc1");
                Microsoft.SharePoint.Client.CamlQuery camlQuery = Microsoft.SharePoint.Client.CamlQuery.CreateAllItemsQuery();
                camlQuery.ListItemCollectionPosition = itemPosition;
                Microsoft.SharePoint.Client.ListItemCollection items = WebList.GetItems(camlQuery);
                context.Load(items);
                context.ExecuteQuery();
                bool existWebList = true;
                context.Load(WebList);
                context.ExecuteQuery();
                context.Load(items);
                context.ExecuteQuery();




                if (existWebList)
                {

                    foreach (ListItem listItem in items)
                    {
                        context.Load(listItem);
                        context.ExecuteQuery();
                        string siteTempFileName = listItem["FileRef"].ToString();
                        itemCount = itemCount + 1;
                        if (siteTempFileName == "MyDoc1/regex data extensions (82) - Copy/data.pages" )
                        {
                            
                            {
                                strResult = (string)listItem["LSTag1"];
                                listItem.Update();
                            }
                        }
                    }
                }

                // Sends the Update queued for the matching item.
                context.ExecuteQuery();
                context.Dispose();
            }
            catch (Exception)
            {
                if (context != null)
                {
                    context.Dispose();
                }
            }

            return strResult;
        }

        /// <summary>
        /// Sends X-FORMS_BASED_AUTH_ACCEPTED: f, so a server that also offers forms login answers
        /// with Windows authentication for the NetworkCredential set on the context; a failure
        /// adding the header is rethrown to the request.
        /// </summary>
        private static void clientContext_ExecutingWebRequest(object sender, WebRequestEventArgs e)
        {
            try
            {
                e.WebRequestExecutor.WebRequest.Headers.Add("X-FORMS_BASED_AUTH_ACCEPTED", "f");
            }
            catch
            {
                throw;
            }
        }
        #endregion

        #region Tag objectin DB
        // This is used for tagging the selected SPFile in the onedrive or sharepoint 
        public bool TagObject(bool bisOnline, XMLManager.Profile ObjProfile, Microsoft.SharePoint.Client.ClientContext context, List lst, Microsoft.SharePoint.Client.ListItem listItem, string itemName, string itemPath, Web web, string siteCollectionURL, string strTagstring, string strLastModifyTime, ModifyDetails objModifyDetails, bool IsReClass, string strTagCompliance)
        {
            // Tags one item through a separate Tagging instance that is disposed when the using
            // block ends. Returns true only when strTagstring, itemName and the profile checksum
            // text are all non-empty and SetTaxonomyField succeeds.
            bool blnTagStatus = false;
            using (Tagging objSPTagging = new Tagging())
            {
                 try
                {
                      if (!string.IsNullOrEmpty(strTagstring))
                    {
                        if (!string.IsNullOrEmpty(itemName))
                        {
                                // A null ObjProfile throws here, and any exception in this block
                                // is swallowed, so the caller only sees false.
                                string strProfileCheckSum = ObjProfile.ProfileChecksum.ToString();
                                if (!string.IsNullOrEmpty(strProfileCheckSum))
                                {
                                             // The modification time that SetTaxonomyField stores
                                             // is taken from objModifyDetails.ByTime, not from
                                             // strLastModifyTime.
                                             if (objSPTagging.SetTaxonomyField(bisOnline, context, listItem, lst, itemName, strTagstring, strProfileCheckSum, web, objModifyDetails, IsReClass, strTagCompliance))
                                                {
                                                    blnTagStatus = true;
                                                }
                                }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
                return blnTagStatus;
            }
        #endregion

        #region Dispose
        /// <summary>
        /// Releases the owned Component once, suppresses finalization and then forces a collection;
        /// errors are swallowed, so Dispose never throws out of a using block.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch
            {
            }
        }

        /// <summary>
        /// disposing is true when called from Dispose(); the flag makes any repeated call do
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    component.Dispose();
                }
                disposed = true;
            }
        }
        #endregion

        #endregion
    }
}
