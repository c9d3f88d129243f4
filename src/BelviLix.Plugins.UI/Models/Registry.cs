/*
 * Static wrappers over Microsoft.Win32.Registry that read and write string values by full key
 * path. Any exception becomes an error message box and a false return instead of propagating.
 */
using Microsoft.Win32;
using System;
using System.Windows;

namespace BelviLix.Plugins.UI.Models
{
  public static class Registry
  {
    public static bool ReadString( string keyName, string valueName, ref string value )
    {
      try
      {
        string actValue = null;
        // A missing key or a missing value both give null here, which is reported as false and
        // leaves value untouched. A non-string value makes the cast throw, and the catch handles
        // it.
        actValue = (string)Microsoft.Win32.Registry.GetValue( keyName, valueName, null );

        if ( actValue != null )
        {
          value = string.Copy( actValue );
        }
        else
        {
          return false;
        }
      }
      catch ( Exception ex )
      {
        MessageBox.Show( Application.Current.MainWindow, ex.Message, "Windows registry handling error", MessageBoxButton.OK, MessageBoxImage.Error );
        return false;
      }

      return true;
    }

    public static bool WriteString( string keyName, string valueName, string value )
    {
      try
      {
        Microsoft.Win32.Registry.SetValue( keyName, valueName, value );
      }
      catch ( Exception ex )
      {
        MessageBox.Show( Application.Current.MainWindow, ex.Message, "Windows registry handling error", MessageBoxButton.OK, MessageBoxImage.Error );
        return false;
      }

      return true;
    }
  }
}
