/*
 * Gives view models a PropertyChanged event and a public helper that raises it for a given
 * property name.
 */
using System.ComponentModel;

namespace IxveLor.ViewModels.Base
{
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
