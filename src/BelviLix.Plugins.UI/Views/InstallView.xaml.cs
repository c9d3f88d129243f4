/*
 * Install view that exposes a PreviewContent dependency property and confirms its hosting dialog.
 * The install button first checks the InstallViewModel's system selections, then closes the window
 * holding keyboard focus with a true DialogResult.
 */
using System.Windows.Controls;
using System.Windows.Input;
using BelviLix.Plugins.ViewModels;

using System.Windows;

namespace BelviLix.Plugins.UI.Views
{
  /// <summary>
  /// Interaction logic for InstallView.xaml
  /// </summary>
  public partial class InstallView : UserControl
  {
    public InstallView()
    {
      InitializeComponent();
    }

    // PreviewContent property.
    public static readonly DependencyProperty PreviewContentProperty =
      DependencyProperty.Register( "PreviewContent", typeof( object ), typeof( InstallView ), new PropertyMetadata( null ) );

    public object PreviewContent
    {
      get { return this.GetValue( PreviewContentProperty ); }
      set { this.SetValue( PreviewContentProperty, value ); }
    }

    private void InstallB_Click( object sender, RoutedEventArgs e )
    {
      InstallViewModel viewModel = this.DataContext as InstallViewModel;
      // If the data context is not an InstallViewModel, validation is skipped and the dialog is
      // still accepted.
      if ( viewModel != null && ! viewModel.ValidateConnectionSystems() )
      {
        MessageBox.Show( "Please make sure that all system selections have been made for selected parts.", viewModel.CustomerData.GetApplicationNameVersion() );
        return;
      }

      Window dlgWindow = null;
      Control focusedcontrol = Keyboard.FocusedElement as Control;
      // With no focused Control the window cannot be found, and the click does nothing. Setting
      // DialogResult works only on a window shown with ShowDialog.
      if ( focusedcontrol != null )
      {
        dlgWindow = Window.GetWindow( focusedcontrol );
      }

      if ( dlgWindow != null )
      {
        dlgWindow.DialogResult = true;
        dlgWindow.Close();
      }
    }
  }
}
