// Stand-in for the Windows Phone toolkit (Microsoft.Phone.Controls.Toolkit): TransitionFrame,
// gestures, context menus and ListPicker, raised by PhoneHost's touches.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// No transition animations play here, whereas the toolkit's TransitionFrame animates page
    /// changes.
    /// </summary>
    public class TransitionFrame : PhoneApplicationFrame { }

    public class GestureEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class DragDeltaGestureEventArgs : GestureEventArgs
    {
        public double HorizontalChange { get; internal set; }
        public double VerticalChange { get; internal set; }
    }

    public class PinchStartedGestureEventArgs : GestureEventArgs { }

    public class PinchGestureEventArgs : GestureEventArgs
    {
        public double DistanceRatio { get; internal set; }
    }

    public class FlickGestureEventArgs : GestureEventArgs
    {
        public double HorizontalVelocity { get; internal set; }
        public double VerticalVelocity { get; internal set; }
    }

    /// <summary>
    /// Hold, DragStarted, DragCompleted and PinchCompleted, which the toolkit's listener also
    /// raises, are not here.
    /// </summary>
    public class GestureListener : DependencyObject
    {
        public event EventHandler<GestureEventArgs> Tap;
        public event EventHandler<GestureEventArgs> DoubleTap;
        public event EventHandler<DragDeltaGestureEventArgs> DragDelta;
        public event EventHandler<PinchStartedGestureEventArgs> PinchStarted;
        public event EventHandler<PinchGestureEventArgs> PinchDelta;
        public event EventHandler<FlickGestureEventArgs> Flick;
    }

    public static class GestureService
    {
        static readonly DependencyProperty GestureListenerProperty = new DependencyProperty(null);
        public static GestureListener GetGestureListener(DependencyObject obj) { return (GestureListener)obj.GetValue(GestureListenerProperty); }
        public static void SetGestureListener(DependencyObject obj, GestureListener value) { obj.SetValue(GestureListenerProperty, value); }
    }

    public class MenuItem : ItemsControl
    {
        public object Header { get; set; }
        public object CommandParameter { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler<RoutedEventArgs> Click;
    }

    public class ContextMenu : ItemsControl
    {
        public event EventHandler<RoutedEventArgs> Opened;
    }

    public static class ContextMenuService
    {
        static readonly DependencyProperty ContextMenuProperty = new DependencyProperty(null);
        public static ContextMenu GetContextMenu(DependencyObject element) { return (ContextMenu)element.GetValue(ContextMenuProperty); }
        public static void SetContextMenu(DependencyObject element, ContextMenu value) { element.SetValue(ContextMenuProperty, value); }
    }

    public class ListPicker : ItemsControl
    {
        object _selectedItem;
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (Equals(_selectedItem, value))
                    return;
                _selectedItem = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs { OriginalSource = this });
            }
        }
    }
}
