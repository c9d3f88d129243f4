/*
 * Base types for ventilation plugin applications hosted on a CAD platform. In CommandInsert, the
 * connection module first supplies an AirDevice and the ventilation service then inserts it.
 * Statistics are recorded only when both steps return a result. Subclasses provide the platform
 * name and version, and they must set both protected fields before CommandInsert runs.
 */
using System;
using BelviLix.Plugins.Models.Ventilation;

namespace BelviLix.Plugins.UI
{
  public abstract class VentilationDIMSwConnectionModule : DIMSwConnectionModule
  {
    public abstract AirDevice StartInsertOperation( string platform, Version pluginVersion, string applicationName );
  }

  public abstract class VentilationApplication : BasePluginApplication
  {
    protected VentilationService ventilationService;
    protected VentilationDIMSwConnectionModule ventilationConnModule;

    public abstract string GetPlatformName();
    public abstract string GetPlatformVersion();

    public VentilationApplication( string pluginName_, string loggingConfigurationFile_ ) :
      base( pluginName_, loggingConfigurationFile_ ) { }

    public virtual void CommandInsert( Version pluginVersion )
    {
      AirDevice airDevice = this.ventilationConnModule.StartInsertOperation( this.GetPlatformIdForOperation(), pluginVersion, this.CustomerData.ApplicationName );
      // A null device ends the command, with nothing inserted or recorded.
      if ( airDevice != null )
      {
        string busDevice = this.ventilationService.InsertAirDevice( airDevice );
        if( busDevice != null )
        {
          this.AddStatistics(
            BelviLixPluginStatistics.Action.INSERT,
            airDevice.GetAirDeviceProductCodeAll(),
            busDevice,
            this.GetPlatformName(),
            this.GetPlatformVersion() );
        }
      }
    }

    private string GetPlatformIdForOperation()
    {
      string platformId = string.Empty;

      // Maps the platform name to the identifier passed to StartInsertOperation. Any name other
      // than AutoCAD or Revit leaves it as an empty string.
      switch ( this.GetPlatformName() )
      {
        case "AutoCAD":
          {
            platformId = "MCACA";
          }
          break;
        case "Revit":
          {
            platformId = "MCREVIT";
          }
          break;
      }

      return platformId;
    }
  }
}
