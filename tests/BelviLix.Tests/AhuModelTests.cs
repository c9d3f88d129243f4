using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using Xunit;

namespace BelviLix.Tests
{
    public class AhuModelTests
    {
        private static readonly List<Type> knownTypes = PluginAhu.GetKnownTypes().Concat(new[] { typeof(BelviLixAhuConnection) }).ToList();

        public static AhuConnection Duct(string systemTypeID, double qv, double dp)
        {
            var connection = new BelviLixAhuConnection { SystemTypeID = systemTypeID, ConnectionType = CONNECTION_TYPE.DUCT, ConnectionStatus = true };
            connection.Qv_ls = qv;
            connection.Dp_Pa = dp;
            return connection;
        }

        private static PluginAhu NewAhu()
        {
            var ahu = new PluginAhu { ID = "AHU1", Name = "Unit 1", ProductCode = "OBR-10", Width = 1200, Length = 3000, Height = 1500 };
            ahu.Connections.Add(Duct("SUPPLY", 1000, 200));
            ahu.Connections.Add(Duct("EXTRACT", 900, 150));
            ahu.Connections.Add(new AhuConnection { SystemTypeID = "HEATING", ConnectionType = CONNECTION_TYPE.PIPE, SystemType = SYSTEM_TYPE.HEATING_INLET });
            ahu.Childs.Add(new PluginAhu { ID = "C1", IsComponent = true, ProductCode = "SIL-1", Width = 1200, Length = 900, Height = 1500 });
            ahu.CalculateDpMinMaxLimits();
            return ahu;
        }

        [Fact]
        public void ConvertXmlToProjectReadsTheProgramsFileAndCopiesTheSystems()
        {
            var file = Path.GetTempFileName();
            var written = new AhuProject { ID = "project.obr" };
            written.Ahus.Add(NewAhu());
            File.WriteAllText(file, XmlSerializeUtils.SerializeObject(written, knownTypes.ToArray()));
            var original = new AhuProject();
            original.Ahus.Add(NewAhu());
            original.Ahus[0].Connections[0].SystemID = "supply-system";
            var customerData = new CustomerData { Customer = "Obrevel" };

            var project = AhuProject.ConvertXmlToProject(file, original, knownTypes, customerData);

            var ahu = project.Ahus.Single();
            Assert.Equal("project.obr", project.ID);
            Assert.Equal("OBR-10", ahu.ProductCode);
            Assert.IsType<BelviLixAhuConnection>(ahu.Connections[0]);
            Assert.Equal(1000, ahu.Connections[0].Qv_ls);
            Assert.Equal(190, ahu.Connections[0].Properties.GetPropertyValue<double>("DpMin_pa"), 6);
            Assert.Equal(SYSTEM_TYPE.HEATING_INLET, ahu.Connections[2].SystemType);
            Assert.True(ahu.Childs.Single().IsComponent);
            Assert.True(ahu.Compare(NewAhu()));
            Assert.Equal("supply-system", ahu.Connections[0].SystemID);
            Assert.Same(customerData, ahu.Childs[0].CustomerData);
            Assert.Equal("Obrevel", ahu.Vendor);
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
    }
}
