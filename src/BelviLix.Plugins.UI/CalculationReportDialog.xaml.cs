/*
 * Shows a list of recalculated shunts beside the customer logo. The Update button replaces the
 * list with whatever the delegate given to the constructor returns, then disables itself.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using Welvidor.WPFAPI.Converters;

namespace BelviLix.Plugins.UI
{
    /// <summary> One recalculated shunt in the calculation report. </summary>
    public class CalculationReportItem
    {
        public string ProductCode { get; set; }
        public string UserCode { get; set; }
        public string CalcStatus { get; set; }
        public string OperType { get; set; }
        public string UpdateStatus { get; set; }
    }

    /// <summary> Interaction logic for CalculationReportDialog.xaml </summary>
    public partial class CalculationReportDialog : Window
    {
        private readonly ShuntApplication.DrawingUpdater drawingUpdater;

        public CalculationReportDialog(string applicationName_, Image customerLogo_, List<CalculationReportItem> calcReportList_, ShuntApplication.DrawingUpdater drawingUpdater_)
        {
            InitializeComponent();
            this.Title = applicationName_ + " - Calculation report";

            drawingUpdater = drawingUpdater_;
            // The list view shows the caller's list directly, in the order given.
            listView.ItemsSource = calcReportList_;

            // customer logo
            ImageToImageSource img = new ImageToImageSource();
            // The converter turns the System.Drawing image into a WPF image source; the as-cast
            // leaves the logo empty if the converter returns anything else.
            CustomerLogo.Source = img.Convert(customerLogo_, null, null, null) as System.Windows.Media.ImageSource;
        }

        private void UpdateBtnClick(object sender, RoutedEventArgs e)
        {
            // The delegate does the update and supplies the new rows; Refresh makes the view
            // regenerate its items even if the same list instance comes back.
            listView.ItemsSource = drawingUpdater();
            listView.Items.Refresh();
            UpdateBtn.IsEnabled = false;
        }

        private void CloseBtnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
