using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace belreren.Notify
{
    /// <summary>
    /// Abstract base class which defines the contract for the Notify Property Changed
    /// </summary>
    public abstract class NotifyPropertyBase : INotifyPropertyChanged
    {
        #region PropertyChanged
        /// <summary>
        /// PropertyChanged event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Protected OnPropertyRaised, which raises PropertyChanged for the given property name
        /// </summary>
        /// <param name="propertyName">Property Name</param>
        protected virtual void OnPropertyRaised(string propertyName)
        {
            // Null-conditional invoke: raising with no subscribers is a no-op rather than a
            // NullReferenceException.
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises PropertyChanged with a null property name, which WPF bindings treat as "all
        /// properties changed", so every binding on this object refreshes.
        /// </summary>
        protected virtual void FireChange()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        #endregion
    }
}
