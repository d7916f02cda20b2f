// Stand-in for the Evvinor host (plug-in host): hands the plug-ins the host's menu, player and services.
using System.Collections.Generic;
using System.Linq;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.MediaPlay;
using Evvinor.Interface.Multimedia.Metadata;

namespace Evvinor.HostStandIn
{
    public class StandInPluginHost : IPluginHost
    {
        // One for all the plug-ins; its device center lists the device of each device host.
        public StandInPluginHost(IEnumerable<IDeviceHost> deviceHosts)
        {
            this.FileFormatManager = new StandInFileFormatManager();
            this.MainMenu = new StandInMainMenu();
            this.Player = new StandInPlayer(this.FileFormatManager);
            this.ProgressManager = new StandInProgressManager();
            this.MetadataManager = new StandInMetadataManager();
            this.MyfreeCodecChecker = new StandInMyfreeCodecChecker();
            this.EnvironVar = new StandInEnvironVar();
            this.CommonDialog = new StandInCommonDialog();
            this.DeviceCenter = new StandInDeviceCenter(deviceHosts.Select(deviceHost => deviceHost.DeviceHelper));
            this.PluginTree = new StandInPluginTree();
        }

        // Typed as the stand-ins, so that a host window reaches the WPF Menu, the player bar's calls, the tasks and the tree.
        public StandInMainMenu MainMenu { get; private set; }
        public StandInPlayer Player { get; private set; }
        public StandInProgressManager ProgressManager { get; private set; }
        public IMetadataManager MetadataManager { get; private set; }
        public IFileFormatManager FileFormatManager { get; private set; }
        public IMyfreeCodecChecker MyfreeCodecChecker { get; private set; }
        public IEnvironVar EnvironVar { get; private set; }
        public ICommonDialog CommonDialog { get; private set; }
        public IDeviceCenter DeviceCenter { get; private set; }
        public StandInPluginTree PluginTree { get; private set; }

        IMainMenu IPluginHost.MainMenu => this.MainMenu;
        IPlayerControl IPluginHost.Player => this.Player;
        IProgressManager IPluginHost.ProgressManager => this.ProgressManager;
        IPluginTree IPluginHost.PluginTree => this.PluginTree;
    }
}
