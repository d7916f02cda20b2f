// Stand-in for the Evvinor host (device library Evvinor.Plugin.DeviceCommonLib): settings shared by the device plug-ins.
namespace Evvinor.Plugin.DeviceCommonLib
{
    public static class CommonSettings
    {
        public static bool DoNotAskLater { get; set; }
    }
}
