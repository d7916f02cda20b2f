// Stand-in for the Evvinor host (Evvinor.UI.Dialogs): the host's popup frame and message box.
using System.Windows;
using System.Windows.Controls;

namespace Evvinor.UI.Dialogs
{
    public static class EvvinorPopupFrame
    {
        public static void Show(Window owner, UserControl content, string title)
        {
            Show(owner, content, title, false);
        }

        public static void Show(Window owner, UserControl content, string title, bool resizable)
        {
            Window window = new Window();
            window.Owner = owner;
            window.WindowStartupLocation = owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            window.Title = title;
            window.Content = content;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ResizeMode = resizable ? ResizeMode.CanResize : ResizeMode.NoResize;
            window.ShowInTaskbar = false;
            window.ShowDialog();
        }
    }

    public static class EvvinorMessageBox
    {
        public static MessageBoxResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button)
        {
            return MessageBox.Show(text, caption, button);
        }
    }
}
