using System.Windows;
using System.Windows.Controls;

namespace Evvinor.Plugin.DevicePodcast.Popup
{
    /// <summary>
    /// The properties of an audio episode (PropertyVM).
    /// </summary>
    public partial class EpisodePropertiesDlg : UserControl
    {
        public EpisodePropertiesDlg()
        {
            InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
