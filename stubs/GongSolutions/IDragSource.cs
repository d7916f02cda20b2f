// Stand-in for GongSolutions.Wpf.DragDrop: the handler that starts a drag from an ItemsControl.
namespace GongSolutions.Wpf.DragDrop
{
    public interface IDragSource
    {
        void StartDrag(DragInfo dragInfo);
    }
}
