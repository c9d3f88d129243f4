/*
 * Base for shunt persistence: subclasses insert, update in place, replace and refresh shunts, and
 * may override readers that otherwise return empty circuits, no pressure requirement or a blank
 * shunt. The two update methods use ProductDataComparison to decide for each shunt whether the
 * product stayed the same, call UpdateShuntUnit or ReplaceShuntUnit to match, and report the
 * outcome as UpdateStatus codes.
 */
using System;
using System.Collections.Generic;

namespace BelviLix.Plugins.Models.Shunt
{
    public abstract class ShuntService
    {
        /// <summary>
        /// Status codes returned to callers: -2 skipped because of calculation status, -1 failed, 2
        /// replaced, 3 updated in place.
        /// </summary>
        private class UpdateStatus
        {
            public const int NotUpdated = -2;
            public const int Failure = -1;
            public const int ReplaceUpdate = 2;
            public const int AutoUpdate = 3;
        }

        public abstract bool InsertShunt(Shunt shunt);
        public abstract bool UpdateShuntUnit(Shunt belviLixShunt, Shunt updatedShunt);
        public abstract bool ReplaceShuntUnit(Shunt belviLixshunt, Shunt updatedShunt);
        public abstract void UpdateShuntData(ref Shunt shunt, double? pressureReq, List<BelviLixProjectSystem> heatingSystems);

        /// <summary>
        /// Defaults when not overridden: new empty circuits and a null pressure requirement.
        /// </summary>
        public virtual PrimaryCircuit ReadPrimaryCircuitDataFromSystem(List<BelviLixProjectSystem> heatingSystems, int systemID) => new PrimaryCircuit();
        public virtual SecondaryCircuit ReadSecCircuitPipeData(List<BelviLixProjectSystem> heatingSystems, PrimaryCircuit primCircuit) => new SecondaryCircuit();
        public virtual double? ReadPrimCircuitPressureRequirement(List<BelviLixProjectSystem> heatingSystems) => null;

        public virtual Shunt ShuntSelection(String prompt) => new Shunt();

        public int UpdateSingleShunt(Shunt belviLixShunt_, Shunt updatedShunt_, out string message_)
        {
            // The message starts with the new user code and gets a suffix for the outcome. A false
            // return from UpdateShuntUnit or ReplaceShuntUnit is thrown as an exception and lands
            // in the same catch as parsing errors from ProductDataComparison, which appends "
            // update failed." and returns -1.
            message_ = $"Shunt {updatedShunt_.UserCode}";
            var retVal = UpdateStatus.Failure;
            try
            {
                if (belviLixShunt_.ProductDataComparison(updatedShunt_))
                {
                    if (UpdateShuntUnit(belviLixShunt_, updatedShunt_))
                    {
                        message_ += $" updated successfully.\r\nNo changes in shunt unit geometry.";
                        return UpdateStatus.AutoUpdate;
                    }
                    else
                        throw new Exception();
                }

                /// Product changed. Delete and insert new.
                if (!ReplaceShuntUnit(belviLixShunt_, updatedShunt_))
                    throw new Exception();
                message_ += $" updated successfully.\r\nShunt unit geometry changed.\r\nNew unit is {updatedShunt_.ProductCode}.";
                retVal = UpdateStatus.ReplaceUpdate;
            }
            catch (Exception)
            {
                message_ += $" update failed.";
            }

            return retVal;
        }

        public List<int> UpdateMultipleShunts(List<Shunt> belviLixShuntList_, List<Shunt> updatedShuntList_)
        {
            // Pairs the lists by index, so belviLixShuntList_ needs at least as many shunts as
            // updatedShuntList_, or the loop throws. The result holds one status per updated
            // shunt: when an exception interrupts the loop, the catch pads the rest with -1.
            // Example: three shunts where the second update throws give [3, -1, -1].
            var returnStatusList = new List<int>();
            try
            {
                for (int i = 0; i < updatedShuntList_.Count; i++)
                {
                    var newShunt = updatedShuntList_[i];
                    /// Don't update anything that was not inserted or failed to calculate.
                    if (newShunt.CalcStatus == (short)Shunt.CalcStatusValue.Success || newShunt.CalcStatus == (short)Shunt.CalcStatusValue.Warning)
                    {
                        var belviLixShunt = belviLixShuntList_[i];
                        if (newShunt.ProductDataComparison(belviLixShunt))
                        {
                            if (UpdateShuntUnit(belviLixShunt, newShunt))
                                returnStatusList.Add(UpdateStatus.AutoUpdate);
                            else
                                returnStatusList.Add(UpdateStatus.Failure);
                        }
                        else
                        {
                            /// Product changed. Delete and insert new.
                            if (ReplaceShuntUnit(belviLixShunt, newShunt))
                                returnStatusList.Add(UpdateStatus.ReplaceUpdate);
                            else
                                returnStatusList.Add(UpdateStatus.Failure);
                        }
                    }
                    else
                    {
                        /// Failed to calc. Shunt was not updated.
                        returnStatusList.Add(UpdateStatus.NotUpdated);
                    }
                }
            }
            catch (Exception)
            {
                /// The failed shunt and those after it were not updated.
                while (returnStatusList.Count < updatedShuntList_.Count)
                    returnStatusList.Add(UpdateStatus.Failure);
            }

            return returnStatusList;
        }
    }
}
