using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Ventilation;
using BelviLix.Plugins.UI;
using Xunit;

namespace BelviLix.Tests
{
    public class PluginApplicationTests
    {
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
