/*
 * Stand-in for SharePoint's client library (CSOM): site and list columns kept in memory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Client
{
    [Flags]
    public enum AddFieldOptions
    {
        AddToAllContentTypes = 4,
        AddFieldInternalNameHint = 8
    }

    public class Field
    {
        public string InternalName { get; set; }
        public string StaticName { get; set; }
        public string Title { get; set; }
    }

    public class FieldCollection : IEnumerable<Field>
    {
        private readonly List<Field> m_Fields = new List<Field>();

        public Field Add(Field field)
        {
            m_Fields.Add(field);
            return field;
        }

        /// <summary>
        /// Adds the column that a Field element's Name, StaticName and DisplayName describe.
        /// </summary>
        public Field AddFieldAsXml(string schemaXml, bool addToDefaultView, AddFieldOptions options)
        {
            // addToDefaultView and options are ignored and the column is added at once. In CSOM
            // nothing is added until ExecuteQuery.
            XElement schema = XElement.Parse(schemaXml);
            return Add(new Field { InternalName = (string)schema.Attribute("Name"), StaticName = (string)schema.Attribute("StaticName"), Title = (string)schema.Attribute("DisplayName") });
        }

        /// <summary>
        /// Throws at once here. In CSOM a missing column fails only at the next ExecuteQuery.
        /// </summary>
        public Field GetByInternalNameOrTitle(string strName)
        {
            Field field = m_Fields.FirstOrDefault(f => f.InternalName == strName || f.Title == strName);
            if (field == null)
            {
                throw new ArgumentException("Column '" + strName + "' does not exist.");
            }
            return field;
        }

        public IEnumerator<Field> GetEnumerator()
        {
            return m_Fields.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
