/*
 * Install window view model for Revit that adds the 3D preview to the shared InstallViewModel. It
 * builds the geometry model of every unit at construction and keeps the preview in step with the
 * current unit through the CurrentAhuOrComponent property it hides.
 */
using System;
using BelviLix.Plugins.Models.AHU;
using System.Collections.Generic;

namespace BelviLix.Plugins.ViewModels
{
    public class RevitInstallViewModel : InstallViewModel
    {
        public RevitInstallViewModel(Models.CustomerData customerData,
                                            List<BelviLixProjectSystem> belviLixProjectSystem,
                                            AhuProject project,
                                            InstallViewMode mode,
                                            bool validateSystems = true) :
                    base(PluginPlatform.Revit,
                        customerData,
                        belviLixProjectSystem,
                        project,
                        mode,
                        validateSystems,
                        true)
        {
            // The geometry model of every unit must exist before the preview decodes it.
            project.Ahus.ForEach(ahu => ahu.CreateGmModel());

            PreviewViewModel = new PreviewViewModel();
            // Passes the item the base constructor chose through the new setter so the preview
            // receives it too.
            CurrentAhuOrComponent = base.CurrentAhuOrComponent;
        }

        /// <summary>
        /// Hides the base property; only code using this type updates the preview, while
        /// assignments through the base type skip it.
        /// </summary>
        public new PluginAhu CurrentAhuOrComponent
        {
            get { return base.CurrentAhuOrComponent; }
            set
            {
                base.CurrentAhuOrComponent = value;
                PreviewViewModel.Ahu = value;
            }
        }

        public PreviewViewModel PreviewViewModel { get; set; }

        /// <summary>
        /// Disposes the preview if one exists and returns false when that throws.
        /// </summary>
        public bool Dispose()
        {
            try
            {
                if (PreviewViewModel != null) PreviewViewModel.Dispose();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
