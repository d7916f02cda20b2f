// Stand-in for GongSolutions.Wpf.DragDrop: what the drop target handler gets and answers.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public class DropInfo
    {
        public object Data { get; set; }
        public DragDropEffects Effects { get; set; }
    }
}
