// Stand-in for GongSolutions.Wpf.DragDrop: what the drag source handler gets and fills in.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public class DragInfo
    {
        public Point DragStartPosition { get; set; }
        public UIElement VisualSource { get; set; }
        public UIElement VisualSourceItem { get; set; }
        public object Data { get; set; }
        public DragDropEffects Effects { get; set; }
    }
}
