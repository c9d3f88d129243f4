using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;

namespace BelviLix.Plugins.Models.AHU
{
  public partial class BaseBelviLixAhu
  {
    private bool SetConnectorToMechanicalSystem(Connector connector, MechanicalSystem system)
    {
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
      catch (System.Exception e)
      {
        TaskDialog.Show("Set system", "Cannot set the system. " + e.Message);
        return false;
      }

      return true;
    }
  }
}
