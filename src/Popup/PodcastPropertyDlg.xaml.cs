/*
 * Code-behind for the channel properties dialog; its OK button closes the window hosting this
 * control, found with Window.GetWindow.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evvinor.Plugin.DevicePodcast.Popup
{
    /// <summary>
    /// The properties of a channel (PropertyVM).
    /// </summary>
    public partial class PodcastPropertyDlg : UserControl
    {
        public PodcastPropertyDlg()
        {
            InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
