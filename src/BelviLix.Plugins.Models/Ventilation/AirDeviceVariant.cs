/*
 * Air device variant: adds airflow in l/s, its own dimensioning data, a reference pressure-drop
 * point and sound generation points to the ProductVariant fields.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    public class AirDeviceVariant : ProductVariant
    {
        [XmlElement("airflow_ls")] public float AirFlow { get; set; }
        [XmlElement("air_device_dim_data")] public AirDeviceDimData AirDeviceDimData { get; set; }
        [XmlElement("dp_curve")] public DpCurve DpCurve { get; set; }
        [XmlArray("sound_generation"), XmlArrayItem(ElementName = "point")] public List<QvDpLwPoint> SoundGeneration { get; set; }
    }
}
