// Stand-in for the Evvinor host (Evvinor.Interface.Framework): the base classes of a plug-in.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Evvinor.Interface.Device;

namespace Evvinor.Interface.Framework
{
    public abstract class PluginBase : INotifyPropertyChanged, IDisposable
    {
        private string _statusBarMessage;

        protected PluginBase(IPluginHost pluginHost)
        {
            this.PluginHost = pluginHost;
            this.ContextMenu = new ContextMenu();
        }

        public IPluginHost PluginHost { get; set; }
        public string PluginName { get; set; }
        public string PluginTreeIconPath { get; set; }
        public ContextMenu ContextMenu { get; private set; }
        public FrameworkElement MainView { get; set; }
        public bool IsLoading { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        // The host shows it in its status bar.
        public string StatusBarMessage
        {
            get { return this._statusBarMessage; }
            set
            {
                this._statusBarMessage = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StatusBarMessage"));
            }
        }

        public virtual void LoadPlugin()
        {
        }

        public virtual void UnloadPlugin()
        {
        }

        public virtual void NeedReload()
        {
        }

        public virtual bool IsReadyToClose()
        {
            return true;
        }

        public virtual void DragOver(object dropInfo)
        {
        }

        public virtual void Drop(object dropInfo)
        {
        }

        public virtual bool OnReceivePluginMessage(object param)
        {
            return false;
        }

        public virtual void Dispose()
        {
        }
    }

    public abstract class DevicePluginBase : PluginBase
    {
        protected DevicePluginBase(IPluginHost pluginHost, IDeviceHost deviceHost)
            : base(pluginHost)
        {
            this.DeviceHost = deviceHost;
        }

        public IDeviceHost DeviceHost { get; private set; }
        public IDeviceHelper DeviceHelper => this.DeviceHost.DeviceHelper;
    }
}
