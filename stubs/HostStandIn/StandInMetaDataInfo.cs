// Stand-in for the Evvinor host (device helper): the metadata an MTP device reports for a file: path, size, and the
// length, bit rate, sampling rate and codecs that StandInMetadataManager reads from the file.
using System.IO;
using Evvinor.Interface.Device;

namespace Evvinor.HostStandIn
{
    public class StandInMetaDataInfo : IMetaDataInfo_
    {
        public StandInMetaDataInfo(string sourcePath, FileInfo file)
        {
            this.SourcePath = sourcePath;
            this.FileSize = file.Exists ? file.Length : 0;
            TagLib.Properties properties = file.Exists ? StandInMetadataManager.ReadProperties(file.FullName) : null;
            if (properties != null)
            {
                this.Duration = StandInMetadataManager.Seconds(properties);
                this.Bitrate = properties.AudioBitrate;
                this.Samplingrate = properties.AudioSampleRate;
                this.AudioCodec = StandInMetadataManager.CodecName(properties, TagLib.MediaTypes.Audio);
                this.VideoCodec = StandInMetadataManager.CodecName(properties, TagLib.MediaTypes.Video);
            }
        }

        public string SourcePath { get; private set; }
        public long FileSize { get; private set; }
        public long Duration { get; private set; }
        public string AlbumTitle => string.Empty;
        public string AlbumArtist => string.Empty;
        public string AlbumGenre => string.Empty;
        public string TrackTitle => string.Empty;
        public int TrackNumber => 0;
        public string Composer => string.Empty;
        public string Year => string.Empty;
        public string Description => string.Empty;
        public string AudioCodec { get; private set; } = string.Empty;
        public string VideoCodec { get; private set; } = string.Empty;
        public int Bitrate { get; private set; }
        public int Samplingrate { get; private set; }
    }
}
