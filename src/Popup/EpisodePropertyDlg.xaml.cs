using System.Windows;
using System.Windows.Controls;

namespace Evvinor.Plugin.DevicePodcast.Popup
{
    /// <summary>
    /// The properties of a video episode (PropertyVM).
    /// </summary>
    public partial class EpisodePropertyDlg : UserControl
    {
        public EpisodePropertyDlg()
        {
            InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
