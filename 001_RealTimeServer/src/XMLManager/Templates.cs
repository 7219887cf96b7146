/*
 * Templates hold tags and tags hold patterns. Patterns is also serialized on its own into the tag
 * that is written to a classified file, so its element names are the short lower-case ones that
 * RealTimeClassification.ReplaceTag shortens further.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace XMLManager
{
    public class Templates
    {
        public List<Template> TemplateList { get; set; }
    }

    public class Template
    {
        public Tags Tags { get; set; }
    }

    public class Tags
    {
        public List<Tag> TagList { get; set; }
    }

    public class Tag
    {
        public Patterns Patterns { get; set; }
    }

    [XmlRoot("patterns")]
    public class Patterns
    {
        [XmlElement("pattern")]
        public List<Pattern> PatternList { get; set; }
    }

    public class Pattern
    {
        [XmlElement("name")]
        public string Name { get; set; }

        /// <summary>
        /// "String", "Case Sensitive String" or "Regular Expression".
        /// </summary>
        [XmlElement("type")]
        public string Type { get; set; }

        /// <summary>
        /// "Default" when SearchFor is encrypted.
        /// </summary>
        [XmlElement("searchtype")]
        public string SearchType { get; set; }

        [XmlElement("searchfor")]
        public string SearchFor { get; set; }

        [XmlElement("risklevel")]
        public int RiskLevel { get; set; }

        [XmlElement("matchcount")]
        public int MatchCount { get; set; }
    }
}
