/*
 * Checks the common Revit helpers: renamed-parameter lookups in both directions,
 * discipline-prefixed parameter type labels, and shared parameter bindings that grow to more
 * categories. It also checks that CElementParameters refuses reads and writes it cannot match. The
 * document-based tests each create their own application and project document and keep every
 * change inside one open transaction.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Welvidor.RevitCommonUtils;
using Xunit;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace BelviLix.Tests
{
    public class RevitCommonUtilsTests
    {
        [Fact]
        public void RenamedParametersAreLookedUpBothWays()
        {
            using (var renamed = new CRenamedParameterCollector())
            {
                // Some mappings depend on the number: "CL" becomes Collar_Length for 201 but stays
                // "CL" for 999.
                Assert.Equal("Collar_Length", renamed.getFamilyParameterName("CL", 201));
                Assert.Equal("Grille_Rotation", renamed.getFamilyParameterName("CA", 351));
                Assert.Equal("CA", renamed.getQmodelParameterName("Diffuser_Rotation", 208));
                Assert.Equal("CL", renamed.getFamilyParameterName("CL", 999));

                // Clearance and maintenance zone names resolve even with 999, unlike the collar
                // mapping.
                Assert.Equal("Clearance Zone Front Depth", renamed.getFamilyParameterName("CZONF", 999));
                Assert.Equal("MZON6", renamed.getQmodelParameterName("Maintenance Zone Bottom Visibility", 201));

                // Names without a mapping come back unchanged.
                Assert.Equal("Width", renamed.getQmodelParameterName("Width", 201));
            }
        }

        [Fact]
        public void ParameterTypeLabelsArePrefixedByDiscipline()
        {
            // HVAC, piping and electrical types get a discipline prefix, even when the type name
            // already holds it; length, yes/no and wire size get none.
            Assert.Equal("HVAC_AIR_FLOW", CSharedParamDef.parameterTypeLabel(ParameterType.HVACAirflow));
            Assert.Equal("PIPING_PIPE_SIZE", CSharedParamDef.parameterTypeLabel(ParameterType.PipeSize));
            Assert.Equal("ELECTRICAL_ELECTRICAL_POTENTIAL", CSharedParamDef.parameterTypeLabel(ParameterType.ElectricalPotential));
            Assert.Equal("LENGTH", CSharedParamDef.parameterTypeLabel(ParameterType.Length));
            Assert.Equal("YESNO", CSharedParamDef.parameterTypeLabel(ParameterType.YesNo));
            Assert.Equal("WIRE_SIZE", CSharedParamDef.parameterTypeLabel(ParameterType.WireSize));
            // CommaCulture.Run runs the body under de-DE, and the label call must leave that
            // culture in place.
            CommaCulture.Run(() =>
            {
                CSharedParamDef.parameterTypeLabel(ParameterType.Length);
                Assert.Equal("de-DE", System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            });
        }

        [Fact]
        public void SharedParameterIsBoundAndThenAddedToAnotherCategory()
        {
            var app = new Application("2020");
            var document = app.NewProjectDocument(string.Empty);
            var paramDef = CParamDefs.instance(app).definition(CSharedParamId.CEleFlowPressureDrop);
            var transaction = new Transaction(document, "Bind");
            transaction.Start();

            Assert.True(paramDef.bindToCategory(document, BuiltInCategory.OST_DuctCurves));
            var binding = Assert.IsType<TypeBinding>(document.ParameterBindings[paramDef.externalDefinition]);
            Assert.Equal(1, binding.Categories.Size);

            // Widening the valid categories and binding to all of them leaves the binding listing
            // both categories.
            paramDef.validProjectCategories = new List<BuiltInCategory> { BuiltInCategory.OST_DuctCurves, BuiltInCategory.OST_FlexDuctCurves };
            Assert.True(paramDef.bindToAllCategories(document));
            binding = Assert.IsType<TypeBinding>(document.ParameterBindings[paramDef.externalDefinition]);
            Assert.Equal(2, binding.Categories.Size);
            transaction.Commit();
        }

        [Fact]
        public void MissingOrOtherTypeElementParametersAreNeitherReadNorWritten()
        {
            var app = new Application("2020");
            var document = app.NewProjectDocument(string.Empty);
            var transaction = new Transaction(document, "Values");
            transaction.Start();
            var xSize = CParamDefs.instance(app).definition(CSharedParamId.InstanceXSize);
            xSize.parameterBindings.Add(new CParameterBinding(BuiltInCategory.INVALID, true));
            // Binding the X size parameter to levels gives the level that parameter.
            Assert.True(xSize.bindToCategory(document, BuiltInCategory.OST_Levels));
            var levelParams = new CElementParameters(Level.Create(document, 0));

            double value = 0;
            // The Y size parameter was never bound, so reading it fails.
            Assert.False(levelParams.tryGetValue(CSharedParamId.InstanceYSize, ref value, DisplayUnitType.DUT_MILLIMETERS));
            Assert.False(levelParams.setValue("Missing", 1, DisplayUnitType.DUT_MILLIMETERS));
            // Writing text to this numeric parameter fails, while writing a millimetre number
            // succeeds.
            Assert.False(levelParams.setValue("Instance X Size", "text"));
            Assert.True(levelParams.setValue("Instance X Size", 1200, DisplayUnitType.DUT_MILLIMETERS));
            transaction.Commit();
        }
    }
}
