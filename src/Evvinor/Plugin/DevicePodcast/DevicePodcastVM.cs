/*
 * Shows the podcasts stored on a connected device as an expandable list, driving a device operator
 * that lists, plays, deletes and transfers them. Listed items live in Podcasts as parent podcasts
 * with episode children, and RefreshDataTable flattens them into ItemsTable rows, filtered by
 * storage and search text and sorted by the chosen column. Init creates the operator at once, or
 * for a modem connection after a wait on a pool thread; LoadData then asks the operator to list
 * the device. ListEnd and file events re-point the playing episode and expand podcasts that
 * received new files. Many command CanExecute methods also copy their result into notifying Is…
 * properties and refuse while ShowLoadingAnimation is set. A separate queue fetches service feeds
 * one channel at a time, downloads the chosen episodes and copies the media, then the generated
 * XML files, to the device.
 */
namespace Evvinor.Plugin.DevicePodcast
{
    using Evvinor.Interface.Device;
    using Evvinor.Interface.Framework;
    using Evvinor.Interface.MainUI;
    using Evvinor.Interface.Multimedia;
    using Evvinor.Interface.Multimedia.MediaPlay;
    using Evvinor.Interface.Multimedia.Metadata;
    using Evvinor.Interface.Multimedia.Podcast;
    using Evvinor.Interface.Util;
    using Evvinor.Locale.Resources;
    using Evvinor.MVVM;
    using Evvinor.MVVM.AttachedCommandBehavior;
    using Evvinor.Plugin.DevicePodcast.Converters;
    using Evvinor.Plugin.DevicePodcast.DeviceOp;
    using Evvinor.Plugin.DevicePodcast.Model;
    using Evvinor.Plugin.DevicePodcast.Popup;
    using Evvinor.Plugin.DeviceCommonLib;
    using Evvinor.UI.Controls;
    using Evvinor.UI.Dialogs;
    using GongSolutions.Wpf.DragDrop;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// View model behind the device podcast list. Its ItemsTable columns come from
    /// ItemPodcast.Columns, and the code here reads the "ID", "PodcastEpisode" and "LinkError"
    /// columns from rows, so those must be among them. It implements IShowLoadingAnimation through
    /// the ShowLoadingAnimation property, which gates loading and most commands.
    /// </summary>
    public class DevicePodcastVM : ViewModelBase, IShowLoadingAnimation
    {
        /// <summary>
        /// Null until InitDeviceCommunication runs; on a modem connection that happens only after
        /// the wait in InitDeviceCommunicationForModem. IsOneMemory, the storage properties and
        /// most commands dereference it without a null check, and LoadData is the only member that
        /// tests it and defers when it is missing.
        /// </summary>
        public DeviceOperatorBase DeviceOperator { get; set; }
        #region Member Function

        /// <summary>
        /// Creates the operator through DeviceOperatorBase.CreateInstance and returns false when
        /// the factory yields null, leaving the storage, search and sort fields as they were.
        /// Otherwise it picks the starting storage filter and resets search and sort. Example:
        /// internal memory and one card both ready makes IsOneMemory false, so the view starts on
        /// All.
        /// </summary>
        private bool InitDeviceCommunication()
        {
            this.DeviceOperator = DeviceOperatorBase.CreateInstance(this);
            if (this.DeviceOperator == null)
            {
                return false;
            }

            // IsOneMemory reads DeviceOperator, so this test has to come after the operator is
            // created above.
            if (this.IsOneMemory == false)
            {
                // Fields are written directly instead of through CurrentStorageType, whose setter
                // would rebuild the table.
                this._currentStorageType = EStorageType.All;
            }
            else
            {
                if (this.IsExistExternalMemory_1)
                {
                    this._currentStorageType = EStorageType.External_Add1;
                }
                else
                {
                    this._currentStorageType = EStorageType.Internal;
                }
            }

            // Set through the fields so no debounced search or rebuild starts. The SearchText and
            // SortColumn setters call Equals on these fields and RefreshDataTable calls
            // SearchText.Trim(), so both must be non-null before any of those run.
            this._searchText = "";
            // Matches the comparer built in the constructor, which orders parents by podcast name
            // ascending.
            this._sortColumn = "PodcastName";
            this._sortAsc = true;

            // Refreshes the status bar totals for whatever Podcasts holds at this point, which is
            // empty right after Init.
            SetStatusBarInfo();
            return true;
        }

        /// <summary>
        /// For a modem that the host is not yet listing, shows the loading animation and waits on a
        /// pool thread before creating the operator; otherwise creates it at once. While the wait
        /// lasts DeviceOperator stays null, so LoadData only records a request in
        /// _bNeedCallLoadData, which is honoured once the operator exists.
        /// </summary>
        private void InitDeviceCommunicationForModem()
        {
            if (!Plugin.DeviceHost.IsModemListing)
            {
                this.ShowLoadingAnimation = true;

                ThreadPool.QueueUserWorkItem(delegate(object e)
                {
                    // Polls once a second for at most 60 tries, about one minute, and leaves early
                    // as soon as the host starts listing the modem; after a timeout it carries on
                    // anyway.
                    int nSleep = 60;
                    for (int i = 0; i < nSleep; i++)
                    {
                        if (Plugin.DeviceHost.IsModemListing)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }

                    // Marshals back to the UI dispatcher, since the animation flag raises
                    // PropertyChanged and the operator setup touches bound state.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The animation is cleared before LoadData runs, because LoadData does
                        // nothing while ShowLoadingAnimation is true.
                        this.ShowLoadingAnimation = false;
                        InitDeviceCommunication();

                        // Runs a LoadData call that came in while DeviceOperator was still null,
                        // then clears the request so it runs only once.
                        if (this._bNeedCallLoadData)
                        {
                            this._bNeedCallLoadData = false;
                            LoadData(null);
                        }
                    }));
                });
            }
            else
            {
                InitDeviceCommunication();
            }
        }

        /// <summary>
        /// Handles file service events from the device helper. Only ADD events for non-directory
        /// files are recorded, by path, in TransferedFiles, which ListEnd later uses to expand the
        /// podcasts that received them. An arriving .xml file ends the loading animation, marks a
        /// reload as needed and, if re-armed, starts one listing.
        /// </summary>
        public void DeviceHelper_FileEvent(object sender, FileServiceEventArgs e)
        {
            // Events without connection info are dropped before anything is recorded.
            if (e.FileInfo.ConInfo == null)
            {
                return;
            }

            if (e.EventMode == EventMode.ADD)
            {
                // Created lazily here or in TransferFinishCallback; ListEnd sets it back to null
                // after using it.
                if (TransferedFiles == null)
                {
                    TransferedFiles = new List<string>();
                }

                FileInfo_ f = e.FileInfo;
                if (f == null || f.IsDirectory == true)
                {
                    return;
                }

                TransferedFiles.Add(f.Path);

                //podcast xml 전송시에 쓰레드 중지.
                if (f.Path.ToLower().EndsWith(".xml"))
                {
                    // An XML arrival clears the loading animation so the LoadData call below is
                    // not blocked by it.
                    if (this.ShowLoadingAnimation)
                    {
                        this.ShowLoadingAnimation = false;
                    }

                    // Enables LoadGridViewCommand; TransferFinishCallback also reloads only while
                    // this flag is set.
                    this.IsNeedReLoad = true;
                    if (Plugin.IsPluginLoaded && IsNeedLoadDataInFileEvent)
                    {
                        // Cleared before LoadData so that several XML files in one transfer start
                        // a single listing; ListEnd sets it back to true. PasteAction clears it
                        // too, leaving the reload after a paste to TransferFinishCallback.
                        this.IsNeedLoadDataInFileEvent = false;
                        LoadData(null);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the operator to drop all of its tasks; OnDispose calls this after the base
        /// disposal.
        /// </summary>
        private void ResetAllTaskProvider()
        {
            this.DeviceOperator.RemoveAllTask();
        }

        /// <summary>
        /// True only when exactly one of the three memories exists and its drive is ready. Example:
        /// internal plus card 1 ready gives a count of 2, so false, and IsToolAreaVisible then
        /// shows the storage selector; no ready memory gives 0 and also false. Requires
        /// DeviceOperator to be set.
        /// </summary>
        public bool IsOneMemory
        {
            get
            {
                int cnt = 0;
                if (this.DeviceOperator.DevInfo_Internal != null
                    && Plugin.DeviceHelper.IsDriveReady(this.DeviceOperator.DevInfo_Internal))
                {
                        cnt++;
                }

                if (this.DeviceOperator.DevInfo_External_1 != null
                    && Plugin.DeviceHelper.IsDriveReady(this.DeviceOperator.DevInfo_External_1))
                {
                    cnt++;
                }

                if (this.DeviceOperator.DevInfo_External_2 != null
                    && Plugin.DeviceHelper.IsDriveReady(this.DeviceOperator.DevInfo_External_2))
                {
                    cnt++;
                }

                return cnt == 1;
            }
        }

        /// <summary>
        /// Same readiness test as the matching branch of IsOneMemory, exposed per memory.
        /// </summary>
        public bool IsExistInternalMemory => this.DeviceOperator.DevInfo_Internal != null
            && Plugin.DeviceHelper.IsDriveReady(this.DeviceOperator.DevInfo_Internal);

        public bool IsExistExternalMemory_1 => this.DeviceOperator.DevInfo_External_1 != null
            && Plugin.DeviceHelper.IsDriveReady(this.DeviceOperator.DevInfo_External_1);

        public bool IsExistExternalMemory_2 => this.DeviceOperator.DevInfo_External_2 != null
            && Plugin.DeviceHelper.IsDriveReady(this.DeviceOperator.DevInfo_External_2);

        /// <summary>
        /// Plain auto-properties without change notification, unlike the ExternallMemory_…_Name
        /// properties below.
        /// </summary>
        public string ExternalMemory_1_DirveName { get; set; }

        public string ExternalMemory_2_DirveName { get; set; }

        /// <summary>
        /// Resets the operator with Init before asking it to list every podcast on the device.
        /// LoadData is the only caller here, and it calls this only while the plugin is loaded and
        /// no loading animation is shown.
        /// </summary>
        public void ListAllItemBegin()
        {
            this.DeviceOperator.Init();
            this.DeviceOperator.ListAllPodcastFromDevice();
        }

        /// <summary>
        /// Paths of files sent to the device, filled by DeviceHelper_FileEvent or replaced
        /// wholesale by TransferFinishCallback; null means no transfer is pending for ListEnd.
        /// </summary>
        public List<String> TransferedFiles { get; set; }

        /// <summary>
        /// Reconciles the model after a listing. With no transfer pending it only re-points
        /// PlayingEpisode at the episode in Podcasts whose trimmed file name matches, copying over
        /// the play state. After a transfer it also requires the same storage type and podcast URL,
        /// and expands each podcast holding a transferred file.
        /// </summary>
        public void ListEnd()
        {
            try
            {
                PodcastLog.Log("DevicePodcastVM - ListEnd()");
                // Listing is done, so the load command is disabled and file events may start a
                // reload again.
                this.IsNeedReLoad = false;
                this.IsNeedLoadDataInFileEvent = true;
                if (TransferedFiles == null)
                {
                    // Each episode with metadata is compared with the playing one; episodes
                    // without metadata are skipped.
                    foreach (ItemPodcast podcast in Podcasts)
                    {
                        foreach (ItemPodcast episode in podcast.Children)
                        {
                            if (episode.Metadata != null)
                            {
                                string fileName = episode.Metadata.FileName.Trim();
                                if (PlayingEpisode != null && PlayingEpisode.Metadata != null
                                    && PlayingEpisode.Metadata.FileName.Trim().Equals(fileName))
                                {
                                    episode.PlayState = PlayingEpisode.PlayState;
                                    PlayingEpisode = episode;
                                }
                            }
                        }
                    }

                    SetStatusBarInfo();
                }
                else
                {
                    // Walks the list from the end for the last path not ending in "xml" or "jpg".
                    // Example: [a.mp3, b.mp3, feed.xml, cover.jpg] gives b.mp3.
                    string LastestFileName = string.Empty;
                    for (int i = TransferedFiles.Count - 1; i >= 0; --i)
                    {
                        string item = TransferedFiles[i];
                        if (!item.ToLower().EndsWith("xml") && !item.ToLower().EndsWith("jpg"))
                        {
                            LastestFileName = item;
                            break;
                        }
                    }

                    int lastestID = -1;
                    foreach (ItemPodcast podcast in Podcasts)
                    {
                        foreach (ItemPodcast episode in podcast.Children)
                        {
                            bool isThisFile = false;
                            if (episode.Metadata != null)
                            {
                                string fileName = episode.Metadata.FileName.Trim();
                                // Storage type and URL are compared as well as the file name, so
                                // the same file name on another memory or under another feed is
                                // not taken for the playing episode.
                                if (PlayingEpisode != null && PlayingEpisode.Metadata != null
                                    && PlayingEpisode.StorageType.Equals(episode.StorageType)
                                    && PlayingEpisode.PodcastUrl.Equals(episode.PodcastUrl)
                                    && PlayingEpisode.Metadata.FileName.Trim().Equals(fileName))
                                {
                                    episode.PlayState = PlayingEpisode.PlayState;
                                    PlayingEpisode = episode;
                                }

                                // 전송된 파일중 존재시 해당 Podcast Node를 확장하여 --> 파일이 3개 이상인 Podcast는 펼쳐보이지 않는 문제를 해결.
                                foreach (String transFiles in TransferedFiles)
                                {
                                    // Compares, ignoring case, the episode's file name with
                                    // PathStringHelper.GetPathName of each transferred path, and
                                    // stops at the first match.
                                    if (string.Compare(fileName, PathStringHelper.GetPathName(transFiles), true) == 0)
                                    {
                                        isThisFile = true;

                                        if (string.Compare(fileName, PathStringHelper.GetPathName(LastestFileName), true) == 0)
                                        {
                                            lastestID = episode.ID;
                                        }

                                        break;
                                    }
                                }

                                if (isThisFile)
                                {
                                    // Only the flag is set here; the expanded rows appear the next
                                    // time RefreshDataTable rebuilds the table.
                                    podcast.IsExpanded = true;
                                }
                            }
                        }
                    }

                    SetStatusBarInfo();
                }
            }
            catch (System.InvalidOperationException e)
            {
                PodcastLog.Log(e.StackTrace);
            }

            // Cleared on every path, so the next listing without a transfer takes the first
            // branch.
            this.TransferedFiles = null;
        }


        #endregion
        #region Member Variable

        /// <summary>
        /// Backing field for CurrentStorageType; written directly during initialization to avoid a
        /// rebuild.
        /// </summary>
        private EStorageType _currentStorageType;
        /// <summary>
        /// Null until InitDeviceCommunication sets it to an empty string; the search setter and
        /// RefreshDataTable need it non-null.
        /// </summary>
        private string _searchText;
        private string _sortColumn;
        private bool _sortAsc;
        /// <summary>
        /// Built once in the constructor for PodcastName ascending and not reassigned in this
        /// class, so parent podcasts keep name order while _sortColumn and _sortAsc drive episode
        /// order through SortEpisode.
        /// </summary>
        private ItemPodcast.ItemPodcastComparer _comparer;

        #endregion
        /// <summary>
        /// Hands the chosen podcasts and episodes to the operator; DelFilesCommand_Execute calls it
        /// after confirmation and after stopping playback.
        /// </summary>
        private void DeleteItems(List<ItemPodcast> listPodcast)
        {
            DeviceOperator.DeletePodcastItems(listPodcast);
        }

        /// <summary>
        /// Hands a play list to the operator; Play passes a one-item list.
        /// </summary>
        private void PlayFiles(List<ItemPodcast> playList)
        {
            DeviceOperator.PlayEpisodes(playList);
        }

        /// <summary>
        /// Notifying display name for internal memory; the setter returns early on an equal value
        /// so no event fires.
        /// </summary>
        public string InternalMemoryName
        {
            get { return _InternalMemoryName; }
            set
            {
                if (_InternalMemoryName == value)
                {
                    return;
                }
                _InternalMemoryName = value;
                OnPropertyChanged("InternalMemoryName");
            }
        }

        private string _InternalMemoryName = String.Empty;

        public string ExternallMemory_1_Name
        {
            get { return _ExternallMemory_1_Name; }
            set
            {
                if (_ExternallMemory_1_Name == value)
                {
                    return;
                }
                _ExternallMemory_1_Name = value;
                OnPropertyChanged("ExternallMemory_1_Name");
            }
        }

        private string _ExternallMemory_1_Name = String.Empty;

        public string ExternallMemory_2_Name
        {
            get { return _ExternallMemory_2_Name; }
            set
            {
                if (_ExternallMemory_2_Name == value)
                {
                    return;
                }
                _ExternallMemory_2_Name = value;
                OnPropertyChanged("ExternallMemory_2_Name");
            }
        }

        private String _ExternallMemory_2_Name = String.Empty;

        /// <summary>
        /// Set only by the constructor; gives access to the host, device helper, player and status
        /// bar.
        /// </summary>
        public DevicePodcastPlugin Plugin { get; private set; }

        /// <summary>
        /// Created with this view model in the constructor.
        /// </summary>
        public PodcastDragAndDropHelper VMDragAndDrop { get; private set; }

        public PodcastDownloadHelper downloadHelper { get; private set; }

        /// <summary>
        /// Top-level podcasts, each with its episodes in Children. Init clears it, RefreshDataTable
        /// sorts it in place, and GetCurrentMemoryPodcasts may hand out this same list.
        /// </summary>
        public List<ItemPodcast> Podcasts { get; private set; }

        /// <summary>
        /// Flattened rows shown by the list view, one per visible podcast or episode, each added
        /// from ItemPodcast.ArrayValue. SelectedIndex is used as an index into its Rows.
        /// </summary>
        public DataTable ItemsTable { get; private set; }

        /// <summary>
        /// Assigned from outside. RefreshDataTable, the select-all commands,
        /// GoToPlayingPodcastCommand_Execute and DeFocusSearchCommand_Execute use it without a null
        /// check.
        /// </summary>
        public MultiDragListView ListViewMain { get; set; }

        public TextBox SeachTextBox { get; set; }

        /// <summary>
        /// Re-armed by ListEnd and cleared by DeviceHelper_FileEvent or PasteAction; while true, an
        /// arriving XML file starts a listing.
        /// </summary>
        public bool IsNeedLoadDataInFileEvent = true;

        /// <summary>
        /// Builds the helpers, the comparer and the table columns before calling Init, since Init
        /// clears ItemsTable and may start device setup. Afterwards it deletes any leftover service
        /// download folder.
        /// </summary>
        public DevicePodcastVM(DevicePodcastPlugin plugin)
        {
            this.Plugin = plugin;
            this.VMDragAndDrop = new PodcastDragAndDropHelper(this);
            this.downloadHelper = new PodcastDownloadHelper(this);
            this.Podcasts = new List<ItemPodcast>();
            this._comparer = new ItemPodcast.ItemPodcastComparer("PodcastName", true);
            this.ItemsTable = new DataTable();
            foreach (ItemColumn column in ItemPodcast.Columns)
            {
                this.ItemsTable.Columns.Add(column.ColumnName, column.DataType);
            }

            this.Init();
            DeletePodcastServiceContents();
        }

        /// <summary>
        /// Drops the operator's tasks after the base disposal; this requires DeviceOperator to be
        /// set.
        /// </summary>
        protected override void OnDispose()
        {
            base.OnDispose();
            this.ResetAllTaskProvider();
        }

        /// <summary>
        /// Starts a fresh session: marks a reload as needed, empties the model and the table, then
        /// sets up device communication by the modem or direct path. It is also the refresh step
        /// after PopupRefreshDeviceInfo returns true.
        /// </summary>
        public void Init()
        {
            this.IsNeedReLoad = true;
            this.Podcasts.Clear();
            this.ItemsTable.Clear();

            // Modem 인가 ?
            if (this.IsModem())
            {
                // The modem path may delay operator creation by up to about a minute.
                this.InitDeviceCommunicationForModem();
            }
            else
            {
                this.InitDeviceCommunication();
            }
        }
        /// <summary>
        /// True when any connection of the host's device is in MODEM mode and can be browsed; the
        /// loop stops at the first such connection.
        /// </summary>
        private bool IsModem()
        {
            bool isModem = false;
            foreach (IDeviceConnectionInfo devConn in this.Plugin.DeviceHost.DeviceHelper.Device.DeviceConnectionList)
            {
                // 모뎀인가 ?
                if ((devConn.ConnectionMode == ConnectionMode.MODEM) && devConn.CanBeBrowsed)
                {
                    isModem = true;
                    break;
                }
            }

            return isModem;
        }

        /// <summary>
        /// 처음에 연결한 Device 이름과 다를때 팝업
        /// </summary>
        /// <returns>새로고침(true), 재시도(false)</returns>
        public bool PopupRefreshDeviceInfo()
        {
            // StorageChangedCommand_Execute and DelFilesCommand_Execute both branch on the result:
            // true re-runs Init and reloads, false flags the affected episodes with LinkError.
            // DialogResult is read right after Show returns.
            ErrorPopup pop = new ErrorPopup();
            pop.DataContext = new ErrorPopupVM(string.Format(Res.MSG_SelectedItemsNotFound, CheckedDeviceName));

            EvvinorPopupFrame.Show(Application.Current.MainWindow, pop, Res.MNU_Notify);
            return pop.DialogResult;
        }

        /// <summary>
        /// Default folder taken from the host's environment variables.
        /// </summary>
        public string DefaultPCFolder => Plugin.PluginHost.EnvironVar.DefaultFolder;

        /// <summary>
        /// Shortens the device display name for messages, measured in bytes of Encoding.Default.
        /// Names over 20 bytes keep about the first 17 bytes plus "..."; a byte of 128 or more is
        /// taken with the byte after it as one two-byte character. Example: "My Very Long Device
        /// Name" is 24 bytes, so it becomes "My Very Long Devi...".
        /// </summary>
        public string CheckedDeviceName
        {
            get
            {
                int strLenght = System.Text.Encoding.Default.GetByteCount(Plugin.DeviceHelper.Device.DisplayName);
                string LimitedName = String.Empty;
                byte[] nameByteList = System.Text.Encoding.Default.GetBytes(Plugin.DeviceHelper.Device.DisplayName);

                if (strLenght > 20)
                {
                    for (int i = 0; i < 17; i++)
                    {
                        if (nameByteList[i] < 128)
                        {
                            LimitedName += (char)nameByteList[i];
                        }
                        else
                        {
                            // 글자 2바이트 처리
                            LimitedName += System.Text.Encoding.Default.GetString(new byte[2] { nameByteList[i], nameByteList[i + 1] });
                            i++;
                        }

                        if (i == 80 || i == 81)
                        {
                            break;
                        }
                    }

                    LimitedName += "...";
                    return LimitedName;
                }

                return Plugin.DeviceHelper.Device.DisplayName;
            }
        }

        /// <summary>
        /// -1 is the starting value, but the setter ignores -1, so once a row is chosen the index
        /// keeps its last value even when the view clears its selection.
        /// </summary>
        private int _selectedIndex = -1;
        public int SelectedIndex
        {
            get
            {
                return this._selectedIndex;
            }
            set
            {
                if (value == -1)
                {
                    return;
                }
                if (this._selectedIndex != value)
                {
                    this._selectedIndex = value;
                    this.OnPropertyChanged("SelectedIndex");
                }
            }
        }

        /// <summary>
        /// Besides storing the selected row, derives SelectedEpisode: it is reset first, then set
        /// only when the value is a DataRowView whose ID resolves to an episode. Podcast rows,
        /// non-row values and null leave it null. OpenCommand_Execute prefers SelectedEpisode over
        /// SelectedIndex.
        /// </summary>
        object _selectedItem;
        public object SelectedItem
        {
            get
            {
                return this._selectedItem;
            }
            set
            {
                if (this._selectedItem == value)
                {
                    return;
                }

                this._selectedItem = value;

                this.SelectedEpisode = null;
                if (value == null)
                {
                    this.OnPropertyChanged("SelectedItem");
                    return;
                }
                DataRowView row = _selectedItem as DataRowView;
                if (row == null)
                {
                    this.OnPropertyChanged("SelectedItem");
                    return;
                }
                // Unboxes the ID cell, so the ID column must hold int values.
                int id = (int)row["ID"];
                ItemPodcast item = this.FindItemByID(id, true);
                if (item != null && item.Episode)
                {
                    SelectedEpisode = item;
                }

                if (this.Plugin.Player.IsPlaying)
                {
                    this.OnPropertyChanged("SelectedItem");
                    return;
                }

                this.OnPropertyChanged("SelectedItem");
            }
        }

        /// <summary>
        /// Set by SelectionChangedCommand_Execute to the list view's own SelectedItems collection,
        /// so its contents follow the view's selection; there is no change notification.
        /// </summary>
        IList _selectedItems;
        public IList SelectedItems
        {
            get
            {
                return this._selectedItems;
            }
            set
            {
                if (System.Object.ReferenceEquals(this._selectedItems, value))
                {
                    return;
                }
                this._selectedItems = value;

            }
        }

        /// <summary>
        /// Linear search through Podcasts. Each podcast is checked before its children, and
        /// children are searched only when bFindRecursive is true. Returns null when nothing
        /// matches, and the first match when IDs repeat.
        /// </summary>
        public ItemPodcast FindItemByID(int id, bool bFindRecursive)
        {
            foreach (ItemPodcast podcast in this.Podcasts)
            {
                if (podcast.ID.Equals(id))
                {
                    return podcast;
                }
                else if (bFindRecursive == true)
                {
                    foreach (ItemPodcast episode in podcast.Children)
                    {
                        if (episode.ID.Equals(id))
                        {
                            return episode;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Fills listID, created if null, with the ID of each selected row. Returns true only when
        /// every selected row is an episode, which includes an empty selection, and false when
        /// there is no selection list. Example: rows {podcast 1, episode 10001} give [1, 10001] and
        /// false.
        /// </summary>
        private bool GetSelectedIDList(ref List<int> listID)
        {
            if (this.SelectedItems == null)
            {
                return false;
            }
            if (listID == null)
            {
                listID = new List<int>();
            }
            listID.Clear();
            if (this.SelectedItems == null)
            {
                return false;
            }
            bool bOnlyEpisode = true;
            foreach (Object item in this.SelectedItems)
            {
                // Each selected item is treated as a DataRowView with ID and PodcastEpisode cells.
                DataRowView row = item as DataRowView;
                int id = (int)row["ID"];
                listID.Add(id);

                bool bEp = (bool)row["PodcastEpisode"];
                if (bEp == false)
                {
                    bOnlyEpisode = false;
                }
            }

            return bOnlyEpisode;
        }

        /// <summary>
        /// Turns the selected row IDs into ItemPodcast objects in Podcasts order, not selection
        /// order, skipping parent podcasts when bOnlyEpisode is true. Example: selection [10002,
        /// 1], with episode 10002 under podcast 1 and bOnlyEpisode false, gives [podcast 1, episode
        /// 10002].
        /// </summary>
        public void GetSelectedPodcast(ref List<ItemPodcast> listPodcast, bool bOnlyEpisode)
        {
            List<int> listID = new List<int>();
            this.GetSelectedIDList(ref listID);

            if (listPodcast == null)
            {
                listPodcast = new List<ItemPodcast>();
            }
            listPodcast.Clear();

            foreach (ItemPodcast podcast in this.Podcasts)
            {
                if (bOnlyEpisode == false)
                {
                    int podcastID = podcast.ID;
                    if (listID.Contains(podcastID))
                    {
                        // Removing a matched ID means each item is added at most once, however
                        // many times it was found.
                        listID.Remove(podcastID);
                        listPodcast.Add(podcast);
                    }
                }
                foreach (ItemPodcast episode in podcast.Children)
                {
                    int episodeID = episode.ID;
                    if (listID.Contains(episodeID))
                    {
                        listID.Remove(episodeID);
                        listPodcast.Add(episode);
                    }
                }
            }
        }

        /// <summary>
        /// Created lazily on first read, like the other commands here, and always executable.
        /// </summary>
        private RelayCommand _SelectionChangedCommand;
        public ICommand SelectionChangedCommand
        {
            get
            {
                if (this._SelectionChangedCommand == null)
                {
                    this._SelectionChangedCommand = new RelayCommand(
                        p => this.SelectionChangedCommand_Execute(p),
                        p => { return true; });
                }

                return this._SelectionChangedCommand;
            }
        }

        /// <summary>
        /// Expects the attached-behavior BehaviorBinding whose Owner is the MultiDragListView. It
        /// captures the view's selection, then refreshes the status bar and the all-selected flag;
        /// any other sender is ignored.
        /// </summary>
        public void SelectionChangedCommand_Execute(object sender)
        {
            PodcastLog.Log("SelectionChangedCommand_Execute");
            BehaviorBinding be = sender as BehaviorBinding;
            if (be != null && be.Owner != null)
            {
                MultiDragListView listView = be.Owner as MultiDragListView;
                if (listView != null)
                {
                    this.SelectedItems = listView.SelectedItems;
                    this.SetStatusBarInfo();
                    this.UpdateAllSelectStatus();
                }
            }
        }

        string _statusBarMessage = "";
        /// <summary>
        /// The setter also copies the text to the plugin's status bar, only when the value changes.
        /// </summary>
        public string StatusBarMessage
        {
            get { return this._statusBarMessage;}
            set
            {
                if (this._statusBarMessage != value)
                {
                    this._statusBarMessage = value;
                    this.OnPropertyChanged("StatusBarMessage");
                    this.Plugin.StatusBarMessage = value;
                }
            }
        }

        /// <summary>
        /// Totals episode count, file size and play time for the status bar. With nothing selected
        /// it counts every episode in the current storage, or all of them under All. With a
        /// selection it counts each selected podcast's episodes, plus each selected episode whose
        /// parent is not selected too. Example: podcast A with 2 episodes selected together with
        /// one of them counts 2, not 3.
        /// </summary>
        protected virtual void SetStatusBarInfo()
        {
            long iTotalPodcastCnt = 0;
            long iTotalPlayTime = 0;
            long iTotalfileSize = 0;

            List<ItemPodcast> listSelectedPodcast = new List<ItemPodcast>();
            GetSelectedPodcast(ref listSelectedPodcast, false);
            if (listSelectedPodcast.Count == 0)
            {
                foreach (ItemPodcast podcast in this.Podcasts)
                {
                    if (this.CurrentStorageType == EStorageType.All)
                    {
                        foreach (ItemPodcast episode in podcast.Children)
                        {
                            iTotalPodcastCnt++;
                            if (episode.Metadata != null)
                            {
                                iTotalfileSize += episode.Metadata.FileSize;
                                // Audio class episodes must carry AudioMetadata and all others
                                // VideoMetadata, since the cast follows PodcastClass; episodes
                                // without metadata are counted but add no size or time.
                                if (episode.PodcastClass.Equals(PodcastClass.Audio))
                                {
                                    iTotalPlayTime += ((AudioMetadata)episode.Metadata).Duration;
                                }
                                else
                                {
                                    iTotalPlayTime += ((VideoMetadata)episode.Metadata).Duration;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (this.CurrentStorageType == podcast.StorageType)
                        {
                            foreach (ItemPodcast episode in podcast.Children)
                            {
                                iTotalPodcastCnt++;
                                if (episode.Metadata != null)
                                {
                                    iTotalfileSize += episode.Metadata.FileSize;
                                    if (episode.PodcastClass.Equals(PodcastClass.Audio))
                                    {
                                        iTotalPlayTime += ((AudioMetadata)episode.Metadata).Duration;
                                    }
                                    else
                                    {
                                        iTotalPlayTime += ((VideoMetadata)episode.Metadata).Duration;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (ItemPodcast podcast in listSelectedPodcast)
                {
                    if (!podcast.Episode)
                    {
                        foreach (ItemPodcast episode in podcast.Children)
                        {
                            iTotalPodcastCnt++;
                            if (episode.Metadata != null)
                            {
                                iTotalfileSize += episode.Metadata.FileSize;
                                if (episode.PodcastClass.Equals(PodcastClass.Audio))
                                {
                                    iTotalPlayTime += ((AudioMetadata)episode.Metadata).Duration;
                                }
                                else
                                {
                                    iTotalPlayTime += ((VideoMetadata)episode.Metadata).Duration;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Skips an episode whose parent podcast is also selected, because the
                        // parent branch already added it.
                        if (!listSelectedPodcast.Contains(podcast.Parent))
                        {
                            iTotalPodcastCnt++;
                            if (podcast.Metadata != null)
                            {
                                iTotalfileSize += podcast.Metadata.FileSize;
                                if (podcast.PodcastClass.Equals(PodcastClass.Audio))
                                {
                                    iTotalPlayTime += ((AudioMetadata)podcast.Metadata).Duration;
                                }
                                else
                                {
                                    iTotalPlayTime += ((VideoMetadata)podcast.Metadata).Duration;
                                }
                            }
                        }
                    }
                }
            }

            // N0 adds group separators with no decimals, e.g. 1234 becomes "1,234" under an
            // English culture.
            string szCount = string.Format("{0:N0}", iTotalPodcastCnt);
            string szFileSize = this.Plugin.PluginHost.MetadataManager.GetFileSizeString(iTotalfileSize);
            // With no known duration, for example when only metadata-less episodes are counted,
            // the message leaves out play time.
            if (iTotalPlayTime == 0)
            {
                StatusBarMessage = string.Format(Res.MSG_ContentsInfoPodcast, szCount)
                    + string.Format(", {0}", szFileSize);
            }
            else
            {
                string szPlayTime = this.Plugin.PluginHost.MetadataManager.GetPlayLengthString(iTotalPlayTime);

                StatusBarMessage = string.Format(Res.MSG_ContentsInfoPodcast, szCount)
                    + string.Format(", {0}, {1}", szPlayTime, szFileSize);
            }
        }

        /// <summary>
        /// Enables LoadGridViewCommand. Set true by Init, XML file events and cancelling a load;
        /// set false by ListEnd, LoadGridViewCommand_Execute and TransferFinishCallback.
        /// </summary>
        public bool IsNeedReLoad { get; set; }

        private string _szLoadCancelText = string.Empty;
        /// <summary>
        /// Message shown in the canceled-load view; the setter calls Equals on the current text,
        /// which starts as an empty string.
        /// </summary>
        public string LoadCanceledViewText
        {
            get
            {
                return this._szLoadCancelText;
            }
            set
            {
                if (this._szLoadCancelText.Equals(value))
                {
                    return;
                }
                this._szLoadCancelText = value;
                OnPropertyChanged("LoadCanceledViewText");
            }
        }

        private RelayCommand _LoadGridViewCommand;
        public ICommand LoadGridViewCommand
        {
            get
            {
                if (this._LoadGridViewCommand == null)
                {
                    this._LoadGridViewCommand = new RelayCommand(
                        p => this.LoadGridViewCommand_Execute(p),
                        p => this.LoadGridViewCommand_CanExecute(p));
                }

                return this._LoadGridViewCommand;
            }
        }

        /// <summary>
        /// Loading is offered only while a reload is marked as needed.
        /// </summary>
        public bool LoadGridViewCommand_CanExecute(object sender)
        {
            return this.IsNeedReLoad;
        }

        private RelayCommand _LoadCancelCommand;
        public ICommand LoadCancelCommand
        {
            get
            {
                if (this._LoadCancelCommand == null)
                {
                    this._LoadCancelCommand = new RelayCommand(
                        p => this.LoadCancelCommand_Execute(p),
                        p => { return true; });
                }

                return this._LoadCancelCommand;
            }
        }

        /// <summary>
        /// Stores the load message and marks the load canceled, which through the LoadCanceled
        /// setter also re-enables the load command and hides the tool area.
        /// </summary>
        public void LoadCancelCommand_Execute(object sender)
        {
            PodcastLog.Log("LoadCancelCommand_Execute");

            this.LoadCanceledViewText = string.Format(Res.MSG_PodcastLaodList, this.CheckedDeviceName);
            this.LoadCanceled = true;
        }

        /// <summary>
        /// Clears the reload and cancel flags before loading; Init followed by this call is the
        /// refresh path after PopupRefreshDeviceInfo. The sender is passed to LoadData, which does
        /// not use it.
        /// </summary>
        public void LoadGridViewCommand_Execute(object sender)
        {
            PodcastLog.Log("LoadGridViewCommand_Execute");
            this.IsNeedReLoad = false;

            this.LoadCanceledViewText = string.Format(Res.MSG_PodcastLaodList, this.CheckedDeviceName);
            this.LoadCanceled = false;

            this.LoadData(sender);
        }

        private bool _bCanceled = false;
        /// <summary>
        /// Changing it also sets IsNeedReLoad to the same value and notifies IsToolAreaVisible,
        /// which is computed from this flag.
        /// </summary>
        public bool LoadCanceled
        {
            get
            {
                return this._bCanceled;
            }
            set
            {
                if (this._bCanceled == value)
                {
                    return;
                }
                this._bCanceled = value;

                this.IsNeedReLoad = this._bCanceled;

                this.OnPropertyChanged(new string[] { "LoadCanceled", "IsToolAreaVisible" });
            }
        }

        /// <summary>
        /// The storage tool area shows only when loading was not canceled and the count of ready
        /// memories is not exactly one, zero included.
        /// </summary>
        public bool IsToolAreaVisible => (this._bCanceled == false)
            && this.IsOneMemory == false;

        private bool _bNeedCallLoadData = false;
        /// <summary>
        /// With no operator yet, as during the modem wait, it only records the request. Otherwise
        /// it lists the device only when the plugin is loaded and no loading animation is showing,
        /// then focuses the list view if one is assigned.
        /// </summary>
        private void LoadData(object sender)
        {
            if (DeviceOperator == null)
            {
                this._bNeedCallLoadData = true;
                return;
            }

            if (Plugin.IsPluginLoaded && this.ShowLoadingAnimation == false)
            {
                this.ListAllItemBegin();
                if (this.ListViewMain != null)
                {
                    this.ListViewMain.Focus();
                }
            }
        }

        /// <summary>
        /// Puts fixed sample podcasts straight into Podcasts; ItemsTable is not rebuilt here, so
        /// they show only after a later RefreshDataTable.
        /// </summary>
        private void TestLoadData()
        {
            ItemPodcast item = new ItemPodcast(false);
            item.ID = 1;
            item.StorageType = EStorageType.Internal;
            item.PodcastName = "네시탈출 컬투쇼 하이라이트 루돌트1-internal";
            item.PodcastClass = "오디오";
            item.PodcastDescription = "웃겨이거 매우";
            item.PodcastUrl = "www.daum.net";

            ItemPodcast episode = new ItemPodcast(true);
            item.ID = 10001;
            episode.StorageType = item.StorageType;
            episode.PodcastName = "에피소드 2";
            item.AddEpisodeItem(episode);

            episode = new ItemPodcast(true);
            item.ID = 10002;
            episode.StorageType = item.StorageType;
            episode.PodcastName = "에피소드 1";
            item.AddEpisodeItem(episode);

            this.Podcasts.Add(item);

            item = new ItemPodcast(false);
            item.ID = 2;
            item.StorageType = EStorageType.Internal;
            item.PodcastName = "다섯 시탈출 컬투쇼 하이라이트 루돌트1-internal";
            item.PodcastClass = "오디오";
            item.PodcastDescription = "웃겨이거 매우";
            item.PodcastUrl = "www.naver.com";

            this.Podcasts.Add(item);
        }

        /// <summary>
        /// Setting a different storage rebuilds the table for it; setting the same value does
        /// nothing.
        /// </summary>
        public EStorageType CurrentStorageType
        {
            get { return this._currentStorageType; }
            set
            {
                if (this._currentStorageType.Equals(value))
                {
                    return;
                }
                this._currentStorageType = value;

                RefreshDataTable();
            }
        }

        private RelayCommand _StorageChangedCommand;
        public ICommand StorageChangedCommand
        {
            get
            {
                if (this._StorageChangedCommand == null)
                {
                    this._StorageChangedCommand = new RelayCommand(
                        p => this.StorageChangedCommand_Execute(p),
                        p => { return true; });
                }

                return this._StorageChangedCommand;
            }
        }

        /// <summary>
        /// Maps the clicked RadioButton's name to a storage type, with unknown names falling back
        /// to All; the sender must be a RadioButton. All is applied at once. A memory whose
        /// connection is missing or not ready leads to the refresh popup, and a ready memory is
        /// applied and the player's play button updated.
        /// </summary>
        public void StorageChangedCommand_Execute(object sender)
        {
            PodcastLog.Log("StorageChangedCommand_Execute");
            RadioButton rb = sender as RadioButton;
            EStorageType selectedStorageType = EStorageType.All;
            if (rb.Name.Equals("ui_rdb_Total"))
            {
                selectedStorageType = EStorageType.All;
            }
            else if (rb.Name.Equals("ui_rdb_Internal"))
            {
                selectedStorageType = EStorageType.Internal;
            }
            else if (rb.Name.Equals("ui_rdb_external_1"))
            {
                selectedStorageType = EStorageType.External_Add1;
            }
            else if (rb.Name.Equals("ui_rdb_external_2"))
            {
                selectedStorageType = EStorageType.External_Add2;
            }
            if (selectedStorageType == EStorageType.All)
            {
                this.CurrentStorageType = EStorageType.All;
                this.SetPlayerStatus();
                return;
            }
            IDeviceConnectionInfo devInfo = DeviceOperator.GetDevConnectionInfo(selectedStorageType);
            if (devInfo == null || Plugin.DeviceHelper.IsDriveReady(devInfo) == false)
            {
                // True re-initializes and reloads; false marks every episode on that memory with
                // LinkError, which keeps OpenCommand from playing them, and still switches the
                // view to that memory.
                if (PopupRefreshDeviceInfo())
                {
                    Init();
                    LoadGridViewCommand_Execute(null);
                }
                else
                {
                    foreach (ItemPodcast podcast in this.Podcasts)
                    {
                        foreach (ItemPodcast episode in podcast.Children)
                        {
                            if (episode.StorageType == selectedStorageType)
                            {
                                episode.LinkError = true;
                            }
                        }
                    }
                    this.CurrentStorageType = selectedStorageType;
                }
                return;
            }
            this.CurrentStorageType = selectedStorageType;
            this.SetPlayerStatus();
        }

        /// <summary>
        /// Leaves the player alone while it plays; otherwise enables play/pause only when the
        /// current storage has at least one podcast. The count is of parent podcasts, so one
        /// podcast with no episodes still enables the button.
        /// </summary>
        public void SetPlayerStatus()
        {
            if (Plugin.Player.IsPlaying)
            {
                return;
            }

            List<ItemPodcast> listPodcast = this.GetCurrentMemoryPodcasts();
            if(listPodcast is null)
            {
                return;
            }
            if (listPodcast.Count == 0)
            {
                Plugin.Player.EnablePlayPauseButton = false;
            }
            else
            {
                Plugin.Player.EnablePlayPauseButton = true;
            }
        }
        /// <summary>
        /// For All it returns the live Podcasts list itself, so callers that change it change the
        /// model; otherwise it returns a new list of the podcasts on the current storage.
        /// </summary>
        public List<ItemPodcast> GetCurrentMemoryPodcasts()
        {
            if (this.CurrentStorageType == EStorageType.All)
            {
                return Podcasts;
            }
            else
            {
                List<ItemPodcast> listPodcastCurMemory = new List<ItemPodcast>();
                foreach (ItemPodcast podcast in this.Podcasts)
                {
                    if (podcast.StorageType.Equals(this.CurrentStorageType))
                    {
                        listPodcastCurMemory.Add(podcast);
                    }
                }
                return listPodcastCurMemory;
            }
        }

        #region Search
        /// <summary>
        /// Debounces search typing; created on first use from RunBgwSearch.
        /// </summary>
        private BackgroundWorker bgwSearch;
        /// <summary>
        /// Set by RunBgwSearch when text changes while the worker is busy, read and cleared by the
        /// worker loop.
        /// </summary>
        private bool _filterPendingFlag;
        private void InitializeBackgroundWorker()
        {
            this.bgwSearch = new System.ComponentModel.BackgroundWorker();
            this.bgwSearch.DoWork += new System.ComponentModel.DoWorkEventHandler(this.OnBgwSearchDoWork);
            this.bgwSearch.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.OnBgwSearchRunWorkerCompleted);
        }

        /// <summary>
        /// Runs on a worker thread and only waits, sleeping 150 ms at a time until a whole interval
        /// passes with no new keystroke. Example: keys at 0, 50 and 100 ms; the flag is seen at 150
        /// ms, the loop sleeps until 300 ms and exits, so one rebuild follows.
        /// </summary>
        private void OnBgwSearchDoWork(object sender, DoWorkEventArgs e)
        {
            do
            {
                // Cleared before sleeping, so only keystrokes during this sleep extend the wait.
                this._filterPendingFlag = false;
                Thread.Sleep(150);
            }
            while (this._filterPendingFlag);
        }

        /// <summary>
        /// Starts the debounce worker, or, if it is still running, flags more input so the running
        /// wait is extended.
        /// </summary>
        protected virtual void RunBgwSearch()
        {
            if (this.bgwSearch == null)
            {
                InitializeBackgroundWorker();
            }
            if (this.bgwSearch.IsBusy)
            {
                this._filterPendingFlag = true;
                return;
            }
            this.bgwSearch.RunWorkerAsync();
        }

        /// <summary>
        /// BackgroundWorker raises this on the synchronization context where RunWorkerAsync was
        /// called, here the UI thread of the setter, so the table is rebuilt there.
        /// </summary>
        private void OnBgwSearchRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            RefreshDataTable();
            this._filterPendingFlag = false;
        }
        #endregion

        /// <summary>
        /// A new value starts the debounced search before notifying; the rebuild happens later when
        /// the worker completes.
        /// </summary>
        public string SearchText
        {
            get
            {
                return _searchText;
            }
            set
            {
                if (this._searchText.Equals(value))
                {
                    return;
                }
                this._searchText = value;
                RunBgwSearch();

                OnPropertyChanged("SearchText");
            }
        }
        #region SortProperty
        /// <summary>
        /// Sort indicator per column: true ascending, false descending, null not the sort column.
        /// SetSortStatus clears all of them and sets one; name starts ascending to match the
        /// default sort.
        /// </summary>
        private bool? _PodcastNameSortType = true;
        public bool? PodcastNameSortType
        {
            get { return this._PodcastNameSortType; }
            set
            {
                if (this._PodcastNameSortType != value)
                {
                    this._PodcastNameSortType = value;
                    OnPropertyChanged("PodcastNameSortType");
                }
            }
        }

        private bool? _PodcastClassSortType = null;
        public bool? PodcastClassSortType
        {
            get { return this._PodcastClassSortType; }
            set
            {
                if (this._PodcastClassSortType != value)
                {
                    this._PodcastClassSortType = value;
                    OnPropertyChanged("PodcastClassSortType");
                }
            }
        }

        private bool? _PodcastPlayDurationSortType = null;
        public bool? PodcastPlayDurationSortType
        {
            get { return this._PodcastPlayDurationSortType; }
            set
            {
                if (this._PodcastPlayDurationSortType != value)
                {
                    this._PodcastPlayDurationSortType = value;
                    OnPropertyChanged("PodcastPlayDurationSortType");
                }
            }
        }

        private bool? _PodcastReleaseDateSortType = null;
        public bool? PodcastReleaseDateSortType
        {
            get { return this._PodcastReleaseDateSortType; }
            set
            {
                if (this._PodcastReleaseDateSortType != value)
                {
                    this._PodcastReleaseDateSortType = value;
                    OnPropertyChanged("PodcastReleaseDateSortType");
                }
            }
        }

        private bool? _PodcastDescriptionSortType = null;
        public bool? PodcastDescriptionSortType
        {
            get { return this._PodcastDescriptionSortType; }
            set
            {
                if (this._PodcastDescriptionSortType != value)
                {
                    this._PodcastDescriptionSortType = value;
                    OnPropertyChanged("PodcastDescriptionSortType");
                }
            }
        }

        private bool? _PodcastCategorySortType = null;
        public bool? PodcastCategorySortType
        {
            get { return this._PodcastCategorySortType; }
            set
            {
                if (this._PodcastCategorySortType != value)
                {
                    this._PodcastCategorySortType = value;
                    OnPropertyChanged("PodcastCategorySortType");
                }
            }
        }

        private bool? _PodcastFileSizeSortType = null;
        public bool? PodcastFileSizeSortType
        {
            get { return this._PodcastFileSizeSortType; }
            set
            {
                if (this._PodcastFileSizeSortType != value)
                {
                    this._PodcastFileSizeSortType = value;
                    OnPropertyChanged("PodcastFileSizeSortType");
                }
            }
        }

        /// <summary>
        /// Setting the current column flips the direction, and a new column starts ascending. Every
        /// set updates the indicators and rebuilds, even when nothing changed. Example: PodcastName
        /// ascending, set PodcastName gives descending; then set PodcastFileSize gives
        /// PodcastFileSize ascending.
        /// </summary>
        public string SortColumn
        {
            get { return this._sortColumn; }
            set
            {
                if (this._sortColumn.Equals(value))
                {
                    this._sortAsc = !this._sortAsc;
                }
                else
                {
                    this._sortColumn = value;
                    this._sortAsc = true;
                }
                this.SetSortStatus(this._sortColumn, this._sortAsc);
                this.RefreshDataTable();
            }
        }

        /// <summary>
        /// Resets all seven indicators to null and then sets the one for key; an unknown key leaves
        /// all of them null.
        /// </summary>
        private void SetSortStatus(string key, bool? isAsc)
        {
            this.PodcastNameSortType = null;
            this.PodcastClassSortType = null;
            this.PodcastPlayDurationSortType = null;
            this.PodcastReleaseDateSortType = null;
            this.PodcastDescriptionSortType = null;
            this.PodcastCategorySortType = null;
            this.PodcastFileSizeSortType = null;

            switch (key)
            {
            case "PodcastName": this.PodcastNameSortType = isAsc; break;
            case "PodcastClass": this.PodcastClassSortType = isAsc; break;
            case "PodcastPlayDuration": this.PodcastPlayDurationSortType = isAsc; break;
            case "PodcastReleaseDate": this.PodcastReleaseDateSortType = isAsc; break;
            case "PodcastDescription": this.PodcastDescriptionSortType = isAsc; break;
            case "PodcastCategory": this.PodcastCategorySortType = isAsc; break;
            case "PodcastFileSize": this.PodcastFileSizeSortType = isAsc; break;
            }
        }

        private RelayCommand _SortChangeCommand;
        public ICommand SortChangeCommand
        {
            get
            {
                if (this._SortChangeCommand == null)
                {
                    this._SortChangeCommand = new RelayCommand(
                        p => this.SortChangeCommand_Execute(p),
                        p => { return true; });
                }

                return this._SortChangeCommand;
            }
        }

        /// <summary>
        /// The clicked GridViewColumnHeader's Tag holds the column key, which goes through the
        /// toggling SortColumn setter; other senders are ignored.
        /// </summary>
        public void SortChangeCommand_Execute(object sender)
        {
            PodcastLog.Log("SortChangeCommand_Execute");
            GridViewColumnHeader column = sender as GridViewColumnHeader;
            if (column == null)
            {
                return;
            }
            this.SortColumn = column.Tag as string;
        }

        ICommand _DefaultEnableCommand;
        /// <summary>
        /// Button Enable 처리 하려면 Command 를 가지고있어야 함(Null 이면 안됨)
        /// </summary>
        public ICommand DefaultEnableCommand
        {
            get
            {
                if (this._DefaultEnableCommand == null)
                {
                    this._DefaultEnableCommand = new RelayCommand(
                        p => this.DefaultCommand_Execute(p),
                        p => { return true; });
                }

                return this._DefaultEnableCommand;
            }
        }
        public void DefaultCommand_Execute(object sender)
        {
        }

        private RelayCommand _SortCommand;
        public ICommand SortCommand
        {
            get
            {
                if (this._SortCommand == null)
                {
                    this._SortCommand = new RelayCommand(
                        p => this.SortCommand_Execute(p),
                        p => this.SortCommand_CanExecute(p));
                }

                return this._SortCommand;
            }
        }

        public virtual bool SortCommand_CanExecute(object sender)
        {
            return true;
        }

        /// <summary>
        /// Applies a sort chosen from a menu, whose Tag must be a SortObject. It writes the fields
        /// directly, so unlike SortColumn there is no toggling and the header indicators are not
        /// updated before the rebuild.
        /// </summary>
        public void SortCommand_Execute(object sender)
        {
            PodcastLog.Log("SortCommand_Execute");
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null)
            {
                return;
            }

            SortObject so = (SortObject)menuItem.Tag;
            this._sortColumn = so.SortColumnName;
            this._sortAsc = so.IsAsc;
            this.RefreshDataTable();
        }

        /// <summary>
        /// A column key and direction pair carried in a menu item's Tag for SortCommand_Execute.
        /// </summary>
        struct SortObject
        {
            public string SortColumnName { get; set; }
            public bool IsAsc { get; set; }
        }

        #endregion

        private RelayCommand _GoToPlayingPodcastCommand;
        public ICommand GoToPlayingPodcastCommand
        {
            get
            {
                if (this._GoToPlayingPodcastCommand == null)
                {
                    this._GoToPlayingPodcastCommand = new RelayCommand(
                        p => this.GoToPlayingPodcastCommand_Execute(p),
                        p => this.GoToPlayingPodcastCommand_CanExecute(p));
                }

                return this._GoToPlayingPodcastCommand;
            }
        }

        /// <summary>
        /// Selects the row of the playing episode if the list currently shows it, for example when
        /// its podcast is expanded, then switches the host to this plugin either way.
        /// </summary>
        public void GoToPlayingPodcastCommand_Execute(object sender)
        {
            PodcastLog.Log("GoToPlayingPodcastCommand_Execute");
            foreach (object rowView in this.ListViewMain.Items)
            {
                DataRowView row = rowView as DataRowView;
                int id = (int)row["ID"];
                if (this.PlayingEpisode.ID == id)
                {
                    this.SelectedItem = row;
                    break;
                }
            }

            this.Plugin.PluginHost.PluginTree.GotoPlugin(this.Plugin);
        }

        /// <summary>
        /// Requires a list view with items, a playing episode and an empty search, and is refused
        /// during loading.
        /// </summary>
        public virtual bool GoToPlayingPodcastCommand_CanExecute(object sender)
        {
            if (this.ShowLoadingAnimation)
            {
                return false;
            }

            return this.ListViewMain != null
                && this.ListViewMain.Items != null
                && this.PlayingEpisode != null
                && string.IsNullOrEmpty(this.SearchText);
        }

        private RelayCommand _PauseCommand;
        public ICommand PauseCommand
        {
            get
            {
                if (this._PauseCommand == null)
                {
                    this._PauseCommand = new RelayCommand(
                        p => this.PauseCommand_Execute(p),
                        p => this.PauseCommand_CanExecute(p));
                }

                return this._PauseCommand;
            }
        }

        /// <summary>
        /// Pauses the player first, then marks the model episode paused and rebuilds the table
        /// through Pause.
        /// </summary>
        public void PauseCommand_Execute(object sender)
        {
            PodcastLog.Log("PauseCommand_Execute");

            this.Plugin.Player.Pause();
            this.Pause();
        }

        /// <summary>
        /// Beyond answering, it clears PlayingEpisode when the player reports it is not playing.
        /// Pause is offered only when the row at SelectedIndex is the playing episode in the Play
        /// state; an index past the table gives ID -1 and false. Example: row 3 has ID 10002 and
        /// 10002 is playing, so true. The result is mirrored into IsPauseCommand_CanExecute.
        /// </summary>
        public virtual bool PauseCommand_CanExecute(object sender)
        {
            if (this.Plugin.Player == null)
            {
                return false;
            }

            if (this.ShowLoadingAnimation)
            {
                return false;
            }

            if (this.Plugin.Player.IsPlaying == false)
            {
                this.PlayingEpisode = null;
            }

            if (this.PlayingEpisode == null)
            {
                IsPauseCommand_CanExecute = false;
                return IsPauseCommand_CanExecute;
            }

            if (this.SelectedIndex == -1)
            {
                IsPauseCommand_CanExecute = false;
                return IsPauseCommand_CanExecute;
            }

            int curID = -1;

            if (this.SelectedIndex < this.ItemsTable.Rows.Count)
            {
                curID = (int)this.ItemsTable.Rows[this.SelectedIndex]["ID"];
            }

            IsPauseCommand_CanExecute = (curID == this.PlayingEpisode.ID)
                && (this.PlayingEpisode.PlayState == PlayStatus.Play);
            return IsPauseCommand_CanExecute;
        }

        /// <summary>
        /// Bound mirror of the last PauseCommand_CanExecute result.
        /// </summary>
        private bool _IsPauseCommand_CanExecute = true;
        public virtual bool IsPauseCommand_CanExecute
        {
            get
            {
                return _IsPauseCommand_CanExecute;
            }
            set
            {
                if (_IsPauseCommand_CanExecute == value)
                {
                    return;
                }
                _IsPauseCommand_CanExecute = value;
                OnPropertyChanged("IsPauseCommand_CanExecute");
            }
        }

        private RelayCommand _OpenCommand;
        public ICommand OpenCommand
        {
            get
            {
                if (this._OpenCommand == null)
                {
                    this._OpenCommand = new RelayCommand(
                        p => this.OpenCommand_Execute(p),
                        p => this.OpenCommand_CanExecute(p));
                }

                return this._OpenCommand;
            }
        }

        /// <summary>
        /// Sets the player's owner, then plays SelectedEpisode if there is one. With no valid
        /// SelectedIndex it takes the first episode of the first podcast that has any, and a
        /// podcast row stands for its first child. Example: podcasts [A with no episodes, B with
        /// e1, e2] and nothing selected play e1. If no ID is found, nothing plays.
        /// </summary>
        public void OpenCommand_Execute(object sender)
        {
            PodcastLog.Log("OpenCommand_Execute");
            this.Plugin.Player.OwnerPlugin = this.Plugin;
            if (this.SelectedEpisode != null)
            {
                this.Play(this.SelectedEpisode.ID);
            }
            else
            {
                int id = -1;
                if (this.SelectedIndex == -1 || this.SelectedIndex >= this.ItemsTable.Rows.Count)
                {
                    bool bDone = false;
                    foreach (ItemPodcast podcast in this.Podcasts)
                    {
                        foreach (ItemPodcast episode in podcast.Children)
                        {
                            id = episode.ID;
                            bDone = true;
                            break;
                        }

                        if (bDone)
                        {
                            break;
                        }
                    }
                }
                else
                {
                    id = (int)this.ItemsTable.Rows[this.SelectedIndex]["ID"];
                    ItemPodcast item = this.FindItemByID(id, true);
                    if (item.Episode == false)
                    {
                        id = -1;

                        foreach (ItemPodcast episode in item.Children)
                        {
                            id = episode.ID;
                            break;
                        }
                    }
                }

                if (id != -1)
                {
                    this.Play(id);
                }
            }
        }

        /// <summary>
        /// Open and Pause are never both enabled for the playing row, because a possible pause
        /// disables Open; calling PauseCommand_CanExecute here also refreshes its bound flag.
        /// Otherwise Open needs exactly one selected row that is an episode without LinkError.
        /// </summary>
        public virtual bool OpenCommand_CanExecute(object sender)
        {
            if (this.Plugin.Player == null)
            {
                return false;
            }

            if (this.ShowLoadingAnimation)
            {
                return false;
            }

            if (this.PauseCommand_CanExecute(sender))
            {
                IsOpenCommand_CanExecute = false;
                return IsOpenCommand_CanExecute;
            }

            bool bCanExecute = true;
            if (this.SelectedItem == null || this.SelectedItems.Count > 1)
            {
                bCanExecute = false;
            }
            else
            {
                DataRowView row = this.SelectedItem as DataRowView;
                if (row == null)
                {
                    bCanExecute = false;
                }
                else
                {
                    //본체메모리가 아니거나 에피소드가 아니면 플레이 못하게 등...
                    bCanExecute = (bool)row["PodcastEpisode"]  && !(bool)row["LinkError"];
                }
            }
            IsOpenCommand_CanExecute = bCanExecute;

            return IsOpenCommand_CanExecute;
        }

        private bool _IsOpenCommand_CanExecute = true;
        public virtual bool IsOpenCommand_CanExecute
        {
            get
            {
                return _IsOpenCommand_CanExecute;
            }
            set
            {
                if (_IsOpenCommand_CanExecute == value)
                {
                    return;
                }
                _IsOpenCommand_CanExecute = value;
                OnPropertyChanged("IsOpenCommand_CanExecute");
            }
        }

        private RelayCommand _ViewPropertiesCommand;
        public ICommand ViewPropertiesCommand
        {
            get
            {
                if (this._ViewPropertiesCommand == null)
                {
                    this._ViewPropertiesCommand = new RelayCommand(
                        p => this.ViewPropertiesCommand_Execute(p),
                        p => this.ViewPropertiesCommand_CanExecute(p));
                }
                return this._ViewPropertiesCommand;
            }
        }

        /// <summary>
        /// For one selected row it takes the item at SelectedIndex and opens the podcast dialog for
        /// a parent, or the audio or video episode dialog as PropertyVM.IsAudioType decides. For
        /// several rows it gathers only the episodes and opens the multi-selection dialog, skipping
        /// parent rows.
        /// </summary>
        public void ViewPropertiesCommand_Execute(object sender)
        {
            PodcastLog.Log("ViewPropertiesCommand_Execute");

            if (this.SelectedItems.Count == 1)
            {
                int id = (int)this.ItemsTable.Rows[this.SelectedIndex]["ID"];
                ItemPodcast selectedItem = this.FindItemByID(id, true);

                UserControl pop = null;
                PropertyVM vm = new PropertyVM(selectedItem);
                if (selectedItem.Episode == false)
                {
                    pop = new PodcastPropertyDlg();
                }
                else if (vm != null)
                {
                    if (vm.IsAudioType)
                    {
                        pop = new EpisodePropertiesDlg();
                    }
                    else
                    {
                        pop = new EpisodePropertyDlg();
                    }
                }
                else
                {
                    pop = new EpisodePropertyDlg();
                }

                pop.DataContext = vm;

                EvvinorPopupFrame.Show(Application.Current.MainWindow, pop, Res.MNU_FileInfo, true);
            }
            else
            {
                List<ItemPodcast> items = new List<ItemPodcast>();

                foreach (DataRowView row in this.SelectedItems)
                {
                    int id = (int)row["ID"];
                    ItemPodcast item = this.FindItemByID(id, true);
                    if (item.Episode)
                    {
                        items.Add(item);
                    }
                }

                UserControl pop = new MultiSelectedEpisodeDlg();
                pop.DataContext = new MultiSelectedEpisodeVM(items);
                EvvinorPopupFrame.Show(Application.Current.MainWindow, pop, Res.MNU_FileInfo, true);
            }
        }

        /// <summary>
        /// Returns true for any non-empty selection. IsViewPropertiesCommand_CanExecute is also
        /// false when the operator is a DeviceOperatorModem, so the bound flag, not the return
        /// value, carries the modem exclusion.
        /// </summary>
        public virtual bool ViewPropertiesCommand_CanExecute(object sender)
        {
            if (this.ShowLoadingAnimation)
            {
                return false;
            }

            bool bCanExecute = true;
            if (this.SelectedItems == null || this.SelectedItems.Count == 0)
            {
                bCanExecute = false;
            }
            else if (this.SelectedItems.Count == 1)
            {
                bCanExecute = true;
            }
            else
            {
                bCanExecute = true;
            }

            if (bCanExecute)
            {
                if (this.DeviceOperator is DeviceOperatorModem)
                {
                    this.IsViewPropertiesCommand_CanExecute = false;
                }
                else
                {
                    this.IsViewPropertiesCommand_CanExecute = true;
                }

            }
            else
            {
                this.IsViewPropertiesCommand_CanExecute = bCanExecute;
            }

            return bCanExecute;
        }

        private bool _IsViewPropertiesCommand_CanExecute = true;
        public virtual bool IsViewPropertiesCommand_CanExecute
        {
            get
            {
                return _IsViewPropertiesCommand_CanExecute;
            }
            set
            {
                if (_IsViewPropertiesCommand_CanExecute == value)
                {
                    return;
                }
                _IsViewPropertiesCommand_CanExecute = value;
                OnPropertyChanged("IsViewPropertiesCommand_CanExecute");
            }
        }

        private RelayCommand _ViewDescriptionCommand;
        public ICommand ViewDescriptionCommand
        {
            get
            {
                if (this._ViewDescriptionCommand == null)
                {
                    this._ViewDescriptionCommand = new RelayCommand(
                        p => this.ViewDescriptionCommand_Execute(p),
                        p => this.ViewDescriptionCommand_CanExecute(p));
                }

                return this._ViewDescriptionCommand;
            }
        }
        /// <summary>
        /// Shows information for the item at SelectedIndex; CanExecute allows exactly one selected
        /// row.
        /// </summary>
        public void ViewDescriptionCommand_Execute(object sender)
        {
            PodcastLog.Log("ViewDescriptionCommand_Execute");
            int id = (int)this.ItemsTable.Rows[this.SelectedIndex]["ID"];

            ItemPodcast selectedItem = this.FindItemByID(id, true);

            InformationDlg pop = new InformationDlg();
            pop.DataContext = new InformationVM(selectedItem);
            EvvinorPopupFrame.Show(Application.Current.MainWindow, pop, Res.MNU_Information, true);
        }

        /// <summary>
        /// Exactly one selected row enables it; the result is mirrored into
        /// IsViewDescriptionCommand_CanExecute.
        /// </summary>
        public virtual bool ViewDescriptionCommand_CanExecute(object sender)
        {
            if (this.ShowLoadingAnimation)
            {
                return false;
            }

            bool bCanExecute = true;
            if (this.SelectedItems == null)
            {
                bCanExecute = false;
            }
            else
            {
                bCanExecute = (this.SelectedItems.Count == 1);
            }
            IsViewDescriptionCommand_CanExecute = bCanExecute;

            return IsViewDescriptionCommand_CanExecute;
        }

        private bool _IsViewDescriptionCommand_CanExecute = true;
        public virtual bool IsViewDescriptionCommand_CanExecute
        {
            get
            {
                return _IsViewDescriptionCommand_CanExecute;
            }
            set
            {
                if (_IsViewDescriptionCommand_CanExecute == value)
                {
                    return;
                }
                _IsViewDescriptionCommand_CanExecute = value;
                OnPropertyChanged("IsViewDescriptionCommand_CanExecute");
            }
        }

        private RelayCommand _SaveFilesCommand;
        public ICommand SaveFilesCommand
        {
            get
            {
                if (this._SaveFilesCommand == null)
                {
                    this._SaveFilesCommand = new RelayCommand(
                        p => this.SaveFilesCommand_Execute(p),
                        p => this.SaveCommand_CanExecute(p));
                }

                return this._SaveFilesCommand;
            }
        }

        /// <summary>
        /// Asks for a target folder and stops if the dialog is not confirmed. Otherwise it collects
        /// only the selected episodes and hands them to the operator's SaveToPC with a null third
        /// argument.
        /// </summary>
        public void SaveFilesCommand_Execute(object sender)
        {
            PodcastLog.Log("SaveFilesCommand_Execute");

            IOpenFolderDialog folderDlg = this.Plugin.PluginHost.CommonDialog.OpenFolderDlg;
            bool bRes = folderDlg.ShowDialog();
            if (!bRes)
            {
                return;
            }
            string folderPath = folderDlg.SelectedPath;

            List<ItemPodcast> listPodcast = new List<ItemPodcast>();
            this.GetSelectedPodcast(ref listPodcast, true);

            DeviceOperator.SaveToPC(listPodcast, folderPath, null);
        }

        /// <summary>
        /// Requires a current item and that every selected row is an episode; any podcast row
        /// disables saving.
        /// </summary>
        public virtual bool SaveCommand_CanExecute(object sender)
        {
            if (this.ShowLoadingAnimation)
            {
                return false;
            }

            bool bCanExecute = true;
            if (this.SelectedItem == null)
            {
                bCanExecute = false;
            }
            else
            {
                foreach (Object item in this.SelectedItems)
                {
                    DataRowView row = item as DataRowView;
                    bool bEp = (bool)row["PodcastEpisode"];
                    if (bEp == false)
                    {
                        bCanExecute = false;
                        break;
                    }
                }
            }
            IsSaveCommand_CanExecute = bCanExecute;

            return IsSaveCommand_CanExecute;
        }

        private bool _IsSaveCommand_CanExecute = true;
        public virtual bool IsSaveCommand_CanExecute
        {
            get
            {
                return _IsSaveCommand_CanExecute;
            }
            set
            {
                if (_IsSaveCommand_CanExecute == value)
                {
                    return;
                }
                _IsSaveCommand_CanExecute = value;
                OnPropertyChanged("IsSaveCommand_CanExecute");
            }
        }

        private RelayCommand _CopyCommand;
        public ICommand CopyCommand
        {
            get
            {
                if (this._CopyCommand == null)
                {
                    this._CopyCommand = new RelayCommand(
                        p => this.CopyCommand_Execute(p),
                        p => this.CopyCommand_CanExecute(p));
                }

                return this._CopyCommand;
            }
        }

        /// <summary>
        /// Builds the clipboard payload and stops when MakeDataObject finds no media paths.
        /// Clipboard calls throw while another process holds the clipboard, so each failure waits
        /// 10 ms and retries, at most 10 tries, about 100 ms, after which it gives up without a
        /// message.
        /// </summary>
        public void CopyCommand_Execute(object sender)
        {
            PodcastLog.Log("CopyCommand_Execute");
            DataObject data = new DataObject();
            if (this.MakeDataObject(ref data) == false)
            {
                return;
            }

            int iCount = 10;
            for (int i = 0; i < iCount; i++)
            {
                try
                {
                    Clipboard.Clear();
                    Clipboard.SetDataObject(data);
                }
                catch
                {
                    Thread.Sleep(10);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Shows the copy menu entry only when the current item is an episode row; exceptions are
        /// swallowed and answer false.
        /// </summary>
        public virtual bool CopyCommand_CanExecute(object sender)
        {
            try
            {
                if (this.Plugin.IsPluginLoaded == false)
                {
                    return false;
                }

                if (this.ShowLoadingAnimation)
                {
                    return false;
                }

                bool bCanExecute = true;
                if (this.SelectedItem == null)
                {
                    bCanExecute = false;
                }
                else
                {
                    DataRowView row = this.SelectedItem as DataRowView;
                    if (row == null)
                    {
                        bCanExecute = false;
                    }
                    else
                    {
                        bCanExecute = (bool)row["PodcastEpisode"];
                    }
                }

                if (bCanExecute)
                {
                    this.IsCopyMenuVisible = true;
                    bCanExecute = false;
                }
                else
                {
                    this.IsCopyMenuVisible = bCanExecute;
                }

                return bCanExecute;
            }
            catch
            {
            }

            return false;
        }
        private bool _IsCopyMenuVisible = true;
        /// <summary>
        /// Bound visibility of the copy menu entry, set by CopyCommand_CanExecute.
        /// </summary>
        public virtual bool IsCopyMenuVisible
        {
            get
            {
                return _IsCopyMenuVisible;
            }
            set
            {
                if (_IsCopyMenuVisible == value)
                {
                    return;
                }
                _IsCopyMenuVisible = value;
                OnPropertyChanged("IsCopyMenuVisible");
            }
        }

        private RelayCommand _PasteCommand;
        public ICommand PasteCommand
        {
            get
            {
                if (this._PasteCommand == null)
                {
                    this._PasteCommand = new RelayCommand(
                        p => this.PasteCommand_Execute(p),
                        p => this.PasteCommand_CanExecute(p));
                }

                return this._PasteCommand;
            }
        }

        /// <summary>
        /// Reads the clipboard with the same 10 × 10 ms retry and stops if nothing could be read.
        /// Under All, the target is the host's selected connection, else internal memory, else
        /// external memory 1; otherwise it is the connection of the current storage. The target and
        /// the clipboard podcast data then go to PasteAction.
        /// </summary>
        public void PasteCommand_Execute(object sender)
        {
            PodcastLog.Log("PasteCommand_Execute");
            IDataObject iData = null;
            int iCount = 10;
            for (int i = 0; i < iCount; i++)
            {
                try
                {
                    iData = Clipboard.GetDataObject();
                }
                catch
                {
                    Thread.Sleep(10);
                    continue;
                }
                break;
            }

            if (iData == null)
            {
                return;
            }

            PodcastDataObject podcastDatas = iData.GetData(PodcastDataObject.DataObjectKey) as PodcastDataObject;
            IDeviceConnectionInfo targetConInfo = null;
            if (this.CurrentStorageType == EStorageType.All)
            {
                targetConInfo = this.Plugin.DeviceHost.SelectConnectionInfo;
                if (targetConInfo == null)
                {
                    targetConInfo = this.DeviceOperator.DevInfo_Internal;
                }

                if (targetConInfo == null)
                {
                    targetConInfo = this.DeviceOperator.DevInfo_External_1;
                }
            }
            else
            {
                targetConInfo = this.DeviceOperator.GetDevConnectionInfo(this.CurrentStorageType);
            }

            this.PasteAction(targetConInfo, podcastDatas);
        }

        /// <summary>
        /// Keeps the paste entry visible when nothing is selected or only episodes are. It is
        /// enabled only when the clipboard holds a PodcastDataObject whose DropSource is
        /// StandAloneEvvinorDevice; clipboard and cast failures answer false.
        /// </summary>
        public virtual bool PasteCommand_CanExecute(object sender)
        {
            try
            {
                if (this.Plugin.IsPluginLoaded == false)
                {
                    return false;
                }

                if (this.ShowLoadingAnimation)
                {
                    return false;
                }

                if (this.SelectedItems == null)
                {
                    this.IsPasteCommand_CanVisible = true;
                }
                else
                {
                    bool bCanExecute = true;
                    foreach (DataRowView row in this.SelectedItems)
                    {
                        bool bEp = (bool)row["PodcastEpisode"];
                        if (bEp == false)
                        {
                            bCanExecute = false;
                            break;
                        }
                    }

                    this.IsPasteCommand_CanVisible = bCanExecute;
                }

                IDataObject iData = null;

                int iCount = 10;
                for (int i = 0; i < iCount; i++)
                {
                    try
                    {
                        // Here the break sits inside the try, so a successful read leaves the loop
                        // and a failure sleeps and tries again.
                        iData = Clipboard.GetDataObject();
                        break;
                    }
                    catch
                    {
                        Thread.Sleep(10);
                    }
                }

                if (iData == null)
                {
                    return false;
                }

                PodcastDataObject podcastDatas = iData.GetData(PodcastDataObject.DataObjectKey) as PodcastDataObject;

                if (podcastDatas == null)
                {
                    return false;
                }

                if (podcastDatas.DropSource != DragFromType.StandAloneEvvinorDevice)
                {
                    return false;
                }

                return true;
            }
            catch
            {
            }
            return false;
        }
        private bool _IsPasteCommand_CanVisible = true;
        public virtual bool IsPasteCommand_CanVisible
        {
            get
            {
                return _IsPasteCommand_CanVisible;
            }
            set
            {
                if (_IsPasteCommand_CanVisible == value)
                {
                    return;
                }
                _IsPasteCommand_CanVisible = value;
                OnPropertyChanged("IsPasteCommand_CanVisible");
            }
        }

        private RelayCommand _CopyPodcastURLCommand;
        public ICommand CopyPodcastURLCommand
        {
            get
            {
                if (this._CopyPodcastURLCommand == null)
                {
                    this._CopyPodcastURLCommand = new RelayCommand(
                        p => this.CopyPodcastURLCommand_Execute(p),
                        p => this.CopyPodcastURL_CanExecute(p));
                }

                return this._CopyPodcastURLCommand;
            }
        }

        /// <summary>
        /// Copies the PodcastUrl of the item at SelectedIndex. The true argument of SetDataObject
        /// keeps the text on the clipboard after the application exits; busy-clipboard failures are
        /// retried up to 10 times.
        /// </summary>
        public void CopyPodcastURLCommand_Execute(object sender)
        {
            PodcastLog.Log("CopyPodcastURLCommand_Execute");

            int id = (int)this.ItemsTable.Rows[this.SelectedIndex]["ID"];
            ItemPodcast podcast = this.FindItemByID(id, true);
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    Clipboard.Clear();
                    Clipboard.SetDataObject(podcast.PodcastUrl, true);
                }
                catch
                {
                    Thread.Sleep(10);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// Exactly one selected row enables it; the result is mirrored into
        /// IsCopyPodcastURL_CanExecute.
        /// </summary>
        public virtual bool CopyPodcastURL_CanExecute(object sender)
        {
            if (this.ShowLoadingAnimation)
            {
                return false;
            }

            bool bCanExecute = false;
            if (this.SelectedItems != null && this.SelectedItems.Count == 1)
            {
                bCanExecute = true;
            }
            IsCopyPodcastURL_CanExecute = bCanExecute;

            return IsCopyPodcastURL_CanExecute;
        }

        private bool _IsCopyPodcastURL_CanExecute = true;
        public virtual bool IsCopyPodcastURL_CanExecute
        {
            get
            {
                return _IsCopyPodcastURL_CanExecute;
            }
            set
            {
                if (_IsCopyPodcastURL_CanExecute == value)
                {
                    return;
                }
                _IsCopyPodcastURL_CanExecute = value;
                OnPropertyChanged("IsCopyPodcastURL_CanExecute");
            }
        }

        private RelayCommand _SelectAllCommand;
        public ICommand SelectAllCommand
        {
            get
            {
                if (this._SelectAllCommand == null)
                {
                    this._SelectAllCommand = new RelayCommand(
                        p => this.SelectAllCommand_Execute(p),
                        p => this.SelectAllCommand_CanExecute(p));
                }

                return this._SelectAllCommand;
            }
        }

        /// <summary>
        /// Selects every row in the list view and records the all-selected state.
        /// </summary>
        public void SelectAllCommand_Execute(object sender)
        {
            PodcastLog.Log("SelectAllCommand_Execute");
            this.ListViewMain.SelectAll();
            this.IsAllSelected = true;
        }

        /// <summary>
        /// Offered only when rows exist, not all are selected already, and nothing is loading.
        /// </summary>
        private bool SelectAllCommand_CanExecute(object sender)
        {
            bool bCanExecute = false;
            if (this.ShowLoadingAnimation == false)
            {
                if (this.IsIAllSelectable)
                {
                    bCanExecute = (this.IsAllSelected == false);
                }
            }
            return bCanExecute;
        }

        private RelayCommand _DeSelectAllCommand;
        public ICommand DeSelectAllCommand
        {
            get
            {
                if (this._DeSelectAllCommand == null)
                {
                    this._DeSelectAllCommand = new RelayCommand(
                        p => this.DeSelectAllCommand_Execute(p),
                        p => this.DeSelectAllCommand_CanExecute(p));
                }

                return this._DeSelectAllCommand;
            }
        }

        /// <summary>
        /// Clears the view's selection and the all-selected flag.
        /// </summary>
        public void DeSelectAllCommand_Execute(object sender)
        {
            PodcastLog.Log("DeSelectAllCommand_Execute");
            this.ListViewMain.UnselectAll();
            this.IsAllSelected = false;
        }

        /// <summary>
        /// Needs at least one selected row and no loading.
        /// </summary>
        private bool DeSelectAllCommand_CanExecute(object sender)
        {
            bool bCanExecute = false;
            if (this.ShowLoadingAnimation == false)
            {
                if (this.SelectedItems != null)
                {
                    if (this.SelectedItems.Count > 0)
                    {
                        bCanExecute = true;
                    }
                }
            }
            return bCanExecute;
        }

        private RelayCommand _DelFilesCommand;
        public ICommand DelFilesCommand
        {
            get
            {
                if (this._DelFilesCommand == null)
                {
                    this._DelFilesCommand = new RelayCommand(
                        p => this.DelFilesCommand_Execute(p),
                        p => this.DeleteCommand_CanExecute(p));
                }

                return this._DelFilesCommand;
            }
        }

        /// <summary>
        /// Collects the selected IDs, then checks the two external memories in turn. The first one
        /// with a connection that is not ready and that holds a selected item triggers the refresh
        /// popup, a table rebuild, and no deletion. Otherwise it confirms unless
        /// CommonSettings.DoNotAskLater is set, resolves IDs to items, stops playback if a playing
        /// or paused item is among them, and deletes.
        /// </summary>
        public void DelFilesCommand_Execute(object sender)
        {
            PodcastLog.Log("DelFilesCommand_Execute");
            List<int> listID = new List<int>();
            List<ItemPodcast> listPodcast = new List<ItemPodcast>();

            bool bJustEpisode = this.GetSelectedIDList(ref listID);

            EStorageType[] externals = { EStorageType.External_Add1, EStorageType.External_Add2 };
            EStorageType removeStorageType = EStorageType.All;

            foreach (EStorageType curType in externals)
            {
                // Only the first unready external memory found is handled.
                if (removeStorageType != EStorageType.All)
                {
                    break;
                }
                IDeviceConnectionInfo tmpConn = DeviceOperator.GetDevConnectionInfo(curType);
                if (tmpConn != null && Plugin.DeviceHelper.IsDriveReady(tmpConn) == false)
                {
                    foreach (int id in listID)
                    {
                        ItemPodcast item = FindItemByID(id, true);
                        if (item.StorageType == curType)
                        {
                            removeStorageType = curType;
                            break;
                        }
                    }
                }
            }

            if (removeStorageType != EStorageType.All)
            {
                if (PopupRefreshDeviceInfo() == false)
                {
                    //재시도
                    foreach (ItemPodcast podcast in Podcasts)
                    {
                        // Retry path: every episode on the unready memory gets LinkError, which
                        // OpenCommand_CanExecute then refuses to play.
                        foreach (ItemPodcast episode in podcast.Children)
                        {
                            if (episode.StorageType == removeStorageType)
                            {
                                episode.LinkError = true;
                            }
                        }
                    }
                }
                else
                {
                    //새로고침
                    Init();
                    LoadGridViewCommand_Execute(null);
                }

                // Posted to the dispatcher, so the rebuild runs after this command returns and
                // shows the LinkError or reload outcome.
                RefreshDataTableForThread();
                return;
            }

            if (!CommonSettings.DoNotAskLater)
            {
                DeleteFileDialog pop = new DeleteFileDialog();

                string message = "";
                // The wording depends on whether only episodes are selected, as reported by
                // GetSelectedIDList.
                if (bJustEpisode)
                {
                    message = string.Format(Res.MSG_DeleteEpisod, CheckedDeviceName);
                }
                else
                {
                    message = Res.MSG_PodcastDeleteEpisod;
                }

                pop.DataContext = new DeleteFileDialogVM(message);

                EvvinorPopupFrame.Show(Application.Current.MainWindow, pop, Res.MNU_Delete);
                if (!pop.DialogResult)
                {
                    return;
                }
            }

            bool bPlaying = false;

            foreach (ItemPodcast podcast in this.Podcasts)
            {
                int podcastID = podcast.ID;
                // A selected podcast is deleted as a whole; its selected children are not added
                // separately, since this branch skips the episode loop. Example: podcast A and its
                // episode e1 selected give [A].
                if (listID.Contains(podcastID))
                {
                    listID.Remove(podcastID);
                    listPodcast.Add(podcast);

                    // Deleting a podcast whose episode is playing or paused also stops the player.
                    foreach (ItemPodcast episode in podcast.Children)
                    {
                        if (episode.PlayState == PlayStatus.Play
                            || episode.PlayState == PlayStatus.Pause)
                        {
                            bPlaying = true;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (ItemPodcast episode in podcast.Children)
                    {
                        int episodeID = episode.ID;
                        if (listID.Contains(episodeID))
                        {
                            listID.Remove(episodeID);
                            listPodcast.Add(episode);

                            if (episode.PlayState == PlayStatus.Play
                                || episode.PlayState == PlayStatus.Pause)
                            {
                                bPlaying = true;
                            }
                        }
                    }
                }
            }

            // Closes the player and clears its source, playlist and controls before the files go
            // away.
            if (bPlaying)
            {
                this.Plugin.Player.DisplayMessageMain = string.Empty;
                this.Plugin.Player.Close();
                this.Plugin.Player.Source = null;
                this.Plugin.Player.PlayListProvider = null;
                this.Plugin.Player.ResetMediaPlayControl();
            }

            this.DeleteItems(listPodcast);
        }

        /// <summary>
        /// Any selected row enables deletion; the result is mirrored into
        /// IsDeleteCommand_CanExecute.
        /// </summary>
        public virtual bool DeleteCommand_CanExecute(object sender)
        {
            if (this.ShowLoadingAnimation)
            {
                return false;
            }

            bool bCanExecute = true;
            if (this.SelectedItems == null)
            {
                bCanExecute = false;
            }
            else
            {
                bCanExecute = (this.SelectedItems.Count > 0);
            }

            IsDeleteCommand_CanExecute = bCanExecute;

            return IsDeleteCommand_CanExecute;
        }

        private bool _IsDeleteCommand_CanExecute = true;
        public virtual bool IsDeleteCommand_CanExecute
        {
            get
            {
                return _IsDeleteCommand_CanExecute;
            }
            set
            {
                if (_IsDeleteCommand_CanExecute == value)
                {
                    return;
                }
                _IsDeleteCommand_CanExecute = value;
                OnPropertyChanged("IsDeleteCommand_CanExecute");
            }
        }

        private RelayCommand _RefreshCommand;
        public ICommand RefreshCommand
        {
            get
            {
                if (this._RefreshCommand == null)
                {
                    this._RefreshCommand = new RelayCommand(
                        p => this.RefreshCommand_Execute(p),
                        p => this.RefreshCommand_CanExecute(p));
                }

                return this._RefreshCommand;
            }
        }

        /// <summary>
        /// Reloads through LoadData directly, leaving the reload and cancel flags as they are.
        /// </summary>
        public void RefreshCommand_Execute(object sender)
        {
            PodcastLog.Log("RefreshCommand_Execute");
            this.LoadData(sender);
        }

        public bool RefreshCommand_CanExecute(object sender)
        {
            return true;
        }

        /// <summary>
        /// Marks the playing episode paused and rebuilds so its row shows the state; the player
        /// itself is paused by the caller.
        /// </summary>
        public void Pause()
        {
            if (this.PlayingEpisode == null)
            {
                return;
            }

            this.PlayingEpisode.PlayState = PlayStatus.Pause;
            this.RefreshDataTable();
        }

        /// <summary>
        /// No change notification. Play sets it, Player_Stopped and PauseCommand_CanExecute clear
        /// it, and ListEnd re-points it after a listing.
        /// </summary>
        public ItemPodcast PlayingEpisode
        {
            get { return this._playingEpisode; }
            set { this._playingEpisode = value; }
        }

        private ItemPodcast _playingEpisode;

        /// <summary>
        /// Set by the SelectedItem setter, and only to an episode.
        /// </summary>
        public ItemPodcast SelectedEpisode
        {
            get { return this._selectedEpisode; }
            set { this._selectedEpisode = value; }
        }

        private ItemPodcast _selectedEpisode;

        /// <summary>
        /// Resumes when the ID is the paused playing episode, setting Play, calling player Play and
        /// rebuilding. Otherwise it starts the episode as a new one-item play list. Example: 10002
        /// paused, Play(10002) resumes it, while Play(10003) stops 10002's state and starts 10003.
        /// </summary>
        private void Play(int id)
        {
            if (this.PlayingEpisode != null
                && this.PlayingEpisode.PlayState == PlayStatus.Pause
                && id == this.PlayingEpisode.ID)
            {
                this.PlayingEpisode.PlayState = PlayStatus.Play;
                this.Plugin.Player.Play();
                this.RefreshDataTable();
            }
            else
            {
                ItemPodcast selectedEpisode = this.FindItemByID(id, true);

                // Without operator playlist support, the play-type and repeat buttons are
                // disabled.
                if (this.DeviceOperator.IsSupportPlaylist() == false)
                {
                    this.Plugin.Player.IsEnablePlayTypeButton = false;
                    this.Plugin.Player.IsEnableRepeatButton = false;
                }

                this.Plugin.Player.DisplayMessageMain = string.Empty;
                if (this.Plugin.Player.PlayListProvider != null)
                {
                    this.Plugin.Player.PlayListProvider = null;
                }

                // Only the model state of the previous episode is set to Stop here; no rebuild
                // happens on this path.
                if (this.PlayingEpisode != null && this.PlayingEpisode.PlayState != PlayStatus.Stop)
                {
                    this.PlayingEpisode.PlayState = PlayStatus.Stop;
                }

                this.Plugin.PodcastPlayed = true;

                List<ItemPodcast> list = new List<ItemPodcast>();
                list.Add(selectedEpisode);
                PlayFiles(list);

                // Assigned after PlayFiles has been handed the list.
                this.PlayingEpisode = selectedEpisode;
            }
        }

        /// <summary>
        /// Player stop handler: every episode in the model returns to Stop, the playing episode is
        /// cleared and the table rebuilt.
        /// </summary>
        public void Player_Stopped(IMediaPlayControl obj)
        {
            foreach (ItemPodcast podcast in this.Podcasts)
            {
                foreach (ItemPodcast episode in podcast.Children)
                {
                    episode.PlayState = PlayStatus.Stop;
                }
            }

            this.PlayingEpisode = null;
            RefreshDataTable();
        }

        /// <summary>
        /// Fills data with three formats from the selected episodes: plain text from the
        /// collection's ToString, the converted PodcastDataObject under its DataObjectKey, and a
        /// file drop list of every PostMediaPaths entry. Returns true only when there are file
        /// paths; on false the text and podcast data are still set in data.
        /// </summary>
        public bool MakeDataObject(ref DataObject data)
        {
            PodcastDataCollection pCollection = this.GetPodcastDataObject();

            StringCollection stringCollection = new StringCollection();
            foreach (PodcastData pData in pCollection)
            {
                stringCollection.AddRange(pData.PostMediaPaths);
            }

            data.SetData(DataFormats.Text, pCollection.ToString());

            Converters.PodcastCollectionToPodcastDataObjet podcastConverter = new Converters.PodcastCollectionToPodcastDataObjet();
            PodcastDataObject podcastDataObj = (PodcastDataObject)podcastConverter.Convert(pCollection, null, null, null);
            data.SetData(PodcastDataObject.DataObjectKey, podcastDataObj);

            if (stringCollection.Count > 0)
            {
                data.SetFileDropList(stringCollection);

                return true;
            }

            return false;
        }

        /// <summary>
        /// The lock serializes pastes on this view model. Clearing IsNeedLoadDataInFileEvent means
        /// an arriving XML file only sets IsNeedReLoad, and TransferFinishCallback performs the one
        /// reload after the transfer ends.
        /// </summary>
        public void PasteAction(IDeviceConnectionInfo conn, PodcastDataObject podcastDatas)
        {
            lock (this)
            {
                this.IsNeedLoadDataInFileEvent = false;
                DragFromType source = DragFromType.StandAloneEvvinorDevice;
                if (source == DragFromType.StandAloneEvvinorDevice)
                {
                    DeviceOperator.SaveToDevice(podcastDatas, conn, new DeviceOperatorBase.TransferEndCallback(TransferFinishCallback), source);
                }
            }
        }

        /// <summary>
        /// Replaces TransferedFiles with a copy of the reported paths, so ListEnd can expand the
        /// podcasts that received them. It reloads only if an XML file event set IsNeedReLoad and
        /// the plugin is loaded, clearing the flag first so the reload runs once.
        /// </summary>
        private void TransferFinishCallback(List<string> transferredFileList)
        {
            this.TransferedFiles = new List<string>();
            foreach (string path in transferredFileList)
            {
                this.TransferedFiles.Add(path);
            }

            if (this.IsNeedReLoad && this.Plugin.IsPluginLoaded)
            {
                PodcastLog.Log("TransferFinishCallback - LoadData");
                this.IsNeedReLoad = false;
                this.LoadData(null);
            }
        }

        private RelayCommand _FocusSearchCommand;
        public ICommand FocusSearchCommand
        {
            get
            {
                if (this._FocusSearchCommand == null)
                {
                    this._FocusSearchCommand = new RelayCommand(
                        p => this.FocusSearchCommand_Execute(p),
                        p => { return true; });
                }

                return this._FocusSearchCommand;
            }
        }

        /// <summary>
        /// Moves keyboard focus to the search box; SeachTextBox must be assigned.
        /// </summary>
        public void FocusSearchCommand_Execute(object sender)
        {
            PodcastLog.Log("FocusSearchCommand_Execute");
            this.SeachTextBox.Focus();
        }

        private RelayCommand _DeFocusSearchCommand;
        public ICommand DeFocusSearchCommand
        {
            get
            {
                if (this._DeFocusSearchCommand == null)
                {
                    this._DeFocusSearchCommand = new RelayCommand(
                        p => this.DeFocusSearchCommand_Execute(p),
                        p => { return true; });
                }

                return this._DeFocusSearchCommand;
            }
        }

        /// <summary>
        /// Empties the search box's text and returns focus to the list.
        /// </summary>
        public void DeFocusSearchCommand_Execute(object sender)
        {
            PodcastLog.Log("DeFocusSearchCommand_Execute");
            this.SeachTextBox.Text = "";
            this.ListViewMain.Focus();
        }

        /// <summary>
        /// Sets every podcast's expansion and rebuilds once at the end.
        /// </summary>
        public void ExpandAllPodcast(bool bExpand)
        {
            foreach (ItemPodcast podcast in this.Podcasts)
            {
                podcast.IsExpanded = bExpand;
            }
            RefreshDataTable();
        }

        /// <summary>
        /// Searches top-level podcasts only, so the ID must belong to a podcast that exists.
        /// </summary>
        public bool GetPodcastExpand(int nPodcastID)
        {
            ItemPodcast podcast = this.FindItemByID(nPodcastID, false);
            return podcast.IsExpanded;
        }
        /// <summary>
        /// Returns the previous expansion state and rebuilds, or false without a rebuild when the
        /// ID is not a podcast. Example: A collapsed, ExpandPodcast(A, true) returns false and
        /// shows A's episodes.
        /// </summary>
        public bool ExpandPodcast(int nPodcastID, bool bExpand)
        {
            ItemPodcast podcast = this.FindItemByID(nPodcastID, false);


            if (podcast != null)
            {
                bool bOrgState = podcast.IsExpanded;

                podcast.IsExpanded = bExpand;

                RefreshDataTable();

                return bOrgState;
            }

            return false;
        }

        /// <summary>
        /// Posts the rebuild to the UI dispatcher so it can be requested from other threads; it
        /// runs asynchronously.
        /// </summary>
        public void RefreshDataTableForThread()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                RefreshDataTable();
            }));
        }

        /// <summary>
        /// Rebuilds ItemsTable from Podcasts. It captures the selected IDs first, sorts parents by
        /// name and episodes by the current column, and adds rows for the current storage. Without
        /// search text a podcast row is always added, with its metadata-carrying episodes only when
        /// expanded; with search text only matching podcasts are added, with their matching
        /// episodes. It then announces the table, restores expansion and selection, and updates the
        /// status bar.
        /// </summary>
        private void RefreshDataTable()
        {
            List<int> selectedIDList = new List<int>();
            // Taken before the rows are cleared, because the selected DataRowViews refer to rows
            // that the clear removes.
            this.GetSelectedIDList(ref selectedIDList);

            this.ItemsTable.Rows.Clear();

            this.Podcasts.Sort(_comparer);

            foreach (ItemPodcast podcast in this.Podcasts)
            {
                podcast.SortEpisode(this.SortColumn, this._sortAsc);
            }

            List<ItemPodcast> ltmpExpanedPodcast = new List<ItemPodcast>();
            List<bool> lExpandStatus = new List<bool>();
            foreach (ItemPodcast podcast in this.Podcasts)
            {
                if (this.CurrentStorageType.Equals(EStorageType.All)
                || this.CurrentStorageType.Equals(podcast.StorageType))
                {
                    // SearchText.Trim() requires a non-null search text, which
                    // InitDeviceCommunication provides.
                    if (this.SearchText.Trim().Length == 0)
                    {
                        this.ItemsTable.Rows.Add(podcast.ArrayValue);

                        if (podcast.IsExpanded)
                        {
                            foreach (ItemPodcast episode in podcast.Children)
                            {
                                if (episode.Metadata != null)
                                {
                                    this.ItemsTable.Rows.Add(episode.ArrayValue);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A podcast enters search results only when its Contains accepts the text,
                        // and then only its episodes with metadata that also match are listed.
                        if (podcast.Contains(this.SearchText))
                        {
                            ltmpExpanedPodcast.Add(podcast);
                            lExpandStatus.Add(podcast.IsExpanded);

                            // Forced open before ArrayValue is read, so the parent row is built
                            // while expanded; the original state is saved just above and put back
                            // after the table is announced.
                            podcast.IsExpanded = true;

                            this.ItemsTable.Rows.Add(podcast.ArrayValue);
                            foreach (ItemPodcast episode in podcast.Children)
                            {
                                if (episode.Metadata != null && episode.Contains(this.SearchText))
                                {
                                    this.ItemsTable.Rows.Add(episode.ArrayValue);
                                }
                            }
                        }
                    }
                }
            }

            this.OnPropertyChanged(new string[] { "ItemsTable", "IsIAllSelectable" });

            // 원래 닫혀 있었다면 다시 닫아놔야한다.
            for (int iTmpExpCout = 0; iTmpExpCout < ltmpExpanedPodcast.Count; iTmpExpCout++)
            {
                ItemPodcast podcast = ltmpExpanedPodcast[iTmpExpCout];
                podcast.IsExpanded = lExpandStatus[iTmpExpCout];
            }

            // Rows in the list view whose IDs were selected before the rebuild are selected again;
            // this needs ListViewMain to be set.
            if (selectedIDList.Count > 0)
            {
                foreach (object item in this.ListViewMain.Items)
                {
                    DataRowView row = item as DataRowView;
                    int id = (int)row["ID"];
                    if (selectedIDList.Contains(id))
                    {
                        this.ListViewMain.SelectedItems.Add(row);
                    }
                }
            }
            this.SetStatusBarInfo();
        }

        /// <summary>
        /// True when the table has any row; announced with each rebuild.
        /// </summary>
        public bool IsIAllSelectable
        {
            get
            {
                return this.ItemsTable.Rows.Count > 0;
            }
        }

        /// <summary>
        /// All-selected holds only when rows exist and the selected count equals the row count.
        /// Example: 5 rows with 5 selected gives true, 4 of 5 gives false.
        /// </summary>
        private void UpdateAllSelectStatus()
        {
            bool bAllSelected = true;
            if (this.IsIAllSelectable == false)
            {
                bAllSelected = false;
            }

            if (this.SelectedItems == null || this.SelectedItems.Count != this.ItemsTable.Rows.Count)
            {
                bAllSelected = false;
            }

            this.IsAllSelected = bAllSelected;
        }

        private bool _IsAllSelected = false;
        public bool IsAllSelected
        {
            get
            {
                return this._IsAllSelected;
            }
            set
            {
                if (this._IsAllSelected == value)
                {
                    return;
                }
                this._IsAllSelected = value;
                this.OnPropertyChanged("IsAllSelected");
            }
        }

        /// <summary>
        /// Collects only the selected episodes, each once, into a maker built from the device name
        /// and operator index, ignoring parent rows. When the maker returns a collection, it is
        /// tagged with DropSource StandAloneEvvinor and the source device index; the result may be
        /// null.
        /// </summary>
        public PodcastDataCollection GetPodcastDataObject()
        {
            List<int> selectedIDList = new List<int>();
            PodcastDataCollectionMaker maker = new PodcastDataCollectionMaker(this.Plugin.DeviceHelper.DeviceName, this.DeviceOperator.DeviceInfoIndex);
            this.GetSelectedIDList(ref selectedIDList);

            foreach (ItemPodcast podcast in this.Podcasts)
            {
                foreach (ItemPodcast episode in podcast.Children)
                {
                    int episodeID = episode.ID;
                    if (selectedIDList.Contains(episodeID))
                    {
                        selectedIDList.Remove(episodeID);
                        maker.Add(episode);
                    }
                }
            }

            PodcastDataCollection collection = maker.GetPodcastDataCollection(this.DeviceOperator);
            if (collection != null)
            {
                collection.DropSource = DragFromType.StandAloneEvvinor;
                collection.SourceDeviceIndex = this.DeviceOperator.DeviceInfoIndex;
            }

            return collection;
        }

        private bool _showLoadingAnimation;
        /// <summary>
        /// The setter has no equality check, so each assignment notifies; LoadData and most
        /// CanExecute methods refuse while it is true.
        /// </summary>
        public bool ShowLoadingAnimation
        {
            get { return this._showLoadingAnimation; }
            set
            {
                this._showLoadingAnimation = value;
                this.OnPropertyChanged("ShowLoadingAnimation");
            }
        }

        public ImageButton SidbarItemCancelButton { get; set; }

        #region Podcast service download

        /// <summary>
        /// Recreated for each channel in StartDownloadEpisode.
        /// </summary>
        private PodcastDownloadAgent podcastDownloadAgent;
        /// <summary>
        /// State of the channel being processed; only one channel is worked on at a time.
        /// </summary>
        public PodcastServiceDownloadInfo CurrentServiceDownload;
        private bool _IsUsedSideBarLoading = false;

        public bool IsUsedSideBarLoading
        {
            get { return this._IsUsedSideBarLoading; }
            set
            {
                if (this._IsUsedSideBarLoading != value)
                {
                    this._IsUsedSideBarLoading = value;
                    this.OnPropertyChanged("IsUsedSideBarLoading");
                }
            }
        }

        /// <summary>
        /// Working folder for service downloads; the constructor deletes it with everything inside.
        /// </summary>
        public string folderForPodcastService = "C:\\TEMP\\Podcast\\PodcastService\\";
        /// <summary>
        /// FIFO of service requests; the head is the channel in progress and is removed only when
        /// that channel finishes, fails or is aborted.
        /// </summary>
        private List<SendPodcastChannel> QueueForSendPodcastChannel = new List<SendPodcastChannel>();
        /// <summary>
        /// Queues a request and starts it only when it became the sole entry. Example: two requests
        /// in a row start the first, and the second begins from StartRequestNextChannelFeed after
        /// the first ends.
        /// </summary>
        public void AddPodcastFromService(SendPodcastChannel sendPodcastChannelInfo)
        {
            QueueForSendPodcastChannel.Add(sendPodcastChannelInfo);
            if (QueueForSendPodcastChannel.Count == 1)
            {
                StartAddPodcastFromService(QueueForSendPodcastChannel[0]);
            }
        }
        /// <summary>
        /// Creates fresh download state bound to the operator, then fetches the channel's RSS feed
        /// asynchronously; feedTaskCompleted continues.
        /// </summary>
        private void StartAddPodcastFromService(SendPodcastChannel channelInfo)
        {
            this.CurrentServiceDownload = new PodcastServiceDownloadInfo(this.DeviceOperator);
            this.CurrentServiceDownload.ChannelInfo = channelInfo;

            PodcastFeedTask feedTask = new PodcastFeedTask();
            feedTask.Url = channelInfo.FeedUri;
            feedTask.Completed += new FeedComplete(feedTaskCompleted);
            this.downloadHelper.AsyncFeedRss(feedTask);
        }
        /// <summary>
        /// A feed that produced no channel info is logged and skipped, moving on to the next queued
        /// channel.
        /// </summary>
        private void feedTaskCompleted(object sender, PodcastFeedTask task)
        {
            CurrentServiceDownload.ChannelInfoFeedCompleted = task.ChannelInfo;
            if (CurrentServiceDownload.ChannelInfoFeedCompleted == null)
            {
                PodcastLog.Log("[feedTask_Completed] - ChannelInfo Null Error");
                StartRequestNextChannelFeed();
                return;
            }
            StartDownloadEpisode(CurrentServiceDownload.ChannelInfoFeedCompleted);
        }
        /// <summary>
        /// Stamps the channel's update time in UTC, reorders its episodes newest first, then picks
        /// what to download. A subscription takes only the newest episode; an episode request takes
        /// feed items whose titles equal the requested ones. If nothing is picked, the next channel
        /// starts; otherwise a progress task opens and the first download begins.
        /// </summary>
        private void StartDownloadEpisode(PodcastChannelInfo channelInfo)
        {
            channelInfo.LastUpdateDate = System.DateTime.UtcNow;
            //request 순서는 시간순으로 reordering
            try
            {
                // Builds the target order by descending publish date, then moves each item into
                // place. Example: items published on days 1, 3, 2 end as 3, 2, 1. Errors are
                // logged and leave the order unchanged.
                List<PodcastEpisodeItem> orgXmlDown = channelInfo.episodeItems.OrderByDescending(p => p.PublishDate).ToList();
                for (int i = 0; i < orgXmlDown.Count(); i++)
                {
                    channelInfo.episodeItems.Move(channelInfo.episodeItems.IndexOf(orgXmlDown[i]), i);
                }
            }
            catch (Exception e)
            {
                PodcastLog.Log(e.StackTrace);
            }
            this.CurrentServiceDownload.Episodes = new List<PodcastEpisodeItem>();
            this.CurrentServiceDownload.EpisodesForXML = new List<PodcastEpisodeItem>();
            if (CurrentServiceDownload.ChannelInfo.IsSubscription == true)
            {
                // After the reorder, index 0 is the newest episode.
                CurrentServiceDownload.Episodes.Add(channelInfo.episodeItems[0]);
                CurrentServiceDownload.EpisodesForXML.Add(channelInfo.episodeItems[0]);
            }
            else if (CurrentServiceDownload.ChannelInfo.IsEpisodeDownload == true)
            {
                if (CurrentServiceDownload.ChannelInfo.Episodes != null
                    && CurrentServiceDownload.ChannelInfo.Episodes.Count > 0)
                {
                    //2.2.10	원키 연속으로 다른 팟캐스트 에피소드 전송시 패닉
                    foreach (SendPodcastEpisode sendEpisode in CurrentServiceDownload.ChannelInfo.Episodes)
                    {
                        foreach (PodcastEpisodeItem episode in channelInfo.episodeItems)
                        {
                            // Exact title match; only the first feed item with that title is taken
                            // per requested episode.
                            if (sendEpisode.Title.Equals(episode.Title))
                            {
                                CurrentServiceDownload.Episodes.Add(episode);
                                CurrentServiceDownload.EpisodesForXML.Add(episode);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // An episode request that names no episodes skips the channel.
                    StartRequestNextChannelFeed();
                    return;
                }
            }
            if (CurrentServiceDownload.Episodes == null || CurrentServiceDownload.Episodes.Count <= 0)
            {
                StartRequestNextChannelFeed();
            }
            else
            {
                // A new agent per channel; only the first episode is requested here and
                // OnDownloadPostCompleted chains the rest.
                podcastDownloadAgent = new PodcastDownloadAgent(this);
                PodcastDownloadInfo downloadInfo = new PodcastDownloadInfo();
                downloadInfo.PostInfo = CurrentServiceDownload.Episodes[0];

                podcastDownloadAgent.DownloadPostCompleted += OnDownloadPostCompleted;
                // Reset so an abort from an earlier channel does not cancel this one.
                this.transferCanceled = false;

                string ProgressMessageTitle = string.Format("'{0}'에 '{1}'을 다운로드 중입니다.",
                    this.CheckedDeviceName, downloadInfo.PostInfo.Title);

                // Registers a progress task titled with the device name and episode title;
                // Transfer_Aborted runs if the user aborts it, and the returned index is kept for
                // EndTask.
                CurrentServiceDownload.TaskIndexForService = this.DeviceOperator.StartTask(
                    ProgressMessageTitle, string.Empty, Transfer_Aborted);

                podcastDownloadAgent.DownloadPost(downloadInfo);
            }
        }
        bool transferCanceled = false;
        /// <summary>
        /// Removes the finished item from Episodes and starts the next one; EpisodesForXML keeps
        /// the full list. When Episodes is empty it builds the channel's XML files, sends the
        /// downloaded media to the device's podcast folder under the converted channel title, and
        /// on completion sends the XML files, ends the task and moves to the next channel.
        /// </summary>
        private void OnDownloadPostCompleted(object sender, PodcastDownloadInfo downloadInfo)
        {
            CurrentServiceDownload.Episodes.Remove(downloadInfo.PostInfo);
            if (CurrentServiceDownload.Episodes.Count > 0)
            {
                PodcastDownloadInfo info = new PodcastDownloadInfo();
                info.PostInfo = CurrentServiceDownload.Episodes[0];
                podcastDownloadAgent.DownloadPost(info);
            }
            else
            {
                //All Complete.	
                if (downloadInfo != null)
                {
                    PodcastXmlParserHelper parser = new PodcastXmlParserHelper(this);
                    List<String> xmlList = parser.GetPodcastXmlFileList(CurrentServiceDownload.ChannelInfoFeedCompleted, CurrentServiceDownload.EpisodesForXML, CurrentServiceDownload.ChannelInfo.DeviceConnectionInfo);
                    List<string> sourceList = new List<string>();
                    foreach (PodcastEpisodeItem episode in CurrentServiceDownload.EpisodesForXML)
                    {
                        sourceList.Add(episode.FilePath);
                    }

                    string podcastPath = this.Plugin.DeviceHelper.GetDefaultFolderFromMediaType(CurrentServiceDownload.ChannelInfo.DeviceConnectionInfo, EMediaType.PODCAST, CurrentServiceDownload.ChannelInfo.DeviceConnectionInfo.VolumeInfo);

                    String destPath = PathStringHelper.AppendPath(podcastPath, PodcastDownloadAgent.ConvertAvailableFileName(downloadInfo.PostInfo.ChannelTitle));
                    // Flags that the channel has reached the device-transfer stage.
                    CurrentServiceDownload.IsTransferToDevice = true;
                    // 취소 등으로 인해 불리지 않았어야하는 이벤트.
                    if (this.transferCanceled) 
                    {
                        // An abort during downloading lands here; the flag is reset and the
                        // transfer to the device is skipped.
                        this.transferCanceled = false;
                        return;
                    }

                    this.Plugin.DeviceHelper.TransferToDevice(CurrentServiceDownload.ChannelInfo.DeviceConnectionInfo, sourceList.ToArray(), destPath,
                        delegate (CallbackInfo info)
                    {
                        // After an abort the callback answers false; otherwise it answers true.
                        if (this.transferCanceled) 
                        {
                            return false;
                        }
                        if (info.Status == CallStatus.AddFile)
                        {
                            if (!info.FileInfo.IsDirectory)
                            {
                                // Counts only non-directory files added on the device.
                                CurrentServiceDownload.TransferedCount++;
                            }
                        }
                        else if (info.Status == CallStatus.Progress)
                        {
                            CurrentServiceDownload.CurrentTaskProgress = (int)info.Current;
                        }

                        // Sending the XML files only after the media transfer completes fits
                        // DeviceHelper_FileEvent, which treats an arriving .xml file as the cue to
                        // reload the list.
                        if (info.Status == CallStatus.Completed)
                        {
                            //XML 전송
                            this.Plugin.DeviceHelper.TransferToDevice(CurrentServiceDownload.ChannelInfo.DeviceConnectionInfo, xmlList.ToArray(), destPath, null, false);

                            String ProgressMessageTitle = string.Format("'{0}'에 '{1}'다운로드가 완료되었습니다.",
                                this.CheckedDeviceName, this.CurrentServiceDownload.EpisodesForXML[0].Title);
                            this.DeviceOperator.EndTask(CurrentServiceDownload.TaskIndexForService, ProgressMessageTitle);

                            StartRequestNextChannelFeed();
                            return true;
                        }
                        return true;
                    }, false, UserFileOverwriteDialog.Auto);
                }
            }
        }

        /// <summary>
        /// Abort handler for the service progress task. It sets transferCanceled so pending
        /// download and transfer callbacks stop, unhooks itself, retitles, deregisters and aborts
        /// the task, clears the loading indicators, and moves to the next channel.
        /// </summary>
        private void Transfer_Aborted(ITaskProvider obj)
        {
            this.transferCanceled = true;

            obj.Aborted -= Transfer_Aborted;
            String ProgressMessageTitle = string.Format("'{0}'에 '{1}'다운로드가 취소되었습니다.",
                this.CheckedDeviceName, this.CurrentServiceDownload.EpisodesForXML[0].Title);
            obj.Title = ProgressMessageTitle;

            this.Plugin.PluginHost.ProgressManager.DeRegisterTask(obj);
            obj.Abort();

            this.Plugin.IsLoading = false;
            this.IsUsedSideBarLoading = false;
            this.ShowLoadingAnimation = false;

            this.StartRequestNextChannelFeed();
        }

        /// <summary>
        /// Drops the current channel from the queue and starts the next head if one remains.
        /// Example: queue [A, B] after A finishes becomes [B] and B starts.
        /// </summary>
        private void StartRequestNextChannelFeed()
        {
            this.QueueForSendPodcastChannel.Remove(this.CurrentServiceDownload.ChannelInfo);
            if (this.QueueForSendPodcastChannel.Count > 0)
            {
                this.StartAddPodcastFromService(this.QueueForSendPodcastChannel[0]);
            }
        }

        /// <summary>
        /// Deletes the service download folder and everything in it if it exists; a failure is only
        /// written to debug output.
        /// </summary>
        private void DeletePodcastServiceContents()
        {
            System.IO.DirectoryInfo diServicePath = new System.IO.DirectoryInfo(this.folderForPodcastService);
            if (diServicePath.Exists)
            {
                try
                {
                    diServicePath.Delete(true);
                }
                catch (Exception e)
                {
                    PodcastLog.OutputDebugString("[DevicePodcastVM][DeletePodcastService] - " + e.Message);
                }
            }
        }

        #endregion Podcast service download
    }
}
