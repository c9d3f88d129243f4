using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelviLix.Plugins;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.UI;
using Xunit;

namespace BelviLix.Tests
{
    public class PluginApplicationTests
    {
        private class UpdatingApplication : AhuPluginApplication
        {
            public List<string> Mapped = new List<string>();
            public int DialogsOpened;

            public UpdatingApplication() : base("test", string.Empty) { }

            public override AhuProject CommandInsertAhu(ref bool validateSystems, CustomerData customerData) => null;
            public override void CommandViewAhu(CustomerData customerData) { }
            public override bool OpenUpdateDialog(List<PluginAhu> originalAhus, AhuProject projectOut, CustomerData customerData) => ++DialogsOpened > 0;

            protected override bool MapComponentsToAhu(PluginAhu selectedAhu, PluginAhu newAhu)
            {
                Mapped.Add(selectedAhu.ProductCode + ">" + newAhu.ProductCode);
                return false;
            }
        }

        private static AhuProject Project(params string[] idsAndCodes)
        {
            var project = new AhuProject();
            project.Ahus.AddRange(idsAndCodes.Select(idAndCode => new PluginAhu { ID = idAndCode.Split(':')[0], ProductCode = idAndCode.Split(':')[1] }));
            return project;
        }

        [Fact]
        public void UpdateRefreshesUnchangedUnitsAndOpensTheDialogForReplacedOnes()
        {
            var application = new UpdatingApplication();
            var projectOut = Project("B:OBR-20", "A:OBR-10");
            Assert.True(application.UpdateAhus(Project("A:OBR-10"), projectOut, new CustomerData()));
            Assert.Equal(new[] { "OBR-10>OBR-10" }, application.Mapped);
            Assert.Equal(UpdateActions.REFRESH, projectOut.Ahus[1].UpdateAction);
            Assert.Equal(0, application.DialogsOpened);

            projectOut = Project("A:OBR-12", "B:OBR-20");
            Assert.True(application.UpdateAhus(Project("A:OBR-10", "B:OBR-20"), projectOut, new CustomerData()));
            Assert.Equal(UpdateActions.REPLACE, projectOut.Ahus[0].UpdateAction);
            Assert.Equal(new[] { "OBR-10>OBR-10", "OBR-20>OBR-20" }, application.Mapped);
            Assert.Equal(1, application.DialogsOpened);
        }

        private class InsertingApplication : VentilationApplication
        {
            public InsertingApplication(VentilationService service, VentilationDIMSwConnectionModule module) : base("test", string.Empty)
            {
                ventilationService = service;
                ventilationConnModule = module;
                CustomerData = new CustomerData { ApplicationName = "BelviLix ventilation test" };
            }

            public override string GetPlatformName() => "Revit";
            public override string GetPlatformVersion() => "2020";
        }

        private class DimensioningModule : VentilationDIMSwConnectionModule
        {
            public string Platform;

            public override AirDevice StartInsertOperation(string platform, Version pluginVersion, string applicationName)
            {
                Platform = platform;
                return new AirDevice { ProductCodes = new List<ProductCode> { new ProductCode { Area = "ALL", Value = "AD-ALL" } } };
            }
        }

        private class InsertingService : VentilationService
        {
            public string Inserted;

            public override string InsertAirDevice(AirDevice airDevice) => Inserted;
        }

        [Fact]
        public void AirDeviceInsertRecordsWhatTheServiceInserted()
        {
            var service = new InsertingService();
            var module = new DimensioningModule();
            var application = new InsertingApplication(service, module);
            var statistics = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelviLix ventilation test", "statistics.csv");
            var before = File.Exists(statistics) ? File.ReadLines(statistics).Count() : 0;

            application.CommandInsert(new Version(1, 0));
            service.Inserted = "element 42";
            application.CommandInsert(new Version(1, 0));
            application.Close();

            Assert.Equal("MCREVIT", module.Platform);
            Assert.Equal(before + 1, File.ReadLines(statistics).Count());
            Assert.EndsWith(";INSERT;AD-ALL;element 42;Revit;2020", File.ReadLines(statistics).Last());
        }
    }
}
