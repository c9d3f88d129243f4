/*
 * Declares a ventilation type that has no members.
 */
namespace BelviLix.Plugins.Models.Ventilation
{
    public class ADpCurves
    {
    }
}
