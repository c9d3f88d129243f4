/*
 * Describes one connection of an air handling unit: its system, connection type, position and a
 * list of named string properties. Airflow and pressure drop are stored only as entries in that
 * list, so their typed accessors are left out of the XML and only the list is written. Connection
 * types, system types and update actions are plain constants and enums. System type IDs map to
 * display texts used in warning messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace BelviLix.Plugins.Models.AHU
{
    public class AhuConnection
    {
        public AhuConnection()
        {
            // The system starts empty, not null; CopyConnectionSystems also sets it to empty when
            // the source unit has no matching connection.
            SystemID = string.Empty;
            PositionInMainPartCS = new ConnectionPosition();
            Properties = new ModelProperties();
        }

        public string Name { get; set; }
        public string SystemTypeID { get; set; }
        public string SystemID { get; set; }
        public SYSTEM_TYPE SystemType { get; set; }
        public string ConnectionType { get; set; }
        public bool ConnectionStatus { get; set; }
        public ConnectionPosition PositionInMainPartCS { get; set; }
        public ModelProperties Properties { get; set; }

        /// <summary>
        /// Airflow is stored under the id "Qv_ls"; reading gives 0 when the entry is missing or its
        /// text is not a number, and writing adds the entry when missing.
        /// </summary>
        [XmlIgnore]
        public double Qv_ls
        {
            get => Properties.GetPropertyValue<double>("Qv_ls");
            set => Properties.SetPropertyValue("Qv_ls", value);
        }

        [XmlIgnore]
        public double Dp_Pa
        {
            get => Properties.GetPropertyValue<double>("Dp_Pa");
            set => Properties.SetPropertyValue("Dp_Pa", value);
        }

        /// <summary>
        /// One space-separated string becomes a list, e.g. "62 65  70" gives "62", "65", "70" and a
        /// missing entry gives an empty list; the list is rebuilt on each read, so changing it
        /// stores nothing.
        /// </summary>
        [XmlIgnore]
        public List<string> SoundGeneration_dB =>
            Properties.GetPropertyValue("SoundGeneration_dB", string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
    }

    public class AutoCADAhuConnection : AhuConnection
    {
    }

    public class BelviLixAhuConnection : AhuConnection
    {
    }

    /// <summary>
    /// Connection position in the main part's coordinate system, in millimetres.
    /// </summary>
    public class ConnectionPosition
    {
        /// <summary>
        /// Coordinates are written as the XML attributes x, y and z.
        /// </summary>
        [XmlAttribute("x")] public double X { get; set; }
        [XmlAttribute("y")] public double Y { get; set; }
        [XmlAttribute("z")] public double Z { get; set; }
    }

    public static class CONNECTION_TYPE
    {
        public const string DUCT = "DUCT";
        public const string PIPE = "PIPE";
    }

    public enum SYSTEM_TYPE
    {
        NONE,
        HEATING_INLET,
        HEATING_OUTLET,
        COOLING_INLET,
        COOLING_OUTLET
    }

    public enum UpdateActions
    {
        CREATE,
        REPLACE,
        REFRESH,
        SWITCH
    }

    public static class ConnectionDescription
    {
        private static readonly Dictionary<string, string> descriptions = new Dictionary<string, string>
        {
            { "SUPPLY", "Supply air" },
            { "EXTRACT", "Extract air" },
            { "OUTDOOR", "Outdoor air" },
            { "EXHAUST", "Exhaust air" }
        };

        /// <summary>
        /// Known IDs give their text, e.g. "SUPPLY" gives "Supply air"; an unknown ID such as
        /// "RETURN" is returned as it is, and null returns null.
        /// </summary>
        public static string GetDescription(string systemTypeID) =>
            systemTypeID != null && descriptions.ContainsKey(systemTypeID) ? descriptions[systemTypeID] : systemTypeID;
    }
}
