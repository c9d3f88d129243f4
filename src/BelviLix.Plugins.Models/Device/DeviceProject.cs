/*
 * Reads a web project's devices from XML with the given extra types. Each device carries a user
 * code, a database file name, its properties and the customer settings; the element it may replace
 * stays in memory only.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.Plugins.Models.Device
{
    /// <summary>
    /// Devices of a web dimensioning project, in the XML form the application returns.
    /// </summary>
    public class DeviceProject
    {
        public DeviceProject()
        {
            Devices = new List<PluginDevice>();
        }

        public string ID { get; set; }
        public List<PluginDevice> Devices { get; set; }

        /// <summary>
        /// knownTypes must not be null, because it is turned into an array.
        /// </summary>
        public static DeviceProject DeserializeDevices(string xml, List<Type> knownTypes) =>
            XmlSerializeUtils.DeserializeObject<DeviceProject>(xml, knownTypes.ToArray());
    }

    public class PluginDevice
    {
        public PluginDevice()
        {
            Properties = new ModelProperties();
        }

        public string UserCode { get; set; }
        public string DatabaseFileName { get; set; }
        public ModelProperties Properties { get; set; }
        public CustomerData CustomerData { get; set; }
        /// <summary>
        /// Not written to XML; the value is held as a plain object.
        /// </summary>
        [XmlIgnore] public object ReplacableElement { get; set; }
    }
}
