// Stand-in for the Evvinor host (Evvinor.Interface.Multimedia.MediaPlay): base class of a plug-in's play list.
using System.Collections;
using System.Windows.Media.Imaging;

namespace Evvinor.Interface.Multimedia.MediaPlay
{
    public abstract class PlaylistProviderBase : IPlaylistProvider
    {
        public IList Source { get; set; }
        public int CurrentIndex { get; set; }
        public int FirstIndex => 0;
        public int LastIndex => this.Source.Count - 1;
        public abstract string Current { get; }
        public abstract BitmapImage Image { get; }
    }
}
