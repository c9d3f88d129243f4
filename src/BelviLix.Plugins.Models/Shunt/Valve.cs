/*
 * Kv and kvs values that control and balancing valves inherit.
 */
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Shunt
{
    public class Valve
    {
        [XmlElement("kv")] public double KV { get; set; }
        [XmlElement("kvs")] public double KVS { get; set; }
    }
}
