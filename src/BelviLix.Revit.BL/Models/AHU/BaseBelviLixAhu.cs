/*
 * Keeps a Revit model of an air handling unit and its duct components in step with plugin data.
 * InstallToPureRevit turns the unit's XML into families, then places new instances or reuses or
 * replaces the existing one. It then writes parameters and documents, joins connectors to
 * mechanical and piping systems, and adds plugs. Connectors are matched to connections by position
 * in the instance's own coordinates, converted to millimetres. The same matching lets the unit
 * read airflow, pressure drop and system names back from connected ducts. Instance, UiDoc and
 * RvtApp are shared state, and AddRevitCommandData must run before any method that opens a
 * transaction, while UpdateAction decides whether instances are created, replaced or refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelviLix.Plugins.Models.AHU;
using Welvidor.RevitCommonUtils;
using System.Runtime.Serialization;
using System.Windows;
using System.Xml.Serialization;
using Application = Autodesk.Revit.ApplicationServices.Application;
using BelviLix.Plugins.Utils;
using BelviLix.Plugins.MagiDefines;
using Domain = Autodesk.Revit.DB.Domain;
using PipeSystemType = BelviLix.Plugins.Utils.PipeSystemType;
using BelviLix.Plugins.Revit.BL;
using System.Globalization;


namespace BelviLix.Plugins.Models.AHU
{
  [DataContract]
  [KnownType("GetKnownTypes")]
  public partial class BaseBelviLixAhu : PluginAhu
  {
    /// <summary>
    /// Revit reports connector origins in feet, so this factor turns them into millimetres before
    /// they are compared with connection positions, which the distance checks treat as millimetres;
    /// for example, 1.5 ft becomes 457.2 mm.
    /// </summary>
    private const double FeetToMillimeters = 304.8;
    private const double MillimetersToRevitInternalUnit = 0.00328084;
    private const double LiterPerSecondToRevitInternalUnit = 28.316846592000005;
    private const double PaToRevitInternalUnit = 0.3048;

    /// <summary>
    /// Set to the placed family instance after installation or replacement; Replace and PreReplace
    /// copy it into a replacement unit so the old placement can be read later.
    /// </summary>
    [XmlIgnore]
    public FamilyInstance Instance { get; set; }
    /// <summary>
    /// For a component, UpdateComponentSymbol sets this to the unit instance the component belongs
    /// to.
    /// </summary>
    [XmlIgnore]
    public FamilyInstance ParentInstance { get; set; }
    public string UserCode { get; set; }
    public string CustomPartGeometry_ACAD_BlockName { get; set; }
    public string MagiPartType { get; set; }
    [XmlIgnore] public FamilySymbol ElementSymbol { get; set; }
    /// <summary>
    /// Assigned only through AddRevitCommandData; every transaction in this class is opened on its
    /// Document, so it must be set first.
    /// </summary>
    [XmlIgnore]
    public UIDocument UiDoc { get; private set; }
    [XmlIgnore]
    public Application RvtApp { get; private set; }

    /// <summary>
    /// Shares its starting values with the deserialization hook so that both construction paths
    /// leave the same empty state.
    /// </summary>
    public BaseBelviLixAhu()
    {
      InitializeProperties();
    }

    /// <summary>
    /// Extends the base list with this class and its connection and component types so that
    /// serializers can resolve them; the KnownType attribute names this method, and XML round-trips
    /// elsewhere in the class pass its result.
    /// </summary>
    public static List<Type> GetKnownTypes()
    {
      var knownTypes = PluginAhu.GetKnownTypes();
      knownTypes.Add(typeof(BaseBelviLixAhu));
      knownTypes.Add(typeof(AutoCADAhuConnection));
      knownTypes.Add(typeof(BelviLixAhuConnection));
      knownTypes.Add(typeof(BelviLixAhuComponent));

      return knownTypes;
    }

    /// <summary>
    /// Data contract deserialization does not run constructors, so this hook resets the fields
    /// before member values are filled in.
    /// </summary>
    [OnDeserializing()]
    private void OnDeserializingMethod(StreamingContext context)
    {
      InitializeProperties();
    }

    /// <summary>
    /// Leaves the Revit handles null and the text fields empty, and marks the system type as not in
    /// use until real data or a placement arrives.
    /// </summary>
    private void InitializeProperties()
    {
      SystemID = String.Empty;
      SystemTypeID = EWA_SystemType.NOT_IN_USE;
      UserCode = String.Empty;
      CustomPartGeometry_ACAD_BlockName = String.Empty;
      MagiPartType = String.Empty;
      ElementSymbol = null;
      Instance = null;
      ParentInstance = null;
    }

    /// <summary>
    /// Hands the height and existing instance to the replacement and marks it REPLACE.
    /// InstallToPureRevit on the new unit then reads location, level, orientation and systems from
    /// that instance.
    /// </summary>
    public override bool Replace(PluginAhu newAhu)
    {
      newAhu.InstallationHeight_mm = InstallationHeight_mm;
      (newAhu as BaseBelviLixAhu).Instance = Instance;
      newAhu.UpdateAction = UpdateActions.REPLACE;
      newAhu.Selected = true;
      return true;
    }

    /// <summary>
    /// Sets up a replacement like Replace does, but leaves its height and selection state alone.
    /// </summary>
    public override bool PreReplace(PluginAhu newAhu)
    {
      newAhu.UpdateAction = UpdateActions.REPLACE;
      (newAhu as BaseBelviLixAhu).Instance = Instance;
      return true;
    }

    /// <summary>
    /// For every pipe connection on any child of the source, each connection of each own child with
    /// the same SystemType takes that SystemID. When several source connections share a system
    /// type, the one visited last wins.
    /// </summary>
    public override void CopyPipeConnectionSystemsForComponents(PluginAhu copyFromAhu)
    {
      foreach (PluginAhu component in copyFromAhu.Childs)
      {
        foreach (AhuConnection connection in component.Connections.Where(type => type.ConnectionType == CONNECTION_TYPE.PIPE))
        {
          foreach (PluginAhu currentComponent in Childs)
          {
            List<AhuConnection> conns = currentComponent.Connections.FindAll(conn => conn.SystemType == connection.SystemType);
            if (conns.Count > 0)
            {
              conns.ForEach(conn => conn.SystemID = connection.SystemID);
            }
          }
        }
      }
    }

    /// <summary>
    /// Must be called before Remove, transactions, version queries or installation, because those
    /// read UiDoc and RvtApp.
    /// </summary>
    public void AddRevitCommandData(UIDocument uiDocument, Application application)
    {
      UiDoc = uiDocument;
      RvtApp = application;
    }

    public override void SaveAhu()
    {
    }

    /// <summary>
    /// Deletes the placed instance in its own transaction and returns true even when nothing was
    /// placed; the Instance property still holds the deleted element afterwards.
    /// </summary>
    public override bool Remove()
    {
      if (Instance != null)
      {
        using (Transaction transaction = new Transaction(UiDoc.Document))
        {
          transaction.Start("Delete family instance");
          UiDoc.Document.Delete(Instance.Id);
          transaction.Commit();
        }
      }

      return true;
    }

    /// <summary>
    ///   this functions removes given family instance from equipment
    /// </summary>
    public bool Remove(FamilyInstance instance)
    {
      // This opens its own transaction, so it must not run while another transaction is open on
      // the same document; SetSystems calls it to delete the old unit during a replace.
      using (Transaction transaction = new Transaction(UiDoc.Document))
      {
        transaction.Start("Delete air handling unit");
        UiDoc.Document.Delete(instance.Id);
        transaction.Commit();
      }

      return true;
    }

    public override string GetPlatform()
    {
      return "Revit";
    }

    /// <summary>
    /// RvtApp is null until AddRevitCommandData has run.
    /// </summary>
    public override string GetPlatformVersion()
    {
      return RvtApp.VersionNumber;
    }

    /// <summary>
    /// Copies system assignments from a source unit connection by connection, matching on
    /// SystemTypeID. Own connections with no counterpart have their SystemID cleared and make the
    /// result false. Connector lookups run only when the source is a BelviLixAhu, but the component
    /// systems and offsets are copied in every case.
    /// </summary>
    public override bool CopyConnectionSystems(PluginAhu copyFromAhu)
    {
      bool result = true;

      SystemID = copyFromAhu.SystemID;
      if (copyFromAhu.Connections != null && copyFromAhu.Connections.Count > 0)
      {
        var belviLixAhu = copyFromAhu as BelviLixAhu;
        if (belviLixAhu != null)
        {
          // Reads connector data from the source unit's placed instance so that live Revit system
          // ids can be taken from it.
          List<ConnectorData> connectors = GetConnectors(belviLixAhu.Instance, belviLixAhu);

          foreach (AhuConnection connection in Connections)
          {
            AhuConnection connectionFrom = copyFromAhu.Connections.Find(con => con.SystemTypeID == connection.SystemTypeID);
            if (connectionFrom != null)
            {
              // && binds tighter than ||, so the first group matches only connectors typed
              // FabricationHangers with the same system type. The second alternative matches any
              // connector with the same SystemTypeID.
              ConnectorData connData = connectors.FirstOrDefault(conn =>
                                                                 conn.SystemType == connectionFrom.GetSystemTypeEWA() && conn.PipeSystemType == connectionFrom.GetPipeSystemType() && conn.SystemType != EWA_SystemType.NOT_IN_USE && conn.PipeSystemType == PipeSystemType.FabricationHangers ||
                                                                 (conn.SystemTypeID == connectionFrom.SystemTypeID));

              // "-1" means no system. SetDuctSystem skips it, so a connector found with no
              // MEPSystem leaves the connection unassigned. The source SystemID is used only when
              // no connector matched.
              string systemId = Convert.ToString(-1);
              if (connData != null)
              {
                if (connData.CConnector.MEPSystem != null)
                {
                  systemId = connData.CConnector.MEPSystem.UniqueId;
                }
              }
              else
              {
                systemId = connectionFrom.SystemID;
              }

              // Every own connection that shares this SystemTypeID gets the same id, not just the
              // current one.
              Connections.Where(conn => conn.SystemTypeID == connection.SystemTypeID).ToList().ForEach(data => data.SystemID = systemId);
              // Does nothing when no connector matched or the connector is not a duct connector.
              UpdateConnectionStatus(connData, connection);
            }
            else
            {
              connection.SystemID = String.Empty;
              result = false;
            }
          }
        }
      }

      // Runs after the per-connection pass so that component selections and offsets reflect the
      // copied ids.
      SetComponentSystemSelections();
      CopyPipeConnectionSystemsForComponents(copyFromAhu);
      CopyOffsetValues(copyFromAhu);

      return result;
    }

    /// <summary>
    /// Stores the related unit's element id on the first instance inside its own transaction.
    /// </summary>
    public void SetRelatedAhuId(FamilyInstance ahuInstance, FamilyInstance relatedAhuInstance)
    {
      Transaction transaction = new Transaction(UiDoc.Document, "Set related ahu id");

      transaction.Start();
      CPluginAhuCreator.setRelatedAhuId(ahuInstance, relatedAhuInstance.Id);

      transaction.Commit();
    }

    /// <summary>
    /// Returns 0 when no duct is connected at this connection. When a duct is found, it also
    /// refreshes Dp_Pa, Qv_ls and the system name on every connection with the same SystemTypeID.
    /// </summary>
    public override double GetAirflowFromDuct(AhuConnection connection)
    {
      Element duct = GetDuct(connection);
      double airflow = 0;
      if (duct != null)
      {
        airflow = GetAirflowFromDuct(duct, connection);
        UpdateDuctConnectionData(duct, connection);
      }

      return airflow;
    }

    /// <summary>
    /// pressureDrop acts as a running maximum. An input of 50 with a duct drop of -80 returns 80,
    /// an input of 100 returns 100, and with no duct the input comes back unchanged.
    /// </summary>
    public override double GetPressureDropFromDuct(AhuConnection connection, double pressureDrop)
    {
      Element duct = GetDuct(connection);
      if (duct != null)
      {
        GetPressureDropFromDuct(duct, connection, ref pressureDrop);
      }

      return pressureDrop;
    }

    public override void SetRelatedAhuId(PluginAhu relatedAhu)
    {
    }

    /// <summary>
    /// Reads elevations in millimetres from the unit and each child instance, rounded to 0.1 mm, so
    /// 2499.96 becomes 2500.0. A magnitude at or below 0.001 leaves the stored height untouched, so
    /// a zero or unreadable elevation never overwrites it.
    /// </summary>
    public void GetOffset()
    {
      double offset = 0;
      CElementParameters ahuInstanceParams = new CElementParameters(Instance);
      ahuInstanceParams.tryGetValue(BuiltInParameter.INSTANCE_ELEVATION_PARAM, ref offset, DisplayUnitType.DUT_MILLIMETERS);

      if (Math.Abs(offset) > 0.001)
      {
        InstallationHeight_mm = Math.Round(offset, 1);
      }

      foreach (PluginAhu component in Childs)
      {
        offset = 0;
        // Children that have not been placed keep offset 0 and are skipped by the threshold below.
        Instance ductComponentInstance = (component as BaseBelviLixAhu).Instance;
        if (ductComponentInstance != null)
        {
          CElementParameters ductComponentParams = new CElementParameters(ductComponentInstance);
          ductComponentParams.tryGetValue(BuiltInParameter.INSTANCE_ELEVATION_PARAM, ref offset, DisplayUnitType.DUT_MILLIMETERS);
        }

        if (Math.Abs(offset) > 0.001)
        {
          // Every child sharing this ID gets the height, not only the current object.
          Childs.Where(c => c.ID == component.ID).ToList().ForEach(t => t.InstallationHeight_mm = Math.Round(offset, 1));
        }
      }
    }

    /// <summary>
    /// Writes elevation, visible properties and connection values in one transaction. Properties
    /// become text with the unit appended, so 500 with unit mm becomes "500 mm". Connection
    /// parameters are named from the connection description plus Flow, Pressure drop or Sound
    /// generation.
    /// </summary>
    public void SetDuctComponentParameters(Element element, PluginAhu component)
    {
      Transaction transaction = new Transaction(UiDoc.Document, "Set duct component parameters");
      transaction.Start();

      CElementParameters componentParams = new CElementParameters(element);
      componentParams.setValue(BuiltInParameter.INSTANCE_ELEVATION_PARAM, component.InstallationHeight_mm, DisplayUnitType.DUT_MILLIMETERS);

      foreach (ModelProperty property in component.Properties)
      {
        if (component.Properties.GetVisibility(property.ID))
        {
          componentParams.setValue(property.Description, String.Format("{0} {1}", property.GetValue<string>(), property.Unit));
        }
      }

      string conDescription = String.Empty;
      foreach (AhuConnection con in component.Connections)
      {
        conDescription = ConnectionDescription.GetDescription(con.SystemTypeID);

        if (con.Properties.GetVisibility("Qv_ls"))
        {
          componentParams.setValue(String.Format("{0} {1}", conDescription, "Flow"), con.Qv_ls, DisplayUnitType.DUT_LITERS_PER_SECOND);
        }

        if (con.Properties.GetVisibility("Dp_Pa"))
        {
          componentParams.setValue(String.Format("{0} {1}", conDescription, "Pressure drop"), con.Dp_Pa, DisplayUnitType.DUT_PASCALS);
        }

        if (con.Properties.GetVisibility("SoundGeneration_dB"))
        {
          // Sound levels are joined with spaces and suffixed, so a list of 60, 62 and 58 becomes
          // "60 62 58 dB".
          string soundValues = String.Join(" ", con.SoundGeneration_dB.ToArray());
          componentParams.setValue(String.Format("{0} {1}", conDescription, "Sound generation"), String.Format("{0} {1}", soundValues, "dB"));
        }
      }

      transaction.Commit();
      // Runs after Commit because the document step opens a transaction of its own.
      SetDuctComponentDocuments(element, component);
    }

    /// <summary>
    /// Skips the transaction when there is no instance or the id list is empty.
    /// </summary>
    protected void SetComponentIdsToAhuInstance(FamilyInstance ahuInstance, List<ElementId> componentIds)
    {
      if (ahuInstance != null && componentIds.Count > 0)
      {
        Transaction transaction = new Transaction(UiDoc.Document, " Set component ids to ahu instance");
        transaction.Start();
        CPluginAhuCreator.setComponentIds(ahuInstance, componentIds);
        transaction.Commit();
      }
    }

    /// <summary>
    /// The base class has no drawing-based install and reports failure; subclasses may supply one.
    /// </summary>
    protected virtual bool InstallToDrw(bool move)
    {
      return false;
    }

    /// <summary>
    /// Builds families from the normalized XML, then handles each returned symbol by UpdateAction.
    /// CREATE and SWITCH place new instances, and if any symbol places none the method returns
    /// false at once. A mechanical equipment symbol otherwise reuses or replaces the unit instance.
    /// Other symbols only relink the matching child. It returns false when no families were
    /// created.
    /// </summary>
    protected bool InstallToPureRevit(string xmlData)
    {
      xmlData = ValidateXmlData(xmlData);
      string directory = InstallationInfo.GetInstance().GetInstallationDirectory();
      // Family templates are read from the FamilyTemplates folder under the installation
      // directory.
      List<FamilySymbol> familySymbols = new CPluginAhuCreator(RvtApp, UiDoc.Document, directory + "\\FamilyTemplates", xmlData).CreateFamilies();

      if (familySymbols == null || familySymbols.Count == 0)
      {
        MessageBox.Show("Family creation failed.", CustomerData.ApplicationName, MessageBoxButton.OK);
        return false;
      }

      FamilyInstance updatedInstance = null;
      List<BelviLixAhuComponent> updatedComponents = new List<BelviLixAhuComponent>();
      foreach (var familySymbol in familySymbols)
      {
        List<Element> instances = new List<Element>();
        // Only the first placed instance of a symbol is used further below.
        if (UpdateAction == UpdateActions.CREATE || UpdateAction == UpdateActions.SWITCH)
        {
          List<Element> created = new CInstanceCreator(RvtApp, UiDoc, familySymbol).placeInstances(true);
          if (created != null)
          {
            instances.AddRange(created);
          }

          if (instances.Count() <= 0)
          {
            return false;
          }
        }
        else if (familySymbol.Category.Id.IntegerValue == (int)BuiltInCategory.OST_MechanicalEquipment) //In use when refresh or update button is pressed
        {
          if (UpdateAction == UpdateActions.REPLACE)
          {
            // Builds a new instance at the old unit's position. The old one stays in Instance
            // until SetSystems has read its systems and deleted it.
            updatedInstance = ReplaceAhu(familySymbol);
          }
          else
          {
            updatedInstance = Instance;
          }

          instances.Add(updatedInstance);
        }
        else
        {
          // During an update, component symbols are not placed again; only the matching child's
          // symbol and parent are updated, and no instance is set up.
          var component = UpdateComponentSymbol(familySymbol);
          if (component == null)
          {
            throw new Exception("Cannot find ahu instance when family symbol is updated to the duct component data.");
          }

          updatedComponents.Add(component);
        }

        if (instances.Count() > 0)
        {
          FamilyInstance instance = null;

          // SetAhuSystems runs before Instance is reassigned because, on REPLACE, SetSystems reads
          // the old instance's connectors and deletes it. AddPlug runs after, because it must see
          // the new instance.
          if (familySymbol.Category.Id.IntegerValue == (int)BuiltInCategory.OST_MechanicalEquipment)
          {
            instance = (FamilyInstance)instances[0];
            SetAhuSystems(instance);
            SetAhuParametersAndDocuments(instance, this);
            Instance = instance;
            AddPlug();
          }
          else
          {
            instance = (FamilyInstance)instances[0];
            SetDuctComponentSystems(instance);
            SetDuctComponentParameters(instance);
          }
        }
      }

      // Children are replaced only when component symbols were relinked, in the order the symbols
      // came back from family creation.
      if (updatedComponents.Count > 0)
      {
        Childs.Clear();
        Childs.AddRange(updatedComponents);
      }

      return true;
    }

    /// <summary>
    /// Returns false as soon as an active duct connection whose duct reports a pressure drop shows
    /// a magnitude under 0.0001 Pa. Connections without a duct or without a readable drop do not
    /// fail the check.
    /// </summary>
    protected bool ValidatePressureDropValues()
    {
      List<AhuConnection> ductConnections = Connections.FindAll(conn => conn.ConnectionType.Contains(CONNECTION_TYPE.DUCT) && conn.ConnectionStatus);
      double minPressure = 0.0001;
      foreach (AhuConnection connection in ductConnections)
      {
        Element duct = GetDuct(connection);
        double pressureDrop = 0;
        if (GetPressureDropFromDuct(duct, connection, ref pressureDrop))
        {
          if (Math.Abs(pressureDrop) < minPressure)
          {
            return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Finds the HVAC connector of the unit instance whose position, in millimetres and the
    /// instance's own coordinates, lies within 0.0001 mm of the connection position. It then walks
    /// the network from that connector to the nearest duct and returns null when no connector
    /// matches.
    /// </summary>
    protected Element GetDuct(AhuConnection connection)
    {
      Element duct = null;
      double maxDistance = 0.0001;
      XYZ current = new XYZ(Convert.ToDouble(connection.PositionInMainPartCS.X), Convert.ToDouble(connection.PositionInMainPartCS.Y), Convert.ToDouble(connection.PositionInMainPartCS.Z));

      foreach (Connector conn in Instance.MEPModel.ConnectorManager.Connectors)
      {
        if (conn.Domain == Domain.DomainHvac)
        {
          // The inverse transform expresses the origin relative to the instance, so the match does
          // not depend on where the unit is placed or how it is rotated.
          XYZ localOrigin = ((FamilyInstance)conn.Owner).GetTransform().Inverse.OfPoint(conn.Origin);
          XYZ location = new XYZ(localOrigin.X * FeetToMillimeters, localOrigin.Y * FeetToMillimeters, localOrigin.Z * FeetToMillimeters);
          if (current.DistanceTo(location) < maxDistance)
          {
            duct = GetDuctNearConnector(conn, String.Empty);
            break;
          }
        }
      }

      return duct;
    }

    /// <summary>
    /// Marks every connection with the same SystemTypeID active when its duct connector has no plug
    /// and inactive when it does; pipe connectors and missing data change nothing.
    /// </summary>
    protected void UpdateConnectionStatus(ConnectorData connData, AhuConnection connection)
    {
      if (connData != null && connData.CConnector.Domain == Domain.DomainHvac)
      {
        Plug plug = new Plug();
        bool isPlugged = plug.IsPlugged(connData.CConnector);

        Connections.Where(conn => conn.SystemTypeID == connection.SystemTypeID).ToList().ForEach(data => data.ConnectionStatus = !isPlugged);
      }
    }

    /// <summary>
    /// The element must be a family instance with an MEP model; connectors that match no connection
    /// by position are left out of the list.
    /// </summary>
    protected List<ConnectorData> GetConnectors(Element element, BaseBelviLixAhu ahuOrComponent)
    {
      List<ConnectorData> connectors = new List<ConnectorData>();

      foreach (Connector conn in ((FamilyInstance)element).MEPModel.ConnectorManager.Connectors)
      {
        ConnectorData data = GetConnectorData(conn, ahuOrComponent);
        if (data != null)
        {
          connectors.Add(data);
        }
      }

      return connectors;
    }

    /// <summary>
    /// Children take the height of the source child that Compare matches; unmatched children keep
    /// their own height.
    /// </summary>
    private void CopyOffsetValues(PluginAhu copyFromAhu)
    {
      InstallationHeight_mm = copyFromAhu.InstallationHeight_mm;
      foreach (PluginAhu component in copyFromAhu.Childs)
      {
        Childs.Where(c => c.Compare(component)).ToList().ForEach(t => t.InstallationHeight_mm = component.InstallationHeight_mm);
      }
    }

    private void SetAhuFamilyParametersToReadonly()
    {
      if (RvtApp != null && Convert.ToUInt32(RvtApp.VersionNumber) > 2015)
      {
        if (Instance != null)
        {
          Document familyDoc = UiDoc.Document.EditFamily(Instance.Symbol.Family);

          Transaction transaction = new Transaction(familyDoc);
          transaction.Start("Set params to read-only");
          CElementParameters paramsahu = new CElementParameters(UiDoc.Document.GetElement(Instance.GetTypeId()));
          SetFamilyParameterToReadOnly(familyDoc, paramsahu, CSharedParamId.InstanceXSize);
          SetFamilyParameterToReadOnly(familyDoc, paramsahu, CSharedParamId.InstanceYSize);
          SetFamilyParameterToReadOnly(familyDoc, paramsahu, CSharedParamId.InstanceZSize);

          transaction.Commit();
          familyDoc.LoadFamily(UiDoc.Document, new FamilyLoadOption());
        }
      }
    }

    private void SetFamilyParameterToReadOnly(Document familyDoc, CElementParameters elemParams, CSharedParamId sharedParamId)
    {
      CSharedParamDef sharedParamDef = CParamDefs.instance(RvtApp).definition(sharedParamId);
      FamilyParameter fp = familyDoc.FamilyManager.get_Parameter(sharedParamDef.guid);

      if (fp == null)
      {
        fp = familyDoc.FamilyManager.AddParameter(sharedParamDef.externalDefinition, BuiltInParameterGroup.PG_DATA, false);
      }

      double value = 0;
      elemParams.tryGetValue(sharedParamId, ref value, DisplayUnitType.DUT_MILLIMETERS);
      familyDoc.FamilyManager.SetFormula(fp, value.ToString());
    }

    /// <summary>
    /// Writes unit parameters in one transaction. Elevation is set only on CREATE, because
    /// ReplaceAhu copies it itself and other paths keep the placed value. Negative pressure rises
    /// are written as 0, so -20 Pa becomes 0.
    /// </summary>
    private void SetAhuParametersAndDocuments(Element element, PluginAhu ahu)
    {
      Transaction transaction = new Transaction(UiDoc.Document, "Set ahu parameters");
      transaction.Start();

      CElementParameters ahuParams = new CElementParameters(element);
      if (UpdateAction == UpdateActions.CREATE)
      {
        ahuParams.setValue(BuiltInParameter.INSTANCE_ELEVATION_PARAM, ahu.InstallationHeight_mm, DisplayUnitType.DUT_MILLIMETERS);
      }

      double pressureSupply = 0;
      if (ahu.PressureRiseSupply > 0)
      {
        pressureSupply = ahu.PressureRiseSupply;
      }

      double pressureExtract = 0;
      if (ahu.PressureRiseExtract > 0)
      {
        pressureExtract = ahu.PressureRiseExtract;
      }

      ahuParams.setValue("Pressure rise, supply", pressureSupply, DisplayUnitType.DUT_PASCALS);
      ahuParams.setValue("Pressure rise, extract", pressureExtract, DisplayUnitType.DUT_PASCALS);

      string propertyDesc = String.Empty;
      foreach (ModelProperty property in ahu.Properties)
      {
        if (ahu.Properties.GetVisibility(property.ID))
        {
          propertyDesc = property.Description;
          StaticUtils.RemoveIllegalRevitCharacters(ref propertyDesc);
          // The unit string, compared case-insensitively, decides the display unit; unknown units
          // are written as text like "12 kg".
          switch (property.Unit.ToLower())
          {
            case "pa":
              // Pascal values are read as integers, while flow values are read as doubles.
              ahuParams.setValue(propertyDesc, property.GetValue<int>(), DisplayUnitType.DUT_PASCALS);
              break;
            case "l/s":
              ahuParams.setValue(propertyDesc, property.GetValue<double>(), DisplayUnitType.DUT_LITERS_PER_SECOND);
              break;
            case "m3/h":
              ahuParams.setValue(propertyDesc, property.GetValue<double>(), DisplayUnitType.DUT_CUBIC_METERS_PER_HOUR);
              break;
            case "m3/s":
              ahuParams.setValue(propertyDesc, property.GetValue<double>(), DisplayUnitType.DUT_CUBIC_METERS_PER_SECOND);
              break;
            default:

              ahuParams.setValue(propertyDesc, String.Format("{0} {1}", property.GetValue<string>(), property.Unit));
              break;
          }
        }
      }

      // Connection parameters are named from the connection description followed by the property
      // description.
      foreach (AhuConnection conn in ahu.Connections)
      {
        propertyDesc = ConnectionDescription.GetDescription(conn.SystemTypeID);

        foreach (ModelProperty property in conn.Properties)
        {
          double parsedValue = 0;
          // Parsing under invariant culture only gates the write; the value written still comes
          // from GetValue, not parsedValue.
          bool ret = double.TryParse(property.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out parsedValue);
          switch (property.ID)
          { 
            case "Qv_ls":
              if (ret)
              {
                ahuParams.setValue(String.Format("{0} {1}", propertyDesc, property.Description), property.GetValue<double>(), DisplayUnitType.DUT_LITERS_PER_SECOND);
              }

              break;
            case "Dp_Pa":
              if (ret)
              {
                ahuParams.setValue(String.Format("{0} {1}", propertyDesc, property.Description), property.GetValue<double>(), DisplayUnitType.DUT_PASCALS);
              }

              break;
            case "AirFlowMin_ls":
              if (ret)
              {
                ahuParams.setValue(String.Format("{0} {1}", propertyDesc, property.Description), property.GetValue<double>(), DisplayUnitType.DUT_LITERS_PER_SECOND);
              }

              break;
            case "AirFlowMax_ls":
              if (ret)
              {
                ahuParams.setValue(String.Format("{0} {1}", propertyDesc, property.Description), property.GetValue<double>(), DisplayUnitType.DUT_LITERS_PER_SECOND);
              }

              break;
            case "AirFlowOperationPointMin_ls":
              if (ret)
              {
                ahuParams.setValue(String.Format("{0} {1}", propertyDesc, property.Description), property.GetValue<double>(), DisplayUnitType.DUT_LITERS_PER_SECOND);
              }

              break;
            case "AirFlowOperationPointMax_ls":
              if (ret)
              {
                ahuParams.setValue(String.Format("{0} {1}", propertyDesc, property.Description), property.GetValue<double>(), DisplayUnitType.DUT_LITERS_PER_SECOND);
              }

              break;
            case "SoundGeneration_dB":
              // Sound values are written as text without the parse check.
              ahuParams.setValue(String.Format("{0} {1}", propertyDesc, property.Description), String.Format("{0} {1}", property.GetValue<string>(), "dB"));
              break;
            case "DpMin_pa":
              if (ret)
              {
                ahuParams.setValue(String.Format("{0} {1}", propertyDesc, property.Description), property.GetValue<double>(), DisplayUnitType.DUT_PASCALS);
              }

              break;
            case "DpMax_pa":
              if (ret)
              {
                ahuParams.setValue(String.Format("{0} {1}", propertyDesc, property.Description), property.GetValue<double>(), DisplayUnitType.DUT_PASCALS);
              }

              break;
            default:
              break;
          }
        }
      }

      transaction.Commit();
      // Runs after Commit because the document step opens a transaction of its own.
      SetAhuDocuments(element, this);
    }

    /// <summary>
    /// Opens a transaction only when the unit has documents to attach.
    /// </summary>
    private void SetAhuDocuments(Element element, PluginAhu ahu)
    {
      if (ahu.Documents != null && ahu.Documents.Count > 0)
      {
        FamilyInstance instance = (FamilyInstance)element;
        if (instance == null)
        {
          throw new Exception("Cannot find air handling unit instance when trying to set documents.");
        }

        Transaction transaction = new Transaction(UiDoc.Document, "Set ahu documents");
        transaction.Start();

        SetDocuments(instance, ahu.Documents);

        transaction.Commit();
      }
    }

    /// <summary>
    /// Opens a transaction only when the component has documents to attach.
    /// </summary>
    private void SetDuctComponentDocuments(Element element, PluginAhu component)
    {
      if (component.Documents != null && component.Documents.Count > 0)
      {
        FamilyInstance instance = (FamilyInstance)element;
        if (instance == null)
        {
          throw new Exception("Cannot find duct component instance when trying to set documents.");
        }

        Transaction transaction = new Transaction(UiDoc.Document, "Set duct component documents");
        transaction.Start();

        SetDocuments(instance, component.Documents);

        transaction.Commit();
      }
    }

    /// <summary>
    /// Clears existing documents and then adds every entry except those typed "url". With an empty
    /// list the earlier documents stay in place.
    /// </summary>
    private void SetDocuments(FamilyInstance instance, DocumentProperties documentProperties)
    {
      if (documentProperties != null && documentProperties.Count > 0)
      {
        CPluginAhuCreator.clearDocuments(instance);
        foreach (DocumentProperty doc in documentProperties.Where(doc => doc.Type != "url"))
        {
          CPluginAhuCreator.addDocument(instance, doc.Description, doc.Type, doc.Content);
        }
      }
    }

    /// <summary>
    /// Returns true whenever the duct's pressure drop parameter was read, even if it did not raise
    /// the maximum. A null duct or an unreadable parameter returns false and leaves pressureDrop
    /// untouched.
    /// </summary>
    private bool GetPressureDropFromDuct(Element ductElement, AhuConnection connection, ref double pressureDrop)
    {
      if (ductElement != null)
      {
        CElementParameters ductElementParams = new CElementParameters(ductElement);

        double drop = 0;
        if (ductElementParams.tryGetValue(CSharedParamId.CEleFlowPressureDrop, ref drop, DisplayUnitType.DUT_PASCALS))
        {
          drop = Math.Abs(drop);
          if (drop > pressureDrop)
          {            
            pressureDrop = drop;
          }
          
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Starts the running maximum at 0, so connections receive the absolute duct drop. Only the
    /// first connector of the duct curve supplies the system name, and an empty name leaves the
    /// names unchanged.
    /// </summary>
    private void UpdateDuctConnectionData(Element ductElement, AhuConnection connection)
    {
      
      double pressureDrop = 0;
      GetPressureDropFromDuct(ductElement, connection, ref pressureDrop);

      double airflow = GetAirflowFromDuct(ductElement, connection);

      Connections.Where(c => c.SystemTypeID == connection.SystemTypeID).ToList().ForEach(data => data.Dp_Pa = pressureDrop);
      Connections.Where(c => c.SystemTypeID == connection.SystemTypeID).ToList().ForEach(data => data.Qv_ls = airflow);

      MEPCurve mep = (MEPCurve)ductElement;
      string systemName = String.Empty;
      foreach (Connector conn in mep.ConnectorManager.Connectors)
      {
        systemName = conn.MEPSystem.Name;
        break;
      }

      if (!String.IsNullOrEmpty(systemName))
      {
        Connections.Where(c => c.SystemTypeID == connection.SystemTypeID).ToList().ForEach(data => data.Name = systemName);
      }
    }

    /// <summary>
    /// Delegates to SetSystems with this unit as the source of connections.
    /// </summary>
    private void SetAhuSystems(Element element)
    {
      BaseBelviLixAhu ahu = this as BaseBelviLixAhu;
      if (ahu == null)
      {
        throw new Exception("Cannot get the air handling unit when trying to set systems.");
      }

      SetSystems(element, ahu);
    }

    /// <summary>
    /// The component ID comes from the XML stored on the placed instance. A child with that ID must
    /// exist, but SetSystems receives the deserialized copy.
    /// </summary>
    private void SetDuctComponentSystems(FamilyInstance instance)
    {
      string xmlData = CPluginAhuCreator.getXmlData(instance);

      BelviLixAhuComponent component = XmlSerializeUtils.DeserializeObject<BelviLixAhuComponent>(xmlData, BelviLixAhu.GetKnownTypes().ToArray());
      if (Childs.FirstOrDefault(c => c.ID == component.ID) == null)
      {
        throw new Exception("Cannot find the duct component ID when trying to set systems.");
      }

      BaseBelviLixAhu ductComponent = component as BaseBelviLixAhu;
      if (ductComponent == null)
      {
        throw new Exception("Cannot get the duct component when trying to set systems.");
      }

      SetSystems(instance, ductComponent);
    }

    /// <summary>
    /// Returns data only for curve, end or physical connectors that sit within 0.0001 mm of a
    /// connection of matching kind. The search stops at the first position match, even if that
    /// match produces no data.
    /// </summary>
    private ConnectorData GetConnectorData(Connector conn, BaseBelviLixAhu ahuOrComponent)
    {
      double maxDistance = 0.0001;
      ConnectorData value = null;
      if (conn.ConnectorType == ConnectorType.Curve || conn.ConnectorType == ConnectorType.End || conn.ConnectorType == ConnectorType.Physical)
      {
        if (conn.Domain == Domain.DomainHvac)
        {
          foreach (AhuConnection ahuConnection in ahuOrComponent.Connections.Where(type => type.ConnectionType == CONNECTION_TYPE.DUCT))
          {
            XYZ current = new XYZ(Convert.ToDouble(ahuConnection.PositionInMainPartCS.X), Convert.ToDouble(ahuConnection.PositionInMainPartCS.Y), Convert.ToDouble(ahuConnection.PositionInMainPartCS.Z));
            XYZ location = GetConnectorLocation(conn);

            if (current.DistanceTo(location) < maxDistance)
            {
              // Supply, exhaust and return connectors carry the connection's SystemTypeID; other
              // duct system types give null.
              if (conn.DuctSystemType == DuctSystemType.SupplyAir)
              {
                if (conn.AssignedFlowDirection == FlowDirectionType.Out)
                {
                  value = new ConnectorData(ahuConnection.SystemTypeID, conn);
                }
                else
                {
                  value = new ConnectorData(ahuConnection.SystemTypeID, conn);
                }
              }
              else if (conn.DuctSystemType == DuctSystemType.ExhaustAir || conn.DuctSystemType == DuctSystemType.ReturnAir)
              {
                value = new ConnectorData(ahuConnection.SystemTypeID, conn);
              }

              break;
            }
          }
        }

        if (conn.Domain == Domain.DomainPiping)
        {
          foreach (AhuConnection pipeConnection in ahuOrComponent.Connections.Where(type => type.ConnectionType == CONNECTION_TYPE.PIPE))
          {
            XYZ current = new XYZ(Convert.ToDouble(pipeConnection.PositionInMainPartCS.X), Convert.ToDouble(pipeConnection.PositionInMainPartCS.Y), Convert.ToDouble(pipeConnection.PositionInMainPartCS.Z));
            XYZ location = GetConnectorLocation(conn);

            if (current.DistanceTo(location) < maxDistance)
            {
              // Heating and cooling share the return/supply pair and differ only by pipe type.
              // Heating uses DHWPipe and cooling uses OtherPipe, and SetDuctAndPipeSystems
              // reverses this mapping.
              if (pipeConnection.SystemType == SYSTEM_TYPE.HEATING_INLET)
              {
                value = new ConnectorData(EWA_SystemType.PrimaryHeatingReturn, PipeSystemType.DHWPipe, conn);
              }
              else if (pipeConnection.SystemType == SYSTEM_TYPE.HEATING_OUTLET)
              {
                value = new ConnectorData(EWA_SystemType.PrimaryHeatingSupply, PipeSystemType.DHWPipe, conn);
              }
              else if (pipeConnection.SystemType == SYSTEM_TYPE.COOLING_INLET)
              {
                value = new ConnectorData(EWA_SystemType.PrimaryHeatingReturn, PipeSystemType.OtherPipe, conn);
              }
              else if (pipeConnection.SystemType == SYSTEM_TYPE.COOLING_OUTLET)
              {
                value = new ConnectorData(EWA_SystemType.PrimaryHeatingSupply, PipeSystemType.OtherPipe, conn);
              }

              break;
            }
          }
        }
      }

      return value;
    }

    /// <summary>
    /// Gives the connector origin in millimetres in the owner instance's coordinates, the same
    /// frame as connection positions.
    /// </summary>
    private XYZ GetConnectorLocation(Connector conn)
    {
      XYZ localOrigin = ((FamilyInstance)conn.Owner).GetTransform().Inverse.OfPoint(conn.Origin);
      return new XYZ((localOrigin.X * FeetToMillimeters), (localOrigin.Y * FeetToMillimeters), (localOrigin.Z * FeetToMillimeters));
    }

    /// <summary>
    /// Does nothing on REFRESH. On REPLACE, the old instance's system memberships are carried over
    /// to matching connectors on the new element, and the old instance is deleted. Remaining
    /// unconnected end connectors then get systems from stored SystemIDs. Otherwise every connector
    /// gets its system from stored SystemIDs.
    /// </summary>
    protected void SetSystems(Element element, BaseBelviLixAhu ahuOrComponent)
    {
      if (UpdateAction != UpdateActions.REFRESH) //When updating or creating
      {
        List<ConnectorData> connectors = GetConnectors(element, ahuOrComponent);
        FilteredElementCollector mechanicalSystemCollector = new FilteredElementCollector(UiDoc.Document);
        mechanicalSystemCollector.WherePasses(new ElementClassFilter(typeof(MechanicalSystem)));
        List<MechanicalSystem> mechanicalSystems = mechanicalSystemCollector.ToElements().Cast<MechanicalSystem>().ToList();

        FilteredElementCollector pipingSystemCollector = new FilteredElementCollector(UiDoc.Document);
        pipingSystemCollector.WherePasses(new ElementClassFilter(typeof(PipingSystem)));
        List<PipingSystem> pipeSystems = pipingSystemCollector.ToElements().Cast<PipingSystem>().ToList();

        if (UpdateAction == UpdateActions.REPLACE)
        {
          FamilyInstance instance = (FamilyInstance)element;

          if (instance == null || ahuOrComponent.Instance == null)
          {
            throw new Exception("Cannot get the instance when trying to set systems.");
          }

          Dictionary<Connector, MechanicalSystem> ductAllocations = new Dictionary<Connector, MechanicalSystem>();
          Dictionary<Connector, PipingSystem> pipeAllocations = new Dictionary<Connector, PipingSystem>();

          // Allocations are collected before Remove, because deleting the old instance removes the
          // connectors they are read from.
          foreach (ConnectorData connFromInstance in GetConnectors(ahuOrComponent.Instance, ahuOrComponent))
          {
            if (connFromInstance.CConnector.MEPSystem != null)
            {
              if (connFromInstance.CConnector.Owner.Id == ahuOrComponent.Instance.Id)
              {
                if (connFromInstance.CConnector.ConnectorType == ConnectorType.Curve || connFromInstance.CConnector.ConnectorType == ConnectorType.End || connFromInstance.CConnector.ConnectorType == ConnectorType.Physical)
                {
                  if (connFromInstance.CConnector.Domain == Domain.DomainHvac)
                  {
                    // A new connector counts as the same when SystemTypeID, owner, domain, duct
                    // system type and flow direction all agree.
                    var connData = connectors.FirstOrDefault(conn => conn.SystemTypeID == connFromInstance.SystemTypeID && conn.CConnector.Owner.Id == element.Id
                                                                     && conn.CConnector.Domain == connFromInstance.CConnector.Domain && conn.CConnector.DuctSystemType == connFromInstance.CConnector.DuctSystemType
                                                                     && conn.CConnector.AssignedFlowDirection == connFromInstance.CConnector.AssignedFlowDirection);

                    if (connData != null)
                    {
                      MechanicalSystem system = mechanicalSystems.FirstOrDefault(m => m.UniqueId == connFromInstance.CConnector.MEPSystem.UniqueId);
                      // Only system type ids that this unit's own connections carry, with a
                      // non-blank value, are carried over.
                      if (system != null && Connections.FirstOrDefault(conn => conn.SystemTypeID == connData.SystemTypeID && !string.IsNullOrWhiteSpace(conn.SystemTypeID)) != null)
                      {
                        // Each new connector can be allocated once; a second old connector
                        // matching the same new one makes Add throw.
                        ductAllocations.Add(connData.CConnector, system);
                      }
                    }
                  }
                  else if (connFromInstance.CConnector.Domain == Domain.DomainPiping)
                  {
                    var connData = connectors.FirstOrDefault(conn => conn.SystemType == connFromInstance.SystemType && conn.PipeSystemType == connFromInstance.PipeSystemType && conn.CConnector.Owner.Id == element.Id
                                                                     && conn.CConnector.Domain == connFromInstance.CConnector.Domain && conn.CConnector.PipeSystemType == connFromInstance.CConnector.PipeSystemType
                                                                     && conn.CConnector.AssignedFlowDirection == connFromInstance.CConnector.AssignedFlowDirection);
                    if (connData != null)
                    {
                      PipingSystem system = pipeSystems.FirstOrDefault(m => m.UniqueId == connFromInstance.CConnector.MEPSystem.UniqueId);
                      if (system != null && Connections.FirstOrDefault(conn => conn.GetSystemTypeEWA() == connData.SystemType) != null)
                      {
                        pipeAllocations.Add(connData.CConnector, system);
                      }
                    }
                  }
                }
              }
            }
          }

          Remove(ahuOrComponent.Instance);

          foreach (KeyValuePair<Connector, MechanicalSystem> allocation in ductAllocations)
          {
            SetConnectorToMechanicalSystem(allocation.Key, allocation.Value);
          }

          foreach (KeyValuePair<Connector, PipingSystem> allocation in pipeAllocations)
          {
            SetConnectorToPipingSystem(allocation.Key, allocation.Value);
          }

          // Only end connectors still without a system after the carry-over get a system from
          // stored SystemIDs.
          foreach (Connector conn in instance.MEPModel.ConnectorManager.Connectors)
          {
            if (conn.MEPSystem == null && conn.Owner.Id == instance.Id && conn.ConnectorType == ConnectorType.End)
            {
              ConnectorData connData = GetConnectorData(conn, ahuOrComponent);
              if (connData != null)
              {
                SetDuctAndPipeSystems(ahuOrComponent, element, connData, mechanicalSystems, pipeSystems);
              }
            }
          }
        }
        else
        {
          foreach (ConnectorData connData in connectors)
          {
            SetDuctAndPipeSystems(ahuOrComponent, element, connData, mechanicalSystems, pipeSystems);
          }
        }
      }
    }

    /// <summary>
    /// Duct connectors, typed FabricationHangers with a SystemTypeID, go to the first sorted duct
    /// connection with that id. Pipe connectors map back through the return/supply and pipe-type
    /// pairs to heating or cooling inlet and outlet connections. Data marked not in use is ignored.
    /// </summary>
    private void SetDuctAndPipeSystems(BaseBelviLixAhu ahuOrComponent, Element element, ConnectorData connData, List<MechanicalSystem> mechanicalSystems, List<PipingSystem> pipeSystems)
    {
      if (!String.IsNullOrEmpty(connData.SystemTypeID) && connData.PipeSystemType == PipeSystemType.FabricationHangers)
      {
        List<AhuConnection> connections = ahuOrComponent.SortDuctConnections();
        SetDuctSystem(connData.CConnector, connections.FirstOrDefault(c => c.SystemTypeID == connData.SystemTypeID), mechanicalSystems, element);
      }
      else
      {
        if (connData.SystemType != EWA_SystemType.NOT_IN_USE && connData.PipeSystemType != PipeSystemType.FabricationHangers)
        {
          List<AhuConnection> heatingInlet = ahuOrComponent.Connections.FindAll(connection => connection.SystemType == SYSTEM_TYPE.HEATING_INLET);
          List<AhuConnection> heatingOutlet = ahuOrComponent.Connections.FindAll(connection => connection.SystemType == SYSTEM_TYPE.HEATING_OUTLET);
          List<AhuConnection> coolingInlet = ahuOrComponent.Connections.FindAll(connection => connection.SystemType == SYSTEM_TYPE.COOLING_INLET);
          List<AhuConnection> coolingOutlet = ahuOrComponent.Connections.FindAll(connection => connection.SystemType == SYSTEM_TYPE.COOLING_OUTLET);

          switch (connData.SystemType)
          {
            case EWA_SystemType.PrimaryHeatingReturn:
              if (connData.PipeSystemType == PipeSystemType.DHWPipe)
              {
                SetPipeSystem(connData.CConnector, heatingInlet, pipeSystems);
              }
              else
              {
                SetPipeSystem(connData.CConnector, coolingInlet, pipeSystems);
              }

              break;

            case EWA_SystemType.PrimaryHeatingSupply:
              if (connData.PipeSystemType == PipeSystemType.DHWPipe)
              {
                SetPipeSystem(connData.CConnector, heatingOutlet, pipeSystems);
              }
              else
              {
                SetPipeSystem(connData.CConnector, coolingOutlet, pipeSystems);
              }

              break;

            default:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Finds the child whose ID matches the component XML stored on the family and links it to the
    /// new symbol and the unit instance. It returns null when no child matches, and the caller
    /// treats that as an error.
    /// </summary>
    private BelviLixAhuComponent UpdateComponentSymbol(FamilySymbol componentSymbol)
    {
      if (Instance == null)
      {
        throw new Exception("Cannot find ahu instance when family symbol is updated to the duct component data.");
      }

      string xmlData = CPluginAhuCreator.getXmlData(componentSymbol.Family);
      BelviLixAhuComponent comp = XmlSerializeUtils.DeserializeObject<BelviLixAhuComponent>(xmlData, BelviLixAhuComponent.GetKnownTypes().ToArray());

      foreach (BelviLixAhuComponent component in Childs)
      {
        if (component.ID == comp.ID)
        {
          component.ElementSymbol = componentSymbol;
          component.ParentInstance = Instance;
          return component;
        }
      }

      return null;
    }

    /// <summary>
    /// Records the placed element id on every child with the deserialized component's ID, then
    /// writes that child's parameters.
    /// </summary>
    private void SetDuctComponentParameters(FamilyInstance instance)
    {
      string xmlData = CPluginAhuCreator.getXmlData(instance);

      BelviLixAhuComponent component = XmlSerializeUtils.DeserializeObject<BelviLixAhuComponent>(xmlData, BelviLixAhu.GetKnownTypes().ToArray());
      PluginAhu comp = Childs.FirstOrDefault(c => c.ID == component.ID);
      if (comp == null)
      {
        throw new Exception("Appropriate duct component not found when updating duct component parameters.");
      }

      Childs.Where(c => c.ID == component.ID).Cast<BelviLixAhuComponent>().ToList().ForEach(i => i.ComponentId = instance.Id);
      SetDuctComponentParameters(instance, comp);
    }

    /// <summary>
    /// Recreates the unit with a new symbol at the old point and level, in three separate
    /// transactions: place, rotate and copy elevation. Plugs on the old connectors are deleted
    /// first.
    /// </summary>
    private FamilyInstance ReplaceAhu(FamilySymbol familySymbol)
    {
      FamilyInstance updatedAhuInstance = null;
      Transaction replaceTransaction = new Transaction(UiDoc.Document);
      Level ahuLevel = UiDoc.Document.GetElement(Instance.LevelId) as Level;
      LocationPoint ahuLocation = Instance.Location as LocationPoint;
      // With a hand of (1,0,0) and a facing of (0,1,0), the hand argument becomes their cross
      // product (0,0,1), and the facing argument becomes the old hand (1,0,0).
      XYZ handOrientation = Instance.HandOrientation.CrossProduct(Instance.FacingOrientation);
      XYZ facingOrientation = Instance.HandOrientation;

      Plug plug = new Plug(UiDoc);
      foreach (Connector conn in Instance.MEPModel.ConnectorManager.Connectors)
      {
        plug.DeletePlug(conn);
      }

      replaceTransaction.Start("Replace air handling unit");
      familySymbol.Activate();

      updatedAhuInstance = UiDoc.Document.Create.NewFamilyInstance(ahuLocation.Point, familySymbol, ahuLevel, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
      replaceTransaction.Commit();

      replaceTransaction.Start("Rotate air handling unit");
      CInstanceCreator.rotateInstance(updatedAhuInstance, facingOrientation, handOrientation);
      replaceTransaction.Commit();

      double offset = 0;
      replaceTransaction.Start("Set offset");      
      FailureHandlingOptions failOpt = replaceTransaction.GetFailureHandlingOptions();
      // Failures raised while setting the elevation go through PreprocessFailure and are cleared
      // if the transaction rolls back.
      failOpt.SetClearAfterRollback(true); 
      failOpt.SetFailuresPreprocessor(new PreprocessFailure());
      replaceTransaction.SetFailureHandlingOptions(failOpt);
      CElementParameters ahuInstanceParams = new CElementParameters(Instance);
      ahuInstanceParams.tryGetValue(BuiltInParameter.INSTANCE_ELEVATION_PARAM, ref offset, DisplayUnitType.DUT_MILLIMETERS);

      CElementParameters updatedInstanceParams = new CElementParameters(updatedAhuInstance);
      updatedInstanceParams.setValue(BuiltInParameter.INSTANCE_ELEVATION_PARAM, offset, DisplayUnitType.DUT_MILLIMETERS);
      replaceTransaction.Commit();

      if (updatedAhuInstance == null)
      {
        throw new Exception("Cannot get ahu instance when ahu is going to replace the old ahu.");
      }

      return updatedAhuInstance;
    }  

    /// <summary>
    /// Falls back to the connection's stored Qv_ls when there is no duct or the flow parameter
    /// cannot be read.
    /// </summary>
    private double GetAirflowFromDuct(Element ductElement, AhuConnection connection)
    {
      double airflow = connection.Qv_ls;
      if (ductElement != null)
      {
        double qv = 0;
        CElementParameters ductElementParams = new CElementParameters(ductElement);
        if (ductElementParams.tryGetValue(BuiltInParameter.RBS_DUCT_FLOW_PARAM, ref qv, DisplayUnitType.DUT_LITERS_PER_SECOND))
        {
          airflow = qv;
        }
      }

      return airflow;
    }

    /// <summary>
    /// Walks connected elements until it reaches a duct or flex duct. Any other owner is treated as
    /// a family instance, and its HVAC connectors are searched recursively. The element just left
    /// is passed as ignored so the walk does not turn back. For unit, elbow and duct, the elbow's
    /// connector back to the unit gives null and its other connector returns the duct.
    /// </summary>
    private Element GetDuctNearConnector(Connector connector, string ignoredElementId)
    {
      if (connector.MEPSystem != null && connector.IsConnected)
      {
        ConnectorSet allRefs = connector.AllRefs;
        if (allRefs != null)
        {
          foreach (Connector connectedConnector in allRefs)
          {
            if (connectedConnector.ConnectorType == ConnectorType.Curve || connectedConnector.ConnectorType == ConnectorType.End || connectedConnector.ConnectorType == ConnectorType.Physical)
            {
              Element owner = connectedConnector.Owner;
              // Meeting the element just left ends this branch with null; the caller then tries
              // its next connector.
              if (ignoredElementId.Equals(owner.Id.ToString()))
                return null;

              int catId = owner.Category.Id.IntegerValue;
              if (catId == (int)BuiltInCategory.OST_DuctCurves || catId == (int)BuiltInCategory.OST_FlexDuctCurves)
              {
                return owner;
              }

              FamilyInstance instance = (FamilyInstance)owner;
              foreach (Connector conn in instance.MEPModel.ConnectorManager.Connectors)
              {
                if (conn.Domain == Domain.DomainHvac)
                {
                  Element result = GetDuctNearConnector(conn, connector.Owner.Id.ToString());
                  if (result != null)
                  {
                    return result;
                  }
                }
              }
            }
          }
        }
      }

      return null;
    }

    /// <summary>
    /// Adds a plug on every end duct connector of the unit whose connection is inactive, placed on
    /// the unit's level. Nothing happens on REFRESH, and a failed plug creation throws.
    /// </summary>
    private void AddPlug()
    {
      if (UpdateAction == UpdateActions.REFRESH)
      {
        return;
      }
      if (Instance == null)
      {
        throw new Exception("Cannot get the air handling unit instance when add plug feature is called.");
      }

      Level ahuLevel = GetLevel();
      foreach (Connector conn in Instance.MEPModel.ConnectorManager.Connectors)
      {
        if (conn.Domain == Domain.DomainHvac && conn.Owner.Id == Instance.Id && conn.ConnectorType == ConnectorType.End)
        {
          ConnectorData connData = GetConnectorData(conn, this);
          if (connData != null && Connections.FirstOrDefault(c => c.SystemTypeID == connData.SystemTypeID && !c.ConnectionStatus) != null)
          {
            Plug plug = new Plug(UiDoc);
            XYZ connLocation = GetConnectorLocation(connData.CConnector);

            if (!plug.CreatePlug(connData.CConnector, connLocation, ahuLevel))
            {
              throw new Exception("Cannot create plug to ahu duct connection.");
            }
          }
        }
      }
    }

    /// <summary>
    /// Returns null when no level element has the instance's level id.
    /// </summary>
    private Level GetLevel()
    {
      return CElementIter.elements(UiDoc.Document, BuiltInCategory.OST_Levels).OfType<Level>().FirstOrDefault(e => e.Id == Instance.LevelId);
    }

    /// <summary>
    /// Connections whose SystemID is the enum name NOT_IN_USE are skipped. Each remaining
    /// connection with a matching piping system adds the connector, so several matches mean several
    /// attempts.
    /// </summary>
    private void SetPipeSystem(Connector connector, List<AhuConnection> connections, List<PipingSystem> pipeSystems)
    {
      foreach (AhuConnection connection in connections.Where(c => c.SystemID != EWA_SystemType.NOT_IN_USE.ToString()))
      {
        PipingSystem system = pipeSystems.FirstOrDefault(p => p.UniqueId == connection.SystemID);

        if (system != null)
        {
          SetConnectorToPipingSystem(connector, system);
        }
      }
    }

    /// <summary>
    /// Assigns only on mechanical equipment elements and skips the "-1" no-system marker. Any
    /// exception from the lookup or the assignment is swallowed, and the connector stays
    /// unassigned.
    /// </summary>
    private void SetDuctSystem(Connector connector, AhuConnection ahuConnection, List<MechanicalSystem> mechanicalSystems, Element element)
    {
      if (ahuConnection != null && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_MechanicalEquipment && ahuConnection.SystemID != "-1")
      {
        try
        {
          MechanicalSystem system = mechanicalSystems.FirstOrDefault(m => m.UniqueId == ahuConnection.SystemID);

          if (system != null)
          {
            SetConnectorToMechanicalSystem(connector, system);
          }
        }
        catch (Exception)
        {
        }
      }
    }

    /// <summary>
    /// Only for a BelviLixAhu: round-trips the XML to mark systems not in use and to fill missing
    /// product codes from the name without colons, so "AHU:12" becomes "AHU12". It also makes duct
    /// connection properties visible, cleans property descriptions, stamps vendor and customer
    /// data, and makes product codes unique before serializing again. Other types get the input
    /// back unchanged.
    /// </summary>
    private string ValidateXmlData(string xmlData)
    {
      if (this is BelviLixAhu)
      {
        BelviLixAhu belvilixAhu = XmlSerializeUtils.DeserializeObject<BelviLixAhu>(xmlData, BelviLixAhu.GetKnownTypes().ToArray());
        belvilixAhu.SystemID = "NOT IN USE";

        if (String.IsNullOrWhiteSpace(ProductCode))
        {          
          // This fills this object's own product code, which UpdateAhuProductCode uses as the base
          // for its search and suffixes.
          ProductCode = Name.Replace(":", String.Empty);
        }

        if (String.IsNullOrWhiteSpace(belvilixAhu.ProductCode))
        {
          belvilixAhu.ProductCode = belvilixAhu.Name.Replace(":", String.Empty);
        }

        belvilixAhu.Connections.Where(s => s.ConnectionType == CONNECTION_TYPE.DUCT).ToList().ForEach(c =>
        { c.Properties.ToList().ForEach(p => p.Visibility = "true"); });

        foreach (ModelProperty property in belvilixAhu.Properties)
        {
          string propertyDescription = property.Description;

          StaticUtils.RemoveIllegalRevitCharacters(ref propertyDescription);
          belvilixAhu.Properties.Where(prop => prop.ID == property.ID).ToList().ForEach(p => p.Description = propertyDescription);
        }

        belvilixAhu.Vendor = CustomerData.Customer;
        belvilixAhu.Childs.ForEach(comp =>
        {
          comp.Vendor = CustomerData.Customer;
        });

        UpdateComponentProductCode(ref belvilixAhu);
        UpdateAhuProductCode(ref belvilixAhu);
        belvilixAhu.CustomerData = CustomerData;
        belvilixAhu.CreateGmModel();
        xmlData = XmlSerializeUtils.SerializeObject(belvilixAhu, BelviLixAhu.GetKnownTypes().ToArray());
      }

      return xmlData;
    }

    /// <summary>
    /// Checks mechanical equipment symbols whose name contains ProductCode. The first one whose
    /// stored unit passes Compare supplies the product code, but the code must still change if that
    /// unit's ID differs. When no symbol passes Compare, the code must also change. With no
    /// candidate symbols, the code is kept.
    /// </summary>
    private void UpdateAhuProductCode(ref BelviLixAhu belviLixAhu)
    {
      var allFamilySymbols =
      from FamilySymbol family in new FilteredElementCollector(UiDoc.Document).WherePasses(new ElementClassFilter(typeof(FamilySymbol))).WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_MechanicalEquipment))
      where family.Name.Contains(ProductCode)
      select family;

      bool unique = true;
      foreach (FamilySymbol fSymbol in allFamilySymbols)
      {
        if (fSymbol != null)
        {
          string xmlData = CPluginAhuCreator.getXmlData(fSymbol.Family);
          if (xmlData != null && xmlData != String.Empty)
          {
            PluginAhu ahuFromTemplate = XmlSerializeUtils.DeserializeObject<BelviLixAhu>(xmlData, BelviLixAhu.GetKnownTypes().ToArray());
            unique = Compare(ahuFromTemplate);
            if (!unique)
            {
              // A differing template leaves unique false, so if no later symbol matches, a new
              // code is generated.
              continue;
            }

            if (!string.Equals(belviLixAhu.ID, ahuFromTemplate.ID))
            {
              unique = false;
            }

            belviLixAhu.ProductCode = ahuFromTemplate.ProductCode;
            break;
          }
          else
          {
            MessageBox.Show("The xml data from the ahu family is empty.", "Xml data", MessageBoxButton.OK);
          }
        }
      }

      // Tries ProductCode_1, ProductCode_2 and so on until no symbol has exactly that name. With
      // "X" and "X_1" already present, the loop settles on "X_2".
      if (!unique)
      {
        bool changeProductCode = true;
        int count = 1;
        while (changeProductCode)
        {
          string ahuProductCode = String.Format("{0}_{1}", ProductCode, count.ToString());
          count++;
          var sameNameFamilySymbols =
          from FamilySymbol family in new FilteredElementCollector(UiDoc.Document).WherePasses(new ElementClassFilter(typeof(FamilySymbol))).WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_MechanicalEquipment))
          where family.Name == ahuProductCode
          select family;

          if (sameNameFamilySymbols.FirstOrDefault() == null)
          {
            belviLixAhu.ProductCode = ahuProductCode;
            changeProductCode = false;
          }
        }
      }
    }

    /// <summary>
    /// For each child, any duct accessory symbol whose name contains the child's code but whose
    /// stored component differs in main dimensions or connections forces a new code. The new code
    /// takes the form code_WxHxL, so "DMP" at 500, 300 and 200 becomes "DMP_500x300x200".
    /// </summary>
    private void UpdateComponentProductCode(ref BelviLixAhu belviLixAhu)
    {
      foreach (PluginAhu comp in belviLixAhu.Childs)
      {
        var familySymbols =
        from FamilySymbol family in new FilteredElementCollector(UiDoc.Document).WherePasses(new ElementClassFilter(typeof(FamilySymbol))).WherePasses(new ElementCategoryFilter(BuiltInCategory.OST_DuctAccessory))
        where family.Name.Contains(comp.ProductCode)
        select family;

        bool keepProductCode = true;
        foreach (FamilySymbol familySymbol in familySymbols)
        {
          if (familySymbol != null)
          {
            string xmlData = CPluginAhuCreator.getXmlData(familySymbol.Family);
            if (xmlData != null && xmlData != String.Empty)
            {
              BelviLixAhuComponent ductComponentFromTemplate = XmlSerializeUtils.DeserializeObject<BelviLixAhuComponent>(xmlData, BelviLixAhu.GetKnownTypes().ToArray());
              if (ductComponentFromTemplate.CompareMainDimensions(comp) && ductComponentFromTemplate.CompareConnections(comp))
              {
                continue;
              }
              keepProductCode = false;
              break;
            }
            else
            {
              // An empty template is reported and does not change the decision.
              MessageBox.Show("The xml data from the duct component family is empty.", "Xml data", MessageBoxButton.OK);
            }
          }
        }

        if (!keepProductCode)
        {
          string ductProductCode = String.Format("{0}_{1}x{2}x{3}", comp.ProductCode, comp.Width, comp.Height, comp.Length);
          belviLixAhu.Childs.Where(p => p.ID == comp.ID).ToList().ForEach(p => p.ProductCode = ductProductCode);
        }
      }
    }

    /// <summary>
    /// Requires the piping system type's classification to equal the connector's pipe system type
    /// after casting. On a mismatch, or any failure inside its own transaction, it shows a dialog
    /// and returns false.
    /// </summary>
    private bool SetConnectorToPipingSystem(Connector connector, PipingSystem system)
    {
      if (((PipingSystemType)UiDoc.Document.GetElement(system.GetTypeId())).SystemClassification != (MEPSystemClassification)connector.PipeSystemType)
      {
        Autodesk.Revit.UI.TaskDialog.Show("Base Equipment", "Cannot set the equipment to piping system.");
        return false;
      }

      try
      {
        using (Transaction trans = new Transaction(UiDoc.Document, "Set system"))
        {
          trans.Start();
          ConnectorSet conns = new ConnectorSet();
          conns.Insert(connector);
          system.Add(conns);
          trans.Commit();
        }
      }
      catch (Exception e)
      {
        Autodesk.Revit.UI.TaskDialog.Show("Set system", "Cannot set the system. " + e.Message.ToString());
        return false;
      }

      return true;
    }
  }
}
