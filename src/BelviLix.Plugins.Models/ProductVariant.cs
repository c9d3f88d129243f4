/*
 * Product variant: DBCommon plus geometry parameters, a selected attribute and a runtime-only user
 * code.
 */
using BelviLix.Plugins.Models.Ventilation;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    [XmlInclude(typeof(AirDeviceVariant))]
    public class ProductVariant : DBCommon
    {
        [XmlIgnore] public string UserCode { get; set; }
        [XmlElement("geometry_model_params")] public string GeometryModelParams { get; set; }
        /// <summary>
        /// AirDevice treats a variant as selected only when this equals "1".
        /// </summary>
        [XmlAttribute("selected")] public string Selected { get; set; }
    }
}
