/*
 * Stand-in for SharePoint's client library (CSOM): a list item whose values are kept in memory.
 * A value can be set only for a column that the list has, as on a real server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Microsoft.SharePoint.Client
{
    public class ListItem
    {
        private readonly List m_List;
        private readonly HashSet<string> m_SetFields = new HashSet<string>();

        public ListItem(List list, string fileRef)
        {
            m_List = list;
            FieldValues = new Dictionary<string, object>();
            FieldValues["FileRef"] = fileRef;
            File = new File { Name = fileRef.Split('/').Last() };
        }

        public Dictionary<string, object> FieldValues { get; private set; }
        public File File { get; private set; }

        /// <summary>
        /// Null for a column that has no value.
        /// </summary>
        public object this[string fieldName]
        {
            get
            {
                object value;
                return FieldValues.TryGetValue(fieldName, out value) ? value : null;
            }
            set
            {
                if (!m_List.Fields.Any(f => f.InternalName == fieldName))
                {
                    throw new ArgumentException("Column '" + fieldName + "' does not exist. It may have been deleted by another user.");
                }
                FieldValues[fieldName] = value;
                m_SetFields.Add(fieldName);
            }
        }

        /// <summary>
        /// As a server does, stamps Editor with the context's account and Modified with the time,
        /// unless the indexer set them since the last update; a value written straight into
        /// FieldValues is not sent, so it does not keep them.
        /// </summary>
        public void Update()
        {
            NetworkCredential credential = m_List.Context.Credentials as NetworkCredential;
            if (!m_SetFields.Contains("Editor"))
            {
                FieldValues["Editor"] = credential != null ? credential.UserName : Environment.UserName;
            }
            if (!m_SetFields.Contains("Modified"))
            {
                FieldValues["Modified"] = DateTime.Now;
            }
            m_SetFields.Clear();
        }

        public void SystemUpdate()
        {
            m_SetFields.Clear();
        }
    }

    public class File
    {
        public string Name { get; set; }
    }
}
