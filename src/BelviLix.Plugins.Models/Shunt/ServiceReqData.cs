/*
 * Flat request record under the serviceReqData root: mostly integer codes plus five decimal
 * quantities, each read from and written to an element of its own name, except ShuntType, which
 * maps to Shunt. Element names match case-sensitively, so the spellings in the attributes must
 * appear in the XML exactly as written.
 */
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.Shunt
{
    [XmlRoot("serviceReqData")]
    public class ServiceReqData
    {
        [XmlElement("Shunt")] public int ShuntType { get; set; }
        [XmlElement("Kopplingsmodell")] public int Kopplingsmodell { get; set; }
        [XmlElement("VarishuntModell")] public int VarishuntModell { get; set; }
        [XmlElement("Stryventil")] public int Stryventil { get; set; }
        [XmlElement("Koppel")] public int Koppel { get; set; }
        [XmlElement("Material")] public int Material { get; set; }
        /// <summary>
        /// The Prim and sek suffixes of these two element names differ in case, and the XML has to
        /// match each one.
        /// </summary>
        [XmlElement("InjusteringsvntilPrim")] public int InjusteringsvntilPrim { get; set; }
        [XmlElement("Injusteringsvntilsek")] public int Injusteringsvntilsek { get; set; }
        [XmlElement("Isolering")] public int Isolering { get; set; }
        [XmlElement("Berakningstemperatur")] public int Berakningstemperatur { get; set; }
        /// <summary>
        /// Elements missing from the XML leave 0; an integer property given a fractional value
        /// makes deserialization fail, while these decimal properties accept fractions.
        /// </summary>
        [XmlElement("MaxVattenhastighet")] public decimal MaxVattenhastighet { get; set; }
        [XmlElement("PrimartFlode")] public decimal PrimartFlode { get; set; }
        [XmlElement("SekundartFlode")] public decimal SekundartFlode { get; set; }
        [XmlElement("PrimartTryckfall")] public decimal PrimartTryckfall { get; set; }
        [XmlElement("SekundartTryckfall")] public decimal SekundartTryckfall { get; set; }
        [XmlElement("Frysskydd")] public int Frysskydd { get; set; }
        [XmlElement("GlykolSort")] public int GlykolSort { get; set; }
        [XmlElement("Koncentration")] public int Koncentration { get; set; }
        [XmlElement("Temperatur")] public int Temperatur { get; set; }
        [XmlElement("Fabrikat")] public int Fabrikat { get; set; }
        [XmlElement("Spanning")] public int Spanning { get; set; }
        [XmlElement("Arbetssatt")] public int Arbetssatt { get; set; }
        [XmlElement("Styrning")] public int Styrning { get; set; }
        [XmlElement("Vattenflode")] public int Vattenflode { get; set; }
        [XmlElement("Tryck")] public int Tryck { get; set; }
        [XmlElement("Kostnad")] public int Kostnad { get; set; }
    }
}
