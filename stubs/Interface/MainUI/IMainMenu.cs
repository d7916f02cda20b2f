// Stand-in for the Evvinor host (Evvinor.Interface.MainUI): the host's main menu.
using System.Windows.Controls;
using System.Windows.Input;

namespace Evvinor.Interface.MainUI
{
    public interface IMainMenu
    {
        void SetMenuCommand(string category, string name, ICommand command);
        void ShowMenuCommand(string category, string name);
        void HideMenuCommand(string category, string name);
        void ChangeDisplayMenuName(string category, string name, string header);
        MenuItem GetCategorySubMenu(string category, string name);
    }
}
