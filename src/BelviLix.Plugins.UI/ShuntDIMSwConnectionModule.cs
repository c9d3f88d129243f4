/*
 * Base for the module that requests shunt calculations. Subclasses implement the insert, update
 * and recalculate operations. They can start their request XML from GenerateInputXML, which writes
 * the plugin version, both circuits' temperatures and flows, and the secondary pressure drop into
 * one input_params element.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using BelviLix.Plugins.Models.Shunt;

namespace BelviLix.Plugins.UI
{
    public abstract class ShuntDIMSwConnectionModule : DIMSwConnectionModule
    {
        public abstract Shunt StartInsertOperation(System.Version pluginVersion, string applicationName,
            PrimaryCircuit primCircuit, SecondaryCircuit secCircuit);

        public abstract Shunt StartUpdateOperation(System.Version pluginVersion, string applicationName, Shunt shunt);

        /// <summary>
        /// resCode and resMsg carry failure details back. CommandRecalculate substitutes defaults
        /// when they come back as 0 or empty.
        /// </summary>
        public abstract List<Shunt> StartRecalculateOperation(System.Version pluginVersion, string applicationName, List<Shunt> shunts,
            ref int resCode, ref string resMsg);


        /// <summary>
        /// Generates input query. Derived class must add request specific parameters before returning.
        /// </summary>
        /// <returns>XML string.</returns>
        public virtual string GenerateInputXML(System.Version pluginVersion_, PrimaryCircuit primCircuit_,
            SecondaryCircuit secCircuit_)
        {
            // Major version, then minor and build padded to two digits: 2.3.15 gives "20315" and
            // 1.10.2 gives "11002".
            string pluginVersion =
                $"{pluginVersion_.Major}{pluginVersion_.Minor.ToString().PadLeft(2, '0')}{pluginVersion_.Build.ToString().PadLeft(2, '0')}";
            StringBuilder sb = new StringBuilder();

            using (XmlWriter writer = XmlWriter.Create(sb))
            {
                writer.WriteStartElement("input_params");

                writer.WriteElementString("plugin_ver", pluginVersion);
                writer.WriteElementString("prim_temp_sup_c", primCircuit_.TempSupply.ToString());
                writer.WriteElementString("prim_temp_ret_c", primCircuit_.TempReturn.ToString());
                // Flows and the pressure drop are written with the invariant culture, so their
                // decimal separator is always a period.
                writer.WriteElementString("prim_flow_ls", primCircuit_.Flow_ls.ToString(CultureInfo.InvariantCulture));

                writer.WriteElementString("sec_temp_sup_c", secCircuit_.TempSupply.ToString());
                writer.WriteElementString("sec_temp_ret_c", secCircuit_.TempReturn.ToString());
                writer.WriteElementString("sec_flow_ls", secCircuit_.Flow_ls.ToString(CultureInfo.InvariantCulture));
                writer.WriteElementString("sec_dp_pa", secCircuit_.PressureDrop_pa.ToString(CultureInfo.InvariantCulture));

                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }

            return sb.ToString();
        }
    }
}
