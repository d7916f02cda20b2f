// Stand-in for the Evvinor host (main menu): a WPF Menu with the File, Edit and View items the plug-in names.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Evvinor.Interface.MainUI;
using Evvinor.Locale.Resources;

namespace Evvinor.HostStandIn
{
    public class StandInMainMenu : IMainMenu
    {
        public StandInMainMenu()
        {
            this.Menu = new Menu();
            this.AddCategory(Res.MNU_File, Res.MSG_ImportContactsFromPC, Res.MSG_ImportContactsCancle, Res.MNU_NewMusicPlaylist,
                Res.MNU_NewSmartMusicPlaylist, Res.MNU_NewPhotoAlbum, Res.MNU_NewVideoPlaylist, Res.MNU_DeviceCreateMusicPlayList, Res.MNU_FileInfo);
            this.AddCategory(Res.MNU_Edit, Res.MNU_Copy, Res.MNU_Paste, Res.MNU_Delete, Res.MNU_SelectAll, Res.MNU_DeselectAll);
            this.AddCategory(Res.MNU_View, Res.MNU_ListView, Res.MNU_ThumbnailView, Res.MNU_MoveToPlayingPodcast);
        }

        public Menu Menu { get; private set; }

        private void AddCategory(string category, params string[] names)
        {
            MenuItem categoryItem = new MenuItem { Header = category };
            foreach (string name in names)
            {
                categoryItem.Items.Add(new MenuItem { Header = name, Tag = name });
            }
            this.Menu.Items.Add(categoryItem);
        }

        public MenuItem GetCategorySubMenu(string category, string name)
        {
            foreach (MenuItem categoryItem in this.Menu.Items)
            {
                if ((string)categoryItem.Header != category)
                {
                    continue;
                }
                foreach (MenuItem item in categoryItem.Items)
                {
                    if ((string)item.Tag == name)
                    {
                        return item;
                    }
                }
            }
            return null;
        }

        public void SetMenuCommand(string category, string name, ICommand command)
        {
            this.GetCategorySubMenu(category, name).Command = command;
        }

        public void ShowMenuCommand(string category, string name)
        {
            this.GetCategorySubMenu(category, name).Visibility = Visibility.Visible;
        }

        public void HideMenuCommand(string category, string name)
        {
            this.GetCategorySubMenu(category, name).Visibility = Visibility.Collapsed;
        }

        public void ChangeDisplayMenuName(string category, string name, string header)
        {
            this.GetCategorySubMenu(category, name).Header = header;
        }
    }
}
