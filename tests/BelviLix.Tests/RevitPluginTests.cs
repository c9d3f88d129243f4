/*
 * Checks how the plugin is hosted in Revit: the add-in manifest beside the test assembly must name
 * a loadable external application. Startup must build the ribbon panel and reuse it, and shutdown
 * must remove the temporary result and append a statistics row. The preview must draw one outline
 * per part, only after its view has loaded.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Revit;
using BelviLix.Plugins.ViewModels;
using Xunit;

namespace BelviLix.Tests
{
    public class RevitPluginTests
    {
        [Fact]
        public void AddinNamesThePluginsExternalApplication()
        {
            var folder = Path.GetDirectoryName(typeof(RevitPluginTests).Assembly.Location);
            // The manifest is read from the test output folder, and its Assembly element is taken
            // as a path relative to that folder.
            var addIn = XDocument.Load(Path.Combine(folder, "BelviLix.Obrevel.addin")).Root.Element("AddIn");

            var assembly = Assembly.LoadFrom(Path.Combine(folder, addIn.Element("Assembly").Value));
            var type = assembly.GetType(addIn.Element("FullClassName").Value);

            Assert.Equal("Application", addIn.Attribute("Type").Value);
            Assert.True(typeof(IExternalApplication).IsAssignableFrom(type));
        }

        [Fact]
        public void PluginStartsWithItsPanelAndRecordsItsStatisticsAtShutdown()
        {
            var plugin = new RevitAhuPluginApplication("BelviLix Obrevel", string.Empty);
            var session = new UIControlledApplication();
            Assert.Equal(Result.Succeeded, plugin.OnStartup(session));
            var panel = plugin.GetPluginRibbonPanel(session);
            Assert.Equal("Obrevel", panel.Name);
            // A second request returns the same panel instead of adding another.
            Assert.Same(panel, plugin.GetPluginRibbonPanel(session));

            // A leftover result file in the application's temp folder, which shutdown is expected
            // to delete.
            var tempFile = Utils.GetApplicationTempPath(plugin.CustomerData.ApplicationName) + "result.xml";
            File.WriteAllText(tempFile, "<AhuProject />");
            plugin.UpdateStatistics(new PluginAhu { ID = "AHU1", ProductCode = "OBR-10", UpdateAction = UpdateActions.REPLACE });
            Assert.Equal(Result.Succeeded, plugin.OnShutdown(session));

            Assert.False(File.Exists(tempFile));
            var statistics = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelviLix Obrevel", "statistics.csv");
            // The last statistics row ends with the update action, the unit id and the product
            // code, followed by two empty fields.
            Assert.EndsWith(";REPLACE;AHU1;OBR-10;;", File.ReadLines(statistics).Last());
        }

        [Fact]
        public void PreviewDrawsOneOutlinePerPartOnceLoaded()
        {
            var ahu = new PluginAhu { Width = 1200, Length = 3000, Height = 1500 };
            ahu.Childs.Add(new PluginAhu { Width = 1200, Length = 900, Height = 1500 });
            ahu.CreateGmModel();
            var preview = new PreviewViewModel();

            preview.Ahu = ahu;
            // Nothing is drawn while the preview view has not loaded.
            Assert.Empty(preview.GraphicsPreviewControl.Controls);

            preview.PreviewViewLoaded = true;
            // An empty unit draws nothing, even after loading.
            preview.Ahu = new PluginAhu();
            Assert.Empty(preview.GraphicsPreviewControl.Controls);

            preview.Ahu = ahu;
            // Setting the unit again once loaded draws the unit and its one child.
            Assert.Equal(2, preview.GraphicsPreviewControl.Controls.Count);
        }
    }
}
