/*
 * Lets the user pick the primary circuit's system from a combo box and exposes its ID as
 * PrimCircuitSystemID. ShowDialog returns true only after OK is pressed with an item selected.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace BelviLix.Plugins.UI
{
    /// <summary> Dialog for selecting the BelviLix system of the primary circuit. </summary>
    public partial class SystemSelectionDialog : Window
    {
        public SystemSelectionDialog(string applicationName_, List<BelviLixProjectSystem> heatingSystems_)
        {
            InitializeComponent();

            this.Title = applicationName_ + " - System selection";

            BelviLixHeatingSystemsCombo.ItemsSource = heatingSystems_;
        }

        public int PrimCircuitSystemID
        {
            get
            {
                return primCircuitSystemID;
            }
            private set
            {
                primCircuitSystemID = value;
            }
        }

        private int primCircuitSystemID;

        private void BtnOKClick(object sender, RoutedEventArgs e)
        {
            if (BelviLixHeatingSystemsCombo.SelectedIndex >= 0)
            {
                BelviLixProjectSystem selectedItem = (BelviLixProjectSystem)BelviLixHeatingSystemsCombo.SelectedItem;
                // The selected system's string ID is parsed into the integer that the caller
                // passes to ReadPrimaryCircuitDataFromSystem.
                PrimCircuitSystemID = int.Parse(selectedItem.ID);
                DialogResult = true;
                Close();
                return;
            }
            else
            {
                // With nothing selected, the dialog stays open.
                MessageBox.Show("Please the select BelviLix system first.", "System for primary circuit");
                return;
            }
        }

        private void BtnCancelClick(object sender, RoutedEventArgs e)
        {
            // DialogResult is left unset, so ShowDialog returns false.
            Close();
        }
    }
}
