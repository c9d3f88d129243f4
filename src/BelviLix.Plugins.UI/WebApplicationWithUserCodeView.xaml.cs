/*
 * Shows a device web application in a hosted Windows Forms WebBrowser by posting the view model's
 * form data to its address. It accepts the dialog only once the view model holds a user code.
 * Navigation, acceptance and log-out all read the data context as a DeviceWebApplicationViewModel.
 * A timer keeps WPF commands re-evaluated, the first navigation decides ResetPassword, and closing
 * posts to the log-out address before dropping the timer and the browser.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

using Forms = System.Windows.Forms;

using BelviLix.Plugins.ViewModels;

namespace BelviLix.Plugins.UI
{
  /// <summary>
  /// Interaction logic for WebApplicationWithUserCodeView.xaml
  /// </summary>
  public partial class WebApplicationWithUserCodeView : Window
  {
    private Forms.Timer timer = null;
    private Forms.WebBrowser webBrowser = null;

    private bool navigatedToOpenPage = false;
    public bool ResetPassword { get; set; }

    public WebApplicationWithUserCodeView( object webApplicationWithUserCodeViewModel )
    {
      this.DataContext = webApplicationWithUserCodeViewModel;

      InitializeComponent();

      timer = new Forms.Timer();
      timer.Interval = 2000;
      timer.Tick += new EventHandler( TimerEvent );
      timer.Enabled = true;

      try
      {
        webBrowser = new Forms.WebBrowser();
        webBrowser.ScriptErrorsSuppressed = true;
        FormHost.Child = webBrowser;
        webBrowser.Navigated += new Forms.WebBrowserNavigatedEventHandler( WebBrowser_Navigated );
        // Any other data context makes this null. The next line then throws, and the constructor
        // surfaces that as ApplicationException.
        DeviceWebApplicationViewModel deviceWebApplicationViewModel = webApplicationWithUserCodeViewModel as DeviceWebApplicationViewModel;
        webBrowser.Navigate( new Uri( deviceWebApplicationViewModel.Address ), string.Empty, deviceWebApplicationViewModel.GetPostData(), "Content-Type: application/x-www-form-urlencoded" );
      }
      catch ( Exception ex )
      {
        throw new ApplicationException( ex.Message );
      }
    }

    protected void WebBrowser_Navigated( object sender, Forms.WebBrowserNavigatedEventArgs e )
    {
      if ( !navigatedToOpenPage )
      {
        navigatedToOpenPage = true;
        // Only the first Navigated event is checked for a Login.aspx path. Later pages leave
        // ResetPassword as it is.
        if ( e.Url.AbsolutePath.Contains( "Login.aspx" ) ) // ResetPassword page?
        {
          ResetPassword = true;
        }
      }
    }

    protected void Continue_Click( object sender, RoutedEventArgs e )
    {
      DeviceWebApplicationViewModel webApplicationVM = this.DataContext as DeviceWebApplicationViewModel;
      // An empty or missing user code keeps the window open and shows a prompt instead.
      if ( webApplicationVM != null && !string.IsNullOrEmpty( webApplicationVM.UserCode ) )
      {
        this.DialogResult = true;
        Close();
      }
      else
      {
        MessageBox.Show( "Please give first user code." );
      }
    }

    protected void CancelB_Click( object sender, RoutedEventArgs e )
    {
      Close();
    }

    protected void Window_Closing( object sender, CancelEventArgs e )
    {
      LogOut();

      if ( timer != null )
      {
        timer.Enabled = false;
        timer = null;
      }

      if ( webBrowser != null )
      {
        webBrowser = null;
      }
    }

    private static void TimerEvent( Object source, EventArgs e )
    {
      // Forces WPF to re-query CanExecute on all commands every 2000 ms, independent of user
      // input.
      CommandManager.InvalidateRequerySuggested();
    }

    private void LogOut()
    {
      DeviceWebApplicationViewModel webApplicationVM = this.DataContext as DeviceWebApplicationViewModel;
      if ( webApplicationVM != null && !string.IsNullOrEmpty( webApplicationVM.LogOutAddress ) )
      {
        // Reuses the post data from the initial navigation but sends it to the log-out address.
        webBrowser.Navigate( new Uri( webApplicationVM.LogOutAddress ), string.Empty, webApplicationVM.GetPostData(), "Content-Type: application/x-www-form-urlencoded" );
      }
    }
  }
}
