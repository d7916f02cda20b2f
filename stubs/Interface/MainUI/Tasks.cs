// Stand-in for the Evvinor host (Evvinor.Interface.MainUI): progress tasks shown by the host.
using System;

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

    public class TaskProvider : ITaskProvider
    {
        public TaskProvider(string title)
        {
            this.Title = title;
        }

        public string Title { get; set; }
        public int Progress { get; set; }
        public bool IsAborted { get; private set; }
        public event Action<ITaskProvider> Aborted;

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
