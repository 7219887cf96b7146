/*
 * Stand-in for SharePoint's client library (CSOM): a list item whose values are kept in memory.
 * A value can be set only for a column that the list has, as on a real server.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Client
{
    public class ListItem
    {
        private readonly List m_List;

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
            }
        }

        public void Update()
        {
        }

        public void SystemUpdate()
        {
        }
    }

    public class File
    {
        public string Name { get; set; }
    }
}
