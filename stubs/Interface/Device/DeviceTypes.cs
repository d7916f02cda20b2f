// Stand-in for the Evvinor host (Evvinor.Interface.Device): the data that a device helper hands back.
using System;

namespace Evvinor.Interface.Device
{
    public enum ConnectionMode
    {
        MSC,
        Physical,
        MODEM
    }

    public enum VolumeInfo
    {
        Internal,
        External
    }

    public enum CallStatus
    {
        Prepare,
        Running,
        Progress,
        AddFile,
        CopyID3,
        Delete,
        Deleted,
        End,
        Finished,
        Completed,
        Aborted
    }

    public enum EventMode
    {
        ADD
    }

    public enum UserFileOverwriteDialog
    {
        Auto
    }

    public delegate bool ExecCallback(CallbackInfo info);

    public class CallbackInfo
    {
        public CallStatus Status { get; set; }
        public FileInfo_ FileInfo { get; set; }
        public long Current { get; set; }
        public IMetaDataInfo_ MetaDataInfo { get; set; }
    }

    public class FileInfo_
    {
        public string Path { get; set; }
        public bool IsDirectory { get; set; }
        public long Size { get; set; }
        public DateTime ModifiedTime { get; set; }
        public IDeviceConnectionInfo ConInfo { get; set; }
    }

    public class FileServiceEventArgs : EventArgs
    {
        public EventMode EventMode { get; set; }
        public FileInfo_ FileInfo { get; set; }
    }

    public interface IMetaDataInfo_
    {
        string SourcePath { get; }
        long FileSize { get; }
        long Duration { get; }
        string AlbumTitle { get; }
        string AlbumArtist { get; }
        string AlbumGenre { get; }
        string TrackTitle { get; }
        int TrackNumber { get; }
        string Composer { get; }
        string Year { get; }
        string Description { get; }
        string AudioCodec { get; }
        string VideoCodec { get; }
        int Bitrate { get; }
        int Samplingrate { get; }
    }
}
