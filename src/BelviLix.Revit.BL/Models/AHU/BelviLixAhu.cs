using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using BelviLix.Plugins.Revit.BL;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace BelviLix.Plugins.Models.AHU
{
  /// <summary>
  ///   BelviLix air handling unit installed to Revit as a mechanical equipment family
  /// </summary>
  public class BelviLixAhu : BaseBelviLixAhu
  {
    /// <summary>
    /// Hides the base method so this type joins the list that Install passes to the serializer; a
    /// derived unit type missing from the list cannot be written.
    /// </summary>
    public static new List<Type> GetKnownTypes()
    {
      var knownTypes = BaseBelviLixAhu.GetKnownTypes();
      knownTypes.Add(typeof(BelviLixAhu));

      return knownTypes;
    }

    /// <summary>
    ///   the part type of the customer's units
    /// </summary>
    public void InitializeProperties()
    {
      MagiPartType = CustomerData.Customer;
    }

    public override bool Install()
    {
      return InstallToPureRevit(XmlSerializeUtils.SerializeObject(this, GetKnownTypes().ToArray()));
    }

    public bool IsConnectedToDucts()
    {
      Plug plug = new Plug();
      // Only HVAC connectors count, and a connected one that the Plug reports as plugged does not
      // count as a duct connection.
      return Instance.MEPModel.ConnectorManager.Connectors.Cast<Connector>()
                     .Any(conn => conn.Domain == Domain.DomainHvac && conn.IsConnected && !plug.IsPlugged(conn));
    }

    public bool IsCalculated()
    {
      return ValidatePressureDropValues();
    }

    /// <summary>
    ///   deletes the instances of the unit's components
    /// </summary>
    public void RemoveChildren(UIDocument uiDocument, Application application, bool deleteInstances)
    {
      // Components without an instance are skipped. Instance is cleared even when deleteInstances
      // is false, so the unit loses its link to the Revit elements either way.
      foreach (BaseBelviLixAhu component in Childs.Cast<BaseBelviLixAhu>().Where(c => c.Instance != null))
      {
        component.AddRevitCommandData(uiDocument, application);
        if (deleteInstances)
        {
          component.Remove();
        }

        component.Instance = null;
      }
    }

    public void SetComponentIds()
    {
      // Cast throws if any child is not a BelviLixAhuComponent; components with no ComponentId,
      // such as those never installed, are left out.
      SetComponentIdsToAhuInstance(Instance, Childs.Cast<BelviLixAhuComponent>().Where(c => c.ComponentId != null).Select(c => c.ComponentId).ToList());
    }
  }

  /// <summary>
  ///   component of a BelviLix air handling unit installed to Revit as a duct accessory family
  /// </summary>
  public class BelviLixAhuComponent : BaseBelviLixAhu
  {
    /// <summary>
    /// Not serialized, so a deserialized component has a null ComponentId until Install places it
    /// again.
    /// </summary>
    [System.Xml.Serialization.XmlIgnore]
    public ElementId ComponentId { get; set; }

    /// <summary>
    ///   the user places the component's family symbol, which the unit's install set; the instance takes its systems and parameters
    /// </summary>
    public override bool Install()
    {
      // Without a symbol, or when nothing is placed, the result is false and Instance and
      // ComponentId keep their old values; only the first placed instance is used.
      List<Element> instances = ElementSymbol == null ? new List<Element>() : new CInstanceCreator(RvtApp, UiDoc, ElementSymbol).placeInstances(true);
      if (instances.Count == 0)
      {
        return false;
      }

      Instance = (FamilyInstance)instances[0];
      ComponentId = Instance.Id;
      SetSystems(Instance, this);
      SetDuctComponentParameters(Instance, this);
      return true;
    }
  }
}
