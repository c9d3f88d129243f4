/*
 * Starts an external dimensioning program and builds its command-line argument from an AHU
 * project. OpenDimensioningSoftware finds the executable through a registry-stored install folder
 * and passes it to the base class. GetArgumentsForDimensioningProgram joins '|'-separated
 * key=value pairs: host type, calling assembly version, operation type, airflow and pressure
 * values, file names and the first unit's ID.
 */
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.ConnectionModule;
using BelviLix.Plugins.ViewModels;
using BelviLix.Plugins.Obrevel.ConnectionModule;
using BelviLix.Plugins.UI.Models;
using System;
using System.Collections.Generic;

namespace BelviLix.Plugins.Obrevel.ConnectionModule
{
    public class ObrevelCADConnectorModule : Win32ConnectorModule
    {
        /// <summary>
        /// Set once in the constructor; it picks the "revitplugin" or "acadplugin" prefix of the
        /// argument.
        /// </summary>
        bool revit = false;
        public ObrevelCADConnectorModule(string dimensioningProgramName, List<Type> knownTypes, bool revitApplication)
        : base("ObrevelCAD", knownTypes)
        {
            revit = revitApplication;
        }

        public virtual AhuProject OpenDimensioningSoftware(AhuProject projectIn, CustomerData customerData, ConnectionMode mode, out bool? retVal)
        {
            string programFolder = string.Empty;
            Registry.ReadString(customerData.RegistryFolder + "\\Any Version", "LastInstalledVersionFolder", ref programFolder);
            // The folder is concatenated as is, so the stored value must already end with a path
            // separator.
            programFolder += "DnWin.exe";

            return base.OpenDimensioningSoftware(projectIn, customerData, mode, out retVal, programFolder);
        }

        protected override string GetArgumentsForDimensioningProgram(AhuProject projectIn, ConnectionMode mode, string xmlFileName)
        {
            string projectFile = string.Empty;
            string productCode = string.Empty;
            string supplyAirflow = string.Empty;
            string supplyPressure = string.Empty;
            string extractAirflow = string.Empty;
            string extractPressure = string.Empty;

            char separ = '|';
            // With no units, a fresh PluginAhu supplies the ParentID, Name and ID used below.
            var projectUnit = projectIn.Ahus.Count > 0 ? projectIn.Ahus[0] : new PluginAhu();
            if (projectIn.Ahus.Count > 0)
            {
                projectUnit = projectIn.Ahus[0];
                // Each later unit with a nonzero value overwrites the earlier one, so the last
                // wins. For example, supply airflows 0, 200, 150 give "150".
                foreach (var ahu in projectIn.Ahus)
                {
                    FillIfHaveNoZeroValue(ref supplyAirflow, ahu, "AirFlowSupply_ls");
                    FillIfHaveNoZeroValue(ref supplyPressure, ahu, "PressureDropSupply_Pa");
                    FillIfHaveNoZeroValue(ref extractAirflow, ahu, "AirFlowExtract_ls");
                    FillIfHaveNoZeroValue(ref extractPressure, ahu, "PressureDropExtract_Pa");
                }
            }

            string argument = revit ? "revitplugin" : "acadplugin";
            argument += separ.ToString() + "version=" + System.Reflection.Assembly.GetCallingAssembly().GetName().Version.ToString();
            argument += separ.ToString() + "operation_type=";
            // Every mode other than NEW_PROJECT is sent as "open".
            argument += mode == ConnectionMode.NEW_PROJECT ? "new" : "open";

            // Only OPEN_AHUS adds product_code and fills project_file; in other modes
            // project_file= is sent empty.
            if (mode == ConnectionMode.OPEN_AHUS)
            {
                projectFile = projectUnit.ParentID;
                argument += separ.ToString() + "product_code=" + projectUnit.Name;
            }
            argument += separ.ToString() + "supply_airflow=" + supplyAirflow;
            argument += separ.ToString() + "supply_pressure_drop=" + supplyPressure;
            argument += separ.ToString() + "extract_airflow=" + extractAirflow;
            argument += separ.ToString() + "extract_pressure_drop=" + extractPressure;
            argument += separ.ToString() + "xml_file=" + xmlFileName;
            argument += separ.ToString() + "project_file=" + projectFile;
            argument += separ.ToString() + "ahu_id=" + projectUnit.ID;

            return argument;
        }

        private void FillIfHaveNoZeroValue(ref string value, PluginAhu ahu, string propertyKey)
        {
            // Magnitudes up to 0.001 count as zero. The stored string form is copied rather than
            // the formatted double.
            if (Math.Abs(ahu.Properties.GetPropertyValue<double>(propertyKey)) > 0.001)
            {
                value = ahu.Properties.GetPropertyValue<string>(propertyKey);
            }
        }

    }
}
