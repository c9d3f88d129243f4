using System.Windows.Controls;

namespace BelviLix.Plugins.UI.Views
{
  /// <summary>
  /// Interaction logic for SystemSelectionView.xaml
  /// </summary>
  public partial class SystemSelectionView : UserControl
  {
    /// <summary>
    /// This view has no code-behind logic beyond loading its XAML.
    /// </summary>
    public SystemSelectionView()
    {
      InitializeComponent();
    }
  }
}
