// Stand-in for the Evvinor host (Evvinor.Interface.Multimedia.MediaPlay): the host's player as a plug-in sees it.
using System;

namespace Evvinor.Interface.Multimedia.MediaPlay
{
    public enum RepeatTypeEnum
    {
        None,
        One,
        All
    }

    public interface IPlaylistProvider
    {
        int CurrentIndex { get; set; }
        int FirstIndex { get; }
        int LastIndex { get; }
        string Current { get; }
    }

    public interface IMediaPlayControl
    {
        string Source { get; set; }
        EMediaType MediaType { get; }
    }

    public interface IPlayListControl
    {
        IPlaylistProvider PlayListProvider { get; set; }
    }

    public interface IPlayerControl : IMediaPlayControl, IPlayListControl
    {
        bool IsPlaying { get; }
        object OwnerPlugin { get; set; }
        string DisplayMessageMain { get; set; }
        bool EnablePlayPauseButton { get; set; }
        bool IsEnableNextButton { get; set; }
        bool IsEnablePrevButton { get; set; }
        bool IsEnablePlayTypeButton { get; set; }
        bool IsEnableRepeatButton { get; set; }

        event Action<IMediaPlayControl> Played;
        event Action<IMediaPlayControl> Paused;
        event Action<IMediaPlayControl> Stopped;
        event Action<IMediaPlayControl, Exception> Failed;
        event Action PlayButtonClicked;
        event Action<IPlayListControl, string> NextItemPlayed;
        event Action<IPlayListControl, string> PrevItemPlayed;
        event Action<IPlayListControl, int, string> SpecificItemPlayed;
        event Action<IPlayerControl, RepeatTypeEnum> RepeatTypeChanged;

        void Play();
        void Pause();
        void Close();
        void ResetMediaPlayControl();
    }

    public interface IPlayerControlFramework
    {
        IPlayerControl Player { get; }
    }
}
