/*
 * Starts the plug-in in Revit: OnStartup fills two static properties with the shared plug-in
 * application and the ObrevelCAD connector, and only when the application starts successfully does
 * it add five buttons, each bound by full class name to a command class. Revit creates a command
 * object for each click, and its Execute reads the static application, initializes it with the
 * command data and calls the subclass's Run. Insert, Validate and Update send units to ObrevelCAD
 * for dimensioning, Import reads a file and View shows data. OnStartup must run before any command
 * or OnShutdown, because they use the statics it sets.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.ConnectionModule;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Obrevel.ConnectionModule;
using BelviLix.Plugins.Revit.BL;
using BelviLix.Plugins.ViewModels;

namespace BelviLix.Plugins.Revit.UI
{
    /// <summary>
    /// The plug-in's start in Revit: creates the plug-in application and the ObrevelCAD connection, and adds one
    /// ribbon button per command.
    /// </summary>
    public class ObrevelApplication : IExternalApplication
    {
        /// <summary>
        /// The name passed to the plug-in application.
        /// </summary>
        public const string PluginName = "BelviLix Obrevel";

        /// <summary>
        /// Static, because Revit creates command objects separately and they reach the application
        /// only through this property; it is null until OnStartup runs.
        /// </summary>
        public static RevitAhuPluginApplication PluginApplication { get; private set; }
        public static ObrevelCADConnectorModule ConnectorModule { get; private set; }

        public Result OnStartup(UIControlledApplication application)
        {
            PluginApplication = new RevitAhuPluginApplication(PluginName, string.Empty);
            // The connector reads units with BelviLixAhu's known types.
            ConnectorModule = new ObrevelCADConnectorModule("ObrevelCAD", BelviLixAhu.GetKnownTypes(), true);

            Result result = PluginApplication.OnStartup(application);
            // When startup fails, no buttons are added and the failure result goes back to Revit.
            if (result == Result.Succeeded)
            {
                RibbonPanel panel = PluginApplication.GetPluginRibbonPanel(application);
                Assembly assembly = Assembly.GetExecutingAssembly();
                // Each button names this assembly and a command's full class name; the host finds
                // the command class by that name.
                PluginApplication.AddPluginButton(assembly, panel, "Insert AHU", typeof(InsertAhuCommand).FullName, toolTip: "Dimension a new air handling unit for the selected ductworks in ObrevelCAD and place it");
                PluginApplication.AddPluginButton(assembly, panel, "Import AHU", typeof(ImportAhuCommand).FullName, toolTip: "Import air handling units from an ObrevelCAD XML file");
                PluginApplication.AddPluginButton(assembly, panel, "Validate AHU", typeof(ValidateAhuCommand).FullName, toolTip: "Compare an air handling unit with its ductworks");
                PluginApplication.AddPluginButton(assembly, panel, "Update AHU", typeof(UpdateAhuCommand).FullName, toolTip: "Dimension an air handling unit again in ObrevelCAD and update it");
                PluginApplication.AddPluginButton(assembly, panel, "View AHU", typeof(ViewAhuCommand).FullName, toolTip: "Show the data of an air handling unit");
            }

            return result;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            // Relies on PluginApplication having been set by OnStartup.
            return PluginApplication.OnShutdown(application);
        }
    }

    /// <summary>
    /// A ribbon command: initializes the command data and runs the command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public abstract class AhuCommand : IExternalCommand
    {
        /// <summary>
        /// With manual transaction mode, a command opens its own transactions.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            RevitAhuPluginApplication application = ObrevelApplication.PluginApplication;
            // InitCommand runs outside the try, so its exceptions go to Revit and are not turned
            // into a Failed result with a message.
            application.InitCommand(commandData);
            try
            {
                // True becomes Succeeded and false becomes Cancelled, e.g. when the user cancels
                // or picks nothing.
                return Run(application, application.CustomerData) ? Result.Succeeded : Result.Cancelled;
            }
            catch (Exception ex)
            {
                // For a Failed result, Revit shows this message to the user.
                message = ex.Message;
                return Result.Failed;
            }
        }

        protected abstract bool Run(RevitAhuPluginApplication application, CustomerData customerData);

        /// <summary>
        /// Dimensions the units again in ObrevelCAD and updates them; the user picks them when none are given.
        /// </summary>
        protected static bool UpdateAhus(RevitAhuPluginApplication application, List<BaseBelviLixAhu> ahusToUpdate, CustomerData customerData)
        {
            // A null list lets the user pick the units; a null project ends the command as
            // cancelled.
            AhuProject project = application.CommandUpdateAhu(ahusToUpdate, customerData);
            if (project == null)
            {
                return false;
            }

            bool? dimensioned;
            // OPEN_AHUS opens the existing units in the program; the dimensioned flag is not read.
            AhuProject projectOut = ObrevelApplication.ConnectorModule.OpenDimensioningSoftware(project, customerData, ConnectionMode.OPEN_AHUS, out dimensioned);
            // Fails when the program returned no project; otherwise UpdateAhus replaces or
            // refreshes each unit and may open the update dialog.
            return projectOut != null && application.UpdateAhus(project, projectOut, customerData);
        }
    }

    public class InsertAhuCommand : AhuCommand
    {
        protected override bool Run(RevitAhuPluginApplication application, CustomerData customerData)
        {
            // CommandInsertAhu may change this flag, and the changed value goes on to the install
            // dialog.
            bool validateSystems = true;
            AhuProject project = application.CommandInsertAhu(ref validateSystems, customerData);
            if (project == null)
            {
                return false;
            }

            bool? dimensioned;
            // NEW_PROJECT starts a new project in ObrevelCAD for the units.
            AhuProject projectOut = ObrevelApplication.ConnectorModule.OpenDimensioningSoftware(project, customerData, ConnectionMode.NEW_PROJECT, out dimensioned);
            if (projectOut == null)
            {
                return false;
            }

            // The command counts as succeeded once the dialog is shown, whatever the user does in
            // it.
            application.ShowInstallDialog(validateSystems, customerData, projectOut, InstallViewMode.Import);
            return true;
        }
    }

    public class ImportAhuCommand : AhuCommand
    {
        protected override bool Run(RevitAhuPluginApplication application, CustomerData customerData)
        {
            // A null project, from a cancelled file dialog or a missing file, makes the command
            // cancelled.
            return application.CommandImportAhu(customerData, BelviLixAhu.GetKnownTypes()) != null;
        }
    }

    public class ValidateAhuCommand : AhuCommand
    {
        protected override bool Run(RevitAhuPluginApplication application, CustomerData customerData)
        {
            List<BaseBelviLixAhu> ahus = application.CommandValidateAhu(customerData);
            if (ahus == null)
            {
                return false;
            }

            // The units take the airflows and pressure drops of their connected ducts before they
            // are sent for dimensioning again.
            ahus.ForEach(BelviLixMgr.SetAirFlowsAndPressureDropsFromConnections);
            return UpdateAhus(application, ahus, customerData);
        }
    }

    public class UpdateAhuCommand : AhuCommand
    {
        protected override bool Run(RevitAhuPluginApplication application, CustomerData customerData)
        {
            // No units are given, so the user picks them.
            return UpdateAhus(application, null, customerData);
        }
    }

    public class ViewAhuCommand : AhuCommand
    {
        protected override bool Run(RevitAhuPluginApplication application, CustomerData customerData)
        {
            // Always succeeds once the data has been shown.
            application.CommandViewAhu(customerData);
            return true;
        }
    }
}
