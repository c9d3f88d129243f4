/*
 * Login window bound to a LoginViewModel. It starts with focus in the user name box, and its
 * button hands over the password and closes as accepted.
 */
using BelviLix.Plugins.ViewModels;
using System.Windows;
using System.Windows.Input;

namespace BelviLix.Plugins.UI.Views
{
  /// <summary>
  /// Interaction logic for LoginView.xaml
  /// </summary>
  public partial class LoginView : Window
  {
    public LoginView( LoginViewModel viewmodel )
    {
      this.InitializeComponent();
      this.DataContext = viewmodel;
      FocusManager.SetFocusedElement( this, this.TxtBxUserName );
    }

    private void Button_Click( object sender, RoutedEventArgs e )
    {
      // Set the password.
      LoginViewModel loginVM = this.DataContext as LoginViewModel;
      if ( loginVM != null )
      {
        // PasswordBox.Password is not a bindable property, so the password is copied into the view
        // model here.
        loginVM.Password = this.PasswrdBx.Password;
      }

      this.DialogResult = true;
      this.Close();
    }
  }
}
