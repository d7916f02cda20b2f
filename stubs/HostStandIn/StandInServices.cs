// Stand-in for the Evvinor host (host services): progress tasks, metadata, file formats, folders, device center.
using System;
using System.Collections.Generic;
using System.IO;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;

namespace Evvinor.HostStandIn
{
    public class StandInProgressManager : IProgressManager
    {
        private readonly List<ITaskProvider> Tasks = new List<ITaskProvider>();

        public void RegisterTask(ITaskProvider task)
        {
            lock (this.Tasks)
            {
                this.Tasks.Add(task);
            }
        }

        public void DeRegisterTask(ITaskProvider task)
        {
            lock (this.Tasks)
            {
                this.Tasks.Remove(task);
            }
        }
    }

    public class StandInMetadataManager : IMetadataManager
    {
        public void GetAudioMetadata(string filePath, out AudioMetadata metadata)
        {
            metadata = Read<AudioMetadata>(filePath);
        }

        public void GetVideoMetadata(string filePath, out VideoMetadata metadata)
        {
            metadata = Read<VideoMetadata>(filePath);
        }

        public void GetVideoMetadata(string filePath, ref VideoMetadata metadata, bool withThumbnail)
        {
            metadata = Read<VideoMetadata>(filePath);
        }

        public string GetFileSizeString(long size)
        {
            string[] units = { "B", "KB", "MB", "GB" };
            double value = size;
            int unit = 0;
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return string.Format("{0:0.#} {1}", value, units[unit]);
        }

        public string GetPlayLengthString(long seconds)
        {
            TimeSpan length = TimeSpan.FromSeconds(seconds);
            return string.Format("{0}:{1:00}:{2:00}", (int)length.TotalHours, length.Minutes, length.Seconds);
        }

        // File name, path and size from the file; the stand-in reads no tags, so the duration stays 0.
        private static T Read<T>(string filePath) where T : MetadataBase, new()
        {
            FileInfo file = new FileInfo(filePath);
            if (!file.Exists)
            {
                return null;
            }
            return new T { FilePath = filePath, FileName = file.Name, FileSize = file.Length };
        }
    }

    public class StandInFileFormatManager : IFileFormatManager
    {
        private static readonly string[] AudioExtensions = { ".mp3", ".m4a", ".aac", ".wma", ".wav", ".ogg", ".flac" };
        private static readonly string[] VideoExtensions = { ".mp4", ".m4v", ".mov", ".wmv", ".avi", ".3gp", ".mkv" };

        public EMediaType RetrieveFileMediaType(string filePath)
        {
            string extension = Path.GetExtension(filePath).ToLowerInvariant();
            if (Array.IndexOf(AudioExtensions, extension) >= 0)
            {
                return EMediaType.Audio;
            }
            if (Array.IndexOf(VideoExtensions, extension) >= 0)
            {
                return EMediaType.Video;
            }
            return EMediaType.Unknown;
        }

        public string GetMediaTypeString(EMediaType mediaType)
        {
            return mediaType.ToString();
        }
    }

    public class StandInMyfreeCodecChecker : IMyfreeCodecChecker
    {
        public bool MyfreeCodecInstalled()
        {
            return true;
        }
    }

    public class StandInEnvironVar : IEnvironVar
    {
        public string DefaultFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Evvinor");
        public string DefaultPodcastFolder => Path.Combine(this.DefaultFolder, "Podcast");
        public string InstallPath => AppDomain.CurrentDomain.BaseDirectory;
    }

    public class StandInDeviceCenter : IDeviceCenter
    {
        private readonly IDeviceHelper _deviceHelper;

        public StandInDeviceCenter(IDeviceHelper deviceHelper)
        {
            this._deviceHelper = deviceHelper;
            this.Devices = new List<IDeviceInfo> { deviceHelper.Device };
        }

        public List<IDeviceInfo> Devices { get; private set; }

        public IDeviceHelper GetDeviceHelper(IDeviceInfo device)
        {
            return device == this._deviceHelper.Device ? this._deviceHelper : null;
        }
    }

    public class StandInPluginTree : IPluginTree
    {
        // The stand-in shows one plug-in only: there is no tree to move in.
        public void GotoPlugin(PluginBase plugin)
        {
        }
    }
}
