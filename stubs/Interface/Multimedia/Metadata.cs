// Stand-in for the Evvinor host (Evvinor.Interface.Multimedia.Metadata): media metadata and the manager that reads it.
namespace Evvinor.Interface.Multimedia.Metadata
{
    public class MetadataBase
    {
        public string FilePath { get; set; }
        public string FileName { get; set; }
        public long FileSize { get; set; }
    }

    public class AudioMetadata : MetadataBase
    {
        public long Duration { get; set; }
        public string Title { get; set; }
        public string TrackName { get; set; }
        public string AlbumArtist { get; set; }
        public string Genre { get; set; }
        public string Composer { get; set; }
        public int Year { get; set; }
        public string Codec { get; set; }
        public int TrackNo { get; set; }
        public int BitRate { get; set; }
        public int SamplingRate { get; set; }
        public EMediaProperty DRMProperty { get; set; }
    }

    public class VideoMetadata : MetadataBase
    {
        public long Duration { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string AudioCodec { get; set; }
        public string Codec { get; set; }
        public int BitRate { get; set; }
        public object Thumbnail { get; set; }
    }

    public interface IMetadataManager
    {
        void GetAudioMetadata(string filePath, out AudioMetadata metadata);
        void GetVideoMetadata(string filePath, out VideoMetadata metadata);
        void GetVideoMetadata(string filePath, ref VideoMetadata metadata, bool withThumbnail);
        string GetFileSizeString(long size);
        string GetPlayLengthString(long seconds);
    }
}
