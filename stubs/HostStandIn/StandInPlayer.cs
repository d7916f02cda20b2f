// Stand-in for the Evvinor host (player): plays the source with WPF's MediaPlayer and raises the player events;
// PlayButton, Next and Previous are what the host's player bar calls.
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.MediaPlay;

namespace Evvinor.HostStandIn
{
    public class StandInPlayer : IPlayerControl, INotifyPropertyChanged
    {
        private readonly MediaPlayer _player = new MediaPlayer();
        private readonly IFileFormatManager _fileFormatManager;
        private string _source;
        private string _displayMessageMain;

        public StandInPlayer(IFileFormatManager fileFormatManager)
        {
            this._fileFormatManager = fileFormatManager;
            this._player.MediaEnded += (sender, e) =>
            {
                // Rewound: the medium plays again from the start when it is played again.
                this._player.Stop();
                this.IsPlaying = false;
                this.Stopped?.Invoke(this);
            };
            this._player.MediaFailed += (sender, e) =>
            {
                this.IsPlaying = false;
                this.Failed?.Invoke(this, e.ErrorException);
            };
            this.ResetMediaPlayControl();
        }

        public string Source
        {
            get { return this._source; }
            set
            {
                if (this._source == value)
                {
                    return;
                }
                this.IsPlaying = false;
                this.Open(value);
            }
        }

        public EMediaType MediaType => this._source == null ? EMediaType.Unknown : this._fileFormatManager.RetrieveFileMediaType(this._source);
        public IPlaylistProvider PlayListProvider { get; set; }
        public bool IsPlaying { get; private set; }
        public object OwnerPlugin { get; set; }
        public string DisplayMessageMain
        {
            get { return this._displayMessageMain; }
            set
            {
                this._displayMessageMain = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("DisplayMessageMain"));
            }
        }

        public bool EnablePlayPauseButton { get; set; }
        public bool IsEnableNextButton { get; set; }
        public bool IsEnablePrevButton { get; set; }
        public bool IsEnablePlayTypeButton { get; set; }
        public bool IsEnableRepeatButton { get; set; }

        public event Action<IMediaPlayControl> Played;
        public event Action<IMediaPlayControl> Paused;
        public event Action<IMediaPlayControl> Stopped;
        public event Action<IMediaPlayControl, Exception> Failed;
        public event Action PlayButtonClicked;
        public event Action<IPlayListControl, string> NextItemPlayed;
        public event Action<IPlayListControl, string> PrevItemPlayed;
        public event Action<IPlayListControl, int, string> SpecificItemPlayed;
        public event Action<IPlayerControl, RepeatTypeEnum> RepeatTypeChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        // The player bar's Play button: the owner plug-in may start a source itself; else the open one plays.
        public void PlayButton()
        {
            this.PlayButtonClicked?.Invoke();
            this.Play();
        }

        public void Next()
        {
            this.Step(1, this.NextItemPlayed);
        }

        public void Previous()
        {
            this.Step(-1, this.PrevItemPlayed);
        }

        // One step in the play list, within its first and last index. The player goes on playing with the new
        // item: it raises the step's event, not Played.
        private void Step(int step, Action<IPlayListControl, string> itemPlayed)
        {
            IPlaylistProvider playList = this.PlayListProvider;
            if (playList == null || playList.CurrentIndex + step < playList.FirstIndex || playList.CurrentIndex + step > playList.LastIndex)
            {
                return;
            }
            playList.CurrentIndex += step;
            this.Open(playList.Current);
            this.IsPlaying = this._source != null;
            if (!this.IsPlaying)
            {
                return;
            }
            this._player.Play();
            itemPlayed?.Invoke(this, this._source);
        }

        // Played is raised when playing starts, not when Play is called while playing.
        public void Play()
        {
            if (this._source == null || this.IsPlaying)
            {
                return;
            }
            this._player.Play();
            this.IsPlaying = true;
            this.Played?.Invoke(this);
        }

        public void Pause()
        {
            this._player.Pause();
            this.IsPlaying = false;
            this.Paused?.Invoke(this);
        }

        public void Close()
        {
            this._player.Stop();
            this.IsPlaying = false;
            this.Stopped?.Invoke(this);
        }

        public void ResetMediaPlayControl()
        {
            this.DisplayMessageMain = string.Empty;
            this.EnablePlayPauseButton = true;
            this.IsEnableNextButton = true;
            this.IsEnablePrevButton = true;
            this.IsEnablePlayTypeButton = true;
            this.IsEnableRepeatButton = true;
        }

        private void Open(string source)
        {
            this._source = string.IsNullOrEmpty(source) ? null : source;
            if (this._source == null)
            {
                this._player.Close();
            }
            else
            {
                this._player.Open(new Uri(Path.GetFullPath(source)));
            }
        }
    }
}
