/*
 * Code-behind for the multi-episode totals dialog; its OK button closes the window that hosts this
 * control, found with Window.GetWindow.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evvinor.Plugin.DevicePodcast.Popup
{
    /// <summary>
    /// The totals of several selected episodes (MultiSelectedEpisodeVM).
    /// </summary>
    public partial class MultiSelectedEpisodeDlg : UserControl
    {
        public MultiSelectedEpisodeDlg()
        {
            InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
