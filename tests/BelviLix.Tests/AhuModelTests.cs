using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using Xunit;

namespace BelviLix.Tests
{
    public class AhuModelTests
    {
        /// <summary> A unit whose ducts report the given airflows and pressure drops by system type. </summary>
        public class DuctAhu : PluginAhu
        {
            [XmlIgnore] public Dictionary<string, double> DuctAirflows = new Dictionary<string, double>();
            [XmlIgnore] public Dictionary<string, double> DuctPressureDrops = new Dictionary<string, double>();

            public override double GetAirflowFromDuct(AhuConnection connection) => DuctAirflows[connection.SystemTypeID];
            public override double GetPressureDropFromDuct(AhuConnection connection, double pressureDrop) => DuctPressureDrops[connection.SystemTypeID];
        }

        private static readonly List<Type> knownTypes = PluginAhu.GetKnownTypes().Concat(new[] { typeof(DuctAhu), typeof(BelviLixAhuConnection) }).ToList();

        public static AhuConnection Duct(string systemTypeID, double qv, double dp)
        {
            var connection = new BelviLixAhuConnection { SystemTypeID = systemTypeID, ConnectionType = CONNECTION_TYPE.DUCT, ConnectionStatus = true };
            connection.Qv_ls = qv;
            connection.Dp_Pa = dp;
            return connection;
        }

        private static DuctAhu NewAhu()
        {
            var ahu = new DuctAhu { ID = "AHU1", Name = "Unit 1", ProductCode = "OBR-10", Width = 1200, Length = 3000, Height = 1500 };
            ahu.Connections.Add(Duct("SUPPLY", 1000, 200));
            ahu.Connections.Add(Duct("EXTRACT", 900, 150));
            ahu.Connections.Add(new AhuConnection { SystemTypeID = "HEATING", ConnectionType = CONNECTION_TYPE.PIPE, SystemType = SYSTEM_TYPE.HEATING_INLET });
            ahu.Childs.Add(new PluginAhu { ID = "C1", IsComponent = true, ProductCode = "SIL-1", Width = 1200, Length = 900, Height = 1500 });
            ahu.CalculateDpMinMaxLimits();
            return ahu;
        }

        [Fact]
        public void ProjectIsWrittenAndReadBackWithTheKnownTypes()
        {
            var project = new AhuProject { ID = "project.obr" };
            project.Ahus.Add(NewAhu());
            var xml = XmlSerializeUtils.SerializeObject(project, knownTypes.ToArray());
            var read = AhuProject.DeserializeAhusAndComponents(xml, knownTypes);

            var ahu = Assert.IsType<DuctAhu>(read.Ahus.Single());
            Assert.Equal("project.obr", read.ID);
            Assert.Equal("OBR-10", ahu.ProductCode);
            Assert.IsType<BelviLixAhuConnection>(ahu.Connections[0]);
            Assert.Equal(1000, ahu.Connections[0].Qv_ls);
            Assert.Equal(190, ahu.Connections[0].Properties.GetPropertyValue<double>("DpMin_pa"), 6);
            Assert.Equal(SYSTEM_TYPE.HEATING_INLET, ahu.Connections[2].SystemType);
            Assert.True(ahu.Childs.Single().IsComponent);
            Assert.True(ahu.Compare(NewAhu()));
        }

        [Fact]
        public void ConvertXmlToProjectReadsTheProgramsFileAndCopiesTheSystems()
        {
            var file = Path.GetTempFileName();
            var written = new AhuProject();
            written.Ahus.Add(NewAhu());
            File.WriteAllText(file, XmlSerializeUtils.SerializeObject(written, knownTypes.ToArray()));
            var original = new AhuProject();
            original.Ahus.Add(NewAhu());
            original.Ahus[0].Connections[0].SystemID = "supply-system";
            var customerData = new CustomerData { Customer = "Obrevel" };

            var project = AhuProject.ConvertXmlToProject(file, original, knownTypes, customerData);

            Assert.Equal("supply-system", project.Ahus[0].Connections[0].SystemID);
            Assert.Same(customerData, project.Ahus[0].Childs[0].CustomerData);
            Assert.Equal("Obrevel", project.Ahus[0].Vendor);
            Assert.Null(AhuProject.ConvertXmlToProject(file + ".missing", original, knownTypes, customerData));
        }

        [Fact]
        public void ComparisonsSeeProductDimensionsAndConnections()
        {
            var other = NewAhu();
            other.Height = 1600;
            Assert.False(NewAhu().CompareMainDimensions(other));

            other = NewAhu();
            other.Connections[1].SystemTypeID = "EXHAUST";
            Assert.False(NewAhu().CompareConnections(other));

            other = NewAhu();
            other.ProductCode = "OBR-12";
            Assert.False(NewAhu().Compare(other));
        }

        [Fact]
        public void PressureDropLimitsAreFivePercentAroundTheDuctConnectionsDrop()
        {
            var ahu = NewAhu();
            Assert.Equal(142.5, ahu.Connections[1].Properties.GetPropertyValue<double>("DpMin_pa"), 6);
            Assert.Equal(157.5, ahu.Connections[1].Properties.GetPropertyValue<double>("DpMax_pa"), 6);
            Assert.False(ahu.Connections[2].Properties.Exists(p => p.ID == "DpMin_pa"));
        }

        [Fact]
        public void ValidateWarnsOfAirflowAndPressureDropOutsideTheTolerance()
        {
            var customerData = new CustomerData { Customer = "Obrevel" };
            var ahu = NewAhu();
            ahu.DuctAirflows["SUPPLY"] = 1040;
            ahu.DuctAirflows["EXTRACT"] = 900;
            ahu.DuctPressureDrops["SUPPLY"] = 205;
            ahu.DuctPressureDrops["EXTRACT"] = 160;
            Assert.Empty(ahu.Validate(customerData, false));

            var warning = Assert.Single(ahu.Validate(customerData, true));
            Assert.Contains("Extract air", warning);
            Assert.Contains("pressure drop", warning);

            ahu.DuctAirflows["SUPPLY"] = 1060;
            warning = Assert.Single(ahu.Validate(customerData, false));
            Assert.Contains("Supply air: airflow", warning);

            ahu.Connections[0].ConnectionStatus = false;
            Assert.Empty(ahu.Validate(customerData, false));
        }

        [Fact]
        public void GeometryModelHasTheUnitThenItsComponentsAlongItsLength()
        {
            var ahu = NewAhu();
            ahu.CreateGmModel();

            var lines = Encoding.UTF8.GetString(Convert.FromBase64String(ahu.GmModel.Model)).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "0 0 0 1200 3000 1500", "0 3000 0 1200 900 1500" }, lines);
        }

        [Fact]
        public void PropertiesConvertValuesAndVisibility()
        {
            var properties = new ModelProperties { new ModelProperty { ID = "Shape_ID", Value = "2", Visibility = "True" }, new ModelProperty { ID = "Name", Value = "x" } };
            Assert.Equal(2, properties.GetPropertyValue<int>("Shape_ID"));
            Assert.Equal(7, properties.GetPropertyValue("Name", 7));
            Assert.Equal("none", properties.GetPropertyValue("Missing", "none"));
            Assert.True(properties.GetVisibility("Shape_ID"));
            Assert.False(properties.GetVisibility("Name"));
        }
    }
}
