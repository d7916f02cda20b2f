// Stand-in for the Evvinor host (device library Evvinor.Plugin.DeviceCommonLib): OK -> true, Cancel -> false.
using System.Windows;
using System.Windows.Controls;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public partial class DeleteFileDialog : UserControl
    {
        public DeleteFileDialog()
        {
            InitializeComponent();
        }

        public bool DialogResult { get; set; }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            Window.GetWindow(this).Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            Window.GetWindow(this).Close();
        }
    }
}
