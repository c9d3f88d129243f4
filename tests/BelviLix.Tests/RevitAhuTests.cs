/*
 * Builds one unit with a selected and an unselected component, serializes it to XML, and has
 * CPluginAhuCreator make families from that XML. Units from the same XML are then placed into a
 * new Revit project to check connection, calculation, validation, updates, system copying, family
 * geometry, component installation and selection. xUnit runs the constructor again for every test,
 * so each test gets its own document, level, plan view, families and empty duct map. Placement
 * works from queued pick points. Model edits go through Modify's transactions, and
 * PlaceAhuWithDucts files each duct under its connection description for later lookups.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using BelviLix.Plugins.ConnectionModule;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Revit;
using BelviLix.Plugins.Revit.BL;
using Welvidor.RevitCommonUtils;
using Xunit;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace BelviLix.Tests
{
    /// <summary> A unit and its component created by CPluginAhuCreator and placed on a stand-in document, its duct connectors meeting ducts. </summary>
    public class RevitAhuTests
    {
        /// <summary>
        /// The version string passed here is what the selected unit later reports as its platform
        /// version.
        /// </summary>
        private readonly Application app = new Application("2020");
        private readonly UIDocument uiDoc;
        private Level level;
        private readonly CustomerData customerData = new CustomerData { Customer = "Obrevel", ApplicationName = "BelviLix test" };
        private readonly string xml;
        /// <summary>
        /// Family symbols made from the serialized unit: the unit first, then its selected
        /// component; the unselected component gets none.
        /// </summary>
        private readonly List<FamilySymbol> symbols;
        /// <summary>
        /// Ducts made by PlaceAhuWithDucts, keyed by connection description; a later call
        /// overwrites the entries of an earlier one.
        /// </summary>
        private readonly Dictionary<string, Duct> ducts = new Dictionary<string, Duct>();

        public RevitAhuTests()
        {
            var document = app.NewProjectDocument(string.Empty);
            uiDoc = new UIDocument(document);
            Modify(() =>
            {
                // This level at elevation 0 is later used for every duct and for the plug.
                level = Level.Create(document, 0);
                uiDoc.ActiveView = ViewPlan.Create(document, ElementId.InvalidElementId, level.Id);
                // Binds the shared pressure-drop parameter to duct curves, so ducts carry the
                // pressure-drop parameter that PlaceAhuWithDucts sets by name.
                var pressureDrop = CParamDefs.instance(app).definition(CSharedParamId.CEleFlowPressureDrop);
                pressureDrop.parameterBindings.Add(new CParameterBinding(BuiltInCategory.OST_DuctCurves, true));
                pressureDrop.bindToCategory(document, BuiltInCategory.OST_DuctCurves);
            });

            // This XML is the single source for every unit in these tests; each test deserializes
            // its own copy, so changing one copy reaches neither the families nor other copies.
            xml = XmlSerializeUtils.SerializeObject(NewAhu(), BelviLixAhu.GetKnownTypes().ToArray());
            symbols = new CPluginAhuCreator(app, document, "FamilyTemplates", xml).CreateFamilies();
        }

        private void Modify(System.Action change)
        {
            // Revit accepts model changes only inside a started transaction, so the change runs
            // between Start and Commit.
            var transaction = new Transaction(uiDoc.Document, "Test");
            transaction.Start();
            change();
            transaction.Commit();
        }

        private static BelviLixAhu NewAhu()
        {
            // Dimensions are in millimetres: 1200 wide, 3000 long and 1500 high; the family test
            // reads them back from the extrusion.
            var ahu = new BelviLixAhu { ID = "AHU1", Name = "Unit 1", ProductCode = "OBR-10", Width = 1200, Length = 3000, Height = 1500 };
            // Supply sits at Y 0 with 1000 l/s and 200 Pa, and extract at the far end, Y 3000,
            // with 900 l/s and 150 Pa; the duct tests compare against these values.
            ahu.Connections.Add(Connection("SUPPLY", 0, 1000, 200));
            ahu.Connections.Add(Connection("EXTRACT", 3000, 900, 150));
            ahu.CalculateDpMinMaxLimits();

            // Being selected, it gets a family, and its 450 mm installation height is the
            // elevation the install test expects.
            var component = new BelviLixAhuComponent { ID = "C1", Name = "Silencer", ProductCode = "SIL-1", IsComponent = true, Selected = true, InstallationHeight_mm = 450 };
            // Att is visible and Mass hidden; the install test expects "25 dB" for the first and
            // no string value for the second.
            component.Properties.Add(new ModelProperty { ID = "Att", Description = "Attenuation", Value = "25", Unit = "dB", Visibility = "true" });
            component.Properties.Add(new ModelProperty { ID = "Mass", Description = "Mass", Value = "40", Unit = "kg", Visibility = "false" });
            component.Connections.Add(Connection("SUPPLY", 0, 1000, 20));
            // Makes every property of the component's supply connection visible, which the install
            // test relies on when it reads "Supply air Flow".
            component.Connections[0].Properties.ForEach(p => p.Visibility = "true");
            component.Documents.Add(new DocumentProperty { Description = "Data sheet", Type = "pdf", Content = "sil-1.pdf" });
            ahu.Childs.Add(component);
            // Not selected, so no family is made for it and symbols holds only two entries.
            ahu.Childs.Add(new BelviLixAhuComponent { ID = "C2", Name = "Filter", ProductCode = "FIL-1", IsComponent = true });
            return ahu;
        }

        private static AhuConnection Connection(string systemTypeID, double y, double qv, double dp)
        {
            var connection = AhuModelTests.Duct(systemTypeID, qv, dp);
            // X 600 and Z 750 are half the 1200 width and 1500 height, which puts the connector at
            // the centre of the end face chosen by y.
            connection.PositionInMainPartCS = new ConnectionPosition { X = 600, Y = y, Z = 750 };
            return connection;
        }

        private FamilyInstance Place(FamilySymbol symbol, XYZ point)
        {
            // The creator takes its insertion point from the selection, so the point is queued
            // first; Single throws unless exactly one instance is placed.
            uiDoc.Selection.QueuePoint(point);
            return (FamilyInstance)new CInstanceCreator(app, uiDoc, symbol).placeInstances(true).Single();
        }

        /// <summary> Places the unit and meets each duct connector with a duct of the given flow and pressure drop. </summary>
        private BelviLixAhu PlaceAhuWithDucts(double supplyFlow, double supplyDrop, double extractFlow, double extractDrop)
        {
            var ahu = XmlSerializeUtils.DeserializeObject<BelviLixAhu>(xml, BelviLixAhu.GetKnownTypes().ToArray());
            // Placed at (10, 20, 0) in Revit's internal feet.
            ahu.Instance = Place(symbols[0], new XYZ(10, 20, 0));
            ahu.AddRevitCommandData(uiDoc, app);
            // Extract connectors carry the ReturnAir system type, so extract values are keyed by
            // it; a connector of any other type would fail this lookup.
            var values = new Dictionary<DuctSystemType, double[]> { { DuctSystemType.SupplyAir, new[] { supplyFlow, supplyDrop } }, { DuctSystemType.ReturnAir, new[] { extractFlow, extractDrop } } };
            Modify(() =>
            {
                foreach (Connector connector in ahu.Instance.MEPModel.ConnectorManager.Connectors)
                {
                    // Each duct runs 10 feet straight up from the connector origin, so its start
                    // meets the unit connector.
                    var duct = Duct.Create(uiDoc.Document, ElementId.InvalidElementId, ElementId.InvalidElementId, level.Id, connector.Origin, connector.Origin + new XYZ(0, 0, 10));
                    var ductParams = new CElementParameters(duct);
                    ductParams.setValue(BuiltInParameter.RBS_DUCT_FLOW_PARAM, values[connector.DuctSystemType][0], DisplayUnitType.DUT_LITERS_PER_SECOND);
                    ductParams.setValue("Flow Pressure Drop", values[connector.DuctSystemType][1], DisplayUnitType.DUT_PASCALS);
                    var start = duct.ConnectorManager.Connectors.First();
                    var ductConnectors = new ConnectorSet();
                    ductConnectors.Insert(start);
                    // Putting the duct's start connector into a mechanical system of the
                    // connector's type gives the duct the MEPSystem whose UniqueId the system-copy
                    // test expects.
                    uiDoc.Document.Create.NewMechanicalSystem(null, ductConnectors, connector.DuctSystemType);
                    start.ConnectTo(connector);
                    // Keys are the connection descriptions, which the tests read back as "Supply
                    // air" and "Extract air".
                    ducts[ConnectionDescription.GetDescription(connector.DuctSystemType == DuctSystemType.SupplyAir ? "SUPPLY" : "EXTRACT")] = duct;
                }
            });
            return ahu;
        }

        [Fact]
        public void UnitWithDuctsIsConnectedAndCalculatedButPlugsAreNoDucts()
        {
            // Both pressure drops are non-zero here; the next test shows that a zero drop makes
            // the unit uncalculated.
            var ahu = PlaceAhuWithDucts(1000, 200, 900, 150);
            Assert.True(ahu.IsConnectedToDucts());
            Assert.True(ahu.IsCalculated());

            var plugged = XmlSerializeUtils.DeserializeObject<BelviLixAhu>(xml, BelviLixAhu.GetKnownTypes().ToArray());
            // A second unit, 40 feet away, with no ducts.
            plugged.Instance = Place(symbols[0], new XYZ(50, 20, 0));
            var connector = plugged.Instance.MEPModel.ConnectorManager.Connectors.First();
            var plug = new Plug(uiDoc);
            // The plug occupies the first connector, so the connector counts as connected while
            // the unit still has no ducts.
            Assert.True(plug.CreatePlug(connector, new XYZ(600, 0, 750), level));
            Assert.True(connector.IsConnected);
            Assert.False(plugged.IsConnectedToDucts());

            plug.DeletePlug(connector);
            Assert.False(plug.IsPlugged(connector));
        }

        [Fact]
        public void UnitWithoutDuctPressureDropsIsNotCalculated()
        {
            Assert.False(PlaceAhuWithDucts(1000, 0, 900, 150).IsCalculated());
        }

        [Fact]
        public void ValidateComparesTheUnitWithItsDucts()
        {
            // Duct values 3 % and 2.5 % off on supply, and about 2.2 % and 3.3 % off on extract,
            // give no warnings.
            Assert.Empty(PlaceAhuWithDucts(1030, 205, 880, 145).Validate(customerData, true));

            // Supply airflow 10 % above 1000 and extract pressure drop 20 % above 150 give one
            // warning each, with supply first.
            var validated = PlaceAhuWithDucts(1100, 200, 900, 180);
            var warnings = validated.Validate(customerData, true);
            Assert.Equal(2, warnings.Count);
            Assert.Contains("Supply air: airflow", warnings[0]);
            Assert.Contains("Extract air: pressure drop", warnings[1]);

            // Copies the duct values into the unit, so the arguments built through
            // ConnectionModuleTests carry 1100, 200, 900 and 180.
            BelviLixMgr.SetAirFlowsAndPressureDropsFromConnections(validated);
            var project = new AhuProject();
            project.Ahus.Add(validated);
            Assert.Contains("|supply_airflow=1100|supply_pressure_drop=200|extract_airflow=900|extract_pressure_drop=180|",
                            new ConnectionModuleTests.ArgumentsModule(true).Arguments(project, ConnectionMode.OPEN_AHUS));

            // With false as the second argument, the extract pressure drop is not reported and
            // only the airflow warning remains.
            Assert.Contains("Supply air: airflow", Assert.Single(PlaceAhuWithDucts(1100, 200, 900, 180).Validate(customerData, false)));
            var plugged = PlaceAhuWithDucts(1100, 200, 900, 180);
            // Connections[0] is the supply connection; with its status false, its airflow warning
            // disappears and only the extract one remains.
            plugged.Connections[0].ConnectionStatus = false;
            Assert.Contains("Extract air: pressure drop", Assert.Single(plugged.Validate(customerData, true)));
        }

        /// <summary>
        /// Overrides the update dialog so that it counts each opening and returns true.
        /// </summary>
        private class UpdatingApplication : RevitAhuPluginApplication
        {
            public int DialogsOpened;

            public UpdatingApplication() : base("BelviLix test", string.Empty) { }

            public override bool OpenUpdateDialog(List<PluginAhu> originalAhus, AhuProject projectOut, CustomerData customerData) => ++DialogsOpened > 0;
        }

        [Fact]
        public void UpdateOpensTheDialogForAReplacedUnitAndForOneWhoseComponentsAreToBeInstalled()
        {
            var original = XmlSerializeUtils.DeserializeObject<BelviLixAhu>(xml, BelviLixAhu.GetKnownTypes().ToArray());
            original.Instance = Place(symbols[0], new XYZ(10, 20, 0));
            var projectIn = new AhuProject();
            projectIn.Ahus.Add(original);
            var application = new UpdatingApplication();

            // A changed product code is expected to replace the unit, and the same code to refresh
            // it.
            foreach (var productCode in new[] { "OBR-12", "OBR-10" })
            {
                var updated = XmlSerializeUtils.DeserializeObject<BelviLixAhu>(xml, BelviLixAhu.GetKnownTypes().ToArray());
                updated.ProductCode = productCode;
                var projectOut = new AhuProject();
                projectOut.Ahus.Add(updated);

                Assert.True(application.UpdateAhus(projectIn, projectOut, customerData));
                Assert.Equal(productCode == "OBR-12" ? UpdateActions.REPLACE : UpdateActions.REFRESH, updated.UpdateAction);
                // In both cases the updated model takes over the placed instance of the original.
                Assert.Same(original.Instance, updated.Instance);
            }

            Assert.Equal(2, application.DialogsOpened);
        }

        [Fact]
        public void CopiedConnectionSystemsComeFromTheOriginalUnitsConnectors()
        {
            var original = PlaceAhuWithDucts(1000, 200, 900, 150);
            var updated = XmlSerializeUtils.DeserializeObject<BelviLixAhu>(xml, BelviLixAhu.GetKnownTypes().ToArray());

            // The updated copy has no ducts of its own; its connection systems come from the
            // placed original.
            Assert.True(updated.CopyConnectionSystems(original));

            // Connections keep their order, supply then extract, so each takes the UniqueId of the
            // system its duct joined.
            Assert.Equal(ducts["Supply air"].MEPSystem.UniqueId, updated.Connections[0].SystemID);
            Assert.Equal(ducts["Extract air"].MEPSystem.UniqueId, updated.Connections[1].SystemID);
            // The component's supply connection takes the same system as the unit's.
            Assert.Equal(updated.Connections[0].SystemID, updated.Childs[0].Connections[0].SystemID);
            Assert.Equal(updated.Connections.Select(c => c.SystemID), BelviLixMgr.GetBelviLixSystems(uiDoc, original.Instance).Select(s => s.ID));
        }

        [Fact]
        public void FamiliesAreMadeForTheUnitAndItsSelectedComponentsEachWithASolidBox()
        {
            Assert.Equal(new[] { "OBR-10", "SIL-1" }, symbols.Select(s => s.Name));

            // EditFamily opens the unit's family document, which must hold exactly one extrusion.
            var extrusion = (Extrusion)Assert.Single(new FilteredElementCollector(uiDoc.Document.EditFamily(symbols[0].Family)).OfClass(typeof(Extrusion)));
            Assert.True(extrusion.IsSolid);
            // Revit lengths are in feet of 304.8 mm, so the 1500 mm height becomes an end offset
            // of about 4.921 ft.
            Assert.Equal(1500 / 304.8, extrusion.EndOffset, 9);
            var corners = extrusion.Sketch.Profile.Single().Cast<Line>().Select(line => line.Start).ToList();
            // Converted back to millimetres and rounded to absorb floating-point error, the
            // corners span the 1200 mm width along X and the 3000 mm length along Y.
            Assert.Equal(new double[] { 0, 1200, 1200, 0 }, corners.Select(c => System.Math.Round(c.X * 304.8, 6)));
            Assert.Equal(new double[] { 0, 0, 3000, 3000 }, corners.Select(c => System.Math.Round(c.Y * 304.8, 6)));
        }

        [Fact]
        public void InstalledComponentTakesElevationVisiblePropertiesAndDocuments()
        {
            var ahu = XmlSerializeUtils.DeserializeObject<BelviLixAhu>(xml, BelviLixAhu.GetKnownTypes().ToArray());
            var component = (BelviLixAhuComponent)ahu.Childs[0];
            component.AddRevitCommandData(uiDoc, app);
            // Install fails while the component has no family symbol.
            Assert.False(component.Install());

            component.ElementSymbol = symbols[1];
            uiDoc.Selection.QueuePoint(XYZ.Zero);
            Assert.True(component.Install());

            var instance = component.Instance;
            Assert.Equal(instance.Id, component.ComponentId);
            double elevation = 0;
            Assert.True(new CElementParameters(instance).tryGetValue(BuiltInParameter.INSTANCE_ELEVATION_PARAM, ref elevation, DisplayUnitType.DUT_MILLIMETERS));
            Assert.Equal(450, elevation, 6);
            Assert.Equal("25 dB", instance.LookupParameter("Attenuation").AsString());
            // The hidden property still exists as a parameter but has no string value; a missing
            // parameter would make this line throw.
            Assert.Null(instance.LookupParameter("Mass").AsString());
            // Flow is stored in cubic feet per second: 1000 l/s divided by 28.316846592 litres per
            // cubic foot is about 35.3147.
            Assert.Equal(1000 / 28.316846592, instance.LookupParameter("Supply air Flow").AsDouble(), 9);
            // Each document is written as its description, type and content joined by bars.
            Assert.Contains("Data sheet|pdf|sil-1.pdf", instance.LookupParameter(CPluginAhuCreator.DocumentsParameter).AsString());
        }

        [Fact]
        public void DuctworkAirflowsAndPressureDropsAreReadFromThePickedDucts()
        {
            var ahu = PlaceAhuWithDucts(1000, 200, 900, 150);
            var pluginAhu = new PluginAhu();
            // Picks are queued in this order: supply duct, extract duct, then the unit instance.
            uiDoc.Selection.QueuePick(ducts["Supply air"], ducts["Extract air"], ahu.Instance);

            BelviLixMgr.GetAirFlowsAndPressureDrops(uiDoc, "Select ductworks", pluginAhu, false);

            Assert.Equal(1000, pluginAhu.Properties.GetPropertyValue<double>("AirFlowSupply_ls"), 6);
            Assert.Equal(200, pluginAhu.Properties.GetPropertyValue<double>("PressureDropSupply_Pa"), 6);
            Assert.Equal(900, pluginAhu.Properties.GetPropertyValue<double>("AirFlowExtract_ls"), 6);
            Assert.Equal(150, pluginAhu.Properties.GetPropertyValue<double>("PressureDropExtract_Pa"), 6);

            var cancelled = new PluginAhu();
            // This second call draws on what remains of the pick queue and adds no properties.
            BelviLixMgr.GetAirFlowsAndPressureDrops(uiDoc, "Select ductworks", cancelled, false);
            Assert.Empty(cancelled.Properties);
        }

        [Fact]
        public void SelectedUnitIsReadBackWithItsComponentsInstances()
        {
            var ahu = PlaceAhuWithDucts(1000, 200, 900, 150);
            // The component's family is placed on its own and linked to the unit through its id.
            var componentInstance = Place(symbols[1], new XYZ(0, 0, 0));
            ((BelviLixAhuComponent)ahu.Childs[0]).ComponentId = componentInstance.Id;
            ahu.SetComponentIds();
            // Sets the unit's elevation to 2500 mm, which is read back as its installation height.
            Modify(() => new CElementParameters(ahu.Instance).setValue(BuiltInParameter.INSTANCE_ELEVATION_PARAM, 2500, DisplayUnitType.DUT_MILLIMETERS));

            // The component is picked before the unit, yet the result is the single unit.
            uiDoc.Selection.QueuePick(componentInstance, ahu.Instance);
            var selected = BelviLixMgr.SelectBelviLixAhuOrComponent(app, uiDoc, "Select unit", true, customerData, false, false);

            var unit = Assert.IsType<BelviLixAhu>(Assert.Single(selected));
            Assert.Same(ahu.Instance, unit.Instance);
            Assert.Equal("OBR-10", unit.ProductCode);
            Assert.Equal(2500, unit.InstallationHeight_mm);
            Assert.Same(customerData, unit.CustomerData);
            Assert.Same(componentInstance, ((BelviLixAhuComponent)unit.Childs[0]).Instance);
            Assert.Equal("2020", unit.GetPlatformVersion());

            // With the pick queue empty, selection returns null.
            Assert.Null(BelviLixMgr.SelectBelviLixAhuOrComponent(app, uiDoc, "Select unit", true, customerData, false, false));
        }
    }
}
