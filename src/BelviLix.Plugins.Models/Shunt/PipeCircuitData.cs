/*
 * Models one pipe circuit: flow in l/s, temperatures kept as strings and an internal pressure drop
 * in Pa. DeltaT turns the temperature strings into a difference, which
 * PrimaryCircuit.CalculateFlow combines with a secondary circuit to derive the primary flow.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Shunt
{
    public class PipeCircuitData
    {
        [XmlIgnore] public int SystemID { get; set; }
        [XmlElement("flow_ls")] public double Flow_ls { get; set; }
        [XmlElement("temp_sup_c"), DefaultValue("")] public string TempSupply { get; set; }
        [XmlElement("temp_ret_c"), DefaultValue("")] public string TempReturn { get; set; }
        [XmlElement("dp_internal_pa")] public double InternalPressureDrop_Pa { get; set; }
        [XmlIgnore] public double InternalPressureDrop_kPa { get => InternalPressureDrop_Pa / 1000.0; set => InternalPressureDrop_Pa = value * 1000; }

        public double DeltaT()
        {
            var supply = 0.0;
            var ret = 0.0;

            // An unparsable, empty or null string leaves 0 here, and parsing follows the current
            // culture; "70" and "40" give 30.
            double.TryParse(TempSupply, out supply);
            double.TryParse(TempReturn, out ret);

            return Math.Abs(supply - ret);
        }
    }

    public class PrimaryCircuit : PipeCircuitData
    {
        public enum FlowType
        {
            Constant = 1,
            Variable = 2
        }

        [XmlElement("dp_pa")] public double DrivingPressure_Pa { get; set; }
        [XmlIgnore] public double DrivingPressure_kPa { get => DrivingPressure_Pa / 1000.0; set => DrivingPressure_Pa = value * 1000; }
        [XmlElement("pressure_req_pa")] public double PressureReq_Pa { get; set; }
        /// <summary>
        /// Follows XmlSerializer's Specified pattern, so pressure_req_pa is written only when the
        /// value is above zero.
        /// </summary>
        public bool PressureReq_PaSpecified { get => PressureReq_Pa > 0; }
        [XmlElement("function")] public int FlowFunction { get; set; }

        /// <summary>
        /// Scales secondary flow by the ratio of temperature differences: 0.5 l/s with a 20 K
        /// secondary and a 40 K primary difference gives 0.25; a zero primary difference yields 0
        /// instead of dividing.
        /// </summary>
        public void CalculateFlow(SecondaryCircuit secCircuit_) =>
            Flow_ls = DeltaT() > 0 ? secCircuit_.Flow_ls * secCircuit_.DeltaT() / DeltaT() : 0;
    }

    public class SecondaryCircuit : PipeCircuitData
    {
        [XmlElement("dp_pa")] public double PressureDrop_pa { get; set; }
        [XmlIgnore] public double PressureDrop_kPa { get => PressureDrop_pa / 1000.0; set => PressureDrop_pa = value * 1000; }
    }
}
