/*
 * Window for installing units; the view model is set before InitializeComponent so bindings find
 * it when the XAML loads.
 */
using BelviLix.Plugins.ViewModels;

namespace BelviLix.Plugins.UI
{
    public partial class RevitInstallView
    {
        public RevitInstallView(RevitInstallViewModel revitInstallViewModel)
        {
            DataContext = revitInstallViewModel;
            InitializeComponent();
        }
    }
}
