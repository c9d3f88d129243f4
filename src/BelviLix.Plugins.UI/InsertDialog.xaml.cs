/*
 * Collects a user code and a positive airflow, and enables OK only while both are valid. Each text
 * handler recomputes one flag, userCodeOK or airFlowOK, and then calls ButtonOKHandler, which
 * enables OK only when both flags are true. Pressing Enter in either box passes through the same
 * gate. On OK, UserCode and AirFlow are read back from the text boxes. On Cancel they keep the
 * values passed to the constructor.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BelviLix.Plugins.UI
{
    /// <summary>
    /// Dialog for entering or changing User Code and Airflow.
    /// </summary>
    public partial class InsertDialog : Window
    {
        public InsertDialog(string applicationName_, string userCode_, float airFlow_)
        {
            InitializeComponent();

            UserCode = userCode_;
            AirFlow = airFlow_;

            this.Title = applicationName_;

            userCodeTextBox.Text = userCode_;
            // Both flags start from the initial values, so OK is already correct before the user
            // types anything. A preset airflow of 0 or less leaves OK disabled.
            userCodeOK = userCodeTextBox.Text.Length > 0;

            airFlowTextBox.Text = AirFlow.ToString("0.0");
            if(AirFlow > 0)
                airFlowOK = true;

            ButtonOKHandler();
        }

        public string UserCode { get; private set; }
        public float AirFlow { get; private set; }

        private bool userCodeOK = false;
        private bool airFlowOK = false;

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            ExitDialogWithOK();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void UserCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (userCodeTextBox.Text.Length == 0)
            {
                userCodeOK = false;
            }
            else
            {
                userCodeOK = true;
            }

            ButtonOKHandler();
        }

        private void AirFlowTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The flag is cleared first, so text that doesn't parse as a decimal, or that parses
            // to 0 or less, disables OK.
            airFlowOK = false;

            decimal val = 0;
            if (decimal.TryParse(airFlowTextBox.Text, out val))
            {
                if(val > 0)
                    airFlowOK = true;
            }

            ButtonOKHandler();
        }

        private void UserCodeTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBoxKeyDownHandler(e);
        }

        private void AirFlowTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBoxKeyDownHandler(e);
        }

        private void ExitDialogWithOK()
        {
            UserCode = userCodeTextBox.Text;
            // Parse is reached only while OK is enabled, which requires the current text to be a
            // positive number.
            decimal tmpAirFlow = decimal.Parse(airFlowTextBox.Text);
            // The value is rounded to four decimals before narrowing to float. For example,
            // "2.34567" becomes 2.3457.
            AirFlow = (float)Math.Round(tmpAirFlow, 4);

            DialogResult = true;
            Close();
        }

        private void ButtonOKHandler()
        {
            if (airFlowOK && userCodeOK)
            {
                buttonOK.IsEnabled = true;
            }
            else
            {
                buttonOK.IsEnabled = false;
            }
        }

        private void TextBoxKeyDownHandler(KeyEventArgs e)
        {
            // Return submits only when OK is enabled, so Enter cannot bypass the validation.
            if (e.Key == Key.Return && buttonOK.IsEnabled == true)
            {
                ExitDialogWithOK();
            }
        }
    }
}
