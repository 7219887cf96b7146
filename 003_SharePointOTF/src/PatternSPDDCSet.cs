using System.Collections.Generic;
using System.Xml.Serialization;

namespace SharePointOTF
{
    /// <summary>
    /// A pattern tag as GetSerializeString writes it: a ps element holding one p element a pattern.
    /// </summary>
    [XmlRoot("ps")]
    public class PatternSPDDCSet
    {
        [XmlElement("p")]
        public List<PatternSPDDC> PatternsSP { get; set; }
    }

    public class PatternSPDDC
    {
        [XmlElement("n")]
        public string Name { get; set; }

        [XmlElement("rl")]
        public int RiskLevel { get; set; }

        [XmlElement("c")]
        public int Count { get; set; }

        [XmlElement("cn")]
        public int Confidence { get; set; }

        [XmlElement("mv")]
        public int Monetary { get; set; }

        [XmlElement("t")]
        public string TemplateNames { get; set; }
    }
}
