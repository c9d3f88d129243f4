using System;
using System.Collections.Generic;
using System.IO;

namespace BelviLix.Plugins.Models.AHU
{
    /// <summary>
    /// Air handling units of a dimensioning program's project, in the XML form the programs return.
    /// </summary>
    public class AhuProject
    {
        public AhuProject()
        {
            Ahus = new List<PluginAhu>();
        }

        public string ID { get; set; }
        public List<PluginAhu> Ahus { get; set; }

        /// <summary>
        /// Known types let subclasses of the serialized types be read. The list must not be null.
        /// </summary>
        public static AhuProject DeserializeAhusAndComponents(string xml, List<Type> knownTypes) =>
            XmlSerializeUtils.DeserializeObject<AhuProject>(xml, knownTypes.ToArray());

        /// <summary>
        /// Reads the project from the file a dimensioning program wrote, its units taking the systems of the original unit.
        /// </summary>
        /// <returns>The project, null when the program wrote no file.</returns>
        public static AhuProject ConvertXmlToProject(string fileName, AhuProject projectIn, List<Type> knownTypes, CustomerData customerData)
        {
            if (!File.Exists(fileName))
            {
                return null;
            }

            AhuProject project = DeserializeAhusAndComponents(File.ReadAllText(fileName), knownTypes);
            // Only the first unit of projectIn supplies systems, matched by connection system
            // type, so every returned unit gets the same systems.
            foreach (PluginAhu ahu in project.Ahus)
            {
                if (projectIn != null && projectIn.Ahus.Count > 0)
                {
                    ahu.CopyConnectionSystems(projectIn.Ahus[0]);
                }

                // customerData must not be null, because its Customer becomes the vendor. Only
                // direct components get the customer data.
                ahu.CustomerData = customerData;
                ahu.Childs.ForEach(child => child.CustomerData = customerData);
                ahu.Vendor = customerData.Customer;
            }

            return project;
        }
    }
}
