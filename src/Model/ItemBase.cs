/*
 * Base of the grid items, giving each an integer ID.
 */
namespace Evvinor.Plugin.DevicePodcast.Model
{
    public class ItemBase
    {
        public int ID { get; set; }
    }
}
