/*
 * Counts the members whose profile status tag is "active", after renaming ".tag" keys to "dotTag",
 * and returns zero if the member lookup fails.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace DataParser
{
    using Newtonsoft.Json;

    public class DropBoxUserParser
    {
        public int GetActiveUserCount(string jsonText)
        {
            var membersCount = 0;
            // Rewrites every ".tag" substring, including any inside values, so the status key
            // matches the "dotTag" lookup below.
            jsonText = jsonText.Replace(".tag", "dotTag");
            var jObject = JObject.Parse(jsonText);
            try
            {
                // One member without a profile or status aborts the whole count, leaving zero,
                // rather than skipping that member.
                membersCount = jObject["members"].Where(evt => (string)evt["profile"]["status"]["dotTag"] == "active").Count();
            }
            catch (Exception)
            {

            }
            return membersCount;
        }
    }
}
