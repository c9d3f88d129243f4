/*
 * Checks Shunt's field rules, QModel parameter parsing and comparison, equality, length-limited
 * codes, and the valve and flow calculations. ShuntService's single and multiple updates are
 * driven through a subclass that records which update path each shunt took. NewShunt builds the
 * same fully filled shunt on each call; only the QModel parameter string varies.
 */
using System;
using System.Collections.Generic;
using BelviLix.Plugins;
using BelviLix.Plugins.Models.Shunt;
using Xunit;

namespace BelviLix.Tests
{
    public class ShuntTests
    {
        /// <summary>
        /// The default parameters hold SID, DN and KVS. The primary circuit runs 60/40 with 30000
        /// driving pressure and 0.5 flow, the secondary 55/45 with 1.0 flow, and the control valve
        /// sits on the primary side with a 5000 drop.
        /// </summary>
        private static Shunt NewShunt(string qmodelParams = "SID=L;DN=25;KVS=4.0") => new Shunt
        {
            ProductID = "PID-0001-X",
            ProductCode = "SHUNT-25-X",
            UserCode = "S1",
            Manufacturer = "Siemens",
            QModelID = "shunt_model",
            QModelParams = qmodelParams,
            CalcStatus = (short)Shunt.CalcStatusValue.Success,
            PrimCircuit = new PrimaryCircuit { TempSupply = "60", TempReturn = "40", DrivingPressure_Pa = 30000, Flow_ls = 0.5 },
            SecCircuit = new SecondaryCircuit { TempSupply = "55", TempReturn = "45", Flow_ls = 1.0, PressureDrop_pa = 10000 },
            CValve = new ControlValve { Position = (short)ControlValve.CircuitPosition.Primary, PressureDrop_Pa = 5000 },
            BValve = new BalancingValve()
        };

        [Fact]
        public void UserCodeIsLimitedToTenCharactersAndGeneratedWhenEmpty()
        {
            var shunt = NewShunt();
            shunt.UserCode = "ABCDEFGHIJKLMN";
            // A longer code is cut to its first ten characters.
            Assert.Equal("ABCDEFGHIJ", shunt.UserCode);

            shunt.UserCode = string.Empty;
            // An empty code is replaced by a generated ten-character code beginning with "Shunt".
            Assert.StartsWith("Shunt", shunt.UserCode);
            Assert.Equal(10, shunt.UserCode.Length);
        }

        [Fact]
        public void QModelIdIsUpperCaseAndLimited()
        {
            var shunt = NewShunt();
            shunt.QModelID = new string('a', 40);
            // Forty lower-case letters come back upper-cased and cut to 29.
            Assert.Equal(new string('A', 29), shunt.QModelID);
        }

        [Fact]
        public void QModelParamsAreParsedAndCompared()
        {
            var shunt = NewShunt("SID=L; DN = 25");
            // Spaces around keys and values are trimmed during parsing.
            Assert.Equal("25", shunt.CreateQModelParamsDictionary()["DN"]);

            // The comparison ignores parameter order but fails on a different value, a missing key
            // or a renamed key.
            Assert.True(NewShunt().ProductDataComparison(NewShunt("DN=25;KVS=4.0;SID=L")));
            Assert.False(NewShunt().ProductDataComparison(NewShunt("SID=L;DN=32;KVS=4.0")));
            Assert.False(NewShunt().ProductDataComparison(NewShunt("SID=L;DN=25")));
            Assert.False(NewShunt().ProductDataComparison(NewShunt("SID=L;DN=25;KV=4.0")));

            var otherModel = NewShunt();
            otherModel.QModelID = "other";
            // Shunts with different QModelID values do not compare equal in product data.
            Assert.False(NewShunt().ProductDataComparison(otherModel));

            // A pair without an equals sign throws FormatException.
            Assert.Throws<FormatException>(() => NewShunt("SID=L;DN").CreateQModelParamsDictionary());
        }

        [Fact]
        public void EqualShuntsShareProductFacilityAndUserCode()
        {
            var other = NewShunt();
            Assert.True(NewShunt().Equals(other));
            other.UserCode = "S2";
            // Changing only the user code breaks equality.
            Assert.False(NewShunt().Equals(other));
        }

        [Fact]
        public void LengthLimitedCodesEndWithTheSiemensSide()
        {
            var shunt = NewShunt();
            // With the NewShunt manufacturer, a limited code keeps its first characters and ends
            // with the SID letter, so "PID-0001-X" cut to 5 becomes "PID-L".
            Assert.Equal("PID-L", shunt.LengthLimitedProductID(5));
            Assert.Equal("SHUNT-25-L", shunt.LengthLimitedProductCode());

            shunt.QModelParams = "SID=R;DN=25";
            // With SID=R and a limit of 5, "SHUN" is followed by "R".
            Assert.Equal("SHUNR", shunt.LengthLimitedProductCode(5));

            // For another manufacturer, codes are only cut, and an ID shorter than the limit comes
            // back whole.
            shunt.Manufacturer = "Other";
            Assert.Equal("SHUNT", shunt.LengthLimitedProductCode(5));
            Assert.Equal("PID-0001-X", shunt.LengthLimitedProductID(50));
        }

        [Fact]
        public void BalancingValveKvFollowsThePrimaryDrivingPressure()
        {
            var shunt = NewShunt();
            shunt.CalculateBValveKV(shunt);
            // Expected Kv is 36 × 0.5 / √25 = 3.6, where 25 equals the 30000 driving pressure less
            // the 5000 control valve drop, divided by 1000.
            Assert.Equal(36 * 0.5 / Math.Sqrt(25), shunt.BValve.KV, 6);

            var secondary = NewShunt();
            secondary.CValve.Position = (short)ControlValve.CircuitPosition.Secondary;
            secondary.CalculateBValveKV(secondary);
            // With the control valve on the secondary side, the balancing valve gets no Kv.
            Assert.Equal(0, secondary.BValve.KV);
        }

        [Fact]
        public void PrimaryFlowComesFromTheSecondaryCircuit()
        {
            var shunt = NewShunt();
            shunt.PrimCircuit.CalculateFlow(shunt.SecCircuit);
            // Expected primary flow is the secondary 1.0 times its 10-degree difference (55 − 45)
            // over the primary 20-degree difference (60 − 40), which gives 0.5.
            Assert.Equal(1.0 * 10 / 20, shunt.PrimCircuit.Flow_ls, 6);
            Assert.Equal(15, shunt.DeltaT());
        }

        /// <summary>
        /// Records update and replace calls by the updated shunt's user code and returns
        /// UpdateResult from both; UpdateShuntData does nothing, so no recalculation runs before
        /// the update paths.
        /// </summary>
        private class RecordingShuntService : ShuntService
        {
            public bool UpdateResult = true;
            public List<string> Calls = new List<string>();

            public override bool InsertShunt(Shunt shunt) => true;
            public override bool UpdateShuntUnit(Shunt belviLixShunt, Shunt updatedShunt) { Calls.Add("update " + updatedShunt.UserCode); return UpdateResult; }
            public override bool ReplaceShuntUnit(Shunt belviLixshunt, Shunt updatedShunt) { Calls.Add("replace " + updatedShunt.UserCode); return UpdateResult; }
            public override void UpdateShuntData(ref Shunt shunt, double? pressureReq, List<BelviLixProjectSystem> heatingSystems) { }
        }

        [Fact]
        public void UpdateSingleShuntUpdatesReplacesOrFails()
        {
            var service = new RecordingShuntService();
            string message;

            // Same product data takes the update path and returns 3.
            Assert.Equal(3, service.UpdateSingleShunt(NewShunt(), NewShunt(), out message));
            Assert.Contains("No changes in shunt unit geometry", message);

            // A different DN takes the replace path, returns 2, and the message names the new
            // product code.
            Assert.Equal(2, service.UpdateSingleShunt(NewShunt(), NewShunt("SID=L;DN=32;KVS=4.0"), out message));
            Assert.Contains("New unit is SHUNT-25-X", message);

            service.UpdateResult = false;
            // When the service call fails, either path returns -1.
            Assert.Equal(-1, service.UpdateSingleShunt(NewShunt(), NewShunt(), out message));
            Assert.EndsWith("update failed.", message);
            Assert.Equal(-1, service.UpdateSingleShunt(NewShunt(), NewShunt("SID=L;DN=32;KVS=4.0"), out message));
            Assert.EndsWith("update failed.", message);
        }

        [Fact]
        public void UpdateMultipleShuntsSkipsFailedCalculations()
        {
            var service = new RecordingShuntService();
            var failed = NewShunt();
            failed.CalcStatus = (short)Shunt.CalcStatusValue.Error;
            var warned = NewShunt("SID=R;DN=25;KVS=4.0");
            warned.CalcStatus = (short)Shunt.CalcStatusValue.Warning;

            // Pairs are matched by position, with the originals in the first list and the updated
            // shunts in the second.
            var results = service.UpdateMultipleShunts(new List<Shunt> { NewShunt(), NewShunt(), NewShunt() },
                                                       new List<Shunt> { NewShunt(), failed, warned });

            // The Error shunt returns -2 with no service call; the Warning shunt, with SID=R,
            // differs in product data and is replaced.
            Assert.Equal(new List<int> { 3, -2, 2 }, results);
            Assert.Equal(new List<string> { "update S1", "replace S1" }, service.Calls);
        }
    }
}
