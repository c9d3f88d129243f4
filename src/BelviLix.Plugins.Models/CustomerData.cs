/*
 * Loads customer settings by XML deserialization from a fixed file name in the given folder, with
 * an optional logo image read from the same folder. It also builds the application name with the
 * installed version, and creates or clears a per-application folder under the system temp path.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models
{
    /// <summary>
    /// Settings of the customer's application, read from CustomerData.xml in the plug-in's folder.
    /// </summary>
    public class CustomerData
    {
        public const string FileName = "CustomerData.xml";

        public string Customer { get; set; }
        public string ApplicationName { get; set; }
        public Guid SessionGuid { get; set; }
        public string WebApplicationUrl { get; set; }
        public string XMLDownloadUrl { get; set; }
        public string LogOutAddress { get; set; }
        public string RegistryFolder { get; set; }
        public string LogoFile { get; set; }
        [XmlIgnore] public Image Logo { get; set; }

        public static CustomerData Read(string folder)
        {
            // The file must exist in the folder, because File.ReadAllText throws otherwise; no
            // extra types are needed.
            CustomerData customerData = XmlSerializeUtils.DeserializeObject<CustomerData>(File.ReadAllText(Path.Combine(folder, FileName)), new Type[0]);
            if (!string.IsNullOrEmpty(customerData.LogoFile))
            {
                // The logo path is relative to the same folder; Image.FromFile keeps the file open
                // while the image is in use.
                customerData.Logo = Image.FromFile(Path.Combine(folder, customerData.LogoFile));
            }

            return customerData;
        }

        /// <summary>
        /// The version is that of the assembly holding InstallationInfo.
        /// </summary>
        public string GetApplicationNameVersion() => ApplicationName + " - " + InstallationInfo.GetInstance().GetApplicationVersion();

        /// <summary>
        /// GetApplicationTempPath creates the folder first, so the delete always finds it; the
        /// recursive delete removes the folder itself, and the next call recreates it.
        /// </summary>
        public void ApplicationTempFilesClear() => Directory.Delete(Utils.GetApplicationTempPath(ApplicationName), true);
    }

    public static class Utils
    {
        /// <summary>
        /// The application's temporary folder, created when missing.
        /// </summary>
        /// <returns>Folder path ending with a directory separator.</returns>
        public static string GetApplicationTempPath(string applicationName)
        {
            // CreateDirectory does nothing when the folder already exists; for the name "X" the
            // result is the temp path, then "X", then a separator.
            string path = Path.Combine(Path.GetTempPath(), applicationName);
            Directory.CreateDirectory(path);
            return path + Path.DirectorySeparatorChar;
        }
    }
}
