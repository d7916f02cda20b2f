// Example host window: the host's menu, player bar, sidebar (the PC and each device), progress tasks and status bar.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Evvinor.HostStandIn;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Interface.Util;
using Evvinor.Plugin.DevicePodcast;
using GongSolutions.Wpf.DragDrop;

namespace DevicePodcast.Example
{
    public partial class HostWindow : Window
    {
        /// <summary>
        /// The plug-in host is shared by every device plug-in, and the constructor reads its menu,
        /// player and progress tasks.
        /// </summary>
        private readonly StandInPluginHost _pluginHost;
        /// <summary>
        /// Holds one plug-in per device host, in command-line order; OnClosing checks and disposes
        /// every plug-in in this list.
        /// </summary>
        private readonly List<DevicePodcastPlugin> _plugins = new List<DevicePodcastPlugin>();
        /// <summary>
        /// This is the plug-in that is loaded now. It is null while the PC entry is selected.
        /// </summary>
        private DevicePodcastPlugin _shown;
        /// <summary>
        /// Holds the mouse-down position in window coordinates. OnPCListMouseMove measures the drag
        /// distance from it.
        /// </summary>
        private Point _dragStart;

        public HostWindow(StandInPluginHost pluginHost, IEnumerable<StandInDeviceHost> deviceHosts)
        {
            InitializeComponent();
            this._pluginHost = pluginHost;
            this.ui_menu.Content = pluginHost.MainMenu.Menu;
            this.ui_player_bar.DataContext = pluginHost.Player;
            this.ui_tasks.ItemsSource = pluginHost.ProgressManager.Tasks;

            // The PC entry carries a null Tag, and every handler below treats a null plug-in as
            // "the PC".
            this.AddSidebarEntry("PC", null);
            foreach (StandInDeviceHost deviceHost in deviceHosts)
            {
                DevicePodcastPlugin plugin = new DevicePodcastPlugin(pluginHost, deviceHost);
                this._plugins.Add(plugin);
                this.AddSidebarEntry(deviceHost.DeviceHelper.DeviceName, plugin);
            }
            // When the host asks to show a plug-in, this selects the sidebar entry whose Tag is
            // that plug-in, just as a click on it would.
            pluginHost.PluginTree.PluginSelected += plugin =>
                this.ui_sidebar.SelectedItem = this.ui_sidebar.Items.Cast<ListBoxItem>().First(entry => entry.Tag == plugin);
            // Index 0 is the PC entry, so this starts on the first device.
            this.ui_sidebar.SelectedIndex = 1;
        }

        private void AddSidebarEntry(string name, DevicePodcastPlugin plugin)
        {
            // Every entry accepts drops, and the device or PC it stands for decides what a drop
            // does.
            ListBoxItem entry = new ListBoxItem { Content = name, Tag = plugin, AllowDrop = true };
            entry.DragEnter += this.OnEntryDragOver;
            entry.DragOver += this.OnEntryDragOver;
            entry.Drop += this.OnEntryDrop;
            this.ui_sidebar.Items.Add(entry);
        }

        // As the host does: the plug-in shown before is unloaded, the selected one loaded and shown.
        private void OnSidebarSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The Tag of the selected entry is the plug-in, or null for the PC entry.
            DevicePodcastPlugin plugin = (DevicePodcastPlugin)((ListBoxItem)this.ui_sidebar.SelectedItem).Tag;
            if (this._shown != null)
            {
                // The previous plug-in is unloaded before the new one is loaded, so no two
                // plug-ins are loaded at the same time.
                this._shown.UnloadPlugin();
            }
            this._shown = plugin;
            if (plugin == null)
            {
                DirectoryInfo folder = new DirectoryInfo(this._pluginHost.EnvironVar.DefaultPodcastFolder);
                // Each subfolder of the default podcast folder is a draggable channel; a missing
                // folder gives an empty list.
                this.ui_pc_list.ItemsSource = folder.Exists ? folder.GetDirectories() : new DirectoryInfo[0];
                this.ui_content.Content = null;
                // Removes the StatusBarMessage binding a device left behind, so the folder path is
                // not overwritten by that plug-in's later messages.
                BindingOperations.ClearBinding(this.ui_status, TextBlock.TextProperty);
                this.ui_status.Text = folder.FullName;
            }
            else
            {
                plugin.LoadPlugin();
                this.ui_content.Content = plugin.MainView;
                // From here on the status bar follows the plug-in's StatusBarMessage.
                this.ui_status.SetBinding(TextBlock.TextProperty, new Binding("StatusBarMessage") { Source = plugin });
            }
            this.ui_pc_list.Visibility = plugin == null ? Visibility.Visible : Visibility.Collapsed;
        }

        // A device entry asks its plug-in; the PC entry takes what a device plug-in drags.
        private void OnEntryDragOver(object sender, DragEventArgs e)
        {
            DevicePodcastPlugin plugin = (DevicePodcastPlugin)((ListBoxItem)sender).Tag;
            if (plugin == null)
            {
                // Drag data is looked up by the IDropCallBackObject type key, the same key that
                // OnPCListMouseMove uses.
                IDropCallBackObject dropObject = e.Data.GetData(typeof(IDropCallBackObject)) as IDropCallBackObject;
                // A folder dragged out of the PC list is itself FromPC and is refused here, so
                // only device content can be copied to the PC.
                e.Effects = dropObject != null && dropObject.DragFrom != DragFromType.FromPC ? DragDropEffects.Copy : DragDropEffects.None;
            }
            else
            {
                // The effect starts at None, so a plug-in that leaves it untouched refuses the
                // drop.
                DropInfo dropInfo = new DropInfo { Data = e.Data, Effects = DragDropEffects.None };
                plugin.DragOver(dropInfo);
                e.Effects = dropInfo.Effects;
            }
            // Marks the event handled so WPF's default drag handling does not reset the effect
            // chosen here.
            e.Handled = true;
        }

        private void OnEntryDrop(object sender, DragEventArgs e)
        {
            // On the PC entry the dragged object performs its own drop. On a device entry the
            // plug-in's Drop does the work and may change the effect.
            DevicePodcastPlugin plugin = (DevicePodcastPlugin)((ListBoxItem)sender).Tag;
            if (plugin == null)
            {
                ((IDropCallBackObject)e.Data.GetData(typeof(IDropCallBackObject))).DoDrop();
            }
            else
            {
                DropInfo dropInfo = new DropInfo { Data = e.Data, Effects = e.Effects };
                plugin.Drop(dropInfo);
                e.Effects = dropInfo.Effects;
            }
            e.Handled = true;
        }

        private void OnPCListMouseDown(object sender, MouseButtonEventArgs e)
        {
            this._dragStart = e.GetPosition(null);
        }

        // Dragging a channel folder of the PC carries the host's PC-side drop object.
        private void OnPCListMouseMove(object sender, MouseEventArgs e)
        {
            Vector moved = e.GetPosition(null) - this._dragStart;
            DirectoryInfo folder = this.ui_pc_list.SelectedItem as DirectoryInfo;
            // A drag starts only while the left button is held, a folder is selected, and the
            // pointer has passed the system minimum distance on either axis. With a minimum of 4,
            // a move of (3, 5) starts a drag through Y alone.
            if (e.LeftButton != MouseButtonState.Pressed || folder == null
                || (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance))
            {
                return;
            }
            DataObject data = new DataObject();
            data.SetData(typeof(IDropCallBackObject), new StandInPCDropObject(this._pluginHost.DeviceCenter, folder.FullName));
            // DoDragDrop blocks until the drop ends or is cancelled.
            System.Windows.DragDrop.DoDragDrop(this.ui_pc_list, data, DragDropEffects.Copy);
        }

        private void OnPlayClick(object sender, RoutedEventArgs e)
        {
            this._pluginHost.Player.PlayButton();
        }

        private void OnPauseClick(object sender, RoutedEventArgs e)
        {
            this._pluginHost.Player.Pause();
        }

        private void OnPreviousClick(object sender, RoutedEventArgs e)
        {
            this._pluginHost.Player.Previous();
        }

        private void OnNextClick(object sender, RoutedEventArgs e)
        {
            this._pluginHost.Player.Next();
        }

        // What the Podcaster plug-in sends: the feed, for the first storage of the device shown.
        private void OnSendClick(object sender, RoutedEventArgs e)
        {
            if (this._shown == null)
            {
                return;
            }
            SendPodcastChannel channel = new SendPodcastChannel();
            channel.FeedUri = this.ui_feed.Text;
            channel.IsSubscription = true;
            // The first entry of the shown device's connection list is used as the target storage.
            channel.DeviceConnectionInfo = this._shown.DeviceHelper.Device.DeviceConnectionList[0];
            this._shown.OnReceivePluginMessage(channel);
        }

        /// <summary>
        /// Each cancel button sits in the task list, so its DataContext is the task it aborts.
        /// </summary>
        private void OnCancelTaskClick(object sender, RoutedEventArgs e)
        {
            ((ITaskProvider)((FrameworkElement)sender).DataContext).Abort();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Every plug-in is asked before anything is torn down. One refusal keeps the window
            // open with every plug-in still loaded.
            foreach (DevicePodcastPlugin plugin in this._plugins)
            {
                if (!plugin.IsReadyToClose())
                {
                    e.Cancel = true;
                    return;
                }
            }
            if (this._shown != null)
            {
                this._shown.UnloadPlugin();
            }
            foreach (DevicePodcastPlugin plugin in this._plugins)
            {
                // Plug-ins are disposed only after the shown one has been unloaded.
                plugin.Dispose();
            }
            base.OnClosing(e);
        }
    }
}
