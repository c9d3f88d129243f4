/*
 * System types a unit can have; NOT_IN_USE is the default value.
 */
namespace BelviLix.Plugins.MagiDefines
{
    public enum EWA_SystemType
    {
        NOT_IN_USE,
        PrimaryHeatingSupply,
        PrimaryHeatingReturn
    }
}
