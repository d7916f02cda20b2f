// Stand-in for the Evvinor host (Evvinor.Interface.MainUI): progress tasks shown by the host.
using System;
using System.ComponentModel;

namespace Evvinor.Interface.MainUI
{
    public interface ITaskProvider
    {
        string Title { get; set; }
        int Progress { get; set; }
        bool IsAborted { get; }
        event Action<ITaskProvider> Aborted;
        void Abort();
    }

    // Title and Progress notify the host's task list, from whichever thread sets them.
    public class TaskProvider : ITaskProvider, INotifyPropertyChanged
    {
        private string _title;
        private int _progress;

        public TaskProvider(string title)
        {
            this.Title = title;
        }

        public string Title
        {
            get { return this._title; }
            set
            {
                this._title = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Title"));
            }
        }

        public int Progress
        {
            get { return this._progress; }
            set
            {
                this._progress = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Progress"));
            }
        }

        public bool IsAborted { get; private set; }
        public event Action<ITaskProvider> Aborted;
        public event PropertyChangedEventHandler PropertyChanged;

        public void Abort()
        {
            this.IsAborted = true;
            this.Aborted?.Invoke(this);
        }
    }

    public interface IProgressManager
    {
        void RegisterTask(ITaskProvider task);
        void DeRegisterTask(ITaskProvider task);
    }

    public interface IShowLoadingAnimation
    {
    }
}
