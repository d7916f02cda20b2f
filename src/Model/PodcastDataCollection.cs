/*
 * A serializable list of podcast items that also records the drag source type and a source device
 * index.
 */
using System;
using System.Collections.Generic;
using Evvinor.Interface.Util;

namespace Evvinor.Plugin.DevicePodcast.Model
{
    [Serializable()]
    public class PodcastDataCollection : List<PodcastData>
    {
        public PodcastDataCollection() : base() { }

        public DragFromType DropSource { get; set; }
        public int SourceDeviceIndex { get; set; }
    }
}
