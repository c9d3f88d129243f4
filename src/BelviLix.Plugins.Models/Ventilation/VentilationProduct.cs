/*
 * DBCommon plus air device dimensioning data under air_device_dim_data.
 */
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    public class VentilationProduct : DBCommon
    {
        [XmlElement("air_device_dim_data")] public AirDeviceDimData AirDeviceDimData { get; set; }
    }
}
