using System;
using System.IO;
using System.Xml.Serialization;

namespace XMLManager
{
    public static class XMLGenerator
    {
        /// <summary>
        /// Serializes ObjData as ObjType into an XML string with a utf-16 declaration.
        /// </summary>
        public static string CreateXMLString(object ObjData, Type ObjType)
        {
            XmlSerializer serializer = new XmlSerializer(ObjType);
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, ObjData);
                return writer.ToString();
            }
        }
    }
}
