using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using Welvidor.RevitCommonUtils;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace BelviLix.Plugins.Revit.BL
{
  /// <summary>
  ///   picks BelviLix parts and ductwork data from the Revit model
  /// </summary>
  public static class BelviLixMgr
  {
    /// <summary>
    ///   the unit's property ids of each duct system's airflow and pressure drop, which the connection modules read
    /// </summary>
    private static readonly Dictionary<DuctSystemType, string[]> PropertyIds = new Dictionary<DuctSystemType, string[]>
    {
      { DuctSystemType.SupplyAir, new[] { "AirFlowSupply_ls", "PressureDropSupply_Pa" } },
      { DuctSystemType.ReturnAir, new[] { "AirFlowExtract_ls", "PressureDropExtract_Pa" } },
      { DuctSystemType.OtherAir, new[] { null, "PressureDropOutdoor_Pa" } },
      { DuctSystemType.ExhaustAir, new[] { null, "PressureDropExhaust_Pa" } }
    };

    /// <summary>
    ///   the user picks BelviLix units, or units and components; they are read back from the XML stored on their families
    /// </summary>
    /// <returns>the picked parts with their instances, children's instances, customer data and command data; null when cancelled</returns>
    public static List<BaseBelviLixAhu> SelectBelviLixAhuOrComponent(Application app, UIDocument uiDoc, string prompt, bool ahuOnly, CustomerData customerData,
                                                                     bool singlePick, bool separateInletAndOutlet)
    {
      IList<Reference> references;
      try
      {
        BelviLixPartFilter filter = new BelviLixPartFilter(ahuOnly);
        // Esc throws OperationCanceledException, which is returned as null, distinct from an empty
        // list.
        references = singlePick ? new List<Reference> { uiDoc.Selection.PickObject(ObjectType.Element, filter, prompt) }
                                : uiDoc.Selection.PickObjects(ObjectType.Element, filter, prompt);
      }
      catch (Autodesk.Revit.Exceptions.OperationCanceledException)
      {
        return null;
      }

      List<BaseBelviLixAhu> parts = new List<BaseBelviLixAhu>();
      // Picked elements that are not family instances are skipped.
      foreach (FamilyInstance instance in references.Select(r => uiDoc.Document.GetElement(r)).OfType<FamilyInstance>())
      {
        BaseBelviLixAhu part = readPart(instance);
        part.CustomerData = customerData;
        part.AddRevitCommandData(uiDoc, app);
        // Each component instance is matched to the unit's children by ID. Children without a
        // matching instance keep none.
        foreach (FamilyInstance componentInstance in CPluginAhuCreator.getComponentIds(instance).Select(id => uiDoc.Document.GetElement(id)).OfType<FamilyInstance>())
        {
          BaseBelviLixAhu component = readPart(componentInstance);
          foreach (BelviLixAhuComponent child in part.Childs.OfType<BelviLixAhuComponent>().Where(c => c.ID == component.ID))
          {
            child.Instance = componentInstance;
            child.ParentInstance = instance;
            child.ComponentId = componentInstance.Id;
            child.CustomerData = customerData;
            child.AddRevitCommandData(uiDoc, app);
          }
        }

        part.GetOffset();
        parts.Add(part);
      }

      return parts;
    }

    /// <summary>
    ///   the user picks the ducts of the unit; their largest flows and pressure drops by duct system go to the unit's
    ///   properties, none when the user presses Esc
    /// </summary>
    public static void GetAirFlowsAndPressureDrops(UIDocument uiDoc, string prompt, PluginAhu ahu, bool separateInletAndOutlet)
    {
      IList<Reference> references;
      try
      {
        references = uiDoc.Selection.PickObjects(ObjectType.Element, new DuctFilter(), prompt);
      }
      catch (Autodesk.Revit.Exceptions.OperationCanceledException)
      {
        return;
      }

      foreach (MEPCurve duct in references.Select(r => uiDoc.Document.GetElement(r)).OfType<MEPCurve>())
      {
        MechanicalSystem system = duct.MEPSystem as MechanicalSystem;
        // Ducts with no mechanical system, or with a system type outside PropertyIds, are skipped.
        if (system == null || !PropertyIds.ContainsKey(system.SystemType))
        {
          continue;
        }

        CElementParameters ductParams = new CElementParameters(duct);
        double airflow = 0;
        double pressureDrop = 0;
        string[] ids = PropertyIds[system.SystemType];
        // Outdoor and exhaust entries have no airflow id, so only their pressure drop is read.
        if (ids[0] != null && ductParams.tryGetValue(BuiltInParameter.RBS_DUCT_FLOW_PARAM, ref airflow, DisplayUnitType.DUT_LITERS_PER_SECOND))
        {
          // This keeps the largest of the picked flows and the value already stored. For example,
          // ducts of 120 and 150 l/s over a stored 0 give 150, and a larger stored value is never
          // lowered.
          ahu.Properties.SetPropertyValue(ids[0], Math.Max(airflow, ahu.Properties.GetPropertyValue<double>(ids[0])));
        }

        if (ductParams.tryGetValue(CSharedParamId.CEleFlowPressureDrop, ref pressureDrop, DisplayUnitType.DUT_PASCALS))
        {
          // Pressure drops are compared by absolute value, so -40 Pa over a stored 30 gives 40.
          ahu.Properties.SetPropertyValue(ids[1], Math.Max(Math.Abs(pressureDrop), ahu.Properties.GetPropertyValue<double>(ids[1])));
        }
      }
    }

    /// <summary>
    ///   the airflows and pressure drops of the unit's supply and extract duct connections (those that validation read from
    ///   the ducts) go to its properties
    /// </summary>
    public static void SetAirFlowsAndPressureDropsFromConnections(PluginAhu ahu)
    {
      foreach (AhuConnection connection in ahu.Connections.Where(c => c.ConnectionType == CONNECTION_TYPE.DUCT && (c.SystemTypeID == "SUPPLY" || c.SystemTypeID == "EXTRACT")))
      {
        // This throws if the mapped type is not in PropertyIds. ids[0] is used unchecked, so the
        // mapped type needs an airflow entry.
        string[] ids = PropertyIds[CPluginAhuCreator.ductSystemType(connection.SystemTypeID)];
        ahu.Properties.SetPropertyValue(ids[0], connection.Qv_ls);
        // Unlike picking ducts, these overwrite the stored values instead of keeping the largest.
        ahu.Properties.SetPropertyValue(ids[1], connection.Dp_Pa);
      }
    }

    /// <summary>
    ///   the duct and pipe systems: those of the instance's connectors when given one, else all of the project
    /// </summary>
    public static List<BelviLixProjectSystem> GetBelviLixSystems(UIDocument uiDoc, FamilyInstance instance)
    {
      IEnumerable<MEPSystem> systems = instance == null
        ? new FilteredElementCollector(uiDoc.Document).OfClass(typeof(MEPSystem)).Cast<MEPSystem>()
        : instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Select(c => c.MEPSystem).Where(s => s != null).Distinct();

      return systems.Select(s => new BelviLixProjectSystem { ID = s.UniqueId, Name = s.Name }).ToList();
    }

    private static BaseBelviLixAhu readPart(FamilyInstance instance)
    {
      string xmlData = CPluginAhuCreator.getXmlData(instance);
      Type[] knownTypes = BelviLixAhu.GetKnownTypes().ToArray();
      // Mechanical equipment reads as a unit, and every other category as a component. The known
      // types let the XML name derived part types.
      BaseBelviLixAhu part = instance.Category.Id.IntegerValue == (int)BuiltInCategory.OST_MechanicalEquipment
        ? (BaseBelviLixAhu)XmlSerializeUtils.DeserializeObject<BelviLixAhu>(xmlData, knownTypes)
        : XmlSerializeUtils.DeserializeObject<BelviLixAhuComponent>(xmlData, knownTypes);
      part.Instance = instance;
      return part;
    }

    private class BelviLixPartFilter : ISelectionFilter
    {
      private readonly bool m_ahuOnly;

      public BelviLixPartFilter(bool ahuOnly)
      {
        m_ahuOnly = ahuOnly;
      }

      public bool AllowElement(Element elem)
      {
        FamilyInstance instance = elem as FamilyInstance;
        // Only family instances carrying plugin XML can be picked. With ahuOnly, only mechanical
        // equipment can be picked.
        return instance != null && CPluginAhuCreator.getXmlData(instance) != null &&
               (!m_ahuOnly || instance.Category.Id.IntegerValue == (int)BuiltInCategory.OST_MechanicalEquipment);
      }

      public bool AllowReference(Reference reference, XYZ position)
      {
        // No sub-element references are allowed, so picking selects whole elements.
        return false;
      }
    }

    private class DuctFilter : ISelectionFilter
    {
      public bool AllowElement(Element elem)
      {
        // Category is checked for null before its id is read. Only ducts and flex ducts pass.
        return elem is MEPCurve && elem.Category != null &&
               (elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_DuctCurves || elem.Category.Id.IntegerValue == (int)BuiltInCategory.OST_FlexDuctCurves);
      }

      public bool AllowReference(Reference reference, XYZ position)
      {
        return false;
      }
    }
  }
}
