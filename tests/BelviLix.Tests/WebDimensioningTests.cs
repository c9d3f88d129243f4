/*
 * Checks the web dimensioning view models: the form data they post, and the download command that
 * turns on only when the downloaded result holds a product code. It also checks the assistants
 * that copy unit and device files from a download URI into a folder. A LoopbackServer serves the
 * downloads, and its Files map is changed between checks, which shows that each CanExecute call
 * fetches the URI again.
 */
using System;
using System.IO;
using System.Text;
using BelviLix.Plugins;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.Device;
using BelviLix.Plugins.ViewModels;
using Xunit;

namespace BelviLix.Tests
{
    public class WebDimensioningTests
    {
        /// <summary>
        /// The installed application version, appended to the client id in every post.
        /// </summary>
        private static readonly string version = InstallationInfo.GetInstance().GetApplicationVersion().ToString();

        [Fact]
        public void AhuPostDataHoldsTheGivenValues()
        {
            var viewModel = new WebApplicationViewModel("BelviLix", true)
            {
                PostAction = "open", ProjectID = "p1", AhuID = "a1", AirFlowSupply_ls = "1000", PressureDropExhaust_Pa = "120",
                SessionID = "s1", SpecialName = "LNG", SpecialValue = "sv"
            };

            // Only the values that were set appear, in a fixed order, followed by the client id
            // and the special name and value pair; the true flag gives the Revit client prefix.
            Assert.Equal("ACT=open&PID=p1&AID=a1&AFS=1000&DPX=120&SID=s1&CID=Revit" + version + "&LNG=sv", Encoding.UTF8.GetString(viewModel.GetPostData()));
            // With nothing set, the post holds only the client id, here with the other prefix that
            // the false flag selects.
            Assert.Equal("CID=AutoCAD" + version, Encoding.UTF8.GetString(new WebApplicationViewModel("BelviLix", false).GetPostData()));
        }

        [Fact]
        public void DevicePostDataHoldsTheGivenValuesAndSounds()
        {
            var viewModel = new DeviceWebApplicationViewModel("BelviLix", false)
            {
                ShapeID = "1", Diameter_mm = "200", AirFlow_ls = "55", Sound_dB = "40 41.5 x", SessionID = "s1", SpecialName = "LNG", SpecialValue = "sv"
            };

            // Sound values are split on spaces and sent as LW63, LW125 and LW250 in that order,
            // with "x" passed on as given.
            Assert.Equal("CON=1&DMM=200&AF=55&LW63=40&LW125=41.5&LW250=x&SID=s1&CID=AutoCAD" + version + "&LNG=sv",
                         Encoding.UTF8.GetString(viewModel.GetPostData()));
            // Under a comma decimal culture the value still goes out as 41.5.
            CommaCulture.Run(() => Assert.Contains("&LW125=41.5&", Encoding.UTF8.GetString(viewModel.GetPostData())));
        }

        [Fact]
        public void DownloadIsEnabledOnceTheResultHoldsAProduct()
        {
            using (var server = new LoopbackServer())
            {
                var ahuViewModel = new WebApplicationViewModel("BelviLix", true) { DownloadUri = server.Prefix + "s1.xml" };
                var deviceViewModel = new DeviceWebApplicationViewModel("BelviLix", true) { DownloadUri = server.Prefix + "s1.xml" };
                // No file exists at the URI yet, so the command stays off.
                Assert.False(ahuViewModel.Download.CanExecute(null));
                Assert.False(deviceViewModel.Download.CanExecute(null));

                server.Files["/s1.xml"] = "<AhuProject />";
                // A result without a product code keeps the command off.
                Assert.False(ahuViewModel.Download.CanExecute(null));
                Assert.False(deviceViewModel.Download.CanExecute(null));

                server.Files["/s1.xml"] = "<AhuProject><ProductCode>OBR-10</ProductCode></AhuProject>";
                Assert.True(ahuViewModel.Download.CanExecute(null));
                Assert.True(deviceViewModel.Download.CanExecute(null));
                Assert.Contains("OBR-10", ahuViewModel.DownloadingResults);
                Assert.Contains("OBR-10", deviceViewModel.DownloadingResults);

                server.Files.Remove("/s1.xml");
                // Once the file is gone again the command turns off, so no earlier result is
                // reused.
                Assert.False(ahuViewModel.Download.CanExecute(null));
                Assert.False(deviceViewModel.Download.CanExecute(null));
            }
        }

        private static string NewFolder()
        {
            // A new random folder under the temp path, with a trailing separator because the tests
            // join file names to it by plain concatenation.
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void AhuFilesAreDownloadedIntoTheGivenFolder()
        {
            using (var server = new LoopbackServer())
            {
                server.Files["/files/ahu.dxf"] = "unit";
                server.Files["/files/silencer.dxf"] = "component";
                var project = new AhuProject();
                project.Ahus.Add(new PluginAhu { DxfFileName = "ahu.dxf" });
                project.Ahus[0].Childs.Add(new PluginAhu { DxfFileName = "silencer.dxf" });
                var folder = NewFolder();

                // Without a project, or without a download URI, nothing is downloaded and
                // RunDownload returns false.
                Assert.False(new DownLoadingAssistant { DownloadUri = server.Prefix + "files/", DownloadPath = folder }.RunDownload());
                Assert.False(new DownLoadingAssistant { DownloadPath = folder, Project = project }.RunDownload());
                Assert.True(new DownLoadingAssistant { DownloadUri = server.Prefix + "files/", DownloadPath = folder, Project = project }.RunDownload());

                // The unit's file and its child's file both land in the folder under their own
                // names.
                Assert.Equal("unit", File.ReadAllText(folder + "ahu.dxf"));
                Assert.Equal("component", File.ReadAllText(folder + "silencer.dxf"));
            }
        }

        [Fact]
        public void DeviceFilesAreDownloadedIntoTheGivenFolder()
        {
            using (var server = new LoopbackServer())
            {
                server.Files["/files/device.qpd"] = "device";
                var project = new DeviceProject();
                project.Devices.Add(new PluginDevice { DatabaseFileName = "device.qpd" });
                var folder = NewFolder();

                Assert.False(new DownLoadingAssistantForDeviceProject { DownloadUri = server.Prefix + "files/", DownloadPath = folder }.RunDownload());
                Assert.False(new DownLoadingAssistantForDeviceProject { DownloadPath = folder, Project = project }.RunDownload());
                Assert.True(new DownLoadingAssistantForDeviceProject { DownloadUri = server.Prefix + "files/", DownloadPath = folder, Project = project }.RunDownload());
                Assert.Equal("device", File.ReadAllText(folder + "device.qpd"));

                project.Devices[0].DatabaseFileName = "missing.qpd";
                // A file missing on the server throws an Exception naming the file, instead of
                // returning false.
                var error = Assert.Throws<Exception>(() => new DownLoadingAssistantForDeviceProject { DownloadUri = server.Prefix + "files/", DownloadPath = folder, Project = project }.RunDownload());
                Assert.Equal("Cannot load file: missing.qpd", error.Message);
            }
        }
    }
}
