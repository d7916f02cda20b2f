/*
 * Playback state of an item; ArrayValue shows it by name.
 */
namespace Evvinor.Plugin.DevicePodcast.Model
{
    public enum PlayStatus
    {
        Stop,
        Play,
        Pause
    }
}
