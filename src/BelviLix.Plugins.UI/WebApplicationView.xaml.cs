/*
 * Hosts a Windows Forms WebBrowser in a WPF window and opens a web application by posting the view
 * model's form data to its address. The first completed navigation decides ResetPassword. A timer
 * keeps WPF commands re-evaluated, and closing posts to any log-out address before dropping the
 * timer and the browser.
 */
using System;
using System.ComponentModel;
using System.Windows;

using Forms = System.Windows.Forms;

using BelviLix.Plugins.ViewModels;
using System.Windows.Input;

namespace BelviLix.Plugins.UI
{
  /// <summary>
  /// Interaction logic for WebApplicationView.xaml
  /// </summary>
  public partial class WebApplicationView : Window
  {
    private Forms.Timer timer = null;
    private Forms.WebBrowser webBrowser = null;

    private bool navigatedToOpenPage = false;
    public bool ResetPassword { get; set; }

    public WebApplicationView( object webApplicationViewModel )
    {
      this.DataContext = webApplicationViewModel;

      InitializeComponent();

      timer = new Forms.Timer();
      // Every 2000 ms the Tick handler makes WPF re-query CanExecute on all commands, independent
      // of user input.
      timer.Interval = 2000;
      timer.Tick += new EventHandler( TimerEvent );
      timer.Enabled = true;

      try
      {
        webBrowser = new Forms.WebBrowser();
        webBrowser.ScriptErrorsSuppressed = true;
        FormHost.Child = webBrowser;
        webBrowser.Navigated += new Forms.WebBrowserNavigatedEventHandler( WebBrowser_Navigated );
        // Only these two view model types start a navigation. Any other data context leaves the
        // browser empty.
        if ( webApplicationViewModel is WebApplicationViewModel )
        {
          WebApplicationViewModel webApplication = webApplicationViewModel as WebApplicationViewModel;
          webBrowser.Navigate( new Uri( webApplication.Address ), string.Empty, webApplication.GetPostData(), "Content-Type: application/x-www-form-urlencoded" );
        }
        else if(webApplicationViewModel is DeviceWebApplicationViewModel)
        {
          DeviceWebApplicationViewModel deviceWebApplication = webApplicationViewModel as DeviceWebApplicationViewModel;
          webBrowser.Navigate( new Uri( deviceWebApplication.Address ), string.Empty, deviceWebApplication.GetPostData(), "Content-Type: application/x-www-form-urlencoded" );
        }
      }
      catch ( Exception ex )
      {
        // Any failure here is rethrown as ApplicationException carrying only the original message.
        // One example is an address the Uri constructor rejects.
        throw new ApplicationException( ex.Message );
      }
    }

    protected void WebBrowser_Navigated( object sender, Forms.WebBrowserNavigatedEventArgs e )
    {
      // Only the first Navigated event is inspected. Later navigations, including the log-out
      // post, do not change ResetPassword here.
      if ( !navigatedToOpenPage )
      {
        navigatedToOpenPage = true;
        if ( e.Url.AbsolutePath.Contains( "Login.aspx" ) ) // ResetPassword page?
        {
          ResetPassword = true;
        }
      }
    }

    protected void Continue_Click( object sender, RoutedEventArgs e )
    { 
      this.DialogResult = true;
      Close();
    }

    protected void CancelB_Click( object sender, RoutedEventArgs e )
    {
      // Closing without setting DialogResult makes ShowDialog return false.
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
      CommandManager.InvalidateRequerySuggested();
    }

    private void LogOut()
    {
      // Log-out runs only for a WebApplicationViewModel with a non-empty address. A
      // DeviceWebApplicationViewModel context skips it.
      WebApplicationViewModel webApplicationVM = this.DataContext as WebApplicationViewModel;
      if ( webApplicationVM != null && !string.IsNullOrEmpty( webApplicationVM.LogOutAddress ) )
      {
        webBrowser.Navigate( new Uri( webApplicationVM.LogOutAddress ), string.Empty, webApplicationVM.GetPostData(), "Content-Type: application/x-www-form-urlencoded" );
      }
    }
  }
}
