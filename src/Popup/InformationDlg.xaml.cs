using System.Windows;
using System.Windows.Controls;

namespace Evvinor.Plugin.DevicePodcast.Popup
{
    /// <summary>
    /// The description of a channel or an episode (InformationVM).
    /// </summary>
    public partial class InformationDlg : UserControl
    {
        public InformationDlg()
        {
            InitializeComponent();
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
