using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    public class ProductDescription
    {
        [XmlAttribute("language")]
        public string Language { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
