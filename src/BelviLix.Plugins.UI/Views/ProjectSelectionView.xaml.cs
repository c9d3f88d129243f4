/*
 * Window that asks whether to create or open a project. It stores the choice in the view model's
 * ProjectStatus and closes with a true DialogResult either way.
 */
using BelviLix.Plugins.ViewModels;
using System.Windows;

namespace BelviLix.Plugins.UI.Views
{
  public partial class ProjectSelectionView : Window
  {
    public ProjectSelectionView( ProjectSelectionViewModel viewmodel )
    {
      this.InitializeComponent();
      this.DataContext = viewmodel;
    }

    /// <summary>
    /// The data context must be a ProjectSelectionViewModel. Otherwise the cast yields null and the
    /// assignment throws.
    /// </summary>
    private void CreateProject_Click( object sender, RoutedEventArgs e )
    {
      (DataContext as ProjectSelectionViewModel).ProjectStatus = ProjectSelection.Create;
      DialogResult = true;
      this.Close();
    }

    private void OpenProject_Click( object sender, RoutedEventArgs e )
    {
      (DataContext as ProjectSelectionViewModel).ProjectStatus = ProjectSelection.Open;
      DialogResult = true;
      this.Close();
    }
  }
}
