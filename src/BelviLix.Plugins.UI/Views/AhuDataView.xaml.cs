/*
 * User control code-behind whose hyperlinks open their target outside the control by passing the
 * link's absolute URI to Process.Start.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace BelviLix.Plugins.UI.Views
{
  /// <summary>
  /// Interaction logic for AhuDataView.xaml
  /// </summary>
  public partial class AhuDataView : UserControl
  {
    public AhuDataView()
    {
      InitializeComponent();
    }

    private void Hyperlink_RequestNavigate( object sender, System.Windows.Navigation.RequestNavigateEventArgs e )
    {
      try
      {
        Process.Start( new ProcessStartInfo( e.Uri.AbsoluteUri ) );
        // Handled is set only after a successful start. On any failure the user sees a short
        // message instead.
        e.Handled = true;
      }
      catch ( Exception ) // default browser may not be available
      {
        MessageBox.Show( "Cannot open the link.");
      }
    }
  }
}
