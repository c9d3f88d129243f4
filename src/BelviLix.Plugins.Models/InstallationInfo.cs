/*
 * Gives the version and folder of the assembly that holds this class through one instance created
 * on first use. A project system is shown by its name.
 */
using System;
using System.IO;

namespace BelviLix.Plugins
{
    /// <summary>
    /// Version and folder of the installed plug-in assemblies.
    /// </summary>
    public class InstallationInfo
    {
        private static InstallationInfo instance;

        /// <summary>
        /// Created on the first call and reused afterwards.
        /// </summary>
        public static InstallationInfo GetInstance() => instance ?? (instance = new InstallationInfo());

        public Version GetApplicationVersion() => typeof(InstallationInfo).Assembly.GetName().Version;

        public string GetInstallationDirectory() => Path.GetDirectoryName(typeof(InstallationInfo).Assembly.Location);
    }

    public class BelviLixProjectSystem
    {
        public string ID { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Lists and combo boxes show the name.
        /// </summary>
        public override string ToString() => Name;
    }
}
