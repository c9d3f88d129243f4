/*
 * Holds the XML-mapped catalogue fields shared by product records and their variants: identifiers,
 * manufacturer, market areas, per-area product codes, web links, geometry model id and
 * descriptions. Properties marked XmlIgnore carry runtime-only values that never reach the XML.
 * The two helper methods locate the product code whose area is "ALL".
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    public class DBCommon
    {
        public bool? DatabaseExistent { get; set; }
        [XmlElement("id")] public string ID { get; set; }
        [XmlElement("class")] public string Class { get; set; }
        [XmlArray("product_codes"), XmlArrayItem(ElementName = "product_code")]
        public List<ProductCode> ProductCodes { get; set; }
        [XmlElement("manufacturer")] public string Manufacturer { get; set; }
        [XmlElement("market_areas")] public string MarketAreas { get; set; }
        [XmlArray("web_links"), XmlArrayItem(ElementName = "web_link")]
        public List<MarketAreaWebLink> WebLinks { get; set; }

        [XmlElement("geometry_model_id")] public string GeometryModelID { get; set; }

        [XmlArray("descriptions"), XmlArrayItem(ElementName = "description")]
        public List<ProductDescription> Descriptions { get; set; }

        [XmlIgnore] public short SizingMode { get; set; }

        [XmlIgnore] public string QpdTempFileName { get; set; }
        [XmlIgnore] public string InstallationDefinition { get; set; }


        /// <summary>
        /// Returns the position of the first product code whose area is exactly "ALL"
        /// (case-sensitive), or -1 when there is none; a null ProductCodes list throws
        /// NullReferenceException.
        /// </summary>
        public int GetAirDeviceProductCodeAllIndex() => ProductCodes.FindIndex(productCode => productCode.Area == "ALL");

        /// <summary>
        /// With no "ALL" entry the index is -1 and the list indexer throws
        /// ArgumentOutOfRangeException, so callers need such an entry.
        /// </summary>
        public string GetAirDeviceProductCodeAll() => ProductCodes[GetAirDeviceProductCodeAllIndex()].Value;
    }

    public class MarketAreaWebLink
    {
        [XmlAttribute("area")]
        public string MarketArea { get; set; }

        [XmlAttribute("url")]
        public string WebLink { get; set; }
    }

    public class ProductCode
    {
        [XmlAttribute("area")]
        public string Area { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }
}
