/*
 * Shows a shunt's product information as a list beside the customer logo, and can copy the list to
 * the clipboard as tab-separated text. The logo arrives as a System.Drawing image and is converted
 * through ImageToImageSource.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows;
using Welvidor.WPFAPI.Converters;

using BelviLix.Plugins.Models.Shunt;

namespace BelviLix.Plugins.UI
{
    /// <summary> Interaction logic for ViewDataDialog.xaml </summary>
    public partial class ViewDataDialog : Window
    {
        public ViewDataDialog(string applicationName_, Image customerLogo_, List<ProductInfoItem> productInfoList_)
        {
            InitializeComponent();
            this.Title = applicationName_ + " - Shunt technical data";

            ProductInfoList = productInfoList_;

            listView.ItemsSource = ProductInfoList;

            // customer logo
            ImageToImageSource img = new ImageToImageSource();
            // The converter's result is cast with as, so a result that isn't an ImageSource leaves
            // the logo empty.
            CustomerLogo.Source = img.Convert(customerLogo_, null, null, null) as System.Windows.Media.ImageSource;
        }

        public List<ProductInfoItem> ProductInfoList { get; private set; }

        private void CloseBtnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void CopyToClipboardBtnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each row is item and value separated by a tab and ending in CRLF, after an
                // "Item"/"Value" header, so the text pastes as two columns.
                string formatString = "{0}\t{1}\r\n";
                StringBuilder sb = new StringBuilder();

                // header
                sb.AppendFormat(formatString, "Item", "Value");

                // items
                foreach (ProductInfoItem item in ProductInfoList)
                {
                    sb.AppendFormat(formatString, item.Item, item.Value);
                }

                Clipboard.SetText(sb.ToString());
                MessageBox.Show("Data copied to clipboard.", "Copy to clipboard", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (System.Exception ex)
            {
                // Clipboard and formatting errors are shown to the user instead of propagating.
                MessageBox.Show(ex.Message, "Copy to clipboard", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
