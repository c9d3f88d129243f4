/*
 * Dimensioning data for an air device: flow range in l/s, pressure drop range in Pa, the D1 and D2
 * values and a function code.
 */
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Ventilation
{
    public class AirDeviceDimData
    {
        public AirDeviceDimData() { }
        /// <summary>
        /// Copies all seven properties; they are value types, so the copy changes independently of
        /// the source, which must not be null.
        /// </summary>
        public AirDeviceDimData(AirDeviceDimData airDeviceDimData_)
        {
            Function = airDeviceDimData_.Function;
            D1 = airDeviceDimData_.D1;
            D2 = airDeviceDimData_.D2;
            FlowMin = airDeviceDimData_.FlowMin;
            FlowMax = airDeviceDimData_.FlowMax;
            DpMin = airDeviceDimData_.DpMin;
            DpMax = airDeviceDimData_.DpMax;
        }

        [XmlElement("flow_min_ls")] public float FlowMin { get; set; }
        [XmlElement("flow_max_ls")] public float FlowMax { get; set; }
        [XmlElement("dp_min_pa")] public float DpMin { get; set; }
        [XmlElement("dp_max_pa")] public float DpMax { get; set; }

        [XmlElement("D1")] public short D1 { get; set; }
        [XmlElement("D2")] public short D2 { get; set; }
        [XmlElement("function")] public short Function { get; set; }
    }
}
