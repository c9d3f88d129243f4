/*
 * Launches an external dimensioning web application for either an AHU project or a device project,
 * passes selected input values to it as a URL query string, and turns the XML it returns into a
 * new project. The AHU path runs a PluginUI.exe found near this assembly when one exists,
 * exchanging data through command-line arguments and a temp-folder XML file; otherwise, and always
 * on the device path, it shows a WPF web-browser dialog whose view model downloads the XML. The
 * returned project then receives customer data and values from the first input item, is offered to
 * ConfirmProjectFileSaving, and has its related files fetched by a download assistant.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.Device;
using BelviLix.Plugins.UI;
using BelviLix.Plugins.ViewModels;

namespace BelviLix.Plugins.ConnectionModule
{
    /// <summary>
    /// BIMpac specific web level connective class that enables starting to web browser application. This handles
    /// data transmission forth and back from opened web application.
    /// </summary>
    public class WebConnectorModule
    {
        /// <summary>
        /// Type list handed to the deserializers when the returned XML is turned into a project.
        /// </summary>
        private List<Type> knownTypes;

        /// <summary>
        /// Set only by the AHU overload of OpenDimensioningSoftware and read back through
        /// GetConnectionMode; it keeps the enum's default value until that overload has run.
        /// </summary>
        private ConnectionMode connectionMode;

        private string dimensioningProgramName = string.Empty;

        /// <summary>
        /// Default constructor for connector module.
        /// </summary>
        /// <param name="knownTypes">Collection of data types used.</param>
        public WebConnectorModule(string dimensioningProgramName, List<Type> knownTypes)
        {
            this.dimensioningProgramName = dimensioningProgramName;
            this.knownTypes = knownTypes;
        }

        /// <summary>
        /// Copied from the dialog after ShowDialog returns; the PluginUI.exe branch and a dialog
        /// that throws Win32Exception leave it unchanged from the previous call.
        /// </summary>
        public bool ResetPassword { get; set; }

        /// <summary>
        /// Open BIMpac web application. Redirects to given url and gets answer as
        /// given as string format.
        /// </summary>
        /// <param name="projectIn">Project that is to be sent to Web Application.</param>
        /// <param name="customerData">Customer data which parametrizes application startup.</param>
        /// <param name="mode">Connection mode that guides application startup.</param>
        /// <param name="retVal">This return value holds information if web application startup was successful or not.</param>
        /// <returns>Returns modified project.</returns>
        public virtual AhuProject OpenDimensioningSoftware(AhuProject projectIn, CustomerData customerData, ConnectionMode mode, out bool? retVal, string specialName = "", string specialValue = "", bool callerIsRevitPlugin = false, string downloadExtension = ".xml")
        {
            // Starts as failure so that a PluginUI.exe launch that throws, or never sets an exit
            // code, is reported as unsuccessful.
            retVal = false;
            WebApplicationViewModel webApplicationViewModel = new WebApplicationViewModel(customerData.ApplicationName, callerIsRevitPlugin);
            webApplicationViewModel.SessionID = customerData.SessionGuid.ToString();
            // The session GUID names the result file, e.g. GUID "g" with extension ".xml" gives
            // XMLDownloadUrl + "g.xml"; the file name part of this URI is reused below as the
            // local results file name.
            webApplicationViewModel.DownloadUri = customerData.XMLDownloadUrl + customerData.SessionGuid.ToString() + downloadExtension;

            string AirFlowSupply_ls = string.Empty;
            string AirFlowExtract_ls = string.Empty;
            string PressureDropSupply_Pa = string.Empty;
            string PressureDropExtract_Pa = string.Empty;
            string PressureDropOutdoor_Pa = string.Empty;
            string PressureDropExhaust_Pa = string.Empty;
            // Across all AHUs, each value keeps the first one that is neither empty nor "0"; the
            // current value is passed as the default, so an AHU lacking the property leaves it
            // unchanged. Example: supply flows "0", "350", "400" give "350".
            if (projectIn != null && projectIn.Ahus != null && projectIn.Ahus.Count > 0)
            {
                foreach (PluginAhu ahu in projectIn.Ahus)
                {
                    if (AirFlowSupply_ls == "0" || AirFlowSupply_ls == string.Empty)
                    {
                        AirFlowSupply_ls = ahu.Properties.GetPropertyValue<string>("AirFlowSupply_ls", AirFlowSupply_ls);
                    }

                    if (AirFlowExtract_ls == "0" || AirFlowExtract_ls == string.Empty)
                    {
                        AirFlowExtract_ls = ahu.Properties.GetPropertyValue<string>("AirFlowExtract_ls", AirFlowExtract_ls);
                    }

                    if (PressureDropSupply_Pa == "0" || PressureDropSupply_Pa == string.Empty)
                    {
                        PressureDropSupply_Pa = ahu.Properties.GetPropertyValue<string>("PressureDropSupply_Pa", PressureDropSupply_Pa);
                    }

                    if (PressureDropExtract_Pa == "0" || PressureDropExtract_Pa == string.Empty)
                    {
                        PressureDropExtract_Pa = ahu.Properties.GetPropertyValue<string>("PressureDropExtract_Pa", PressureDropExtract_Pa);
                    }

                    if (PressureDropOutdoor_Pa == "0" || PressureDropOutdoor_Pa == string.Empty)
                    {
                        PressureDropOutdoor_Pa = ahu.Properties.GetPropertyValue<string>("PressureDropOutdoor_Pa", PressureDropOutdoor_Pa);
                    }

                    if (PressureDropExhaust_Pa == "0" || PressureDropExhaust_Pa == string.Empty)
                    {
                        PressureDropExhaust_Pa = ahu.Properties.GetPropertyValue<string>("PressureDropExhaust_Pa", PressureDropExhaust_Pa);
                    }
                }
            }

            webApplicationViewModel.AirFlowSupply_ls = AirFlowSupply_ls;
            webApplicationViewModel.AirFlowExtract_ls = AirFlowExtract_ls;
            webApplicationViewModel.PressureDropSupply_Pa = PressureDropSupply_Pa;
            webApplicationViewModel.PressureDropExtract_Pa = PressureDropExtract_Pa;
            webApplicationViewModel.PressureDropOutdoor_Pa = PressureDropOutdoor_Pa;
            webApplicationViewModel.PressureDropExhaust_Pa = PressureDropExhaust_Pa;

            webApplicationViewModel.SpecialName = specialName;
            webApplicationViewModel.SpecialValue = specialValue;

            // Only these two modes set PostAction; any other mode sends no action and no project
            // or AHU identifiers.
            if (mode == ConnectionMode.NEW_PROJECT)
            {
                webApplicationViewModel.PostAction = "new";
            }
            else if (mode == ConnectionMode.OPEN_AHUS)
            {
                // OPEN_AHUS indexes the first AHU directly, so projectIn must be non-null with at
                // least one AHU in this mode or this line throws.
                webApplicationViewModel.ProjectID = projectIn.Ahus[0].ParentID;
                webApplicationViewModel.AhuID = projectIn.Ahus[0].ID;
                webApplicationViewModel.PostAction = "open";
            }

            // Recorded before the launch, so GetConnectionMode reports this mode even when the
            // call later returns null.
            this.connectionMode = mode;
            // The view model's post data bytes become the query string; with no data the bare
            // application URL is used, otherwise e.g. "SID=abc" gives WebApplicationUrl +
            // "?SID=abc".
            string dataStr = Encoding.UTF8.GetString(webApplicationViewModel.GetPostData());
            if (string.IsNullOrEmpty(dataStr))
            {
                webApplicationViewModel.Address = customerData.WebApplicationUrl;
            }
            else
            {
                webApplicationViewModel.Address = customerData.WebApplicationUrl + "?" + dataStr;
            }

            webApplicationViewModel.LogOutAddress = customerData.LogOutAddress;
            // GetPluginUiPath returns an empty string when the executable is not found, and
            // File.Exists then fails, so the WPF dialog branch below is taken.
            var PluginUIPath = GetPluginUiPath();
            bool SpecialDownload = false;
            if (File.Exists(PluginUIPath))
            {
                // The results file lives in the application temp folder under the same name as the
                // download URI's file; any existing copy is deleted so a result from an earlier
                // session cannot be read as this one's.
                var downloadingResultsFile = Utils.GetApplicationTempPath(customerData.ApplicationName);
                downloadingResultsFile = downloadingResultsFile + "\\" + Path.GetFileName(webApplicationViewModel.DownloadUri);
                if (File.Exists(downloadingResultsFile))
                {
                    File.Delete(downloadingResultsFile);
                }
                ProcessStartInfo procInfo = new ProcessStartInfo
                {
                    CreateNoWindow = false,
                    UseShellExecute = false,
                    FileName = PluginUIPath,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    Arguments = "run \"" + webApplicationViewModel.Address + "\" \"" + customerData.ApplicationName + "\" Continue \"" + webApplicationViewModel.DownloadUri + "\" \"" + downloadingResultsFile + "\""
                };
                // Any launch or wait failure is swallowed and leaves retVal false, which makes the
                // method return null below.
                try
                {
                    using (Process exeProcess = Process.Start(procInfo))
                    {
                        exeProcess.WaitForExit();
                        // The external program signals success with exit code 1; any other code is
                        // treated as failure.
                        retVal = exeProcess.ExitCode == 1;
                    }
                }
                catch
                {
                }
                try
                {
                    var downloadingResultsFilePath = string.Empty;
                    // Scans every file in the temp folder, not only the expected one. With the
                    // default ".xml" extension only the file named like the download URI matches;
                    // with any other extension SpecialDownload becomes true on the first file and
                    // the first file ending in ".xml" is taken.
                    foreach (var file in Directory.GetFiles(Path.GetDirectoryName(downloadingResultsFile)))
                    {
                        if (downloadExtension != ".xml" && !SpecialDownload)
                        {
                            SpecialDownload = true;
                        }
                        if (file.ToLower().EndsWith(".xml") && (SpecialDownload || Path.GetFileName(file) == Path.GetFileName(downloadingResultsFile)))
                        {
                            downloadingResultsFilePath = file;
                            break;
                        }
                    }
                    // When no file matched, DownloadingResults stays as the view model had it, and
                    // an empty value makes the method return null below.
                    if (!string.IsNullOrEmpty(downloadingResultsFilePath) && File.Exists(downloadingResultsFilePath))
                    {
                        webApplicationViewModel.DownloadingResults = File.ReadAllText(downloadingResultsFilePath);
                    }
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Without PluginUI.exe the browser dialog runs in-process; its view model fills
                // DownloadingResults when the user confirms.
                WebApplicationView waView = new WebApplicationView(webApplicationViewModel);
                try
                {
                    retVal = waView.ShowDialog();
                    this.ResetPassword = waView.ResetPassword;
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    // A Win32Exception from showing the dialog aborts the whole operation with
                    // null; other exceptions propagate to the caller.
                    return null;
                }
                // Detaches the view model from the closed dialog before the reference is dropped.
                waView.DataContext = null;
                waView = null;
            }

            // A null dialog result does not equal false, so in that case only the presence of
            // results text decides whether to continue.
            if (retVal == false || string.IsNullOrEmpty(webApplicationViewModel.DownloadingResults))
            {
                return null;
            }

            // Deserialization failure is signalled by a null project, which is handled by the else
            // branch returning null.
            AhuProject project = AhuProject.DeserializeAhusAndComponents(webApplicationViewModel.DownloadingResults, knownTypes);
            if (project != null)
            {
                foreach (PluginAhu ahu in project.Ahus)
                {
                    if (projectIn != null && projectIn.Ahus != null && projectIn.Ahus.Count > 0)
                    {
                        // Each returned AHU takes its connection systems from the first input AHU
                        // only; this step is skipped when there is no input AHU, e.g. for a new
                        // project.
                        ahu.CopyConnectionSystems(projectIn.Ahus[0]);
                    }

                    ahu.CustomerData = customerData;
                    ahu.Childs.ForEach(child => {
                        child.CustomerData = customerData;
                    } );

                    // Vendor is taken from the customer data just assigned, so it equals
                    // customerData.Customer for every AHU.
                    ahu.Vendor = ahu.CustomerData.Customer;
                }
            }
            else
            {
                return null;
            }
            // Pressure-drop limits are computed on the deserialized AHUs before the project is
            // saved or returned.
            foreach (var item in project.Ahus)
            {
                item.CalculateDpMinMaxLimits();
            }

            // The project ID serves as the suggested file path; an override of
            // ConfirmProjectFileSaving may change it through the ref argument, while the base
            // version leaves it as is.
            var newProjectFilePath = project.ID;
            ConfirmProjectFileSaving(Path.GetFileName(project.ID), customerData, ref newProjectFilePath);
            // The possibly new path is written to the project ID and every AHU's ParentID only
            // when an input project with AHUs exists; otherwise the ID stays as deserialized.
            if (project != null && projectIn != null && projectIn.Ahus != null && projectIn.Ahus.Count > 0)
            {
                project.ID = newProjectFilePath;
                foreach (PluginAhu ahu in project.Ahus)
                {
                    ahu.CopyConnectionSystems(projectIn.Ahus[0]);
                    ahu.CustomerData = customerData;

                    ahu.ParentID = newProjectFilePath;
                    ahu.Childs.ForEach(child =>
                    {
                        child.CustomerData = customerData;
                    });
                }
            }

            // Related files are fetched from XMLDownloadUrl into the temp folder unless the
            // PluginUI.exe scan chose the first available XML file; the dialog branch never sets
            // SpecialDownload.
            if (!SpecialDownload)
            {
                var da = new DownLoadingAssistant()
                {
                    DownloadUri = customerData.XMLDownloadUrl,
                    DownloadPath = Utils.GetApplicationTempPath(customerData.ApplicationName),
                    Project = project
                };
                da.RunDownload();
            }
            return project;
        }


        /// <summary>
        /// Open BIMpac web application. Redirects to given url and gets answer as
        /// given as string format.
        /// </summary>
        /// <param name="projectIn">Project that is to be sent to Web Application.</param>
        /// <param name="customerData">Customer data which parametrizes application startup.</param>
        /// <param name="mode">Connection mode that guides application startup.</param>
        /// <param name="retVal">This return value holds information if web application startup was successful or not.</param>
        /// <returns>Returns modified project.</returns>
        public virtual DeviceProject OpenDimensioningSoftware(DeviceProject projectIn, CustomerData customerData, ConnectionMode mode, out bool? retVal, string specialName = "", string specialValue = "", bool callerIsRevitPlugin = false)
        {
            // Unlike the AHU overload, retVal starts true, and there is no PluginUI.exe path or
            // connection mode update here.
            retVal = true;
            DeviceWebApplicationViewModel webApplicationViewModel = new DeviceWebApplicationViewModel(customerData.ApplicationName, callerIsRevitPlugin);
            webApplicationViewModel.SessionID = customerData.SessionGuid.ToString();
            webApplicationViewModel.DownloadUri = customerData.XMLDownloadUrl + customerData.SessionGuid.ToString() + ".xml";

            string ShapeID = string.Empty;
            string Diameter_mm = string.Empty;
            string Width_mm = string.Empty;
            string Height_mm = string.Empty;
            string Sound_dB = string.Empty;
            string AirFlow_ls = string.Empty;
            if (projectIn != null && projectIn.Devices != null && projectIn.Devices.Count > 0)
            {
                foreach (PluginDevice device in projectIn.Devices)
                {
                    // Same first-non-empty, non-"0" rule as the AHU overload, applied per property
                    // through GetValueIfNotYetValid over all input devices.
                    ShapeID = GetValueIfNotYetValid(ShapeID, "Shape_ID", device);
                    Diameter_mm = GetValueIfNotYetValid(Diameter_mm, "Diameter_mm", device);
                    Width_mm = GetValueIfNotYetValid(Width_mm, "Width_mm", device);
                    Height_mm = GetValueIfNotYetValid(Height_mm, "Height_mm", device);
                    AirFlow_ls = GetValueIfNotYetValid(AirFlow_ls, "AirFlow_ls", device);
                    // The sound value is read from the "Sounds_dB" property and is later split
                    // into frequency bands by the view model.
                    Sound_dB = GetValueIfNotYetValid(Sound_dB, "Sounds_dB", device);
                }
            }

            webApplicationViewModel.ShapeID = ShapeID;
            webApplicationViewModel.Diameter_mm = Diameter_mm;
            webApplicationViewModel.Width_mm = Width_mm;
            webApplicationViewModel.Height_mm = Height_mm;
            webApplicationViewModel.AirFlow_ls = AirFlow_ls;
            webApplicationViewModel.Sound_dB = Sound_dB;
            webApplicationViewModel.SpecialName = specialName;
            webApplicationViewModel.SpecialValue = specialValue;

            string dataStr = Encoding.UTF8.GetString(webApplicationViewModel.GetPostData());
            if (string.IsNullOrEmpty(dataStr))
            {
                webApplicationViewModel.Address = customerData.WebApplicationUrl;
            }
            else
            {
                webApplicationViewModel.Address = customerData.WebApplicationUrl + "?" + dataStr;
            }

            webApplicationViewModel.LogOutAddress = customerData.LogOutAddress;

            // Revit callers get the plain browser dialog; other callers get the dialog variant
            // that also collects a user code.
            if (callerIsRevitPlugin)
            {
                var waView = new WebApplicationView(webApplicationViewModel);
                try
                {
                    retVal = waView.ShowDialog();
                    this.ResetPassword = waView.ResetPassword;
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    return null;
                }

                waView.DataContext = null;
                waView = null;
            }
            else
            {
                var waView = new WebApplicationWithUserCodeView(webApplicationViewModel);
                try
                {
                    retVal = waView.ShowDialog();
                    this.ResetPassword = waView.ResetPassword;
                }
                catch (System.ComponentModel.Win32Exception)
                {
                    return null;
                }

                waView.DataContext = null;
                waView = null;
            }

            // Only an explicit false aborts; empty results still reach DeserializeDevices, which
            // decides whether a project results.
            if (retVal == false)
            {
                return null;
            }

            DeviceProject project = DeviceProject.DeserializeDevices(webApplicationViewModel.DownloadingResults, knownTypes);
            if (project != null)
            {
                foreach (PluginDevice device in project.Devices)
                {
                    device.CustomerData = customerData;
                    // The user code entered in the dialog is stamped on every returned device.
                    device.UserCode = webApplicationViewModel.UserCode;
                    if (projectIn != null && projectIn.Devices != null && projectIn.Devices.Count > 0 && projectIn.Devices[0] != null)
                    {
                        // The replaceable element and Shape_ID of the first input device are
                        // copied to every returned device, so a multi-device input contributes
                        // only its first entry here.
                        device.ReplacableElement = projectIn.Devices[0].ReplacableElement;
                        device.Properties.SetPropertyValue<int>("Shape_ID", projectIn.Devices[0].Properties.GetPropertyValue<int>("Shape_ID"));
                    }
                }

                {
                    var newProjectFilePath = project.ID;
                    // Gives derived classes the chance to save the project file; the path returned
                    // through the ref argument is not applied to this project.
                    ConfirmProjectFileSaving(Path.GetFileName(project.ID), customerData, ref newProjectFilePath);
                }
            }

            if (project != null && projectIn != null && projectIn.Devices != null && projectIn.Devices.Count > 0)
            {
                foreach (PluginDevice device in project.Devices)
                {
                    device.CustomerData = customerData;
                }
            }

            // Runs even when project is null; the assistant's RunDownload then returns false
            // without downloading anything.
            var da = new DownLoadingAssistantForDeviceProject()
            {
                DownloadUri = customerData.XMLDownloadUrl,
                DownloadPath = Utils.GetApplicationTempPath(customerData.ApplicationName),
                Project = project
            };
            da.RunDownload();
            return project;
        }

        /// <summary>
        /// After each use of BIMpaC web brouser it will be asked to save project on user's computer with user's project file name
        /// </summary>
        public virtual int ConfirmProjectFileSaving(string projectFileName, CustomerData customerData, ref string projectFile)
        {
            // Base behaviour saves nothing, returns 0 and leaves projectFile unchanged.
            return 0;
        }

        /// <summary>
        /// Gets current connetion mode.
        /// </summary>
        /// <returns>Connection mode type.</returns>
        public ConnectionMode GetConnectionMode()
        {
            // Reflects the mode of the most recent AHU OpenDimensioningSoftware call.
            return connectionMode;
        }

        /// <summary>
        /// Gets value to be set for parsing
        /// </summary>
        /// <param name="value">from... </param>
        /// <param name="valueName">Name of the property to get</param>
        /// <param name="device">Silencer</param>
        /// <returns>Resulted value</returns>
        private string GetValueIfNotYetValid(string value, string valueName, PluginDevice device)
        {
            // Looks the property up only while the value is empty or "0"; the current value is
            // passed as the default, so a device lacking the property keeps it.
            if (value == "0" || value == string.Empty)
            {
                value = device.Properties.GetPropertyValue<string>(valueName, value);
            }

            return value;
        }

        private string GetPluginUiPath()
        {
            // The search starts in the folder holding the assembly that defines Utils, then moves
            // up at most two parent folders.
            string dir = System.IO.Directory.GetParent(Assembly.GetAssembly(typeof(Utils)).Location).ToString();
            string pluginFileName = dir + "//PluginUI.exe";
            try
            {
                if (!File.Exists(pluginFileName))
                {
                    DirectoryInfo parentDir = Directory.GetParent(dir);
                    if (parentDir.Exists)
                    {
                        pluginFileName = parentDir.FullName + "//PluginUI.exe";
                    }
                    if (!File.Exists(pluginFileName))
                    {
                        parentDir = Directory.GetParent(parentDir.FullName);
                        if (parentDir.Exists)
                        {
                            pluginFileName = parentDir.FullName + "//PluginUI.exe";
                        }
                        if (!File.Exists(pluginFileName))
                        {
                            // An empty result means not found; the caller's File.Exists check on
                            // it fails and the dialog is used instead.
                            return string.Empty;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any file-system error during the search is treated as not found.
                return string.Empty;
            }
            return pluginFileName;
        }
    }
}
