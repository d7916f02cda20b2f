/*
 * Picks a device storage: internal, one of two external ones, or All.
 */
namespace Evvinor.Plugin.DevicePodcast.Model
{
    public enum EStorageType
    {
        All,
        Internal,
        External_Add1,
        External_Add2
    }
}
