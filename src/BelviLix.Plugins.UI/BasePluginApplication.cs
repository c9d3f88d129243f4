using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using BelviLix.Plugins.Models;

namespace BelviLix.Plugins.UI
{
    public class BelviLixPluginStatistics
    {
        public enum Action
        {
            INSERT = 1,
            REPLACE = 2,
            UPDATE = 3
        }
    }

    /// <summary>
    /// Base of the connection modules of the desktop dimensioning programs.
    /// </summary>
    public abstract class DIMSwConnectionModule
    {
    }

    /// <summary>
    /// Base of the platform plug-in applications: customer data, usage statistics and error messages.
    /// </summary>
    public abstract class BasePluginApplication
    {
        public const string StatisticsFileName = "statistics.csv";

        private readonly List<string> statistics = new List<string>();

        public BasePluginApplication(string pluginName, string loggingConfigurationFile)
        {
            PluginName = pluginName;
        }

        public string PluginName { get; private set; }

        public CustomerData CustomerData { get; protected set; }

        /// <summary>
        /// Reads the customer data from the plug-in's folder.
        /// </summary>
        public virtual void Initialize()
        {
            CustomerData = CustomerData.Read(InstallationInfo.GetInstance().GetInstallationDirectory());
        }

        public void AddStatistics(BelviLixPluginStatistics.Action action, string productId, string productCode, string platform, string platformVersion)
        {
            // One line per action, fields joined by ';'. The time is local in the sortable "s"
            // format, without a zone, and the action is written by its enum name, such as INSERT.
            statistics.Add(string.Join(";", DateTime.Now.ToString("s"), action, productId, productCode, platform, platformVersion));
        }

        /// <summary>
        /// Appends the recorded statistics to the application's statistics file in the user's application data folder.
        /// </summary>
        public virtual void Close()
        {
            // Needs CustomerData from Initialize; a null CustomerData throws here. The folder is
            // created if it is missing.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), CustomerData.ApplicationName);
            Directory.CreateDirectory(folder);
            // Appending keeps earlier sessions' lines. The list is cleared afterwards so a second
            // Close does not write the same actions again.
            File.AppendAllLines(Path.Combine(folder, StatisticsFileName), statistics);
            statistics.Clear();
        }

        public void ShowException(Exception ex, string caption)
        {
            MessageBox.Show(ex.Message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
}
