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
                Assert.Equal("Collar_Length", renamed.getFamilyParameterName("CL", 201));
                Assert.Equal("Grille_Rotation", renamed.getFamilyParameterName("CA", 351));
                Assert.Equal("CA", renamed.getQmodelParameterName("Diffuser_Rotation", 208));
                Assert.Equal("CL", renamed.getFamilyParameterName("CL", 999));

                Assert.Equal("Clearance Zone Front Depth", renamed.getFamilyParameterName("CZONF", 999));
                Assert.Equal("MZON6", renamed.getQmodelParameterName("Maintenance Zone Bottom Visibility", 201));

                Assert.Equal("Width", renamed.getQmodelParameterName("Width", 201));
            }
        }

        [Fact]
        public void ParameterTypeLabelsArePrefixedByDiscipline()
        {
            Assert.Equal("HVAC_AIR_FLOW", CSharedParamDef.parameterTypeLabel(ParameterType.HVACAirflow));
            Assert.Equal("PIPING_PIPE_SIZE", CSharedParamDef.parameterTypeLabel(ParameterType.PipeSize));
            Assert.Equal("ELECTRICAL_ELECTRICAL_POTENTIAL", CSharedParamDef.parameterTypeLabel(ParameterType.ElectricalPotential));
            Assert.Equal("LENGTH", CSharedParamDef.parameterTypeLabel(ParameterType.Length));
            Assert.Equal("YESNO", CSharedParamDef.parameterTypeLabel(ParameterType.YesNo));
            Assert.Equal("WIRE_SIZE", CSharedParamDef.parameterTypeLabel(ParameterType.WireSize));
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

            paramDef.validProjectCategories = new List<BuiltInCategory> { BuiltInCategory.OST_DuctCurves, BuiltInCategory.OST_FlexDuctCurves };
            Assert.True(paramDef.bindToAllCategories(document));
            binding = Assert.IsType<TypeBinding>(document.ParameterBindings[paramDef.externalDefinition]);
            Assert.Equal(2, binding.Categories.Size);
            Assert.True(paramDef.isValidProjectCategory(BuiltInCategory.OST_FlexDuctCurves));
            transaction.Commit();
        }

        [Fact]
        public void ElementParametersAreWrittenAndReadInDisplayUnits()
        {
            var app = new Application("2020");
            var document = app.NewProjectDocument(string.Empty);
            var transaction = new Transaction(document, "Values");
            transaction.Start();
            var airflow = new CSharedParamDef();
            airflow.externalDefinition = (ExternalDefinition)app.OpenSharedParameterFile().Groups.Create("Test").Definitions
                                             .Create(new ExternalDefinitionCreationOptions("Supply airflow", ParameterType.HVACAirflow));
            foreach (var paramDef in new[] { CParamDefs.instance(app).definition(CSharedParamId.InstanceXSize), CParamDefs.instance(app).definition(CSharedParamId.CEleFlowPressureDrop), airflow })
            {
                paramDef.parameterBindings.Add(new CParameterBinding(BuiltInCategory.INVALID, true));
                Assert.True(paramDef.bindToCategory(document, BuiltInCategory.OST_Levels));
            }

            var level = Level.Create(document, 0);
            var levelParams = new CElementParameters(level);
            Assert.True(levelParams.setValue("Instance X Size", 1200, DisplayUnitType.DUT_MILLIMETERS));
            Assert.True(levelParams.setValue("Supply airflow", 1000, DisplayUnitType.DUT_LITERS_PER_SECOND));
            Assert.True(levelParams.setValue("Flow Pressure Drop", 150, DisplayUnitType.DUT_PASCALS));
            transaction.Commit();

            double value = 0;
            Assert.True(levelParams.tryGetValue(CSharedParamId.InstanceXSize, ref value, DisplayUnitType.DUT_MILLIMETERS));
            Assert.Equal(1200, value, 6);
            Assert.Equal(1200 / 304.8, level.LookupParameter("Instance X Size").AsDouble(), 9);
            Assert.Equal(1000 / 28.316846592, level.LookupParameter("Supply airflow").AsDouble(), 9);
            Assert.True(levelParams.tryGetValue(CSharedParamId.CEleFlowPressureDrop, ref value, DisplayUnitType.DUT_PASCALS));
            Assert.Equal(150, value, 6);
            Assert.Equal(150 * 0.3048, level.get_Parameter(CSharedParamId.CEleFlowPressureDrop.guid).AsDouble(), 9);

            Assert.False(levelParams.tryGetValue(CSharedParamId.InstanceYSize, ref value, DisplayUnitType.DUT_MILLIMETERS));
            Assert.False(levelParams.setValue("Missing", 1, DisplayUnitType.DUT_MILLIMETERS));
            Assert.False(levelParams.setValue("Instance X Size", "text"));
        }
    }
}
