/*
 * Represents a unit or a component exchanged with the dimensioning programs: dimensions, systems,
 * properties, connections and child components. Platform behaviour sits in virtual methods whose
 * defaults do nothing or report failure, for a platform subclass to override. Systems flow from a
 * source unit to this unit's connections by system type, and from those on to the children's
 * connections. Compare decides between replacing and refreshing a unit. Validate reads the
 * pressure drop limits that CalculateDpMinMaxLimits stores, and finds 0 for both when that has not
 * run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using BelviLix.Plugins.MagiDefines;

namespace BelviLix.Plugins.Models.AHU
{
    public class PluginAhu
    {
        /// <summary>
        /// Tolerances are percentages: 5.0 means plus or minus 5 %.
        /// </summary>
        [XmlIgnore]
        public const double QvTolPrs = 5.0;
        [XmlIgnore]
        public const double DpTolPrs = 5.0;

        public PluginAhu()
        {
            SystemID = string.Empty;
            GmModel = new GmModel();
            Properties = new ModelProperties();
            Documents = new DocumentProperties();
            Connections = new List<AhuConnection>();
            // Childs holds the components; the system and geometry steps below look only at direct
            // children.
            Childs = new List<PluginAhu>();
        }

        public string ID { get; set; }
        public string ParentID { get; set; }
        public string Name { get; set; }
        public string ProductCode { get; set; }
        public string Vendor { get; set; }
        public string DxfFileName { get; set; }
        public bool IsComponent { get; set; }
        public double Width { get; set; }
        public double Length { get; set; }
        public double Height { get; set; }
        public double InstallationHeight_mm { get; set; }
        public double PressureRiseSupply { get; set; }
        public double PressureRiseExtract { get; set; }
        public string SystemID { get; set; }
        public EWA_SystemType SystemTypeID { get; set; }
        public bool Selected { get; set; }
        public UpdateActions UpdateAction { get; set; }
        public CustomerData CustomerData { get; set; }
        public GmModel GmModel { get; set; }
        public ModelProperties Properties { get; set; }
        public DocumentProperties Documents { get; set; }
        public List<AhuConnection> Connections { get; set; }
        public List<PluginAhu> Childs { get; set; }

        /// <summary>
        /// Extra types handed to the XML serializer so these classes can be read from the programs'
        /// XML.
        /// </summary>
        public static List<Type> GetKnownTypes() => new List<Type> { typeof(PluginAhu), typeof(AhuConnection) };

        #region platform operations
        /// <summary>
        /// By default installing fails, so InstallProduct reports failure unless a platform
        /// overrides it.
        /// </summary>
        public virtual bool Install() => false;
        public virtual bool Remove() => false;
        public virtual void SaveAhu() { }
        public virtual string GetPlatform() => string.Empty;
        public virtual string GetPlatformVersion() => string.Empty;
        public virtual void SetRelatedAhuId(PluginAhu relatedAhu) { }
        public virtual void CopyPipeConnectionSystemsForComponents(PluginAhu copyFromAhu) { }
        /// <summary>
        /// By default the duct airflow is the unit's own, so Validate then finds no airflow
        /// difference.
        /// </summary>
        public virtual double GetAirflowFromDuct(AhuConnection connection) => connection.Qv_ls;
        /// <summary>
        /// By default the given value comes back; Validate passes 0.
        /// </summary>
        public virtual double GetPressureDropFromDuct(AhuConnection connection, double pressureDrop) => pressureDrop;

        /// <summary>
        /// Marks the new unit for replacement and returns true, which UpdateAhus takes to mean the
        /// update dialog must open.
        /// </summary>
        public virtual bool Replace(PluginAhu newAhu)
        {
            newAhu.UpdateAction = UpdateActions.REPLACE;
            return true;
        }

        public virtual bool PreReplace(PluginAhu newAhu) => Replace(newAhu);

        /// <summary>
        /// Each connection takes the system of the first source connection with the same system
        /// type; one without a match gets an empty system and makes the result false, and the
        /// children are updated afterwards from these connections.
        /// </summary>
        public virtual bool CopyConnectionSystems(PluginAhu copyFromAhu)
        {
            bool result = true;
            SystemID = copyFromAhu.SystemID;
            foreach (AhuConnection connection in Connections)
            {
                AhuConnection connectionFrom = copyFromAhu.Connections.Find(con => con.SystemTypeID == connection.SystemTypeID);
                connection.SystemID = connectionFrom != null ? connectionFrom.SystemID : string.Empty;
                result &= connectionFrom != null;
            }

            SetComponentSystemSelections();
            return result;
        }
        #endregion

        /// <summary>
        /// Components take the systems of the unit's connections of the same system type.
        /// </summary>
        public void SetComponentSystemSelections()
        {
            // A child connection whose system type has no match among the unit's connections keeps
            // its system.
            foreach (AhuConnection connection in Childs.SelectMany(child => child.Connections))
            {
                AhuConnection ahuConnection = Connections.Find(con => con.SystemTypeID == connection.SystemTypeID);
                if (ahuConnection != null)
                {
                    connection.SystemID = ahuConnection.SystemID;
                }
            }
        }

        /// <summary>
        /// Pipe connections are left out; duct connections come back ordered by system type ID.
        /// </summary>
        public List<AhuConnection> SortDuctConnections() =>
            Connections.Where(con => con.ConnectionType == CONNECTION_TYPE.DUCT).OrderBy(con => con.SystemTypeID).ToList();

        public bool Compare(PluginAhu other) =>
            ProductCode == other.ProductCode && CompareMainDimensions(other) && CompareConnections(other);

        /// <summary>
        /// Dimensions are compared with exact double equality.
        /// </summary>
        public bool CompareMainDimensions(PluginAhu other) =>
            Width == other.Width && Length == other.Length && Height == other.Height;

        /// <summary>
        /// Counts must match, and each connection here needs one of the same system type and
        /// connection type there; a single connection there may serve several here.
        /// </summary>
        public bool CompareConnections(PluginAhu other) =>
            Connections.Count == other.Connections.Count &&
            Connections.All(con => other.Connections.Exists(otherCon => otherCon.SystemTypeID == con.SystemTypeID && otherCon.ConnectionType == con.ConnectionType));

        /// <summary>
        /// Pressure drop limits of each duct connection: its pressure drop -/+ the tolerance.
        /// </summary>
        public void CalculateDpMinMaxLimits()
        {
            foreach (AhuConnection connection in Connections.Where(con => con.ConnectionType == CONNECTION_TYPE.DUCT))
            {
                // E.g. 200 Pa gives limits 190 and 210 Pa.
                connection.Properties.SetPropertyValue("DpMin_pa", connection.Dp_Pa * (1 - DpTolPrs / 100));
                connection.Properties.SetPropertyValue("DpMax_pa", connection.Dp_Pa * (1 + DpTolPrs / 100));
            }
        }

        /// <summary>
        /// Compares the connected ducts' airflows, and when asked their pressure drops, with the unit's.
        /// </summary>
        /// <returns>Warning texts, none when the unit matches its ductwork.</returns>
        public List<string> Validate(CustomerData customerData, bool checkPressureDrops)
        {
            List<string> warnings = new List<string>();
            // Only connected ducts are checked.
            foreach (AhuConnection connection in Connections.Where(con => con.ConnectionType == CONNECTION_TYPE.DUCT && con.ConnectionStatus).ToList())
            {
                string description = string.Format("{0} {1}, {2}", customerData.Customer, Name, ConnectionDescription.GetDescription(connection.SystemTypeID));
                double qv = connection.Qv_ls;
                // The limits read as 0 when CalculateDpMinMaxLimits has not stored them.
                double dpMin = connection.Properties.GetPropertyValue<double>("DpMin_pa");
                double dpMax = connection.Properties.GetPropertyValue<double>("DpMax_pa");

                double airflow = GetAirflowFromDuct(connection);
                // E.g. the unit's 1000 l/s allows 50 l/s either way: a duct with 1040 l/s passes,
                // one with 1060 l/s gives a warning.
                if (Math.Abs(airflow - qv) > qv * QvTolPrs / 100)
                {
                    warnings.Add(string.Format("{0}: airflow of the duct {1:0.#} l/s differs from the unit's {2:0.#} l/s.", description, airflow, qv));
                }

                if (checkPressureDrops)
                {
                    // 0 is passed as the value to return when a platform does not override the
                    // method.
                    double pressureDrop = GetPressureDropFromDuct(connection, 0);
                    if (pressureDrop < dpMin || pressureDrop > dpMax)
                    {
                        warnings.Add(string.Format("{0}: pressure drop of the duct {1:0.#} Pa is outside the unit's {2:0.#} - {3:0.#} Pa.", description, pressureDrop, dpMin, dpMax));
                    }
                }
            }

            return warnings;
        }

        /// <summary>
        /// Geometry model for the preview: one line per part, "x y z width length height" in millimetres,
        /// the unit first and its components one after another along its length.
        /// </summary>
        public void CreateGmModel()
        {
            StringBuilder model = new StringBuilder();
            double y = 0;
            // The unit comes first, then its direct children; y grows by each part's length, so a
            // unit 2000 long followed by a child 500 long gives lines at y 0 and 2000.
            foreach (PluginAhu part in new[] { this }.Concat(Childs))
            {
                model.AppendLine(string.Format(CultureInfo.InvariantCulture, "0 {0} 0 {1} {2} {3}", y, part.Width, part.Length, part.Height));
                y += part.Length;
            }

            // The text is stored as Base64 of its UTF-8 bytes.
            GmModel.Model = Convert.ToBase64String(Encoding.UTF8.GetBytes(model.ToString()));
        }
    }
}
