/*
 * Flattens podcasts into one ordered list of episodes for the player, and answers the current,
 * next and previous items and the current file path by index. It also supplies artwork for the
 * current episode's parent podcast. Bitmaps are cached in a static table shared by all instances
 * and keyed by URL or local path. A failed download is retried once and removed from the table if
 * the retry also fails, and a completed download is frozen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Evvinor.Interface.Multimedia.MediaPlay;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Net.Cache;
using System.Windows;
using Evvinor.Plugin.DevicePodcast.Model;

namespace Evvinor.Plugin.DevicePodcast
{
    public class DevicePodcastPlayList : PlaylistProviderBase
    {
        /// <summary>
        /// Shared by every playlist instance and keyed by the image URL or path string, so artwork
        /// already requested is reused across playlists.
        /// </summary>
        public static Hashtable hashTable = new Hashtable();

        /// <summary>
        /// Episodes appear in podcast order, each podcast's children in turn. CurrentIndex starts
        /// at 0 even when the list is empty.
        /// </summary>
        public DevicePodcastPlayList(List<ItemPodcast> podcasts)
        {
            List<ItemPodcast> playlist = new List<ItemPodcast>();
            foreach (ItemPodcast p in podcasts)
            {
                foreach (ItemPodcast ep in p.Children)
                {
                    playlist.Add(ep);
                }
            }

            Source = playlist;            
            CurrentIndex = 0;
        }

        public override string Current
        {
            get
            {
                ItemPodcast ip = ((List<ItemPodcast>)Source)[CurrentIndex];
                // An episode without metadata gives an empty path instead of throwing.
                if (null == ip.Metadata)
                    return string.Empty;

                return ip.Metadata.FilePath;
            }
        }

        public ItemPodcast CurrentItem
        {
            get
            {
                return ((List<ItemPodcast>)Source)[CurrentIndex];
            }
        }

        public ItemPodcast NextItem
        {
            get
            {
                // Returns null at the last index instead of wrapping around; PrevItem does the
                // same at the first index.
                if(CurrentIndex + 1 > LastIndex)
                    return null;
                
                return ((List<ItemPodcast>)Source)[CurrentIndex + 1];
            }
        }

        public ItemPodcast PrevItem
        {
            get
            {
                if (CurrentIndex - 1 < FirstIndex)
                    return null;

                return ((List<ItemPodcast>)Source)[CurrentIndex - 1];
            }
        }

        /// <summary>
        /// Matches by ID rather than by reference and returns the first match, or -1 for null or
        /// for an item that is not found.
        /// </summary>
        public int GetIndexOf(ItemPodcast item)
        {
            if(item == null)
                return -1;

            int index = 0;
            foreach (ItemPodcast ip in Source.Cast<ItemPodcast>())
            {
                if(ip.ID == item.ID)
                {
                    return index;
                }
                index++;
            }

            return -1;
        }

        public override BitmapImage Image
        {
            get
            {
                ItemPodcast item = CurrentItem;
                BitmapImage imageSource = null;
                try {
                    if (item != null && item.Parent != null && !String.IsNullOrEmpty(item.Parent.ImageURL))
                    {
                        string newImageUrl = String.Empty;

                        //포함되어져 있으면 통신으로 달아주고
                        if (item.Parent.ImageURL.ToLower().Contains("http://"))
                        {
                            int index = item.Parent.ImageURL.IndexOf("http://", StringComparison.OrdinalIgnoreCase);
                            if (index >= 0)
                            {
                                newImageUrl = item.Parent.ImageURL.Substring(index, item.Parent.ImageURL.Length - index);
                            }
                        }
                        else //그게 아니라면 로컬 path.
                        {
                            newImageUrl = item.Parent.ImageURL;
                        }

                        if (hashTable.Contains(newImageUrl)) 
                        {
                            // A cache hit returns the same bitmap object, which may still be
                            // downloading.
                            imageSource = (BitmapImage)hashTable[newImageUrl];
                        }
                        else
                        {
                            imageSource = new BitmapImage();
                            imageSource.BeginInit();
                            // Allows the cached copy of a remote response, decodes fully on load,
                            // and ignores WPF's own image cache and any colour profile.
                            imageSource.UriCachePolicy = new RequestCachePolicy(RequestCacheLevel.CacheIfAvailable);
                            imageSource.CacheOption = BitmapCacheOption.OnLoad;
                            imageSource.CreateOptions = BitmapCreateOptions.IgnoreColorProfile | BitmapCreateOptions.IgnoreImageCache;
                            imageSource.DownloadCompleted += new EventHandler(BitmapImageDownloadCompleted);
                            imageSource.DownloadFailed += new EventHandler<ExceptionEventArgs>(BitmapImageDownloadFailed);                           
                            imageSource.UriSource = new Uri(newImageUrl, UriKind.RelativeOrAbsolute);
                            imageSource.EndInit();

                            // Cached only after EndInit succeeds. If creating the Uri or the
                            // bitmap throws, the catch returns null and nothing is cached.
                            hashTable.Add(newImageUrl, imageSource);
                        }
                    }
                }
                catch {
                    imageSource = null;
                }
                return imageSource;
            }
        }

        /// <summary>
        /// Retries only when the bitmap has stopped downloading. The retry is built on the image's
        /// dispatcher at DataBind priority and replaces the cache entry. If the retry fails too,
        /// the key is removed, so a later Image request starts over.
        /// </summary>
        void BitmapImageDownloadFailed(object sender, ExceptionEventArgs e)
        {
            BitmapImage image = (BitmapImage)sender;
            if (!image.IsDownloading)
            {
                image.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new Action(() =>
                {
                    // 실패 했을 경우 1회만 다시 다운로드 시도.
                    BitmapImage retryImage = new BitmapImage();
                    retryImage.BeginInit();
                    retryImage.CacheOption = BitmapCacheOption.OnLoad;
                    retryImage.DownloadCompleted += new EventHandler(BitmapImageDownloadCompleted);
                    retryImage.DownloadFailed += (s, args) => hashTable.Remove(image.UriSource.OriginalString);
                    retryImage.UriSource = image.UriSource;
                    retryImage.EndInit();
                    hashTable[image.UriSource.OriginalString] = retryImage;
                }));
            }

            image.DownloadCompleted -= new EventHandler(BitmapImageDownloadCompleted);
            image.DownloadFailed -= new EventHandler<ExceptionEventArgs>(BitmapImageDownloadFailed);
        }

        /// <summary>
        /// After a download completes, both handlers are detached and the bitmap is frozen, which
        /// makes it read-only and usable from other threads.
        /// </summary>
        void BitmapImageDownloadCompleted(object sender, EventArgs e)
        {
            BitmapImage image = (BitmapImage)sender;

            image.DownloadCompleted -= new EventHandler(BitmapImageDownloadCompleted);
            image.DownloadFailed -= new EventHandler<ExceptionEventArgs>(BitmapImageDownloadFailed);
            image.Freeze();
        }
    }
}
