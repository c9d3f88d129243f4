using System;
using System.Collections.Generic;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.UI;
using Microsoft.Win32;

namespace BelviLix.Plugins
{
    /// <summary>
    /// Air handling unit commands shared by the platforms; the platform plug-in does the platform's part.
    /// </summary>
    public abstract class AhuPluginApplication : BasePluginApplication
    {
        public AhuPluginApplication(string pluginName, string loggingConfigurationFile) : base(pluginName, loggingConfigurationFile) { }

        public abstract AhuProject CommandInsertAhu(ref bool validateSystems, CustomerData customerData);

        public abstract void CommandViewAhu(CustomerData customerData);

        public abstract bool OpenUpdateDialog(List<PluginAhu> originalAhus, AhuProject projectOut, CustomerData customerData);

        /// <summary>
        /// Maps the selected unit's instance to the new unit.
        /// </summary>
        /// <returns>True when the user must choose in the update dialog, false when the unit was updated.</returns>
        protected abstract bool MapComponentsToAhu(PluginAhu selectedAhu, PluginAhu newAhu);

        /// <summary>
        /// Lets the user pick a dimensioning program's XML file and reads its project, with the units' pressure drop limits.
        /// </summary>
        public virtual AhuProject CommandImportAhu(CustomerData customerData, List<Type> knownTypes)
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "XML files (*.xml)|*.xml", Title = customerData.GetApplicationNameVersion() };
            // Cancelling or closing the dialog (false or null) imports nothing and returns null.
            if (dialog.ShowDialog() != true)
            {
                return null;
            }

            AhuProject project = AhuProject.ConvertXmlToProject(dialog.FileName, null, knownTypes, customerData);
            // A file that converts to no project is returned as null; limits are computed only for
            // a project that was read.
            project?.Ahus.ForEach(ahu => ahu.CalculateDpMinMaxLimits());
            return project;
        }

        /// <summary>
        /// Updates the original units with the dimensioned ones: a changed product replaces its unit, an unchanged one is refreshed.
        /// </summary>
        /// <returns>True when the units were updated.</returns>
        public bool UpdateAhus(AhuProject projectIn, AhuProject projectOut, CustomerData customerData)
        {
            if (projectIn == null || projectOut == null)
            {
                return false;
            }

            // A unit that needs the user's choice sets this flag. The |= keeps it set while still
            // running the mapping or PreReplace for every later unit.
            bool openUpdateDialog = false;
            foreach (PluginAhu originalAhu in projectIn.Ahus)
            {
                PluginAhu newAhu = FindPairBySystemType(originalAhu, projectOut.Ahus);
                if (newAhu == null)
                {
                    // An original unit with no counterpart in the output project is left
                    // unchanged.
                    continue;
                }

                // When Compare holds, the new unit is refreshed onto the original's instance;
                // otherwise PreReplace prepares the replacement.
                if (originalAhu.Compare(newAhu))
                {
                    newAhu.UpdateAction = UpdateActions.REFRESH;
                    openUpdateDialog |= MapComponentsToAhu(originalAhu, newAhu);
                }
                else
                {
                    openUpdateDialog |= originalAhu.PreReplace(newAhu);
                }
            }

            // The dialog opens only if some unit needed a choice, and its result is then returned;
            // otherwise this returns true without it.
            return !openUpdateDialog || OpenUpdateDialog(projectIn.Ahus, projectOut, customerData);
        }

        /// <summary>
        /// The new unit of the original one: the same unit of the same system type.
        /// </summary>
        public PluginAhu FindPairBySystemType(PluginAhu originalAhu, List<PluginAhu> ahus)
        {
            // An exact ID and system type match is preferred. Failing that, the first unit of the
            // same system type is taken, so several originals may pair with one new unit. Returns
            // null when none match.
            return ahus.Find(ahu => ahu.ID == originalAhu.ID && ahu.SystemTypeID == originalAhu.SystemTypeID)
                   ?? ahus.Find(ahu => ahu.SystemTypeID == originalAhu.SystemTypeID);
        }

        public bool InstallProduct(PluginAhu ahu)
        {
            // Statistics are recorded only after a successful install.
            if (!ahu.Install())
            {
                return false;
            }

            UpdateStatistics(ahu);
            return true;
        }

        public void UpdateStatistics(PluginAhu part)
        {
            // Any UpdateAction other than REPLACE or REFRESH counts as an insert.
            BelviLixPluginStatistics.Action action = BelviLixPluginStatistics.Action.INSERT;
            if (part.UpdateAction == UpdateActions.REPLACE)
            {
                action = BelviLixPluginStatistics.Action.REPLACE;
            }
            else if (part.UpdateAction == UpdateActions.REFRESH)
            {
                action = BelviLixPluginStatistics.Action.UPDATE;
            }

            AddStatistics(action, part.ID, part.ProductCode, part.GetPlatform(), part.GetPlatformVersion());
        }
    }
}
