/*
 * A device plugin that lists the podcast episodes stored on a connected device and links the
 * host's shared media player to a view model. The constructor subscribes to device file events and
 * to PodcasterMainVM's transfer notice, and Dispose removes both. LoadPlugin creates the view if
 * needed, attaches the player handlers once and binds File, Edit and View menu entries to view
 * model commands. UnloadPlugin undoes the File menu changes and stops the player unless a podcast
 * is still playing; in that case the handlers stay attached until Player_Stopped removes them. The
 * player is shared with other plugins, so every player handler returns early unless
 * Player.OwnerPlugin is this plugin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Device;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia.MediaPlay;
using Evvinor.Interface.Multimedia;
using System.Windows.Input;
using Evvinor.MVVM;
using Evvinor.Plugin.DevicePodcast.Model;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Plugin.Podcaster.ViewModel;
using GongSolutions.Wpf.DragDrop;
using Evvinor.Plugin.Properties;

namespace Evvinor.Plugin.DevicePodcast
{
    /// <summary>
    /// Serves both as the device plugin shown in the host and as the player framework whose
    /// handlers keep episode play states in line with the player.
    /// </summary>
    public class DevicePodcastPlugin : DevicePluginBase, IPlayerControlFramework
    {
        /// <summary>
        /// Created on first read of ShowThumbnailViewCommand and reused afterwards.
        /// </summary>
        private RelayCommand _showThumbnailViewCommand;
        private RelayCommand _showListViewCommand;
        private IPlayerControl _player;
        /// <summary>
        /// Records whether the player handlers are attached, so SetPlayerHandler and
        /// UnSetPlayerHandler can each be called twice in a row. Without it, a second LoadPlugin
        /// would subscribe again and every player event would run twice.
        /// </summary>
        private bool _bSetPlayEvent = false;
        /// <summary>
        /// Backing field for VM, which creates it on first use; Dispose disposes it and sets it
        /// back to null.
        /// </summary>
        private DevicePodcastVM _vm = null;

        /// <summary>
        /// 현재 플러그인이 로드되어 있는 상태인지 체크 (iPodcaster가 열려있을 때는 pluginhost Play버튼도 정상적으로 표시)
        /// </summary>
        private bool _IsPluginLoaded = false;
        /// <summary>
        /// 팟캐스트가 멀티플레이 됐는지?
        /// </summary>
        private bool _PodcastPlayed = false;

        /// <summary>
        /// Both subscriptions are removed in Dispose with new delegate instances, which works
        /// because C# removes a delegate by matching its target and method.
        /// </summary>
        public DevicePodcastPlugin(IPluginHost pluginHost, IDeviceHost deviceHost)
            : base(pluginHost, deviceHost)
        {
            // Kept here because the menu methods and the Player getter each return early or give
            // null when PluginHost is null.
            this.PluginHost = pluginHost;

            PluginName = Evvinor.Locale.Resources.Res.MNU_PodcastMainTitle;
            PluginTreeIconPath = "pack://application:,,,/Evvinor.Theme;Component/Images/Main/sidebar_podcast_icon.png";
            ContextMenu.Visibility = Visibility.Collapsed;

            this.DeviceHelper.FileEvent += new EventHandler<FileServiceEventArgs>(DeviceHelper_FileEvent);
            // This event is reached through the type name, so it holds a reference to this plugin
            // until Dispose removes the handler.
            PodcasterMainVM.CallDevicePodcastCompleted +=
                new Evvinor.Interface.Multimedia.Podcast.CallDevicePodcast(CheckTransferPodcastToDevice);
        }

        /// <summary>
        /// Unsubscribes first, then disposes the view model, then clears the player only if this
        /// plugin owns it, so a player now used by another plugin keeps playing. The player
        /// handlers are detached in either case.
        /// </summary>
        public override void Dispose()
        {
            this.DeviceHelper.FileEvent -= new EventHandler<FileServiceEventArgs>(DeviceHelper_FileEvent);
            PodcasterMainVM.CallDevicePodcastCompleted -=
                new Evvinor.Interface.Multimedia.Podcast.CallDevicePodcast(CheckTransferPodcastToDevice);

            if (_vm != null)
            {
                _vm.Dispose();
            }
            _vm = null;

            if (Player != null)
            {

                if (Player.OwnerPlugin == this)
                {
                    Player.DisplayMessageMain = string.Empty;
                    Player.Close();
                    Player.Source = null;
                    Player.ResetMediaPlayControl();
                }
                

                // Runs before _player is cleared because it reads Player; the flag check inside
                // makes it a no-op if Player_Stopped already detached the handlers.
                UnSetPlayerHandler();

                _player = null;
            }
            base.Dispose();
        }

        /// <summary>
        /// Marks the plugin as loaded before attaching handlers, so Player_Stopped keeps them while
        /// the plugin is shown. SetPlayerHandler reads Player without a null check, so the host
        /// player must exist by this point.
        /// </summary>
        public override void LoadPlugin()
        {
            base.LoadPlugin();

            IsPluginLoaded = true;

            if (MainView == null)
                InitMainView();

            SetPlayerHandler();
            SetPluginHostFileMenu();
            SetPluginHostEditMenu();
            SetPluginHostViewMenu();
        }

        /// <summary>
        /// Clears the search text and refreshes the list, then decides whether the player may be
        /// stopped.
        /// </summary>
        public override void UnloadPlugin()
        {
            base.UnloadPlugin();
            
            IsPluginLoaded = false;

            VM.SearchText = string.Empty;
            VM.RefreshDataTableForThread();
            

            if (Player != null)
            {
                // MediaType is a flag set, so the bitwise test matches any value that includes
                // Podcast. For example, if IsPlaying is true and MediaType includes Podcast, the
                // block is skipped and the handlers stay attached, so next and previous steps
                // still update episode states. Otherwise playback is stopped and all state is
                // reset.
                if (!(Player.IsPlaying && (Player.MediaType & EMediaType.Podcast) == EMediaType.Podcast))
                {
                    UnSetPlayerHandler();
                    Player.DisplayMessageMain = string.Empty;
                    Player.Close();
                    Player.Source = null;

                    Player.ResetMediaPlayControl();
                    // Podcasts holds the channels and each channel's Children holds its episodes,
                    // so this marks every episode as stopped.
                    foreach (ItemPodcast channel in VM.Podcasts)
                    {
                        foreach (ItemPodcast episode in channel.Children)
                        {
                            episode.PlayState = Evvinor.Plugin.DevicePodcast.Model.PlayStatus.Stop;
                        }
                    }
                    VM.PlayingEpisode = null;
                }
            }
            // Reset on every unload, whether or not playback continued.
            PodcastPlayed = false;
            // Only the File menu changes are reverted; the Edit and View bindings are left as they
            // are.
            UnSetPluginHostFileMenu();
        }

        /// <summary>
        /// Returns early if the event is for another device, for a dummy device, or if the view
        /// model was never created. Otherwise it unloads the plugin, then detaches the handlers
        /// listed below and drops the cached player so the next Player read fetches it again.
        /// </summary>
        private void DeviceCenter_OnDeviceDisconnected(IDeviceHelper deviceHelper)
        {
            if (this.DeviceHelper != deviceHelper || deviceHelper == null)
                return;

            if (deviceHelper.Device != null && deviceHelper.Device.IsDummyDevice)
                return;

            if (_vm == null)
                return;

            PodcastLog.Log("DeviceCenter_OnDeviceDisconnected");

            UnloadPlugin();

            if (Player != null)
            {
                Player.Stopped -= Player_Stopped;
                Player.Failed -= Player_Failed;
                Player.NextItemPlayed -= Player_NextItemPlayed;
                Player.PrevItemPlayed -= Player_PrevItemPlayed;
                Player.SpecificItemPlayed -= Player_SpecificItemPlayed;
                Player.RepeatTypeChanged -= Player_RepeatTypeChanged;

                _player = null;
            }
        }

        /// <summary>
        /// Forwards only file events whose path contains a podcast folder, compared in lower case.
        /// For example, "E:\Podcast\Show\ep1.mp3" becomes "e:\podcast\show\ep1.mp3" and is
        /// forwarded, while "E:\Music\a.mp3" is dropped. A path that ends in "\podcast" with no
        /// trailing backslash does not match.
        /// </summary>
        private void DeviceHelper_FileEvent(object sender, FileServiceEventArgs e)
        {
            if (e.FileInfo == null)
                return;
            
            if (!e.FileInfo.Path.ToLower().Contains(@"\podcast\"))
                return;


            // The view is created first so that its DataContext is the view model that receives
            // the event.
            if (MainView == null)
                InitMainView();

            VM.DeviceHelper_FileEvent(sender, e);
        }

        public override void DragOver(object dropInfo)
        {
            // Any argument that is not a DropInfo reaches the view model as null.
            VM.VMDragAndDrop.DragOver(dropInfo as DropInfo);
        }

        public override void Drop(object dropInfo)
        {
            // Unlike DragOver, the view is created here first, since a drop changes the list it
            // shows.
            if (MainView == null)
                InitMainView();

            VM.VMDragAndDrop.Drop(dropInfo as DropInfo);
        }

        /// <summary>
        /// Puts the device name into the import-contacts headers and the device playlist header,
        /// hides the general new-playlist and new-album entries, shows the device playlist entry
        /// and binds file info to the properties command.
        /// </summary>
        public void SetPluginHostFileMenu()
        {
            if (this.PluginHost == null)
                return;
            string name = DeviceHelper.DeviceName;

            string header = string.Empty;

            // 다른 플러그인들은 Text2,3,4를 Workspace에서 바꿔준다. 여기서는 직접 바꾼다.
            header = string.Format(Evvinor.Locale.Resources.Res.MNU_DeviceImportContacts, name);
            PluginHost.MainMenu.ChangeDisplayMenuName(Evvinor.Locale.Resources.Res.MNU_File, Evvinor.Locale.Resources.Res.MSG_ImportContactsFromPC, header);

            header = string.Format(Evvinor.Locale.Resources.Res.MNU_DeviceImportContactsCancel, name);
            PluginHost.MainMenu.ChangeDisplayMenuName(Evvinor.Locale.Resources.Res.MNU_File, Evvinor.Locale.Resources.Res.MSG_ImportContactsCancle, header);

            PluginHost.MainMenu.HideMenuCommand(Evvinor.Locale.Resources.Res.MNU_File, Evvinor.Locale.Resources.Res.MNU_NewMusicPlaylist);
            PluginHost.MainMenu.HideMenuCommand(Evvinor.Locale.Resources.Res.MNU_File, Evvinor.Locale.Resources.Res.MNU_NewSmartMusicPlaylist);
            PluginHost.MainMenu.HideMenuCommand(Evvinor.Locale.Resources.Res.MNU_File, Evvinor.Locale.Resources.Res.MNU_NewPhotoAlbum);
            PluginHost.MainMenu.HideMenuCommand(Evvinor.Locale.Resources.Res.MNU_File, Evvinor.Locale.Resources.Res.MNU_NewVideoPlaylist);


            header = string.Format(Evvinor.Locale.Resources.Res.MNU_DeviceCreateMusicPlayList, name);
            // The entry is looked up by its unformatted resource text and given the formatted
            // header. It is then made visible by the next call.
            PluginHost.MainMenu.ChangeDisplayMenuName(Evvinor.Locale.Resources.Res.MNU_File, Evvinor.Locale.Resources.Res.MNU_DeviceCreateMusicPlayList, header);

            PluginHost.MainMenu.ShowMenuCommand(Evvinor.Locale.Resources.Res.MNU_File, Evvinor.Locale.Resources.Res.MNU_DeviceCreateMusicPlayList);

            PluginHost.MainMenu.SetMenuCommand(Evvinor.Locale.Resources.Res.MNU_File, Evvinor.Locale.Resources.Res.MNU_FileInfo, VM.ViewPropertiesCommand);
        }

        /// <summary>
        /// Reverses SetPluginHostFileMenu's visibility changes. The renamed import-contacts headers
        /// are not restored here.
        /// </summary>
        public void UnSetPluginHostFileMenu()
        {
            if (this.PluginHost == null)
                return;

            PluginHost.MainMenu.HideMenuCommand(Evvinor.Locale.Resources.Res.MNU_File, Evvinor.Locale.Resources.Res.MNU_DeviceCreateMusicPlayList);

            PluginHost.MainMenu.ShowMenuCommand(Evvinor.Locale.Resources.Res.MNU_File, Evvinor.Locale.Resources.Res.MNU_NewMusicPlaylist);
            PluginHost.MainMenu.ShowMenuCommand(Evvinor.Locale.Resources.Res.MNU_File, Evvinor.Locale.Resources.Res.MNU_NewSmartMusicPlaylist);
            PluginHost.MainMenu.ShowMenuCommand(Evvinor.Locale.Resources.Res.MNU_File, Evvinor.Locale.Resources.Res.MNU_NewPhotoAlbum);
            PluginHost.MainMenu.ShowMenuCommand(Evvinor.Locale.Resources.Res.MNU_File, Evvinor.Locale.Resources.Res.MNU_NewVideoPlaylist);
        }

        /// <summary>
        /// Reading VM creates the view model if it does not exist yet, so these bindings never
        /// receive null commands from a missing model.
        /// </summary>
        public void SetPluginHostEditMenu()
        {
            if (this.PluginHost == null)
                return;

            PluginHost.MainMenu.SetMenuCommand(Evvinor.Locale.Resources.Res.MNU_Edit, Evvinor.Locale.Resources.Res.MNU_Copy, VM.CopyCommand);
            PluginHost.MainMenu.SetMenuCommand(Evvinor.Locale.Resources.Res.MNU_Edit, Evvinor.Locale.Resources.Res.MNU_Paste, VM.PasteCommand);
            PluginHost.MainMenu.SetMenuCommand(Evvinor.Locale.Resources.Res.MNU_Edit, Evvinor.Locale.Resources.Res.MNU_Delete, VM.DelFilesCommand);
            PluginHost.MainMenu.SetMenuCommand(Evvinor.Locale.Resources.Res.MNU_Edit, Evvinor.Locale.Resources.Res.MNU_SelectAll, VM.SelectAllCommand);
            PluginHost.MainMenu.SetMenuCommand(Evvinor.Locale.Resources.Res.MNU_Edit, Evvinor.Locale.Resources.Res.MNU_DeselectAll, VM.DeSelectAllCommand);
        }

        public void SetPluginHostViewMenu()
        {
            if (this.PluginHost == null)
                return;

            PluginHost.MainMenu.SetMenuCommand(Evvinor.Locale.Resources.Res.MNU_View, Evvinor.Locale.Resources.Res.MNU_ListView, this.ShowListViewCommand);
            PluginHost.MainMenu.SetMenuCommand(Evvinor.Locale.Resources.Res.MNU_View, Evvinor.Locale.Resources.Res.MNU_ThumbnailView, this.ShowThumbnailViewCommand);
        }

        /// <summary>
        /// Execute does nothing and CanExecute always returns false, so the thumbnail entry stays
        /// disabled. Each time WPF checks CanExecute, the entry's check mark is also cleared.
        /// </summary>
        public ICommand ShowThumbnailViewCommand
        {
            get
            {
                if (_showThumbnailViewCommand == null)
                    _showThumbnailViewCommand = new RelayCommand(execute => { return; },
                                                                 canExecute =>
                                                                     {
                                                                         MenuItem mViewMenu =
                                                                             this.PluginHost.MainMenu.GetCategorySubMenu(
                                                                                 Evvinor.Locale.Resources.Res.MNU_View,
                                                                                 Evvinor.Locale.Resources.Res.
                                                                                     MNU_ThumbnailView);

                                                                         if (mViewMenu != null)
                                                                         {
                                                                             mViewMenu.IsChecked = false;
                                                                         }
                                                                         return false;
                                                                     });
                return _showThumbnailViewCommand;
            }
        }

        /// <summary>
        /// Execute does nothing and CanExecute always returns true. Each CanExecute check sets the
        /// list view check mark, so list view is the only view this plugin offers.
        /// </summary>
        public ICommand ShowListViewCommand
        {
            get
            {
                if (_showListViewCommand == null)
                    _showListViewCommand = new RelayCommand(execute => { return; },
                                                            canExecute =>
                                                            {
                                                                MenuItem mViewMenu = this.PluginHost.MainMenu.GetCategorySubMenu(Evvinor.Locale.Resources.Res.MNU_View, Evvinor.Locale.Resources.Res.MNU_ListView);
                                                                if (mViewMenu != null)
                                                                {
                                                                    mViewMenu.IsChecked = true;
                                                                }
                                                                return true;
                                                            });
                return _showListViewCommand;
            }
        }

        #region IPlayerControlFramework 멤버

        /// <summary>
        /// Fetches the host's player on first read and caches it. It returns null when there is no
        /// host, and fetches again after Dispose or a disconnect clears _player.
        /// </summary>
        public IPlayerControl Player
        {
            get
            {
                if (_player == null && PluginHost != null)
                {
                    _player = PluginHost.Player;
                }
                return _player;
            }
        }

        /// <summary>
        /// Attaches nine handlers, each of which ignores events while another plugin owns the
        /// player.
        /// </summary>
        private void SetPlayerHandler()
        {
            if (_bSetPlayEvent)
                return;

            Player.Played += Player_Played;
            Player.PlayButtonClicked += Player_PlayButtonClicked; ;
            Player.Paused += Player_Paused;
            Player.Stopped += Player_Stopped;
            Player.Failed += Player_Failed;
            Player.NextItemPlayed += Player_NextItemPlayed;
            Player.PrevItemPlayed += Player_PrevItemPlayed;
            Player.SpecificItemPlayed += Player_SpecificItemPlayed;
            Player.RepeatTypeChanged += Player_RepeatTypeChanged;

            _bSetPlayEvent = true;
        }

        /// <summary>
        /// Must remove the same nine handlers that SetPlayerHandler adds, or the flag would no
        /// longer match the real subscriptions.
        /// </summary>
        private void UnSetPlayerHandler()
        {
            if (!_bSetPlayEvent)
                return;

            Player.Played -= Player_Played;
            Player.PlayButtonClicked -= Player_PlayButtonClicked; ;
            Player.Paused -= Player_Paused;
            Player.Stopped -= Player_Stopped;
            Player.Failed -= Player_Failed;
            Player.NextItemPlayed -= Player_NextItemPlayed;
            Player.PrevItemPlayed -= Player_PrevItemPlayed;
            Player.SpecificItemPlayed -= Player_SpecificItemPlayed;
            Player.RepeatTypeChanged -= Player_RepeatTypeChanged;

            _bSetPlayEvent = false;
        }

        /// <summary>
        /// Takes ownership of the shared player. If the play did not come from a podcast
        /// multi-play, it clears the playlist provider and closes the player. If the current
        /// episode is stopped or paused, only the title is shown, for example "Ep 3 | News", and
        /// the method returns. With no current episode, or one still marked as playing, it opens
        /// the selection through OpenCommand_Execute.
        /// </summary>
        private void Player_PlayButtonClicked()
        {
            PodcastLog.Log("Player_PlayButtonClicked");
            if (this.Player == null)
                return;
            Player.OwnerPlugin = this;

            // 멀티플레이 된 팟캐스트가 아닌 경우
            if (PodcastPlayed != true)
            {
                Player.PlayListProvider = null;
                Player.Close();
            }

            ItemPodcast nowPlaying = VM.PlayingEpisode;
            if (nowPlaying != null)
            {
                if (nowPlaying.PlayState == Evvinor.Plugin.DevicePodcast.Model.PlayStatus.Stop || nowPlaying.PlayState == Evvinor.Plugin.DevicePodcast.Model.PlayStatus.Pause)
                {
                    // Every episode shown this way must have a parent channel, since its name
                    // forms the second half of the title.
                    Player.DisplayMessageMain = nowPlaying.PodcastName + " | " + nowPlaying.Parent.PodcastName;
                    return;
                }
            }

            VM.OpenCommand_Execute(null);
        }

        private void Player_Played(IMediaPlayControl obj)
        {
            if (this.Player == null)
                return;

            // If another plugin now owns the player, a leftover playing episode is treated as
            // stopped so its play state is cleared in this view.
            if (Player.OwnerPlugin != this)
            {
                if (VM.PlayingEpisode != null)
                {
                    VM.Player_Stopped(obj);
                }
                return;
            }

            // 프리뷰로 재생 끝나면 Stopped가 autoplaymonitor에서 플레이버튼클릭->openCommand->played순서가 되어 VM.open부터 실행하도록 trick
            PodcastLog.Log("Player_Played MediaType: {0}", obj.MediaType);
            // Events with an unknown media type are ignored before any state changes.
            if (obj.MediaType == EMediaType.Unknown)
                return;


            Player_PlayButtonClicked();


            // With no playlist provider, the "move to playing podcast" entry is always bound. With
            // a provider, it is bound only when the provider's type is exactly
            // DevicePodcastPlayList, since GetType().Equals does not match subclasses. Both
            // branches below bind the entry only when it has no command or a different one.
            if (this.PluginHost.Player.PlayListProvider == null)
                PluginHost.MainMenu.SetMenuCommand(Evvinor.Locale.Resources.Res.MNU_View, Evvinor.Locale.Resources.Res.MNU_MoveToPlayingPodcast, VM.GoToPlayingPodcastCommand);
            else
            {
                if (this.PluginHost.Player.PlayListProvider.GetType().Equals(typeof(DevicePodcastPlayList)))
                {
                    MenuItem mViewMenu = this.PluginHost.MainMenu.GetCategorySubMenu(Evvinor.Locale.Resources.Res.MNU_View, Evvinor.Locale.Resources.Res.MNU_MoveToPlayingPodcast);

                    if (mViewMenu != null)
                    {
                        if (mViewMenu.Command == null)
                        {
                            PluginHost.MainMenu.SetMenuCommand(Evvinor.Locale.Resources.Res.MNU_View, Evvinor.Locale.Resources.Res.MNU_MoveToPlayingPodcast, VM.GoToPlayingPodcastCommand);
                        }
                        else if (mViewMenu.Command != null && (!mViewMenu.Command.Equals(VM.GoToPlayingPodcastCommand)))
                        {
                            PluginHost.MainMenu.SetMenuCommand(Evvinor.Locale.Resources.Res.MNU_View, Evvinor.Locale.Resources.Res.MNU_MoveToPlayingPodcast, VM.GoToPlayingPodcastCommand);
                        }
                    }
                }
            }
        }

        private void Player_Paused(IMediaPlayControl obj)
        {
            if (this.Player == null)
                return;

            if (Player.OwnerPlugin != this)
                return;

            // Forwards the pause to the view model only while this plugin owns the player.
            PodcastLog.Log("Player_Paused :exctption -{0}", obj.Source);

            VM.Pause();
        }

        /// <summary>
        /// Forwards the stop to the view model. If the plugin was unloaded while a podcast kept
        /// playing, this is where the handlers left attached by UnloadPlugin are finally detached.
        /// </summary>
        private void Player_Stopped(IMediaPlayControl obj)
        {
            if (this.Player == null)
                return;

            if (Player.OwnerPlugin != this)
                return;

            PodcastLog.Log("Player_Stopped :exctption -{0}", obj.Source);

            VM.Player_Stopped(obj);

            if (IsPluginLoaded)
                return;

            UnSetPlayerHandler();
        }

        /// <summary>
        /// Failures are only logged; no play state is changed.
        /// </summary>
        private void Player_Failed(IMediaPlayControl obj, Exception e)
        {
            if (this.Player == null)
                return;

            if (Player.OwnerPlugin != this)
                return;

            PodcastLog.Log("Player_Failed :exctption -{0}", e.Message);
        }

        /// <summary>
        /// Runs only when the playlist is a DevicePodcastPlayList, the list view has items and the
        /// playlist has a current item. The old episode is set to Stop before the new one is
        /// stored, so only one episode shows Play. Then the title is updated and the list
        /// refreshed.
        /// </summary>
        private void Player_NextItemPlayed(IPlayListControl arg1, string arg2)
        {
            if (this.Player == null)
                return;

            if (Player.OwnerPlugin != this)
                return;

            PodcastLog.Log("Player_NextItemPlayed :arg2 -{0}", arg2);

            DevicePodcastPlayList plist = arg1.PlayListProvider as DevicePodcastPlayList;
            if (plist == null)
                return;

            if (VM.ListViewMain == null || VM.ListViewMain.Items == null || VM.ListViewMain.Items.Count == 0)
                return;

            ItemPodcast item = plist.CurrentItem;
            if (item == null)
                return;

            if (VM.PlayingEpisode != null)
            {
                VM.PlayingEpisode.PlayState = PlayStatus.Stop;
            }
            VM.PlayingEpisode = item;

            Player.DisplayMessageMain = item.PodcastName + " | " + item.Parent.PodcastName;
            item.PlayState = PlayStatus.Play;

            VM.RefreshDataTableForThread();
        }

        /// <summary>
        /// Same steps as Player_NextItemPlayed; changes to one should be made to both.
        /// </summary>
        private void Player_PrevItemPlayed(IPlayListControl arg1, string arg2)
        {
            if (this.Player == null)
                return;

            if (Player.OwnerPlugin != this)
                return;

            PodcastLog.Log("Player_PrevItemPlayed :arg2 -{0}", arg2);

            DevicePodcastPlayList plist = arg1.PlayListProvider as DevicePodcastPlayList;
            if (plist == null)
                return;

            if (VM.ListViewMain == null || VM.ListViewMain.Items == null || VM.ListViewMain.Items.Count == 0)
                return;

            ItemPodcast item = plist.CurrentItem;
            if (item == null)
                return;

            if (VM.PlayingEpisode != null)
            {
                VM.PlayingEpisode.PlayState = PlayStatus.Stop;
            }
            VM.PlayingEpisode = item;

            Player.DisplayMessageMain = item.PodcastName + " | " + item.Parent.PodcastName;
            item.PlayState = PlayStatus.Play;

            VM.RefreshDataTableForThread();
        }

        /// <summary>
        /// Jumping to a specific item is only logged here.
        /// </summary>
        private void Player_SpecificItemPlayed(IPlayListControl arg1, int arg2, string arg3)
        {
            if (this.Player == null)
                return;

            if (Player.OwnerPlugin != this)
                return;

            PodcastLog.Log("Player_PrevItemPlayed :arg2 -{0} arg3 -{1}", arg2, arg3);
        }

        /// <summary>
        /// For All, the next button is off at the last index and the previous button is off at the
        /// first. For example, with FirstIndex 0, LastIndex 4 and CurrentIndex 4, next is off and
        /// previous on; a one-item list turns both off. For One both are off, for None both are on,
        /// and any other value leaves them unchanged.
        /// </summary>
        private void Player_RepeatTypeChanged(IPlayerControl obj, RepeatTypeEnum repeatType)
        {
            if (this.Player == null)
                return;

            if (Player.OwnerPlugin != this)
                return;

            PodcastLog.Log("Player_PrevItemPlayed :repeatType - {0} ", repeatType);

            if (Player.OwnerPlugin == this)
            {
                switch (repeatType)
                {
                    case RepeatTypeEnum.All:
                        IPlaylistProvider plist = Player.PlayListProvider;
                        if (plist == null)
                            break;

                        if (plist.CurrentIndex == plist.LastIndex)
                            Player.IsEnableNextButton = false;
                        else
                            Player.IsEnableNextButton = true;

                        if (plist.CurrentIndex == plist.FirstIndex)
                            Player.IsEnablePrevButton = false;
                        else
                            Player.IsEnablePrevButton = true;
                        break;
                    case RepeatTypeEnum.One:
                        Player.IsEnableNextButton = false;
                        Player.IsEnablePrevButton = false;
                        break;
                    case RepeatTypeEnum.None:
                        Player.IsEnableNextButton = true;
                        Player.IsEnablePrevButton = true;
                        break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Creates the view model on first read and passes this plugin to it. After Dispose clears
        /// _vm, a later read creates a new one.
        /// </summary>
        private DevicePodcastVM VM
        {
            get
            {
                if (_vm == null)
                    _vm = new DevicePodcastVM(this);

                return _vm;
            }
        }

        /// <summary>
        /// A failure while constructing the view is rethrown as a plain Exception that carries only
        /// the message. The DataContext is set only once construction succeeds.
        /// </summary>
        private void InitMainView()
        {
            try
            {
                MainView = new DevicePodcastMainView();

            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
            MainView.DataContext = VM;
        }



        #region PRO 멤버변수

        /// <summary>
        /// Read by Player_Stopped to decide whether the handlers stay attached; LoadPlugin sets it
        /// and UnloadPlugin clears it.
        /// </summary>
        public bool IsPluginLoaded
        {
            get { return _IsPluginLoaded; }
            set { _IsPluginLoaded = value; }
        }
        /// <summary>
        /// When true, Player_PlayButtonClicked keeps the player's existing playlist. This class
        /// only resets it, in UnloadPlugin.
        /// </summary>
        public bool PodcastPlayed
        {
            get { return _PodcastPlayed; }
            set { _PodcastPlayed = value; }
        }

        #endregion

        /// <summary>
        /// Flags a reload only if the view model already exists; it never creates one.
        /// </summary>
        public override void NeedReload()
        {
            if (_vm != null)
            {
                _vm.IsNeedReLoad = true;
            }
        }
        /// <summary>
        /// 플러그인이 닫히는 시점에 호출된다.
        /// </summary>
        public override bool IsReadyToClose()
        {
            // Saves the list view column widths before closing, but only when both settings
            // collections exist. Earlier values are cleared, and columns with a null Header are
            // skipped. For example, columns [no header, Title 200, Date 120] are saved as [200,
            // 120], so saved positions count only the columns that have headers.
            DevicePodcastMainView view = this.MainView as DevicePodcastMainView;

            if (view != null)
            {
                GridView column_header_list = view.ui_listview.View as GridView;
                if (column_header_list != null)
                {
                    if (Evvinor.Plugin.Properties.Settings.Default.ColumnHeaders != null && Evvinor.Plugin.Properties.Settings.Default.ColumnHeaderSize != null)
                    {
                        // 이전 값 clear
                        Evvinor.Plugin.Properties.Settings.Default.ColumnHeaderSize.Clear();

                        foreach (GridViewColumn header in column_header_list.Columns)
                        {
                            if (header.Header != null)
                            {
                                Evvinor.Plugin.Properties.Settings.Default.ColumnHeaderSize.Add(header.Width);
                            }
                        }
                        Evvinor.Plugin.Properties.Settings.Default.Save();
                    }
                }
            }

            return base.IsReadyToClose();
        }

        /// <summary>
        /// Podcaster에서 보내는 데이터 처리
        /// </summary>
        public override bool OnReceivePluginMessage(object param)
        {
            // A null message returns false. A SendPodcastChannel is passed to the view model, and
            // any other non-null message returns true with no action.
            if (param == null) return false;

            if (param is SendPodcastChannel)
            {
                SendPodcastChannel sendPodcastChannel = param as SendPodcastChannel;
                if (sendPodcastChannel == null) return false;

                VM.AddPodcastFromService(sendPodcastChannel);
            }

            return true;
        }

        /// <summary>
        /// Compares the device display name with an exact, case-sensitive Equals.
        /// ShowLoadingAnimation takes the value of isSended, and only for the matching device.
        /// </summary>
        private void CheckTransferPodcastToDevice(bool isSended, string deviceName)
        {
            if (this.DeviceHelper == null)
                return;

            if (DeviceHelper.Device.DisplayName.Equals(deviceName))
            {
                VM.ShowLoadingAnimation = isSended;
            }
        }
    }
}
