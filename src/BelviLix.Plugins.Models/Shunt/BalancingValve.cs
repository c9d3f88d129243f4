/*
 * Balancing valve: KVMax equals KV and KVMin is 0.95 × KV; assigning either does nothing.
 */
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Shunt
{
    public class BalancingValve : Valve
    {
        [XmlIgnore] public double KVMax { get => 1.0 * KV; set { } }

        [XmlIgnore] public double KVMin { get => 0.95 * KV; set { } }
    }
}
