// Stand-in for the Silverlight runtime of Windows Phone (System.Windows and the namespaces below
// it): only the types and members that PhotoBooth and its XAML use, plus what PhoneHost needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using WindowsPhone;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    public struct Size
    {
        public Size(double width, double height) : this() { Width = width; Height = height; }
        public double Width { get; set; }
        public double Height { get; set; }
        /// <summary>
        /// Size.Empty here is 0 by 0, unlike Silverlight, where its Width and Height are negative
        /// infinity.
        /// </summary>
        public static Size Empty { get { return new Size(); } }
    }

    public struct Rect
    {
        public Rect(double x, double y, double width, double height) : this() { X = x; Y = y; Width = width; Height = height; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public struct Thickness
    {
        public Thickness(double all) : this(all, all, all, all) { }
        public Thickness(double left, double top, double right, double bottom) : this() { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class DependencyProperty
    {
        internal readonly object DefaultValue;
        internal DependencyProperty(object defaultValue) { DefaultValue = defaultValue; }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> _values = new Dictionary<DependencyProperty, object>();
        // The names of a XAML component (set on its root) and the component whose XAML made this object.
        internal Dictionary<string, object> NameScope;
        internal object Owner;

        internal Dictionary<string, object> Scope { get { return NameScope ?? (Owner as DependencyObject)?.NameScope; } }
        public Dispatcher Dispatcher { get { return Dispatcher.Current; } }

        public object GetValue(DependencyProperty property)
        {
            object value;
            return _values.TryGetValue(property, out value) ? value : property.DefaultValue;
        }

        public void SetValue(DependencyProperty property, object value) { _values[property] = value; }
    }

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    public class SizeChangedEventArgs : RoutedEventArgs { }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }
        public Geometry Clip { get; set; }
        public event EventHandler<Input.MouseButtonEventArgs> MouseLeftButtonUp;
    }

    public class FrameworkElement : UIElement
    {
        double _width = double.NaN, _height = double.NaN;
        public string Name { get; set; }
        public object Tag { get; set; }
        public Thickness Margin { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public event EventHandler<RoutedEventArgs> Loaded;
        public event EventHandler<SizeChangedEventArgs> SizeChanged;

        /// <summary>
        /// Setting Width or Height raises SizeChanged at once on this element and every descendant,
        /// even when the value is unchanged. Silverlight raises it after a layout pass and only
        /// where the rendered size changed.
        /// </summary>
        public double Width { get { return _width; } set { _width = value; RaiseSizeChanged(); } }
        public double Height { get { return _height; } set { _height = value; RaiseSizeChanged(); } }
        /// <summary>
        /// ActualWidth and ActualHeight come from Width and Height, or from the parent's when
        /// unset, or are 0 with no parent. Silverlight computes them by layout instead.
        /// </summary>
        public double ActualWidth { get { return !double.IsNaN(_width) ? _width : Parent != null ? Parent.ActualWidth : 0; } }
        public double ActualHeight { get { return !double.IsNaN(_height) ? _height : Parent != null ? Parent.ActualHeight : 0; } }

        public object FindName(string name)
        {
            object found = null;
            Scope?.TryGetValue(name, out found);
            return found;
        }

        internal virtual IEnumerable<FrameworkElement> LogicalChildren { get { return Enumerable.Empty<FrameworkElement>(); } }

        internal IEnumerable<FrameworkElement> Descendants()
        {
            return new[] { this }.Concat(LogicalChildren.SelectMany(c => c.Descendants()));
        }

        internal void RaiseSizeChanged()
        {
            foreach (var element in Descendants().ToList())
                element.SizeChanged?.Invoke(element, new SizeChangedEventArgs { OriginalSource = element });
        }

        internal void RaiseLoaded() { Loaded?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); }

        // Plain layout for rendering: the size of the content when Width or Height is not set.
        internal virtual Size ContentSize() { return Size.Empty; }

        internal Size Measure()
        {
            var content = double.IsNaN(_width) || double.IsNaN(_height) ? ContentSize() : Size.Empty;
            return new Size(double.IsNaN(_width) ? content.Width : _width, double.IsNaN(_height) ? content.Height : _height);
        }

        internal virtual void Draw(Surface surface, double x, double y, Size size) { }

        internal void DrawAt(Surface surface, double x, double y)
        {
            if (Visibility == Visibility.Visible)
                Draw(surface, x + Margin.Left, y + Margin.Top, Measure());
        }

        internal Size OuterSize()
        {
            var size = Measure();
            return new Size(size.Width + Margin.Left + Margin.Right, size.Height + Margin.Top + Margin.Bottom);
        }
    }

    public class ResourceDictionary : IEnumerable<KeyValuePair<object, object>>
    {
        readonly Dictionary<object, object> _items = new Dictionary<object, object>();
        Uri _source;

        public IList<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

        public Uri Source
        {
            get { return _source; }
            set { _source = value; Xaml.Load(this, value); }
        }

        public object this[object key]
        {
            get
            {
                object value;
                return _items.TryGetValue(key, out value) ? value : MergedDictionaries.Select(d => d[key]).FirstOrDefault(v => v != null);
            }
            set { _items[key] = value; }
        }

        public void Add(object key, object value) { _items.Add(key, value); }
        public IEnumerator<KeyValuePair<object, object>> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public static Application Current { get; internal set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
            // The phone's own theme brushes (dark theme, blue accent), which an app may recolour.
            Resources.Add("PhoneAccentBrush", new SolidColorBrush(Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2)));
            Resources.Add("PhoneForegroundBrush", new SolidColorBrush(Colors.White));
            Resources.Add("PhoneBackgroundBrush", new SolidColorBrush(Colors.Black));
        }

        public static void LoadComponent(object component, Uri resourceLocator) { Xaml.Load(component, resourceLocator); }

        internal bool RaiseUnhandledException(Exception ex)
        {
            var e = new ApplicationUnhandledExceptionEventArgs(ex, false);
            UnhandledException?.Invoke(this, e);
            return e.Handled;
        }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // Unlike Silverlight's MessageBox, which waits for the user's choice, this prints the
            // box and returns OK at once, even for OKCancel.
            PhoneHost.Say("message box: " + caption + ": " + messageBoxText + " [OK]");
            return MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();
        internal static readonly Queue<Action> Queue = new Queue<Action>();

        /// <summary>
        /// BeginInvoke only queues the action in one static queue, which runs when the host calls
        /// Run, rather than on a UI thread. Unlike Silverlight, it returns no DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a) { Queue.Enqueue(a); }

        internal static void Run()
        {
            while (Queue.Count > 0)
                Queue.Dequeue()();
        }
    }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Ink
{
    // Keeps the namespace in being for the app's usings; nothing draws ink here.
    public class Stroke { }
}

namespace System.Windows.Interop
{
    // Keeps the namespace in being for the app's usings.
    public class Settings { }
}

namespace System.Windows.Navigation
{
    /// <summary>
    /// Silverlight also has Forward and Refresh modes; this enum has only New and Back.
    /// </summary>
    public enum NavigationMode { New, Back }

    /// <summary>
    /// Unlike Silverlight's, these arguments carry no Uri or Content, only the mode.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
        public NavigationMode NavigationMode { get; internal set; }
    }

    public class NavigatingCancelEventArgs : ComponentModel.CancelEventArgs { }

    public class NavigationFailedEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { _frame = frame; }
        public bool Navigate(Uri source) { return _frame.Navigate(source); }
        public void GoBack() { _frame.GoBack(); }
    }
}
