/*
 * Abstract contract for inserting an AirDevice and returning a string result.
 */
namespace BelviLix.Plugins.Models.Ventilation
{
    public abstract class VentilationService
    {
        public abstract string InsertAirDevice(AirDevice airDevice);
    }
}
