// Stand-in for the Evvinor host (device library Evvinor.Plugin.DeviceCommonLib): the delete question and "do not ask later".
namespace Evvinor.Plugin.DeviceCommonLib
{
    public class DeleteFileDialogVM
    {
        public DeleteFileDialogVM(string message)
        {
            this.Message = message;
        }

        public string Message { get; private set; }

        public bool DoNotAskLater
        {
            get { return CommonSettings.DoNotAskLater; }
            set { CommonSettings.DoNotAskLater = value; }
        }
    }
}
