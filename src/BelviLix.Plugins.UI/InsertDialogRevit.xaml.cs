/*
 * Lets the user check or edit an air flow value before accepting a dialog titled with the supplied
 * application name. The constructor and every text change recompute airFlowOK and then call
 * ButtonOKHandler, so the OK button's enabled state is the single gate. Both the OK button and
 * Return in either text box leave only through ExitDialogWithOK, which stores the typed value in
 * AirFlow.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelviLix.Plugins.UI
{
  /// <summary>
  /// Interaction logic for InsertDialogRevit.xaml
  /// </summary>
  public partial class InsertDialogRevit
  {
    private bool airFlowOK = false;

    public InsertDialogRevit(string applicationName_, float airFlow_ )
    {
      InitializeComponent();

      this.AirFlow = airFlow_;

      this.Title = applicationName_;

      // The value is shown with one decimal, so 12.34 appears as 12.3, and 12.3 is what OK later
      // returns unless the user edits it.
      airFlowTextBox.Text = this.AirFlow.ToString("0.0");

      if ( this.AirFlow > 0.0 )
      {
        airFlowOK = true;
      }

      ButtonOKHandler();
    }

    public string UserCode { get; private set; }

    public float AirFlow { get; private set; }

    private void ButtonOK_Click( object sender, System.Windows.RoutedEventArgs e )
    {
      // Exit dialog with OK.
      ExitDialogWithOK();
    }

    private void ButtonCancel_Click( object sender, System.Windows.RoutedEventArgs e )
    {
      this.DialogResult = false;
      this.Close();
    }

    private void AirFlowTextBox_TextChanged( object sender, TextChangedEventArgs e )
    {
      airFlowOK = false;
      decimal value;

      // Unparsable text, zero and negatives such as "abc", "0" or "-5" all leave the flag false
      // and OK disabled.
      if ( decimal.TryParse( airFlowTextBox.Text, out value ) )
      {
        if (value > 0)
        { 
          airFlowOK = true;
        }
      }

      ButtonOKHandler();
    }

    private void UserCodeTextBox_KeyDown( object sender, KeyEventArgs e )
    {
      TextBoxKeyDownHandler( e );
    }

    private void AirFlowTextBox_KeyDown( object sender, KeyEventArgs e )
    {
      TextBoxKeyDownHandler( e );
    }

    private void ExitDialogWithOK()
    {
      var airFlow = System.Decimal.Parse(airFlowTextBox.Text);
      // The value is rounded to four decimals before it is narrowed to float, so "2.123456" yields
      // 2.1235.
      this.AirFlow = (float)Math.Round(airFlow, 4);

      this.DialogResult = true;
      this.Close();

    }

    private void ButtonOKHandler()
    {
      if ( airFlowOK )
      {
        buttonOK.IsEnabled = true;
      }
      else
      {
        buttonOK.IsEnabled = false;
      }
    }

    private void TextBoxKeyDownHandler( KeyEventArgs e )
    {
      if ( e.Key == Key.Return )
      {
        // Exit dialog with OK.
        if ( buttonOK.IsEnabled )
        {
          ExitDialogWithOK();
        }
      }
    }
  }
}
