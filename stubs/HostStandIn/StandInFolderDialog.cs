// Stand-in for the Evvinor host (common dialogs): the folder dialog, a Windows Forms FolderBrowserDialog.
using Evvinor.Interface.Framework;

namespace Evvinor.HostStandIn
{
    public class StandInCommonDialog : ICommonDialog
    {
        public IOpenFolderDialog OpenFolderDlg { get; } = new StandInFolderDialog();
    }

    public class StandInFolderDialog : IOpenFolderDialog
    {
        public string SelectedPath { get; private set; }

        public bool ShowDialog()
        {
            using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.SelectedPath = this.SelectedPath;
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }
                this.SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
