// Stand-in for the Evvinor host (device library Evvinor.Plugin.DeviceCommonLib): the error popup's message.
namespace Evvinor.Plugin.DeviceCommonLib
{
    public class ErrorPopupVM
    {
        public ErrorPopupVM(string message)
        {
            this.Message = message;
        }

        public string Message { get; private set; }
    }
}
