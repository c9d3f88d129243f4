using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using BelviLix.Plugins.ConnectionModule;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.Shunt;
using BelviLix.Plugins.Obrevel.ConnectionModule;
using BelviLix.Plugins.UI;
using Xunit;

namespace BelviLix.Tests
{
    public class ConnectionModuleTests
    {
        internal class ArgumentsModule : ObrevelCADConnectorModule
        {
            public ArgumentsModule(bool revit) : base("ObrevelCAD", new List<Type>(), revit) { }

            public string Arguments(AhuProject project, ConnectionMode mode) => GetArgumentsForDimensioningProgram(project, mode, "result.xml");
        }

        [Fact]
        public void ObrevelCadArgumentsForANewProjectCarryTheDuctworksValues()
        {
            var project = new AhuProject();
            project.Ahus.Add(new PluginAhu());
            project.Ahus[0].Properties.SetPropertyValue("AirFlowSupply_ls", 1000.5);
            project.Ahus[0].Properties.SetPropertyValue("PressureDropSupply_Pa", 200);
            project.Ahus[0].Properties.SetPropertyValue("AirFlowExtract_ls", 0);

            var arguments = new ArgumentsModule(true).Arguments(project, ConnectionMode.NEW_PROJECT).Split('|');

            Assert.Equal("revitplugin", arguments[0]);
            Assert.StartsWith("version=", arguments[1]);
            Assert.Equal(new[] { "operation_type=new", "supply_airflow=1000.5", "supply_pressure_drop=200", "extract_airflow=", "extract_pressure_drop=",
                                 "xml_file=result.xml", "project_file=", "ahu_id=" }, arguments.Skip(2));
        }

        [Fact]
        public void ObrevelCadArgumentsForAnOpenedUnitNameItsProjectAndProduct()
        {
            var project = new AhuProject();
            project.Ahus.Add(new PluginAhu { ID = "AHU1", Name = "OBR-10", ParentID = "C:\\projects\\p.obr" });

            var arguments = new ArgumentsModule(false).Arguments(project, ConnectionMode.OPEN_AHUS).Split('|');

            Assert.Equal("acadplugin", arguments[0]);
            Assert.Equal(new[] { "operation_type=open", "product_code=OBR-10", "supply_airflow=", "supply_pressure_drop=", "extract_airflow=", "extract_pressure_drop=",
                                 "xml_file=result.xml", "project_file=C:\\projects\\p.obr", "ahu_id=AHU1" }, arguments.Skip(2));
        }

        [Fact]
        public void Win32ApplicationPassesTheArgumentsAsOneWithTheirSpaces()
        {
            var script = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".sh");
            System.IO.File.WriteAllText(script, "#!/bin/sh\nexit $#\n");
            System.Diagnostics.Process.Start("chmod", "+x " + script).WaitForExit();

            Assert.Equal(1, new Win32Application(script).Run("revitplugin|xml_file=/tmp/BelviLix Obrevel/result.xml"));
            System.IO.File.Delete(script);
        }

        private class InputModule : ShuntDIMSwConnectionModule
        {
            public override Shunt StartInsertOperation(Version pluginVersion, string applicationName, PrimaryCircuit primCircuit, SecondaryCircuit secCircuit) => null;
            public override Shunt StartUpdateOperation(Version pluginVersion, string applicationName, Shunt shunt) => null;
            public override List<Shunt> StartRecalculateOperation(Version pluginVersion, string applicationName, List<Shunt> shunts, ref int resCode, ref string resMsg) => null;
        }

        [Fact]
        public void ShuntInputXmlHoldsThePluginVersionAndBothCircuits()
        {
            var xml = new InputModule().GenerateInputXML(new Version(2, 3, 14),
                new PrimaryCircuit { TempSupply = "60", TempReturn = "40", Flow_ls = 2 },
                new SecondaryCircuit { TempSupply = "55", TempReturn = "45", Flow_ls = 4, PressureDrop_pa = 1500 });

            var input = XElement.Parse(xml);
            Assert.Equal("input_params", input.Name.LocalName);
            Assert.Equal("20314", (string)input.Element("plugin_ver"));
            Assert.Equal("60", (string)input.Element("prim_temp_sup_c"));
            Assert.Equal("2", (string)input.Element("prim_flow_ls"));
            Assert.Equal("45", (string)input.Element("sec_temp_ret_c"));
            Assert.Equal("1500", (string)input.Element("sec_dp_pa"));

            CommaCulture.Run(() =>
            {
                input = XElement.Parse(new InputModule().GenerateInputXML(new Version(2, 3, 14),
                    new PrimaryCircuit { TempSupply = "60", TempReturn = "40", Flow_ls = 2.5 },
                    new SecondaryCircuit { TempSupply = "55", TempReturn = "45", Flow_ls = 4.5, PressureDrop_pa = 1500.5 }));
                Assert.Equal("2.5", (string)input.Element("prim_flow_ls"));
                Assert.Equal("4.5", (string)input.Element("sec_flow_ls"));
                Assert.Equal("1500.5", (string)input.Element("sec_dp_pa"));
            });
        }
    }
}
