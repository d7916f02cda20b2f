// Stand-in for the Evvinor host (Evvinor.Locale.Resources): the texts the plug-in reads, in English.
namespace Evvinor.Locale.Resources
{
    public static class Res
    {
        public static string MNU_File => "File";
        public static string MNU_Edit => "Edit";
        public static string MNU_View => "View";
        public static string MNU_Copy => "Copy";
        public static string MNU_Paste => "Paste";
        public static string MNU_Delete => "Delete";
        public static string MNU_SelectAll => "Select all";
        public static string MNU_DeselectAll => "Deselect all";
        public static string MNU_FileInfo => "Properties";
        public static string MNU_Information => "Information";
        public static string MNU_Notify => "Notice";
        public static string MNU_ListView => "List view";
        public static string MNU_ThumbnailView => "Thumbnail view";
        public static string MNU_MoveToPlayingPodcast => "Go to the playing podcast";
        public static string MNU_NewMusicPlaylist => "New music playlist";
        public static string MNU_NewSmartMusicPlaylist => "New smart music playlist";
        public static string MNU_NewPhotoAlbum => "New photo album";
        public static string MNU_NewVideoPlaylist => "New video playlist";
        public static string MNU_DeviceCreateMusicPlayList => "New music playlist on {0}";
        public static string MNU_DeviceImportContacts => "Import contacts from the PC to {0}";
        public static string MNU_DeviceImportContactsCancel => "Cancel importing contacts to {0}";
        public static string MSG_ImportContactsFromPC => "Import contacts from the PC";
        public static string MSG_ImportContactsCancle => "Cancel importing contacts";
        public static string MNU_PodcastMainTitle => "Podcasts";
        public static string MNU_InternalMemory => "Internal memory";
        public static string MNU_ExteriorMemory => "External memory";
        public static string MNU_MYFREE_TITLE => "MyFree codec";
        public static string MSG_InstallMyfreeCodecForAdding => "A codec is needed to read this file. Install the MyFree codec pack now?";
        public static string MSG_ErrFindFile => "The file cannot be found.";
        public static string MSG_SelectedItemsNotFound => "The selected items were not found on {0}. Refresh the list?";
        public static string MSG_ContentsInfoPodcast => "{0} episodes";
        public static string MSG_PodcastLaodList => "Load the podcasts of {0}";
        public static string MSG_LoadPodcastFromDevice => "Loading the podcasts of {0}...";
        public static string MSG_CompleteLoadPodcastFromDevice => "The podcasts of {0} are loaded.";
        public static string MSG_DeleteEpisod => "Delete the selected episodes from {0}?";
        public static string MSG_PodcastDeleteEpisod => "Delete the selected podcasts and all their episodes?";
        public static string MSG_PodcastDele2 => "Deleting podcasts...";
        public static string MSG_PodcastDelete1 => "Deleting podcasts was canceled.";
        public static string MSG_PodcastDeleteComplete => "The podcasts are deleted.";
    }
}
