/*
 * turns a unit's XML into Revit families. The XML is deserialized, and the unit and each selected
 * child component get a family of their own, built from a metric template with a box body, data
 * parameters and one connector per connection. Each family keeps its part's XML in a type
 * parameter, which getXmlData reads back from placed instances. Instance parameters link a unit to
 * its component instances and hold its document lines. loadFamily creates the family document,
 * adds content in one transaction, saves to a temp file, loads it into the project, then closes
 * the document and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace BelviLix.Plugins.Revit.BL
{
  /// <summary>
  ///   creates the families of a unit and its components: their connectors, their parameters and their XML data
  /// </summary>
  public class CPluginAhuCreator
  {
    /// <summary>
    /// these parameter names are shared by family creation and reading back, so families created
    /// under another name are no longer found
    /// </summary>
    public const string XmlDataParameter = "BelviLix XML data";
    public const string ComponentIdsParameter = "BelviLix component ids";
    public const string RelatedAhuIdParameter = "BelviLix related unit id";
    public const string DocumentsParameter = "BelviLix documents";

    /// <summary>
    /// Revit's internal length unit is the foot, which is 304.8 mm, so 1000 mm becomes about 3.281
    /// ft
    /// </summary>
    internal const double MillimetersToFeet = 1 / 304.8;

    private readonly Application m_app;
    private readonly Document m_doc;
    private readonly string m_templateFolder;
    private readonly string m_xmlData;

    public CPluginAhuCreator(Application app, Document doc, string templateFolder, string xmlData)
    {
      m_app = app;
      m_doc = doc;
      m_templateFolder = templateFolder;
      m_xmlData = xmlData;
    }

    /// <summary>
    ///   creates or updates the family of the unit and those of its components
    /// </summary>
    /// <returns>the family symbols, the unit's first</returns>
    public List<FamilySymbol> CreateFamilies()
    {
      Type[] knownTypes = BelviLixAhu.GetKnownTypes().ToArray();
      BelviLixAhu ahu = XmlSerializeUtils.DeserializeObject<BelviLixAhu>(m_xmlData, knownTypes);

      // the unit's family comes first and receives the original XML unchanged; each component gets
      // its own serialized XML
      List<FamilySymbol> symbols = new List<FamilySymbol> { createFamily(ahu, m_xmlData, BuiltInCategory.OST_MechanicalEquipment) };
      // unselected components get no family; the cast throws if a child is not a
      // BelviLixAhuComponent
      foreach (BelviLixAhuComponent component in ahu.Childs.Cast<BelviLixAhuComponent>().Where(c => c.Selected))
      {
        symbols.Add(createFamily(component, XmlSerializeUtils.SerializeObject(component, knownTypes), BuiltInCategory.OST_DuctAccessory));
      }

      return symbols;
    }

    public static string getXmlData(Family family)
    {
      // reads the XML from the first type of the family that has the parameter, or returns null
      // when none has it; the part selection filter relies on that null to skip other families
      return family.GetFamilySymbolIds().Select(id => family.Document.GetElement(id).LookupParameter(XmlDataParameter))
                   .Where(p => p != null).Select(p => p.AsString()).FirstOrDefault();
    }

    public static string getXmlData(FamilyInstance instance)
    {
      return getXmlData(instance.Symbol.Family);
    }

    public static void setRelatedAhuId(FamilyInstance ahuInstance, ElementId relatedAhuId)
    {
      // the related unit's id is stored as its text
      ahuInstance.LookupParameter(RelatedAhuIdParameter).Set(relatedAhuId.ToString());
    }

    public static void setComponentIds(FamilyInstance ahuInstance, List<ElementId> componentIds)
    {
      // ids are joined as, say, "101,102", which getComponentIds splits back
      ahuInstance.LookupParameter(ComponentIdsParameter).Set(string.Join(",", componentIds));
    }

    public static List<ElementId> getComponentIds(FamilyInstance ahuInstance)
    {
      // a missing parameter or empty text gives an empty list; empty entries, as in "101,,102",
      // are dropped, but any other non-integer text makes int.Parse throw
      string ids = ahuInstance.LookupParameter(ComponentIdsParameter)?.AsString() ?? string.Empty;
      return ids.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(id => new ElementId(int.Parse(id))).ToList();
    }

    public static void clearDocuments(FamilyInstance instance)
    {
      instance.LookupParameter(DocumentsParameter).Set(string.Empty);
    }

    /// <summary>
    ///   adds a line "description|type|content" to the instance's documents
    /// </summary>
    public static void addDocument(FamilyInstance instance, string description, string type, string content)
    {
      Parameter documents = instance.LookupParameter(DocumentsParameter);
      // appends rather than replaces, so clearDocuments must run before the list is rebuilt;
      // ("Data sheet", "pdf", path) adds "Data sheet|pdf|" plus the path and a newline
      documents.Set(documents.AsString() + string.Join("|", description, type, content) + Environment.NewLine);
    }

    /// <summary>
    ///   creates a family with one type of the given name from Revit's metric template (mechanical equipment for a unit, generic
    ///   model for the rest) and loads it into the project
    /// </summary>
    internal static FamilySymbol loadFamily(Application app, Document doc, string templateFolder, string name, BuiltInCategory category, Action<Document> addContent)
    {
      // only the unit's category uses the equipment template; every other category, plugs and
      // components included, uses the generic model template, whose category is set below
      string template = category == BuiltInCategory.OST_MechanicalEquipment ? "Metric Mechanical Equipment.rft" : "Metric Generic Model.rft";
      Document familyDoc = app.NewFamilyDocument(Path.Combine(templateFolder, template));
      // the family is saved to a file named after it before loading, so the name must be usable in
      // a file name
      string familyFile = Path.Combine(Path.GetTempPath(), name + ".rfa");
      Family family;
      try
      {
        using (Transaction transaction = new Transaction(familyDoc, "Create family"))
        {
          transaction.Start();
          // category, the single type and the caller's content all go into one transaction; if
          // addContent throws, nothing is committed and the finally block still runs
          familyDoc.OwnerFamily.FamilyCategory = Category.GetCategory(familyDoc, category);
          familyDoc.FamilyManager.NewType(name);
          addContent(familyDoc);
          transaction.Commit();
        }

        familyDoc.SaveAs(familyFile, new SaveAsOptions { OverwriteExistingFile = true });
        family = familyDoc.LoadFamily(doc, new FamilyLoadOption());
      }
      finally
      {
        // the family document is closed unsaved and the temp file deleted whether or not building
        // and loading succeeded
        familyDoc.Close(false);
        File.Delete(familyFile);
      }

      // the loaded type is found by the name given to NewType; First throws if none matches
      return family.GetFamilySymbolIds().Select(id => doc.GetElement(id)).OfType<FamilySymbol>().First(symbol => symbol.Name == name);
    }

    internal static void addDuctConnector(Document familyDoc, XYZ origin, DuctSystemType systemType)
    {
      // every duct connector is rectangular and hosted on a new reference plane at the given
      // origin
      ConnectorElement.CreateDuctConnector(familyDoc, systemType, ConnectorProfileType.Rectangular, connectorReference(familyDoc, origin));
    }

    private static Reference connectorReference(Document familyDoc, XYZ origin)
    {
      // the plane runs through origin along X with Z as its cut vector, so it is parallel to X and
      // Z and its normal lies along Y
      return familyDoc.FamilyCreate.NewReferencePlane(origin, origin + XYZ.BasisX, XYZ.BasisZ, familyDoc.ActiveView).GetReference();
    }

    /// <summary>
    ///   the part's body: one solid box of its width, length and height from the family origin
    /// </summary>
    private static void addBody(Document familyDoc, PluginAhu part)
    {
      // sizes are in millimetres; a width of 1200, length of 3000 and height of 1500 give a box of
      // about 3.937 by 9.843 by 4.921 ft with one corner at the origin
      double width = part.Width * MillimetersToFeet;
      double length = part.Length * MillimetersToFeet;
      XYZ[] corners = { XYZ.Zero, new XYZ(width, 0, 0), new XYZ(width, length, 0), new XYZ(0, length, 0) };
      CurveArray rectangle = new CurveArray();
      for (int i = 0; i < corners.Length; i++)
      {
        // the modulo closes the loop, so the fourth edge runs from the last corner back to the
        // first
        rectangle.Append(Line.CreateBound(corners[i], corners[(i + 1) % corners.Length]));
      }

      CurveArrArray profile = new CurveArrArray();
      profile.Append(rectangle);
      SketchPlane sketchPlane = SketchPlane.Create(familyDoc, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, XYZ.Zero));
      // true makes the extrusion solid; it rises from the XY plane by the part's height
      familyDoc.FamilyCreate.NewExtrusion(true, profile, sketchPlane, part.Height * MillimetersToFeet);
    }

    private FamilySymbol createFamily(PluginAhu part, string xmlData, BuiltInCategory category)
    {
      // the family and its one type are named after the part's product code
      return loadFamily(m_app, m_doc, m_templateFolder, part.ProductCode, category, familyDoc =>
      {
        addBody(familyDoc, part);
        FamilyManager manager = familyDoc.FamilyManager;
        // the XML is a type parameter (last argument false), so each type holds one value; the
        // link, document and data parameters below are instance parameters
        manager.Set(manager.AddParameter(XmlDataParameter, BuiltInParameterGroup.PG_DATA, ParameterType.Text, false), xmlData);
        foreach (string name in new[] { ComponentIdsParameter, RelatedAhuIdParameter, DocumentsParameter })
        {
          manager.AddParameter(name, BuiltInParameterGroup.PG_DATA, ParameterType.Text, true);
        }

        foreach (KeyValuePair<string, ParameterType> parameter in dataParameters(part, category == BuiltInCategory.OST_MechanicalEquipment))
        {
          manager.AddParameter(parameter.Key, BuiltInParameterGroup.PG_DATA, parameter.Value, true);
        }

        foreach (AhuConnection connection in part.Connections)
        {
          // connection positions are in millimetres in the main part's coordinates and are scaled
          // to feet
          XYZ origin = new XYZ(connection.PositionInMainPartCS.X, connection.PositionInMainPartCS.Y, connection.PositionInMainPartCS.Z) * MillimetersToFeet;
          if (connection.ConnectionType == CONNECTION_TYPE.DUCT)
          {
            addDuctConnector(familyDoc, origin, ductSystemType(connection.SystemTypeID));
          }
          else
          {
            // non-duct connections become pipe connectors: heating and cooling inlets are hydronic
            // supply, and every other kind is hydronic return
            bool inlet = connection.SystemType == SYSTEM_TYPE.HEATING_INLET || connection.SystemType == SYSTEM_TYPE.COOLING_INLET;
            ConnectorElement.CreatePipeConnector(familyDoc, inlet ? PipeSystemType.SupplyHydronic : PipeSystemType.ReturnHydronic, connectorReference(familyDoc, origin));
          }
        }
      });
    }

    /// <summary>
    ///   the instance parameters that BaseBelviLixAhu writes: the unit's by its properties' units and its connections'
    ///   properties, a component's as texts and its connections' flow, pressure drop and sound
    /// </summary>
    private static Dictionary<string, ParameterType> dataParameters(PluginAhu part, bool isUnit)
    {
      Dictionary<string, ParameterType> parameters = new Dictionary<string, ParameterType>();
      if (isUnit)
      {
        // units get two fixed pressure rise parameters; a property with the same name later
        // replaces their type
        parameters["Pressure rise, supply"] = ParameterType.HVACPressure;
        parameters["Pressure rise, extract"] = ParameterType.HVACPressure;
      }

      foreach (ModelProperty property in part.Properties)
      {
        string name = property.Description;
        if (isUnit)
        {
          // only unit property names go through RemoveIllegalRevitCharacters; component names are
          // used as given
          StaticUtils.RemoveIllegalRevitCharacters(ref name);
        }

        // names that repeat collapse into one entry with the last type, so each parameter is added
        // only once
        parameters[name] = isUnit ? unitParameterType(property.Unit) : ParameterType.Text;
      }

      foreach (AhuConnection connection in part.Connections)
      {
        string description = ConnectionDescription.GetDescription(connection.SystemTypeID);
        if (isUnit)
        {
          foreach (ModelProperty property in connection.Properties)
          {
            // named as the connection description plus the property description;
            // SoundGeneration_dB is text, IDs starting with "Dp" are pressure and every other ID
            // is airflow
            parameters[description + " " + property.Description] = property.ID == "SoundGeneration_dB" ? ParameterType.Text
                                                                   : property.ID.StartsWith("Dp") ? ParameterType.HVACPressure : ParameterType.HVACAirflow;
          }
        }
        else
        {
          // components get the same three parameters for each connection regardless of its
          // properties; connections with the same description share them
          parameters[description + " Flow"] = ParameterType.HVACAirflow;
          parameters[description + " Pressure drop"] = ParameterType.HVACPressure;
          parameters[description + " Sound generation"] = ParameterType.Text;
        }
      }

      return parameters;
    }

    private static ParameterType unitParameterType(string unit)
    {
      // matching ignores case and treats null as no unit, so "PA" gives pressure, "m3/h" airflow
      // and any other unit text
      switch ((unit ?? string.Empty).ToLower())
      {
        case "pa":
          return ParameterType.HVACPressure;
        case "l/s":
        case "m3/h":
        case "m3/s":
          return ParameterType.HVACAirflow;
        default:
          return ParameterType.Text;
      }
    }

    internal static DuctSystemType ductSystemType(string systemTypeID)
    {
      switch (systemTypeID)
      {
        // outdoor connections map to the supply air type, like supply; any other id, null
        // included, falls through to other air
        case "SUPPLY":
        case "OUTDOOR":
          return DuctSystemType.SupplyAir;
        case "EXTRACT":
          return DuctSystemType.ReturnAir;
        case "EXHAUST":
          return DuctSystemType.ExhaustAir;
        default:
          return DuctSystemType.OtherAir;
      }
    }
  }
}
