// Stand-in for the Evvinor host (Evvinor.MVVM): base class of the view models.
using System;
using System.ComponentModel;

namespace Evvinor.MVVM
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(string[] propertyNames)
        {
            foreach (string propertyName in propertyNames)
            {
                this.OnPropertyChanged(propertyName);
            }
        }

        protected virtual void OnDispose()
        {
        }

        public void Dispose()
        {
            this.OnDispose();
        }
    }
}
