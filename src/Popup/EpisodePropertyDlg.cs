namespace Evvinor.Plugin.DevicePodcast.Popup
{
    /// <summary>
    /// The properties of a video episode (PropertyVM): the episode dialog of EpisodePropertiesDlg.xaml.
    /// </summary>
    public class EpisodePropertyDlg : EpisodePropertiesDlg
    {
    }
}
