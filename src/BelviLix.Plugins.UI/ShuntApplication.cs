/*
 * Drives the shunt commands on a host platform: insert, update, recalculate, mirror, copy and
 * view. A typical command selects or reads shunts through shuntService and sends circuit data to
 * shuntConnModule for calculation. It then copies system IDs and temperatures back onto the
 * result, stores it through shuntService and records statistics on success. Subclasses supply the
 * piping systems and the platform name and version. Recalculation keeps three index-aligned lists
 * in fields, so that UpdateRecalculatedShunts, called later by the report dialog through a
 * DrawingUpdater, can apply and report the results.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using BelviLix.Plugins.Models.Shunt;

namespace BelviLix.Plugins.UI
{
    public abstract class ShuntApplication : BasePluginApplication
    {
        /// <summary>
        /// Both protected service fields are used by the commands without null checks, and nothing
        /// in this class assigns them, so a subclass must set them before any command runs.
        /// </summary>
        protected ShuntService shuntService;
        protected ShuntDIMSwConnectionModule shuntConnModule;

        /// <summary>
        /// Shunts collected by CommandRecalculate, in selection order. Index x here matches index x
        /// of recalcShuntList and calcReportList.
        /// </summary>
        private List<Shunt> belviLixShuntList;
        /// <summary>
        /// Calculation results for belviLixShuntList, one per selected shunt and in the same order.
        /// </summary>
        private List<Shunt> recalcShuntList;
        /// <summary>
        /// Report rows built from recalcShuntList. UpdateRecalculatedShunts fills in their update
        /// status and returns this same list.
        /// </summary>
        private List<CalculationReportItem> calcReportList;

        public abstract List<BelviLixProjectSystem> GetBelviLixPipingSystems();
        public abstract string GetPlatformName();
        public abstract string GetPlatformVersion();

        public ShuntApplication(string pluginName_, string loggingConfigurationFile_) : base(pluginName_, loggingConfigurationFile_) { }

        /// <summary>
        /// Signature of the callback handed to CalculationReportDialog. It applies the recalculated
        /// shunts and returns the report rows with their status filled in.
        /// </summary>
        public delegate List<CalculationReportItem> DrawingUpdater();

        public virtual void CommandInsert(System.Version pluginVersion_)
        {
            List<BelviLixProjectSystem> belviLixPipeSystems = GetBelviLixPipingSystems();
            SystemSelectionDialog systemDialog = new SystemSelectionDialog(CustomerData.ApplicationName, belviLixPipeSystems);

            // The command stops silently at the first step that yields nothing: the dialog is not
            // confirmed, there is no primary data, no secondary data, or no calculated shunt.
            if (systemDialog.ShowDialog() == true)
            {
                PrimaryCircuit primData = shuntService.ReadPrimaryCircuitDataFromSystem(belviLixPipeSystems, systemDialog.PrimCircuitSystemID);
                if (primData != null)
                {
                    SecondaryCircuit secCircuitData = shuntService.ReadSecCircuitPipeData(belviLixPipeSystems, primData);
                    if (secCircuitData != null)
                    {
                        // CalculateFlow runs on primData before StartInsertOperation, which then
                        // receives primData.
                        primData.CalculateFlow(secCircuitData);
                        Shunt customerShunt = shuntConnModule.StartInsertOperation(pluginVersion_, CustomerData.ApplicationName, primData, secCircuitData);
                        if (customerShunt != null)
                        {
                            // The calculated shunt takes the system IDs and temperatures of the
                            // circuits read from the project.
                            SetShuntSystemIDsAndTemperatures(ref customerShunt, primData, secCircuitData);

                            // Statistics are recorded only when the insert reports success.
                            if (shuntService.InsertShunt(customerShunt))
                                AddStatistics(BelviLixPluginStatistics.Action.INSERT, customerShunt.ProductID, customerShunt.ProductCode, GetPlatformName(), GetPlatformVersion());
                        }
                    }
                }
            }
        }

        public virtual void CommandUpdate(System.Version pluginVersion_, string prompt_)
        {
            Shunt customerShunt = shuntService.ShuntSelection(prompt_);
            if (customerShunt != null)
            {
                List<BelviLixProjectSystem> belviLixPipeSystems = GetBelviLixPipingSystems();
                if (belviLixPipeSystems.Count != 0)
                {
                    double? belviLixCoilPressureRequirement = null;
                    // The pressure requirement is read only for a variable-flow circuit with a
                    // standard valve. For every other combination, null is passed to
                    // UpdateShuntData.
                    if (customerShunt.PrimCircuit.FlowFunction == (int)PrimaryCircuit.FlowType.Variable
                        && customerShunt.CValve.Type == (int)ControlValve.ValveType.Standard)
                    {
                        belviLixCoilPressureRequirement = shuntService.ReadPrimCircuitPressureRequirement(belviLixPipeSystems);
                        // Without the requirement the update cannot proceed, so the user is told
                        // and nothing changes.
                        if (!belviLixCoilPressureRequirement.HasValue)
                        {
                            MessageBox.Show("Cannot resolve required information for updating.", "Shunt update operation", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }

                    shuntService.UpdateShuntData(ref customerShunt,
                                    belviLixCoilPressureRequirement, belviLixPipeSystems);

                    // Balance is checked on the shunt as it comes back from UpdateShuntData. No
                    // calculation is requested unless both circuits have positive pressure and
                    // flow.
                    if ((!ShuntPrimaryCircuitBalanced(customerShunt)) || (!ShuntSecondaryCircuitBalanced(customerShunt)))
                    {
                        MessageBox.Show("Primary and secondary circuit must be balanced\r\nbefore updating a shunt unit.", "Shunt update operation", MessageBoxButton.OK, MessageBoxImage.Information);
                        return;
                    }

                    Shunt belviLixShunt = shuntConnModule.StartUpdateOperation(pluginVersion_, CustomerData.ApplicationName, customerShunt);

                    if (belviLixShunt != null)
                    {
                        SetShuntSystemIDsAndTemperatures(ref belviLixShunt, customerShunt.PrimCircuit, customerShunt.SecCircuit);
                        // Copies the SID marker from the existing shunt onto the calculated one
                        // when the calculated one lacks it.
                        UpdateShuntQModelParams(ref belviLixShunt, customerShunt);

                        string resMsg = string.Empty;
                        string statusMsg = "Update single shunt unit";
                        MessageBoxButton messageButton = MessageBoxButton.OK;
                        MessageBoxImage messageImage = MessageBoxImage.Information;

                        // Returns -1 on failure; otherwise it returns a
                        // BelviLixPluginStatistics.Action value, which is recorded as-is. resMsg
                        // is shown in both cases, with an error icon on failure.
                        int updateRes = shuntService.UpdateSingleShunt(customerShunt, belviLixShunt, out resMsg);

                        if (updateRes == -1)    // operation failed
                        {
                            messageImage = MessageBoxImage.Error;
                        }
                        else
                        {
                            AddStatistics((BelviLixPluginStatistics.Action)updateRes, belviLixShunt.ProductID, belviLixShunt.ProductCode, GetPlatformName(), GetPlatformVersion());
                        }

                        MessageBox.Show(resMsg, statusMsg, messageButton, messageImage);
                    }
                }
            }
        }

        public virtual void CommandRecalculate(System.Version pluginVersion_, string prompt_)
        {
            // Rebuilt on each call, so earlier selections are not carried over.
            belviLixShuntList = new List<Shunt>();

            // A non-null placeholder so the loop runs at least once. Selection then repeats until
            // ShuntSelection returns null.
            Shunt customerShunt = new Shunt();
            // Declared outside the loop so that, once found, the pressure requirement is reused
            // for every later shunt. While it stays null, each standard-valve shunt triggers
            // another read.
            double? belviLixCoilPressureRequirement = null;
            while (customerShunt != null)
            {
                customerShunt = shuntService.ShuntSelection(prompt_);
                if (customerShunt != null)
                {
                    // Contains relies on Shunt equality, so a shunt that compares equal to one
                    // already collected is not added again.
                    if (!belviLixShuntList.Contains(customerShunt))
                    {
                        List<BelviLixProjectSystem> belviLixPipeSystems = GetBelviLixPipingSystems();
                        if (belviLixPipeSystems.Count != 0)
                        {
                            // Some shunts are left out of the batch without notice: variable-flow,
                            // standard-valve shunts when no pressure requirement is found, and any
                            // flow function other than Variable or Constant.
                            if (customerShunt.PrimCircuit.FlowFunction == (int)PrimaryCircuit.FlowType.Variable)  // pressure from outgoing
                            {
                                if (customerShunt.CValve.Type == (int)ControlValve.ValveType.Standard) // 3-way shunt or 2-way valve
                                {
                                    if (!belviLixCoilPressureRequirement.HasValue)
                                    {
                                        belviLixCoilPressureRequirement = shuntService.ReadPrimCircuitPressureRequirement(belviLixPipeSystems);    // no need to call api multiple times
                                    }

                                    if (belviLixCoilPressureRequirement.HasValue)    // pressure was found
                                    {
                                        shuntService.UpdateShuntData(ref customerShunt,
                                                belviLixCoilPressureRequirement, belviLixPipeSystems);

                                        belviLixShuntList.Add(customerShunt);
                                    }
                                }
                                else    // 2-way shunt
                                {
                                    // Non-standard valves under variable flow get whatever
                                    // belviLixCoilPressureRequirement holds. That is null unless
                                    // an earlier standard-valve shunt in this run found a
                                    // requirement.
                                    shuntService.UpdateShuntData(ref customerShunt,
                                                belviLixCoilPressureRequirement, belviLixPipeSystems);

                                    belviLixShuntList.Add(customerShunt);
                                }
                            }
                            else if (customerShunt.PrimCircuit.FlowFunction == (int)PrimaryCircuit.FlowType.Constant) // flow control
                            {
                                shuntService.UpdateShuntData(ref customerShunt, null, belviLixPipeSystems);

                                belviLixShuntList.Add(customerShunt);
                            }
                        }
                    }
                }
            }   // end of while loop

            foreach (Shunt shunt in belviLixShuntList)
            {
                // A single unbalanced shunt cancels the whole batch before any calculation is
                // requested.
                if ((!ShuntPrimaryCircuitBalanced(shunt)) || (!ShuntSecondaryCircuitBalanced(shunt)))
                {
                    MessageBox.Show("Primary and secondary circuits must be balanced\r\nbefore recalculating shunt units.", "Shunt recalculate operation", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }
            }

            if (belviLixShuntList.Count != 0)
            {
                //request for recalculation
                var dialogRes = MessageBox.Show(belviLixShuntList.Count.ToString() + " shunt unit(s) selected for recalculation.", "Shunt recalculate operation",
                    MessageBoxButton.OKCancel, MessageBoxImage.Information);

                if (dialogRes == MessageBoxResult.OK)
                {
                    int resCode = 0;
                    string resMsg = string.Empty;

                    recalcShuntList = shuntConnModule.StartRecalculateOperation(pluginVersion_, CustomerData.ApplicationName, belviLixShuntList, ref resCode, ref resMsg);

                    // Results are paired with selected shunts by index, so a null result or a
                    // count mismatch takes the failure branch.
                    if (recalcShuntList != null && recalcShuntList.Count == belviLixShuntList.Count)
                    {
                        if (recalcShuntList.Count == belviLixShuntList.Count)
                        {
                            //set shunt system IDs and temperatures
                            for (int x = 0; x < recalcShuntList.Count; x++)
                            {
                                // Each result takes system IDs, temperatures and the SID marker
                                // from the selected shunt at the same index.
                                Shunt belviLixShunt = recalcShuntList[x];
                                SetShuntSystemIDsAndTemperatures(ref belviLixShunt, belviLixShuntList[x].PrimCircuit, belviLixShuntList[x].SecCircuit);
                                UpdateShuntQModelParams(ref belviLixShunt, belviLixShuntList[x]);
                                // Written back because the helpers replace the local variable by
                                // ref.
                                recalcShuntList[x] = belviLixShunt;
                            }

                            //create calculation report list
                            GenerateCalculationReport(ref recalcShuntList, belviLixShuntList);

                            //create delegate
                            DrawingUpdater drawingUpdater = new DrawingUpdater(UpdateRecalculatedShunts);
                            //report list updates after shunt update operations, because of the update-report communication
                            CalculationReportDialog report = new CalculationReportDialog(CustomerData.ApplicationName, CustomerData.Logo, calcReportList, drawingUpdater);
                            // The dialog receives UpdateRecalculatedShunts as its DrawingUpdater,
                            // together with the rows built just above.
                            report.ShowDialog();
                        }
                    }
                    else
                    {
                        // Defaults apply when the module gave no code or message. For example,
                        // code 0 with an empty message is shown as "Code: -1" and "All shunts not
                        // recalculated."
                        if (resCode == 0)
                            resCode = -1;
                        if (string.IsNullOrEmpty(resMsg))
                            resMsg = "All shunts not recalculated.";
                        string errDesc = string.Format("Recalculate operation failed.\r\nCode: {0}\r\nMessage: {1}", resCode, resMsg);
                        MessageBox.Show(errDesc, "Shunt recalculate operation", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        public virtual void CommandMirror(string prompt_)
        {
            // Any exception from selection through ReplaceShuntUnit ends in a generic error
            // message.
            try
            {
                Shunt belviLixShunt = shuntService.ShuntSelection(prompt_);

                if (belviLixShunt != null)
                {
                    // Shunt is a reference type, so both variables refer to the same object, and
                    // the edits below change the selected shunt itself.
                    Shunt customerShunt = belviLixShunt;

                    // Flips the side marker: "A=1;SID=L" becomes "A=1;SID=R", and the reverse.
                    // With no marker, or with null or empty params, the shunt goes on unchanged.
                    if (!string.IsNullOrEmpty(customerShunt.QModelParams))
                    {
                        if (customerShunt.QModelParams.Contains("SID=L"))
                        {
                            customerShunt.QModelParams = customerShunt.QModelParams.Replace("SID=L", "SID=R");
                        }
                        else
                        {
                            if (customerShunt.QModelParams.Contains("SID=R"))
                            {
                                customerShunt.QModelParams = customerShunt.QModelParams.Replace("SID=R", "SID=L");
                            }
                        }
                    }

                    shuntService.ReplaceShuntUnit(belviLixShunt, customerShunt);
                }
            }
            catch
            {
                MessageBox.Show("Mirror operation failed.", "Shunt mirror operation", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        public virtual void CommandCopy(string prompt_)
        {
            Shunt shunt = shuntService.ShuntSelection(prompt_);
            if (shunt != null)
            {
                // Each confirmed dialog inserts another copy. The loop ends only when the dialog
                // closes without OK.
                bool copyAgain = true;
                while (copyAgain)
                {
                    // Each round proposes a fresh random user code and re-reads the piping
                    // systems.
                    CopyShuntDialog dialog = new CopyShuntDialog(CustomerData.ApplicationName, GetBelviLixPipingSystems(),
                                                                 shunt.CreateRandomUserCode("Shunt"));
                    dialog.ShowDialog();
                    if (dialog.DialogResult == true)
                    {
                        // The same Shunt object is changed and inserted every round, differing
                        // only in its secondary system ID and user code.
                        shunt.SecCircuit.SystemID = dialog.SelectedSecCircuitSystemID;
                        shunt.UserCode = dialog.SelectedUserCode;
                        if (shuntService.InsertShunt(shunt))
                            AddStatistics(BelviLixPluginStatistics.Action.INSERT, shunt.ProductID, shunt.ProductCode, GetPlatformName(), GetPlatformVersion());
                    }
                    else
                    {
                        copyAgain = false;
                    }
                }
            }
        }

        public virtual void CommandView(string prompt_)
        {
            Shunt shunt = shuntService.ShuntSelection(prompt_);
            if (shunt != null)
            {
                // Only the shunt's ProductInfo list is displayed.
                ViewDataDialog dialog = new ViewDataDialog(CustomerData.ApplicationName, CustomerData.Logo, shunt.ProductInfo);
                dialog.ShowDialog();
            }
        }

        #region protected operations

        /// <summary>
        /// Relies on the fields set by the last CommandRecalculate, and writes each pair's outcome
        /// into the report row at the same index.
        /// </summary>
        public List<CalculationReportItem> UpdateRecalculatedShunts()
        {
            // Gives one code per pair: -2 clears the status, -1 marks a failure, and a
            // non-negative value is an Action. A code with no case leaves the row's status as it
            // was.
            List<int> updateResults = shuntService.UpdateMultipleShunts(belviLixShuntList, recalcShuntList);

            for (int x = 0; x < updateResults.Count; x++)
            {
                switch (updateResults[x])
                {
                    case -2:
                        calcReportList[x].UpdateStatus = string.Empty;
                        break;
                    case -1:
                        calcReportList[x].UpdateStatus = "Failed";
                        break;
                    case (int)BelviLixPluginStatistics.Action.REPLACE:
                        calcReportList[x].UpdateStatus = "Replaced";
                        break;
                    case (int)BelviLixPluginStatistics.Action.UPDATE:
                        calcReportList[x].UpdateStatus = "Updated";
                        break;
                    default:
                        break;
                }

                // Every non-negative code is recorded as statistics, including codes that have no
                // status text.
                if (updateResults[x] >= 0)
                {
                    AddStatistics((BelviLixPluginStatistics.Action)updateResults[x], recalcShuntList[x].ProductID, recalcShuntList[x].ProductCode, GetPlatformName(), GetPlatformVersion());
                }
            }

            return calcReportList;
        }

        #endregion

        #region private operations
        /// <summary>
        /// Builds one row per recalculated shunt, in list order, and replaces any earlier report.
        /// </summary>
        private void GenerateCalculationReport(ref List<Shunt> recalcShuntList_, List<Shunt> belviLixShuntList_)
        {
            calcReportList = new List<CalculationReportItem>();

            foreach (Shunt shunt in recalcShuntList_)
            {
                CalculationReportItem item = new CalculationReportItem();

                item.ProductCode = shunt.ProductCode;
                item.UserCode = shunt.UserCode;

                // For Success and Warning, ProductDataComparison against the originally selected
                // shunt decides the row: true means the unit's data is updated, false means the
                // unit is replaced.
                if (shunt.CalcStatus == (int)Shunt.CalcStatusValue.Success)  // recalc ok
                {
                    item.CalcStatus = "Success";
                    // IndexOf gives the shunt's position, which maps to the original shunt at the
                    // same index in belviLixShuntList_.
                    if (shunt.ProductDataComparison(belviLixShuntList_[recalcShuntList_.IndexOf(shunt)]))
                    {
                        item.OperType = "Unit data update";
                    }
                    else
                    {
                        item.OperType = "Unit replacement";
                    }
                }
                else if (shunt.CalcStatus == (int)Shunt.CalcStatusValue.Error)  // recalc failed
                {
                    // Error rows tell the user to run the single-shunt update instead.
                    item.CalcStatus = "Error";
                    item.OperType = "Please run update command";
                }
                else if (shunt.CalcStatus == (int)Shunt.CalcStatusValue.Warning)    // recalc with warning
                {
                    item.CalcStatus = "Warning";
                    if (shunt.ProductDataComparison(belviLixShuntList_[recalcShuntList_.IndexOf(shunt)]))
                    {
                        item.OperType = "Unit data update";
                    }
                    else
                    {
                        item.OperType = "Unit replacement";
                    }
                }

                // Any other CalcStatus still adds a row, with its status and operation text left
                // unset.
                calcReportList.Add(item);
            }
        }

        private bool ShuntPrimaryCircuitBalanced(Shunt shunt)
        {
            // Both values must be strictly positive; zero counts as unbalanced.
            if (shunt.PrimCircuit.DrivingPressure_Pa <= 0 || shunt.PrimCircuit.Flow_ls <= 0)
            {
                return false;
            }

            return true;
        }

        private bool ShuntSecondaryCircuitBalanced(Shunt shunt)
        {
            // The secondary circuit needs a pressure drop and a flow above zero.
            if (shunt.SecCircuit.PressureDrop_pa <= 0 || shunt.SecCircuit.Flow_ls <= 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Set SystemID and temperature values.
        /// </summary>
        private void SetShuntSystemIDsAndTemperatures(ref Shunt customerShunt, PrimaryCircuit primCircuit, SecondaryCircuit secCircuit)
        {
            // Overwrites the shunt's circuit IDs and temperatures with the given circuits' values.
            // Flows and pressures are not touched.
            customerShunt.PrimCircuit.SystemID = primCircuit.SystemID;
            customerShunt.SecCircuit.SystemID = secCircuit.SystemID;

            customerShunt.PrimCircuit.TempSupply = primCircuit.TempSupply;
            customerShunt.PrimCircuit.TempReturn = primCircuit.TempReturn;

            customerShunt.SecCircuit.TempSupply = secCircuit.TempSupply;
            customerShunt.SecCircuit.TempReturn = secCircuit.TempReturn;
        }

        /// <summary>
        /// Update shunt QModelParams - add SID=X if not already defined in customer shunt.
        /// </summary>
        /// <param name="customerShunt_">Customer shunt to be updated.</param>
        /// <param name="belviLixshunt_">BelviLix shunt containing SID value.</param>
        private void UpdateShuntQModelParams(ref Shunt customerShunt_, Shunt belviLixshunt_)
        {
            // Applies only when the first shunt lacks "SID=" and the second has it. For example, a
            // second value of "A=1;SID=R;B=2" and a first of "X=5" give "SID=R;X=5", and a null
            // first gives "SID=R;".
            if (!(customerShunt_.QModelParams ?? string.Empty).Contains("SID=") && belviLixshunt_.QModelParams.Contains("SID="))
            {
                // Takes five characters, the length of "SID=X", so only a one-character side value
                // is carried over.
                customerShunt_.QModelParams = (customerShunt_.QModelParams ?? string.Empty).Insert(0,
                        belviLixshunt_.QModelParams.Substring(
                            belviLixshunt_.QModelParams.IndexOf("SID=", System.StringComparison.Ordinal), "SID=X".Length) + ";"
                    );
            }
        }
        #endregion
    }
}
