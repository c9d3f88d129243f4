/*
 * Declares a product description class with no members.
 */
namespace BelviLix.Plugins.Models
{
    public class ProductDescription
    {
    }
}
