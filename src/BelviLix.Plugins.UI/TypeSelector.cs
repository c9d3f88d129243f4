/*
 * Chooses a WPF data template per item: DocumentProperty items of type "pdf" get DocumentTemplate,
 * other DocumentProperty items get HyperlinkTemplate, and anything else gets PropertyTemplate.
 */
using System.Windows;
using System.Windows.Controls;
using BelviLix.Plugins.Models.AHU;

namespace BelviLix.Plugins.UI
{
    /// <summary>
    /// Converts DocumentProperty to Hyperlink or Image type property item.
    /// </summary>
    public class TypeSelector : DataTemplateSelector
    {
        public DataTemplate DocumentTemplate { get; set; }
        public DataTemplate HyperlinkTemplate { get; set; }
        public DataTemplate PropertyTemplate { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is DocumentProperty)
            {
                // ToLower makes "PDF" and "Pdf" match as well.
                if ((item as DocumentProperty).Type.ToLower() == "pdf")
                {
                    return DocumentTemplate;
                }
                else
                {
                    return HyperlinkTemplate;
                }
            }

            return PropertyTemplate;
        }
    }
}
