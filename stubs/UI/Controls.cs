// Stand-in for the Evvinor host (Evvinor.UI.Controls): the host's list view and image button.
using System.Windows.Controls;

namespace Evvinor.UI.Controls
{
    public class MultiDragListView : ListView
    {
        public MultiDragListView()
        {
            this.SelectionMode = SelectionMode.Extended;
        }
    }

    public class ImageButton : Button
    {
    }
}
