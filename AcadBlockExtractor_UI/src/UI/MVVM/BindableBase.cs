/*
 * Base class for view models. SetProperty stores a value and raises PropertyChanged with the
 * calling property's name, but only when the value actually changed.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;


namespace AcadBlockExtractor_UI.UI.MVVM
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T storage, T value,
            [CallerMemberName] string propertyName = null)
        {
            // Uses object.Equals, so assigning an equal string or the same reference raises
            // nothing and returns false.
            if (Equals(storage, value)) return false;

            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
