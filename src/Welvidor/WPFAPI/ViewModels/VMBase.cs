using System.ComponentModel;

namespace Welvidor.WPFAPI.ViewModels
{
    /// <summary>
    /// Base of view models: tells the views of changed properties.
    /// </summary>
    public class VMBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // Nothing happens without subscribers; a null or empty name tells bindings that every
            // property changed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
