/*
 * Asks for the system of a shunt copy's secondary circuit and its user code. OK stores both in
 * read-only properties and sets DialogResult to true; Cancel closes without setting them. Callers
 * should therefore read the properties only after a true result.
 */
using System.Collections.Generic;
using System.Windows;

namespace BelviLix.Plugins.UI
{
    /// <summary> Dialog for selecting the BelviLix system of the secondary circuit and the user code of a shunt copy. </summary>
    public partial class CopyShuntDialog : Window
    {
        public CopyShuntDialog(string applicationName_, List<BelviLixProjectSystem> systems_, string userCode_)
        {
            InitializeComponent();

            this.Title = applicationName_ + " - Copy shunt";

            BelviLixSystemsCombo.ItemsSource = systems_;
            UserCodeTextBox.Text = userCode_;
        }

        public int SelectedSecCircuitSystemID { get; private set; }

        public string SelectedUserCode { get; private set; }

        private void BtnOKClick(object sender, RoutedEventArgs e)
        {
            // Pressing OK with no system selected keeps the dialog open.
            if (BelviLixSystemsCombo.SelectedIndex < 0)
            {
                MessageBox.Show("Please select the BelviLix system first.", "System for secondary circuit");
                return;
            }

            // The system ID is held as text and must parse as an integer, or int.Parse throws
            // here.
            SelectedSecCircuitSystemID = int.Parse(((BelviLixProjectSystem)BelviLixSystemsCombo.SelectedItem).ID);
            SelectedUserCode = UserCodeTextBox.Text;
            DialogResult = true;
            Close();
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
