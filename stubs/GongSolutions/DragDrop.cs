// Stand-in for GongSolutions.Wpf.DragDrop: attached properties that drive IDragSource/IDropTarget with WPF's own drag and drop.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        private static DragInfo _dragInfo;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DragHandlerProperty = DependencyProperty.RegisterAttached(
            "DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static bool GetIsDragSource(UIElement target)
        {
            return (bool)target.GetValue(IsDragSourceProperty);
        }

        public static void SetIsDragSource(UIElement target, bool value)
        {
            target.SetValue(IsDragSourceProperty, value);
        }

        public static bool GetIsDropTarget(UIElement target)
        {
            return (bool)target.GetValue(IsDropTargetProperty);
        }

        public static void SetIsDropTarget(UIElement target, bool value)
        {
            target.SetValue(IsDropTargetProperty, value);
        }

        public static IDragSource GetDragHandler(UIElement target)
        {
            return (IDragSource)target.GetValue(DragHandlerProperty);
        }

        public static void SetDragHandler(UIElement target, IDragSource value)
        {
            target.SetValue(DragHandlerProperty, value);
        }

        public static IDropTarget GetDropHandler(UIElement target)
        {
            return (IDropTarget)target.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement target, IDropTarget value)
        {
            target.SetValue(DropHandlerProperty, value);
        }

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_PreviewMouseLeftButtonDown;
            element.PreviewMouseMove -= DragSource_PreviewMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_PreviewMouseLeftButtonDown;
                element.PreviewMouseMove += DragSource_PreviewMouseMove;
            }
        }

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewDragEnter -= DropTarget_PreviewDragOver;
            element.PreviewDragOver -= DropTarget_PreviewDragOver;
            element.PreviewDrop -= DropTarget_PreviewDrop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.PreviewDragEnter += DropTarget_PreviewDragOver;
                element.PreviewDragOver += DropTarget_PreviewDragOver;
                element.PreviewDrop += DropTarget_PreviewDrop;
            }
        }

        private static void DragSource_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragInfo = null;
            ItemsControl itemsControl = sender as ItemsControl;
            DependencyObject source = e.OriginalSource as DependencyObject;
            if (itemsControl == null || source == null)
            {
                return;
            }

            // Only a press on an item starts a drag (not on a header or a scroll bar).
            UIElement container = ItemsControl.ContainerFromElement(itemsControl, source) as UIElement;
            if (container == null)
            {
                return;
            }

            // This stub records only the press position, the ItemsControl and the item container.
            // The library's DragInfo also carries the data item under the mouse and the selected
            // items.
            _dragInfo = new DragInfo();
            _dragInfo.DragStartPosition = e.GetPosition(null);
            _dragInfo.VisualSource = itemsControl;
            _dragInfo.VisualSourceItem = container;
            _dragInfo.Effects = DragDropEffects.None;
        }

        private static void DragSource_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_dragInfo == null || _dragInfo.VisualSource != sender)
            {
                return;
            }
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _dragInfo = null;
                return;
            }

            Point position = e.GetPosition(null);
            if (Math.Abs(position.X - _dragInfo.DragStartPosition.X) <= SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(position.Y - _dragInfo.DragStartPosition.Y) <= SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            IDragSource handler = GetDragHandler(_dragInfo.VisualSource);
            // In this stub a missing DragHandler ends the drag, unlike the library, which falls
            // back to its default drag handler.
            if (handler == null)
            {
                _dragInfo = null;
                return;
            }

            handler.StartDrag(_dragInfo);
            if (_dragInfo.Data == null)
            {
                // The handler may wait for a longer move: ask again on the next move.
                return;
            }

            DragInfo info = _dragInfo;
            _dragInfo = null;
            System.Windows.DragDrop.DoDragDrop(info.VisualSource, info.Data, info.Effects);
        }

        private static void DropTarget_PreviewDragOver(object sender, DragEventArgs e)
        {
            IDropTarget handler = GetDropHandler((UIElement)sender);
            // In this stub a missing DropHandler leaves the event unhandled, unlike the library,
            // which falls back to its default drop handler.
            if (handler == null)
            {
                return;
            }

            // This stub's DropInfo carries only the data and the effects. The library's also gives
            // the target item and the insert position.
            DropInfo info = new DropInfo();
            info.Data = e.Data;
            info.Effects = DragDropEffects.None;
            handler.DragOver(info);
            e.Effects = info.Effects;
            e.Handled = true;
        }

        private static void DropTarget_PreviewDrop(object sender, DragEventArgs e)
        {
            IDropTarget handler = GetDropHandler((UIElement)sender);
            if (handler == null)
            {
                return;
            }

            DropInfo info = new DropInfo();
            info.Data = e.Data;
            info.Effects = e.Effects;
            handler.Drop(info);
            e.Effects = info.Effects;
            e.Handled = true;
        }
    }
}
