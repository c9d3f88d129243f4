/*
 * places family instances through Revit's interactive placement, and manages plugs on duct
 * connectors. placeInstances finds what the user placed by comparing the symbol's instances before
 * and after the prompt, because the prompt returns nothing. Plug finds a connector's plugs by
 * following its joined connectors to instances of the plug family. If the project has no plug
 * family yet, it builds and loads one, and each change to the model runs in its own transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace BelviLix.Plugins.Revit.BL
{
  /// <summary>
  ///   lets the user place instances of a family symbol
  /// </summary>
  public class CInstanceCreator
  {
    private readonly UIDocument m_uiDoc;
    private readonly FamilySymbol m_symbol;

    public CInstanceCreator(Application app, UIDocument uiDoc, FamilySymbol symbol)
    {
      m_uiDoc = uiDoc;
      m_symbol = symbol;
    }

    /// <summary>
    ///   the user places instances of the symbol until Esc is pressed
    /// </summary>
    /// <returns>the placed instances</returns>
    public List<Element> placeInstances(bool activateSymbol)
    {
      Document doc = m_uiDoc.Document;
      // the symbol must be active before placement; activating changes the document, so it needs
      // its own committed transaction
      if (activateSymbol && !m_symbol.IsActive)
      {
        using (Transaction transaction = new Transaction(doc, "Activate family symbol"))
        {
          transaction.Start();
          m_symbol.Activate();
          transaction.Commit();
        }
      }

      // snapshot of the existing ids; any instance not in it afterwards was placed during the
      // prompt
      List<ElementId> existing = instances(doc).Select(e => e.Id).ToList();
      try
      {
        // Esc ends placement by raising this exception, so cancelling is the normal way out and
        // still returns what was placed
        m_uiDoc.PromptForFamilyInstancePlacement(m_symbol);
      }
      catch (Autodesk.Revit.Exceptions.OperationCanceledException)
      {
      }

      return instances(doc).Where(e => !existing.Contains(e.Id)).ToList();
    }

    /// <summary>
    ///   rotates the instance about the normal so that its hand orientation follows the given direction
    /// </summary>
    public static void rotateInstance(FamilyInstance instance, XYZ direction, XYZ normal)
    {
      // only point-placed instances are handled; the cast throws for any other kind of location
      LocationPoint location = (LocationPoint)instance.Location;
      // signed angle, on the plane of the normal, from the current hand orientation to the target;
      // with the hand along X, the direction along Y and the normal along Z it is +π/2, a quarter
      // turn about a vertical axis through the instance's point; angles within 1e-9 radians skip
      // the rotation
      double angle = instance.HandOrientation.AngleOnPlaneTo(direction, normal);
      if (Math.Abs(angle) > 1e-9)
      {
        location.Rotate(Line.CreateBound(location.Point, location.Point + normal), angle);
      }
    }

    private IEnumerable<Element> instances(Document doc)
    {
      return new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(i => i.Symbol.Id == m_symbol.Id);
    }
  }

  /// <summary>
  ///   closes the unconnected duct connections of a unit with plugs
  /// </summary>
  public class Plug
  {
    public const string PlugFamilyName = "BelviLix plug";

    private readonly UIDocument m_uiDoc;

    /// <summary>
    /// without a document only IsPlugged works; CreatePlug and DeletePlug read the document
    /// </summary>
    public Plug()
    {
    }

    public Plug(UIDocument uiDoc)
    {
      m_uiDoc = uiDoc;
    }

    public bool IsPlugged(Connector connector)
    {
      return plugs(connector).Any();
    }

    /// <summary>
    ///   places a plug at the connector and connects it
    /// </summary>
    /// <param name="location">the connector's location in its owner, in millimetres</param>
    public bool CreatePlug(Connector connector, XYZ location, Level level)
    {
      Document doc = m_uiDoc.Document;
      // an existing plug family is reused; otherwise one is built from the generic model template
      // with one duct connector at its origin and loaded into the project
      FamilySymbol symbol = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().FirstOrDefault(s => s.Family.Name == PlugFamilyName)
                            ?? CPluginAhuCreator.loadFamily(doc.Application, doc, InstallationInfo.GetInstance().GetInstallationDirectory() + "\\FamilyTemplates",
                                                            PlugFamilyName, BuiltInCategory.OST_DuctFitting,
                                                            familyDoc => CPluginAhuCreator.addDuctConnector(familyDoc, XYZ.Zero, DuctSystemType.OtherAir));

      using (Transaction transaction = new Transaction(doc, "Create plug"))
      {
        transaction.Start();
        if (!symbol.IsActive)
        {
          symbol.Activate();
        }

        // the location is in millimetres in the owner's coordinates; it is scaled to feet and then
        // moved into model coordinates, so (1000, 0, 0) mm becomes about 3.281 ft along the
        // owner's X axis
        XYZ point = ((FamilyInstance)connector.Owner).GetTransform().OfPoint(location * CPluginAhuCreator.MillimetersToFeet);
        FamilyInstance plug = doc.Create.NewFamilyInstance(point, symbol, level, StructuralType.NonStructural);
        // the plug family has one connector, which is joined to the target connector
        plug.MEPModel.ConnectorManager.Connectors.Cast<Connector>().First().ConnectTo(connector);
        transaction.Commit();
      }

      // success is judged by reading the connection back rather than by the creation call
      return IsPlugged(connector);
    }

    public void DeletePlug(Connector connector)
    {
      List<Element> connectorPlugs = plugs(connector).ToList();
      if (connectorPlugs.Count > 0)
      {
        using (Transaction transaction = new Transaction(m_uiDoc.Document, "Delete plug"))
        {
          transaction.Start();
          // every plug on the connector is removed, not only the first
          connectorPlugs.ForEach(plug => m_uiDoc.Document.Delete(plug.Id));
          transaction.Commit();
        }
      }
    }

    private static IEnumerable<Element> plugs(Connector connector)
    {
      // AllRefs holds the connectors this one is joined to; those whose owners are instances of
      // the plug family are its plugs
      return connector.AllRefs.Cast<Connector>().Select(c => c.Owner).OfType<FamilyInstance>().Where(i => i.Symbol.Family.Name == PlugFamilyName);
    }
  }
}
