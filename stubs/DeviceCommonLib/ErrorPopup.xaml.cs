// Stand-in for the Evvinor host (device library Evvinor.Plugin.DeviceCommonLib): Refresh -> true, Retry -> false.
using System.Windows;
using System.Windows.Controls;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public partial class ErrorPopup : UserControl
    {
        public ErrorPopup()
        {
            InitializeComponent();
        }

        public bool DialogResult { get; set; }

        private void OnRefreshClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Window.GetWindow(this).Close();
        }

        private void OnRetryClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Window.GetWindow(this).Close();
        }
    }
}
