using System;
using Evvinor.Interface.Util;

namespace Evvinor.Plugin.DevicePodcast.Model
{
    // The clipboard / drag format of podcasts copied from a device.
    [Serializable()]
    public class PodcastDataObject
    {
        public const string DataObjectKey = "Evvinor.Plugin.DevicePodcast.PodcastDataObject";

        public DragFromType DropSource { get; set; }
        public int SourceDeviceIndex { get; set; }
        public PodcastDataCollection Datas { get; set; }
    }
}
