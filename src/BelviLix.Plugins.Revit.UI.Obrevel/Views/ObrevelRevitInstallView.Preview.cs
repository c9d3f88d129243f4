using System.Windows;
using System.Windows.Forms.Integration;
using BelviLix.Plugins.ViewModels;

namespace BelviLix.Plugins.UI
{
    public partial class RevitInstallView
    {
        /// <summary>
        /// Hosts the preview control once the window is loaded and draws the current part.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // DataContext must be a RevitInstallViewModel by the time the window loads; any other
            // type throws InvalidCastException here.
            PreviewViewModel preview = ((RevitInstallViewModel)DataContext).PreviewViewModel;
            // The preview is a Windows Forms control, so it has to be wrapped in a
            // WindowsFormsHost to show inside this WPF view.
            InstallViewControl.PreviewContent = new WindowsFormsHost { Child = preview.GraphicsPreviewControl };
            preview.PreviewViewLoaded = true;
            preview.UpdatePreview();
        }
    }
}
