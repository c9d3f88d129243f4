using System.Windows;

namespace BelviLix.Plugins.UI.Views
{
  /// <summary>
  /// Shows warnings; Continue goes on with the command.
  /// </summary>
  public partial class WarningView : Window
  {
    public WarningView()
    {
      InitializeComponent();
    }

    private void Continue_Click( object sender, RoutedEventArgs e )
    {
      // ShowDialog returns true only through here. Closing any other way returns false.
      this.DialogResult = true;
      this.Close();
    }
  }
}
