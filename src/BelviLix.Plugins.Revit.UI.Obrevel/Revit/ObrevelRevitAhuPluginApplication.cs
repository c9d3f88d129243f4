/*
 * Hosts the air handling unit commands inside Revit: startup and shutdown hooks, ribbon panel and
 * button setup, and the insert, import, validate, update and view commands that check the active
 * document and view before acting. InitCommand must run before any command, because every command
 * reads the uiDoc and app fields it fills. The commands build an AhuProject from a selection or an
 * import file and pass it to a RevitInstallViewModel shown in the install window. Only a confirmed
 * window leads to InstallProducts, which places the selected units and their components and then
 * links units that share an ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Models.AHU;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Element = Autodesk.Revit.DB.Element;
using BelviLix.Plugins.ViewModels;
using BelviLix.Plugins.UI.Views;
using PluginApplication = BelviLix.Plugins.Revit.RevitAhuPluginApplication;


namespace BelviLix.Plugins.Revit
{
    /// <summary>
    /// Revit-specific application layer over AhuPluginApplication; the two protected fields hold
    /// the session of the command now running.
    /// </summary>
    public class RevitAhuPluginApplication : AhuPluginApplication
    {
        /// <summary>
        /// Set by InitCommand from the command data; null until the first command runs.
        /// </summary>
        protected UIDocument uiDoc;
        protected Application app;

        public RevitAhuPluginApplication(string pluginName, string loggingConfigurationFile)
            : base(pluginName, loggingConfigurationFile)
        {
            
        }
        
        /// <summary>
        /// Returns Failed rather than throwing, so a startup error is shown to the user once and
        /// the add-in does not load half-initialised.
        /// </summary>
        virtual public Result OnStartup(UIControlledApplication application)
        {
            try
            {
                Initialize();
            }
            catch (Exception ex)
            {
                ShowException(ex, PluginName);
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Closes the application before clearing temporary files, then always reports success.
        /// </summary>
        virtual public Result OnShutdown(UIControlledApplication application)
        {
            Close();
            CustomerData.ApplicationTempFilesClear();

            return Result.Succeeded;
        }

        /// <summary>
        /// Returns the Add-Ins tab panel named after the customer, creating it the first time and
        /// reusing it after that.
        /// </summary>
        public RibbonPanel GetPluginRibbonPanel(UIControlledApplication application)
        {
            RibbonPanel panel = null;
            try
            {
                // Revit throws ArgumentException when a panel with this name already exists, for
                // example when a second add-in of the same customer calls this; the catch then
                // looks the panel up instead.
                panel = application.CreateRibbonPanel(Tab.AddIns,
                                                          CustomerData.Customer);
            }
            catch (Autodesk.Revit.Exceptions.ArgumentException)
            {
                // If no existing panel matches the name, panel stays null and the caller receives
                // null.
                foreach (RibbonPanel pnl in application.GetRibbonPanels(Tab.AddIns))
                {
                    if (pnl.Name.Equals(CustomerData.Customer))
                    {
                        panel = pnl;
                    }
                }
            }
            return panel;
        }

        /// <summary>
        /// Adds a push button straight to a ribbon panel; images, tooltip and description default
        /// to null when not given.
        /// </summary>
        public void AddPluginButton(Assembly assembly,
                                    RibbonPanel panel,
                                    string commandName,
                                    string className,
                                    ImageSource image = null,
                                    ImageSource largeImage = null,
                                    string toolTip = null,
                                    string longDescription = null,
                                    ImageSource toolTipImage = null)
        {
            // The internal button name is the caption with every space removed, so "Insert AHU"
            // becomes "InsertAHU", while the caption itself keeps the spaces.
            var button = panel.AddItem(new PushButtonData(commandName.Replace(" ", string.Empty),
                                                      commandName,
                                                      assembly.Location,
                                                      className)) as PushButton;
            button.Image = image;
            button.LargeImage = largeImage;
            button.ToolTip = toolTip;
            button.LongDescription = longDescription;
            button.ToolTipImage = toolTipImage;
        }

        /// <summary>
        /// Adds a push button to a split button; unlike the panel overload, largeImage comes before
        /// image in the parameter order, and the button can start disabled.
        /// </summary>
        public void AddPluginButton(Assembly assembly,
                                            SplitButton splitButton,
                                            string commandName,
                                            string className,
                                            ImageSource largeImage = null,
                                            ImageSource image = null,
                                            string toolTip = null,
                                            string longDescription = null,
                                            ImageSource toolTipImage = null,
                                            bool isButtonEnabled = true)
        {
            // Trim only strips leading and trailing whitespace, so here "Insert AHU" keeps its
            // inner space in the internal name.
            var button = new PushButtonData(commandName.Trim(),
                                                   commandName,
                                                   assembly.Location,
                                                   className)
            {
                ToolTip = toolTip,
                LongDescription = longDescription,
                Image = image,
                LargeImage = largeImage,
                ToolTipImage = toolTipImage
            };

            splitButton.AddPushButton(button);
            // The button just added is the last item of the split button, so this sets the enabled
            // state of that new button only.
            splitButton.GetItems().Last().Enabled = isButtonEnabled;
        }

        /// <summary>
        /// Initialize command data
        /// </summary>
        public int InitCommand(ExternalCommandData commandData)
        {
            // Stores the active UI document and the application for the command that follows;
            // every Command method depends on these being current.
            uiDoc = commandData.Application.ActiveUIDocument;
            app = commandData.Application.Application;
            return 0;
        }

        /// <summary>
        /// Asks user to select the ductworks for a new air handling unit and returns a project containing that unit.
        /// </summary>
        /// <param name="validateSystems"></param>
        /// <returns></returns>
        public override AhuProject CommandInsertAhu(ref bool validateSystems, Models.CustomerData customerData)
        {
            // The three guards below are the same in the import command: family documents, the
            // project browser, and section or elevation views all stop the command with a message
            // and a null result.
            if (uiDoc.Document.IsFamilyDocument)
            {
                MessageBox.Show("Command is not allowed in family document.", customerData.GetApplicationNameVersion());
                return null;
            }

            if (uiDoc.ActiveView.ViewType == ViewType.ProjectBrowser)
            {
                MessageBox.Show("Please select the floor plan view.", customerData.GetApplicationNameVersion());
                return null;
            }

            if (uiDoc.ActiveView.ViewType == ViewType.Section || uiDoc.ActiveView.ViewType == ViewType.Elevation)
            {
                MessageBox.Show("This type of component cannot be placed in elevation or section view.", customerData.GetApplicationNameVersion());
                return null;
            }

            // A fresh session GUID marks the start of each insert command.
            customerData.SessionGuid = Guid.NewGuid();

            // Tells the caller through the ref parameter that inserted units are not validated
            // against systems.
            validateSystems = false;

            // The project starts with a single empty PluginAhu, which the selection call below
            // fills with air flow and pressure drop data.
            AhuProject project = new AhuProject();

            PluginAhu pluginAhu = new PluginAhu();
            pluginAhu.CustomerData = customerData;
            project.Ahus.Add(pluginAhu);

            try
            {
                // The user picks ductworks; pressing Esc continues without data, so the project is
                // returned even when nothing was picked.
                BL.BelviLixMgr.GetAirFlowsAndPressureDrops(uiDoc, "Select all ductworks for air handling unit and hit Finish button or continue without data by pressing Esc button", project.Ahus[0], false);
            }
            catch (ApplicationException ex)
            {
                // Application exceptions reach the caller; other exceptions also propagate because
                // they are not caught.
                throw ex;
            }
            return project;
        }


        /// <summary>
        /// Imports air handling units and shows install dialog where user can select whether to include the components into project or not.
        /// </summary>
        /// <returns></returns>
        public override AhuProject CommandImportAhu(Models.CustomerData customerData, List<Type> knownTypes)
        {
            if (uiDoc.Document.IsFamilyDocument)
            {
                MessageBox.Show("Command is not allowed in family document.", customerData.GetApplicationNameVersion());
                return null;
            }

            if (uiDoc.ActiveView.ViewType == ViewType.ProjectBrowser)
            {
                MessageBox.Show("Please select the floor plan view.", customerData.GetApplicationNameVersion());
                return null;
            }

            if (uiDoc.ActiveView.ViewType == ViewType.Section || uiDoc.ActiveView.ViewType == ViewType.Elevation)
            {
                MessageBox.Show("This type of component cannot be placed in elevation or section view.", customerData.GetApplicationNameVersion());
                return null;
            }

            var validateSystems = true;
            // The base class reads the file; a null result means nothing was imported and is
            // returned as is.
            var importedAhus = base.CommandImportAhu(customerData, knownTypes);

            if (importedAhus != null)
            {
                importedAhus.Ahus.ForEach(unit =>
                {
                    // Every imported unit gets the same SystemID text, so none of them keeps the
                    // system it had in the file.
                    unit.SystemID = "NOT IN USE";
                });

                // A freshly initialised BelviLixAhu supplies the part type of the running customer
                // for the comparison below.
                var magiAhu = new BelviLixAhu();
                magiAhu.CustomerData = customerData;
                magiAhu.InitializeProperties();
                // Only the first imported unit is checked, and the part types are compared
                // case-insensitively; a mismatch cancels the import and returns null.
                if ((importedAhus.Ahus[0] as BelviLixAhu).MagiPartType.ToLower() != magiAhu.MagiPartType.ToLower())
                {
                    MessageBox.Show("This file is not compatible for " + customerData.ApplicationName + ". Import command will be cancelled.", customerData.GetApplicationNameVersion());
                    importedAhus = null;
                }

                if (importedAhus != null)
                {
                    // Opens the install window in Import mode with system validation on.
                    ShowInstallDialog(validateSystems, customerData, importedAhus, InstallViewMode.Import);
                }
            }

            return importedAhus;
        }

        /// <summary>
        /// Get BelviLix air handling unit to validate
        /// </summary>
        /// <param name="customerData">Customer data</param>
        /// <param name="separateInletAndOutlet">Whether inlet and outlet are selected separately</param>
        /// <returns></returns>
        virtual public List<BaseBelviLixAhu> CommandValidateAhu(Models.CustomerData customerData, bool separateInletAndOutlet = false)
        {
            // The user selects units or components; separateInletAndOutlet is passed on to the
            // selection call.
            List<BaseBelviLixAhu> belvilixAhusAndComponent = BL.BelviLixMgr.SelectBelviLixAhuOrComponent(app, uiDoc, "Select " + customerData.Customer + " air handling unit", true, customerData, false, separateInletAndOutlet);

            // A null or empty selection cancels the command with a message.
            if (belvilixAhusAndComponent == null || belvilixAhusAndComponent.Count == 0)
            {
                MessageBox.Show("There is not found any " + customerData.Customer + " part. Validate command will be cancelled.", customerData.GetApplicationNameVersion());
                return null;

            }

            // One unit that is not connected to ducts is enough to cancel, and the same holds for
            // one uncalculated unit in the next check.
            if (belvilixAhusAndComponent.Find(ahu => !(ahu as BelviLixAhu).IsConnectedToDucts()) != null)
            {
                MessageBox.Show("The selected air handling unit is not connected to ducts. Please connect the air handling unit to ducts. Validate command will be cancelled.", customerData.GetApplicationNameVersion());
                return null;
            }

            if (belvilixAhusAndComponent.Find(ahu => !(ahu as BelviLixAhu).IsCalculated()) != null)
            {
                MessageBox.Show("The selected air handling unit is not calculated. Please balance ductwork before running this feature. Validate command will be cancelled.", customerData.GetApplicationNameVersion());
                return null;
            }

            List<string> warningTexts = new List<string>();
            // Warnings from all selected units are gathered into one list before any is shown.
            belvilixAhusAndComponent.ForEach(a => warningTexts.AddRange(a.Validate(customerData, true)));

            if (warningTexts.Count > 0)
            {
                // Warnings are joined with a blank line between each pair so they read as separate
                // paragraphs in the window.
                var validateAhuView = new WarningView { DataContext = String.Join("\n\n", warningTexts.ToArray()) };
                var result = validateAhuView.ShowDialog();
                // The selection is returned only when warnings exist and the user confirms the
                // warning window; a closed or cancelled window gives null.
                if (result.HasValue && result.Value == true)
                {
                    return belvilixAhusAndComponent;
                }
            }
            else
            {
                // With no warnings the user only sees a confirmation, and the method returns null.
                MessageBox.Show("Selected air handling unit matches to the requirements of the ductworks.", customerData.GetApplicationNameVersion());
            }

            return null;
        }

        /// <summary>
        /// Runs the Update-mode install window and, on confirmation, changes the original units in
        /// the model according to each paired unit's UpdateAction.
        /// </summary>
        public override bool OpenUpdateDialog(List<PluginAhu> originalAhus, 
                                              AhuProject projectOut,
                                              Models.CustomerData customerData)
        {
            // Systems are looked up for the element of the first original unit only; originalAhus
            // must hold at least one BelviLixAhu.
            var originalInstance = (originalAhus.FirstOrDefault() as BelviLixAhu).Instance;
            var updateProjectChanged = false;

            var installViewModel = new RevitInstallViewModel(customerData, 
                                                             BL.BelviLixMgr.GetBelviLixSystems(uiDoc, originalInstance), 
                                                             projectOut, 
                                                             InstallViewMode.Update, 
                                                             true);
            var dialogResult = ShowInstallDialog(installViewModel, InstallViewMode.Update);
            if (dialogResult.HasValue && dialogResult.Value == true)
            {
                // Each original unit is matched by system type to its counterpart in projectOut.
                foreach (BelviLixAhu originalAhu in originalAhus)
                {
                    var selectedBelviLixAhu = FindPairBySystemType(originalAhu, projectOut.Ahus);

                    // REPLACE copies the new unit onto the original before its children are
                    // removed.
                    if (selectedBelviLixAhu.UpdateAction == UpdateActions.REPLACE)
                    {
                        originalAhu.Replace(selectedBelviLixAhu);
                    }

                    // Children are removed for every original, whatever its action.
                    originalAhu.RemoveChildren(uiDoc, app, true);

                    // CREATE removes the original unit completely, so the later install places a
                    // new one instead.
                    if (selectedBelviLixAhu.UpdateAction == UpdateActions.CREATE)
                    {
                        originalAhu.Remove();
                    }
                }

                // Installs in Update mode, which enables the CREATE and REFRESH handling of
                // components.
                InstallProducts(installViewModel.AhusAndComponentsVM, InstallViewMode.Update);
                updateProjectChanged = true;
            }
            // The view model is disposed whether or not the window was confirmed; the result is
            // true only after a confirmed update.
            installViewModel.Dispose();
            return updateProjectChanged;
        }

        /// <summary>
        /// Builds a project from given units, or from a new selection when ahusToUpdate is null,
        /// without opening any window.
        /// </summary>
        public AhuProject CommandUpdateAhu(List<BaseBelviLixAhu> ahusToUpdate, Models.CustomerData customerData, bool separateInletAndOutlet = false)
        {
            customerData.SessionGuid = Guid.NewGuid();

            List<BaseBelviLixAhu> selectedProducts = null;
            if (ahusToUpdate != null)
            {
                // Copies the given list so later changes to the project do not change the caller's
                // list.
                selectedProducts = new List<BaseBelviLixAhu>();
                selectedProducts.AddRange(ahusToUpdate);
            }
            else
            {
                selectedProducts = BL.BelviLixMgr.SelectBelviLixAhuOrComponent(app, 
                                                                             uiDoc,
                                                                            "Select " + customerData.Customer + " air handling unit",
                                                                             true, 
                                                                             customerData, 
                                                                             false,
                                                                             separateInletAndOutlet);
            }

            // Only a null selection cancels; an empty list gives a project with no units.
            if (selectedProducts == null)
            {
                MessageBox.Show("There is not found any " + customerData.Customer + " part. Update command will be cancelled.",
                                customerData.GetApplicationNameVersion());
                return null;

            }

            AhuProject project = new AhuProject();
            project.Ahus.AddRange(selectedProducts);
            return project;
        }

        /// <summary>
        /// Shows user selected belvilix ahu in install dialog
        /// </summary>
        public override void CommandViewAhu(Models.CustomerData customerData)
        {
            // Here selection runs with the opposite first and sixth flags from the validate and
            // update commands.
            var selectedBelviLixAhu = BL.BelviLixMgr.SelectBelviLixAhuOrComponent(app, uiDoc, "Select " + customerData.Customer + " air handling unit", false, customerData, true, false);
            if (selectedBelviLixAhu == null || selectedBelviLixAhu.Count == 0)
                return;

            // For a unit that is not a component, its connection systems are copied from itself
            // before the view opens.
            if (selectedBelviLixAhu[0].IsComponent == false)
                selectedBelviLixAhu[0].CopyConnectionSystems(selectedBelviLixAhu[0]);
            
            AhuProject project = new AhuProject();
            // Only the first selected item is shown, even when several come back.
            project.Ahus.Add(selectedBelviLixAhu[0]);

            const bool validateSystems = true;
            const InstallViewMode viewMode = InstallViewMode.View;
            ShowInstallDialog(validateSystems, customerData, project, viewMode);

        }

        /// <summary>
        /// Shows install dialog to user
        /// </summary>
        public void ShowInstallDialog(bool validateSystems, Models.CustomerData customerData, AhuProject project, InstallViewMode viewMode)
        {
            // Systems are fetched without a reference element, unlike the update dialog.
            var installViewModel = new RevitInstallViewModel(customerData, BL.BelviLixMgr.GetBelviLixSystems(uiDoc, null), project, viewMode, validateSystems);
            var dialogResult = ShowInstallDialog(installViewModel, viewMode);
            if (dialogResult.HasValue && dialogResult.Value == true)
            {
                // Confirmation installs with the default Import mode.
                InstallProducts(installViewModel.AhusAndComponentsVM);
            }
            installViewModel.Dispose();
        }

        /// <summary>
        /// Maps selected ahu instance to new ahu
        /// </summary>
        /// <param name="selectedAhu">Selected ahu from current model</param>
        /// <param name="newAhu">New ahu with component to map</param>
        protected override bool MapComponentsToAhu(PluginAhu selectedAhu, PluginAhu newAhu)
        {
            // Carries the model element of the selected unit over to the new unit so they stay
            // tied to the same instance.
            var newMagiAhu = newAhu as BelviLixAhu;

            newMagiAhu.Instance = (selectedAhu as BelviLixAhu).Instance;

            // If any existing child is due to be created, or the new unit has more children (for
            // example 3 existing and 4 new), the new unit is only marked Selected and true is
            // returned so it goes through the install window.
            if (selectedAhu.Childs.FindAll(component => component.UpdateAction == UpdateActions.CREATE).Count > 0 || newAhu.Childs.Count > selectedAhu.Childs.Count)
            {
                newAhu.Selected = true;
                return true;
            }

            // Otherwise the new unit is installed at once with the current command data, and false
            // is returned.
            newMagiAhu.AddRevitCommandData(uiDoc, app);
            newMagiAhu.Install();
            return false;
        }

        /// <summary>
        /// Shows window to install
        /// </summary>
        /// <param name="installViewModel">View model for install dialog</param>
        private bool? ShowInstallDialog(RevitInstallViewModel installViewModel, InstallViewMode viewMode)
        {
            // Blocks until the window closes; the result is true only when the user confirms it.
            var window = new BelviLix.Plugins.UI.RevitInstallView(installViewModel);
            return window.ShowDialog();
        }

        private void InstallProducts(List<InstallPluginAhuViewModel> installPluginAhuViewModel, InstallViewMode mode = InstallViewMode.Import)
        {
            // Collects installed units whose ID occurs more than once, so they can be linked to
            // each other after all installs.
            List<BelviLixAhu> ahusToAutoSet = new List<BelviLixAhu>();
            foreach (InstallPluginAhuViewModel pluginAhu in installPluginAhuViewModel)
            {
                if (pluginAhu.Ahu is BelviLixAhu)
                {
                    var magiAhu = pluginAhu.Ahu as BelviLixAhu;
                    // Units not ticked in the window are skipped.
                    if (pluginAhu.Ahu.Selected)
                    {
                        magiAhu.AddRevitCommandData(uiDoc, app);
                        // A failed unit install stops the whole loop, so later units are not
                        // installed and linking is done only among units collected so far.
                        if (!InstallProduct(magiAhu))
                            break;

                        // Two or more entries with the same ID mark a unit that belongs to a pair.
                        if (installPluginAhuViewModel.Where(ahu => ahu.Ahu is BelviLixAhu && ahu.Ahu.ID == magiAhu.ID).Count() > 1)
                            ahusToAutoSet.Add(magiAhu);

                        foreach (BelviLixAhuComponent component in magiAhu.Childs)
                        {
                            component.AddRevitCommandData(uiDoc, app);

                            // In Update mode a new, selected component is installed; a failure
                            // stops the remaining components of this unit only.
                            if (mode == InstallViewMode.Update && component.UpdateAction == UpdateActions.CREATE && component.Selected)
                            {
                                if (!InstallProduct(component))
                                    break;
                                continue;
                            }
                            else if (mode == InstallViewMode.Update && component.UpdateAction == UpdateActions.REFRESH)
                            {
                                // Every child with this component's ID receives the element id of
                                // this component's instance, then its parameters are written back
                                // and statistics updated.
                                magiAhu.Childs.Cast<BelviLixAhuComponent>().ToList().Where(c => c.ID == component.ID).ToList().ForEach(d => d.ComponentId = component.Instance.Id);
                                component.SetDuctComponentParameters(component.Instance, component);
                                UpdateStatistics(component);
                            }
                            else if(mode == InstallViewMode.Import)
                            {
                                // In Import mode components are not installed here, only counted
                                // in the statistics.
                                UpdateStatistics(component);
                            }
                        }

                        // Runs after the component loop, including when a component failure
                        // stopped it.
                        magiAhu.SetComponentIds();
                    }
                }
            }

            foreach (var magiAhu in ahusToAutoSet)
            {
                // The partner is the unit with the same ID but a different model instance; with a
                // single entry per ID no partner is found.
                var pairAhu = ahusToAutoSet.FirstOrDefault(ahu => ahu.ID == magiAhu.ID && ahu.Instance != magiAhu.Instance);
                if (pairAhu != null)
                {
                    // Each unit of a pair is visited, so the relation is set from both sides.
                    magiAhu.SetRelatedAhuId(magiAhu.Instance, pairAhu.Instance);
                }
            }
        }
    }
}
