// Stand-in for the Evvinor host (Evvinor.Interface.Framework): what the host hands to a plug-in.
using Evvinor.Interface.Device;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.MediaPlay;
using Evvinor.Interface.Multimedia.Metadata;

namespace Evvinor.Interface.Framework
{
    public interface IPluginHost
    {
        IMainMenu MainMenu { get; }
        IPlayerControl Player { get; }
        IProgressManager ProgressManager { get; }
        IMetadataManager MetadataManager { get; }
        IFileFormatManager FileFormatManager { get; }
        IMyfreeCodecChecker MyfreeCodecChecker { get; }
        IEnvironVar EnvironVar { get; }
        ICommonDialog CommonDialog { get; }
        IDeviceCenter DeviceCenter { get; }
        IPluginTree PluginTree { get; }
    }

    public interface IDeviceHost
    {
        IDeviceHelper DeviceHelper { get; }
        bool IsModemListing { get; }
        IDeviceConnectionInfo SelectConnectionInfo { get; }
    }

    public interface IEnvironVar
    {
        string DefaultFolder { get; }
        string DefaultPodcastFolder { get; }
        string InstallPath { get; }
    }

    public interface IMyfreeCodecChecker
    {
        bool MyfreeCodecInstalled();
    }

    public interface ICommonDialog
    {
        IOpenFolderDialog OpenFolderDlg { get; }
    }

    public interface IOpenFolderDialog
    {
        bool ShowDialog();
        string SelectedPath { get; }
    }

    public interface IPluginTree
    {
        void GotoPlugin(PluginBase plugin);
    }
}
