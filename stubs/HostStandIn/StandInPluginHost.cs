// Stand-in for the Evvinor host (plug-in host): hands the plug-in the host's menu, player and services.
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
        public StandInPluginHost(IDeviceHost deviceHost)
        {
            this.FileFormatManager = new StandInFileFormatManager();
            this.MainMenu = new StandInMainMenu();
            this.Player = new StandInPlayer(this.FileFormatManager);
            this.ProgressManager = new StandInProgressManager();
            this.MetadataManager = new StandInMetadataManager();
            this.MyfreeCodecChecker = new StandInMyfreeCodecChecker();
            this.EnvironVar = new StandInEnvironVar();
            this.CommonDialog = new StandInCommonDialog();
            this.DeviceCenter = new StandInDeviceCenter(deviceHost.DeviceHelper);
            this.PluginTree = new StandInPluginTree();
        }

        // Typed as the stand-in, so that a host window reaches its WPF Menu.
        public StandInMainMenu MainMenu { get; private set; }
        public IPlayerControl Player { get; private set; }
        public IProgressManager ProgressManager { get; private set; }
        public IMetadataManager MetadataManager { get; private set; }
        public IFileFormatManager FileFormatManager { get; private set; }
        public IMyfreeCodecChecker MyfreeCodecChecker { get; private set; }
        public IEnvironVar EnvironVar { get; private set; }
        public ICommonDialog CommonDialog { get; private set; }
        public IDeviceCenter DeviceCenter { get; private set; }
        public IPluginTree PluginTree { get; private set; }

        IMainMenu IPluginHost.MainMenu => this.MainMenu;
    }
}
