// Stand-in for the Evvinor host (device helper): the metadata an MTP device reports for a file (only path and size here).
using Evvinor.Interface.Device;

namespace Evvinor.HostStandIn
{
    public class StandInMetaDataInfo : IMetaDataInfo_
    {
        public StandInMetaDataInfo(string sourcePath, long fileSize)
        {
            this.SourcePath = sourcePath;
            this.FileSize = fileSize;
        }

        public string SourcePath { get; private set; }
        public long FileSize { get; private set; }
        public long Duration => 0;
        public string AlbumTitle => string.Empty;
        public string AlbumArtist => string.Empty;
        public string AlbumGenre => string.Empty;
        public string TrackTitle => string.Empty;
        public int TrackNumber => 0;
        public string Composer => string.Empty;
        public string Year => string.Empty;
        public string Description => string.Empty;
        public string AudioCodec => string.Empty;
        public string VideoCodec => string.Empty;
        public int Bitrate => 0;
        public int Samplingrate => 0;
    }
}
