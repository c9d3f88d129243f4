/*
 * Control valve data mapped to XML, with pressures stored in pascals and kilopascal views computed
 * from them.
 */
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Shunt
{
    public class ControlValve : Valve
    {
        [XmlElement("type")] public int Type { get; set; }
        /// <summary>
        /// Compared against CircuitPosition values; Shunt.CalculateBValveKV acts only when this is
        /// Primary, which is 0.
        /// </summary>
        [XmlElement("pos")] public short Position { get; set; }
        [XmlElement("dp_pa")] public double PressureDrop_Pa { get; set; }
        [XmlIgnore] public double PressureDrop_kPa { get => PressureDrop_Pa / 1000.0; }
        [XmlElement("kvs_min")] public double KVSMin { get; set; }
        [XmlElement("kvs_max")] public double KVSMax { get; set; }
        [XmlElement("dp_min")] public int DPMin_Pa { get; set; }
        /// <summary>
        /// The setter keeps whole pascals: decimal.ToInt32 drops the fraction, so 1.2345 kPa stores
        /// 1234 Pa; values beyond the Int32 range throw OverflowException.
        /// </summary>
        [XmlIgnore] public decimal DPMin_kPa { get => ((decimal)DPMin_Pa) / 1000; set { DPMin_Pa = decimal.ToInt32(value * 1000); } }
        [XmlElement("dp_max")] public int DPMax_Pa { get; set; }
        [XmlIgnore]
        public decimal DPMax_kPa
        {
            get => ((decimal)DPMax_Pa) / 1000;
            set
            {
                DPMax_Pa = decimal.ToInt32(value * 1000);
            }
        }

        public enum ValveType
        {
            Standard = 0,
            Adjustable = 1,
            PressureIndependent = 2
        }

        public enum CircuitPosition
        {
            Primary,
            Secondary
        }
    }
}
