using System;

namespace SharePointOTF
{
    /// <summary>
    /// When and by whom an item was last modified, kept so that tagging does not change them.
    /// </summary>
    public class ModifyDetails
    {
        public DateTime ByTime { get; set; }
        public string ByName { get; set; }
    }
}
