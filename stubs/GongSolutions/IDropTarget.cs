// Stand-in for GongSolutions.Wpf.DragDrop: the handler that accepts a drop on an ItemsControl.
namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(DropInfo dropInfo);
        void Drop(DropInfo dropInfo);
    }
}
