// Stand-in for the Evvinor host (host services): progress tasks, metadata, file formats, folders, device center.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;

namespace Evvinor.HostStandIn
{
    // The tasks that the host window shows; registered and deregistered from any thread, changed on the UI thread.
    public class StandInProgressManager : IProgressManager
    {
        private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;

        public ObservableCollection<ITaskProvider> Tasks { get; } = new ObservableCollection<ITaskProvider>();

        public void RegisterTask(ITaskProvider task)
        {
            this._dispatcher.BeginInvoke(new Action(() => this.Tasks.Add(task)));
        }

        public void DeRegisterTask(ITaskProvider task)
        {
            this._dispatcher.BeginInvoke(new Action(() => this.Tasks.Remove(task)));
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

        // File name, path and size from the file; length (seconds), bit rate (kbps), sampling rate and codecs
        // from its media properties (TagLib#). A file that TagLib# cannot read keeps 0 and no codec.
        private static T Read<T>(string filePath) where T : MetadataBase, new()
        {
            FileInfo file = new FileInfo(filePath);
            if (!file.Exists)
            {
                return null;
            }
            T metadata = new T { FilePath = filePath, FileName = file.Name, FileSize = file.Length };
            TagLib.Properties properties = ReadProperties(filePath);
            AudioMetadata audio = metadata as AudioMetadata;
            VideoMetadata video = metadata as VideoMetadata;
            if (properties != null && audio != null)
            {
                audio.Duration = Seconds(properties);
                audio.BitRate = properties.AudioBitrate;
                audio.SamplingRate = properties.AudioSampleRate;
                audio.Codec = CodecName(properties, TagLib.MediaTypes.Audio);
            }
            else if (properties != null && video != null)
            {
                video.Duration = Seconds(properties);
                video.BitRate = video.Duration > 0 ? (int)(file.Length * 8 / 1000 / video.Duration) : 0;
                video.AudioCodec = CodecName(properties, TagLib.MediaTypes.Audio);
                video.Codec = CodecName(properties, TagLib.MediaTypes.Video);
            }
            return metadata;
        }

        internal static TagLib.Properties ReadProperties(string filePath)
        {
            try
            {
                using (TagLib.File file = TagLib.File.Create(filePath))
                {
                    return file.Properties;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal static long Seconds(TagLib.Properties properties)
        {
            return (long)Math.Round(properties.Duration.TotalSeconds);
        }

        internal static string CodecName(TagLib.Properties properties, TagLib.MediaTypes mediaType)
        {
            foreach (TagLib.ICodec codec in properties.Codecs)
            {
                if (codec != null && (codec.MediaTypes & mediaType) != 0)
                {
                    return codec.Description;
                }
            }
            return string.Empty;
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
        private readonly List<IDeviceHelper> _deviceHelpers;

        public StandInDeviceCenter(IEnumerable<IDeviceHelper> deviceHelpers)
        {
            this._deviceHelpers = deviceHelpers.ToList();
            this.Devices = this._deviceHelpers.Select(deviceHelper => deviceHelper.Device).ToList();
        }

        public List<IDeviceInfo> Devices { get; private set; }

        public IDeviceHelper GetDeviceHelper(IDeviceInfo device)
        {
            return this._deviceHelpers.FirstOrDefault(deviceHelper => deviceHelper.Device == device);
        }
    }

    // The host window's sidebar: GotoPlugin selects the plug-in's entry there.
    public class StandInPluginTree : IPluginTree
    {
        public event Action<PluginBase> PluginSelected;

        public void GotoPlugin(PluginBase plugin)
        {
            this.PluginSelected?.Invoke(plugin);
        }
    }
}
