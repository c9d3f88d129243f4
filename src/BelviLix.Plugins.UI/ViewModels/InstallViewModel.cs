/*
 * Builds the install dialog's state from a project. Every unit and each of its child components
 * are flattened into one list of row view models, with every part's selection flag set to the same
 * starting value. The rows read and write the selection directly on the parts, so choices made in
 * the dialog change the project's own objects. Before installing, ValidateConnectionSystems checks
 * that the selected parts' duct connections have a system chosen.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using Welvidor.WPFAPI.ViewModels;

namespace BelviLix.Plugins.ViewModels
{
    public enum InstallViewMode
    {
        Import,
        Update,
        View
    }

    public enum PluginPlatform
    {
        AutoCAD,
        Revit
    }

    public enum ProjectSelection
    {
        Cancel,
        Create,
        Open
    }

    /// <summary>
    /// Install dialog: the project's units and their components, their system selections and the current part's data.
    /// </summary>
    public class InstallViewModel : VMBase
    {
        private readonly bool validateSystems;
        private PluginAhu currentAhuOrComponent;

        public InstallViewModel(PluginPlatform platform,
                                CustomerData customerData,
                                List<BelviLixProjectSystem> belviLixProjectSystems,
                                AhuProject project,
                                InstallViewMode mode,
                                bool validateSystems,
                                bool partsSelected)
        {
            Platform = platform;
            CustomerData = customerData;
            BelviLixSystems = belviLixProjectSystems;
            Mode = mode;
            this.validateSystems = validateSystems;

            AhusAndComponentsVM = new List<InstallPluginAhuViewModel>();
            // Each unit is followed by its children; units A (children a1, a2) and B give the
            // order A, a1, a2, B.
            foreach (PluginAhu part in project.Ahus.SelectMany(ahu => new[] { ahu }.Concat(ahu.Childs)))
            {
                // This overwrites any selection the parts had before the dialog opened.
                part.Selected = partsSelected;
                AhusAndComponentsVM.Add(new InstallPluginAhuViewModel(part));
            }

            // Starts on the first unit, or on null for a project without units.
            currentAhuOrComponent = project.Ahus.FirstOrDefault();
        }

        public PluginPlatform Platform { get; private set; }
        public CustomerData CustomerData { get; private set; }
        public Image Logo => CustomerData.Logo;
        public List<BelviLixProjectSystem> BelviLixSystems { get; private set; }
        public InstallViewMode Mode { get; private set; }
        public bool IsInstallEnabled => Mode != InstallViewMode.View;
        public List<InstallPluginAhuViewModel> AhusAndComponentsVM { get; private set; }

        public PluginAhu CurrentAhuOrComponent
        {
            get { return currentAhuOrComponent; }
            set
            {
                currentAhuOrComponent = value;
                OnPropertyChanged(nameof(CurrentAhuOrComponent));
            }
        }

        /// <summary>
        /// Every selected part's duct connections have a system, when systems are validated.
        /// </summary>
        public bool ValidateConnectionSystems()
        {
            // With validation off the result is true at once. Otherwise only duct connections
            // count, and each fails if its SystemID is null, empty or "-1". When there are no
            // selected parts or no duct connections, All returns true.
            return !validateSystems ||
                   AhusAndComponentsVM.Where(part => part.Selected)
                                      .SelectMany(part => part.Ahu.Connections)
                                      .Where(connection => connection.ConnectionType == CONNECTION_TYPE.DUCT)
                                      .All(connection => !string.IsNullOrEmpty(connection.SystemID) && connection.SystemID != "-1");
        }
    }

    /// <summary>
    /// One unit or component in the install dialog.
    /// </summary>
    public class InstallPluginAhuViewModel : VMBase
    {
        public InstallPluginAhuViewModel(PluginAhu ahu)
        {
            Ahu = ahu;
        }

        public PluginAhu Ahu { get; private set; }

        public bool Selected
        {
            get { return Ahu.Selected; }
            set { Ahu.Selected = value; }
        }

        public string DataSheetLink => DocumentLink("pdf");

        public string ProductPageLink => DocumentLink("url");

        /// <summary>
        /// Takes the first document whose type matches ignoring case, so "PDF" matches "pdf", and
        /// returns its content; returns null when nothing matches.
        /// </summary>
        private string DocumentLink(string type) =>
            Ahu.Documents.Where(document => document.Type.ToLower() == type).Select(document => document.Content).FirstOrDefault();
    }
}
