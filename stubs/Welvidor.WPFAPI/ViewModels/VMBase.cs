// Stands in for the Welvidor WPF API library: the common view-model base class.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Welvidor.WPFAPI.ViewModels
{
    /// <summary>
    /// Base class for view models; raises property change notifications for bound views.
    /// </summary>
    public abstract class VMBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given property.
        /// </summary>
        /// <param name="propertyName">Name of the changed property; the caller's name by default</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
