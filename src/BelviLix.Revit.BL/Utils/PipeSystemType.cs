using BelviLix.Plugins.MagiDefines;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.Plugins.Utils
{
  /// <summary>
  ///   pipe system of a connection; FabricationHangers for none
  /// </summary>
  public enum PipeSystemType
  {
    FabricationHangers,
    DHWPipe,
    OtherPipe
  }

  public static class AhuConnectionSystemTypes
  {
    /// <summary>
    /// Heating and cooling are not told apart here: inlets give the return type, outlets the supply
    /// type, and every other system type gives NOT_IN_USE.
    /// </summary>
    public static EWA_SystemType GetSystemTypeEWA(this AhuConnection connection)
    {
      switch (connection.SystemType)
      {
        case SYSTEM_TYPE.HEATING_INLET:
        case SYSTEM_TYPE.COOLING_INLET:
          return EWA_SystemType.PrimaryHeatingReturn;
        case SYSTEM_TYPE.HEATING_OUTLET:
        case SYSTEM_TYPE.COOLING_OUTLET:
          return EWA_SystemType.PrimaryHeatingSupply;
        default:
          return EWA_SystemType.NOT_IN_USE;
      }
    }

    /// <summary>
    /// Heating connections give DHWPipe and cooling connections OtherPipe; every other system type
    /// gives FabricationHangers, the value that stands for no pipe system.
    /// </summary>
    public static PipeSystemType GetPipeSystemType(this AhuConnection connection)
    {
      switch (connection.SystemType)
      {
        case SYSTEM_TYPE.HEATING_INLET:
        case SYSTEM_TYPE.HEATING_OUTLET:
          return PipeSystemType.DHWPipe;
        case SYSTEM_TYPE.COOLING_INLET:
        case SYSTEM_TYPE.COOLING_OUTLET:
          return PipeSystemType.OtherPipe;
        default:
          return PipeSystemType.FabricationHangers;
      }
    }
  }
}
