// Stand-in for Silverlight's System.Windows.Controls: the elements the app's XAML uses, each with
// the plain layout and drawing that WriteableBitmap(element, transform) renders.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using WindowsPhone;

namespace System.Windows.Controls
{
    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement _owner;
        internal UIElementCollection(FrameworkElement owner) { _owner = owner; }

        /// <summary>
        /// Any element gets this owner as its Parent with no check here. Silverlight throws when
        /// the element already has a parent. A UIElement that is not a FrameworkElement fails the
        /// cast.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            ((FrameworkElement)item).Parent = _owner;
            base.InsertItem(index, item);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; private set; }
        public Brush Background { get; set; }
        internal IEnumerable<FrameworkElement> Shown { get { return Children.Cast<FrameworkElement>().Where(c => c.Visibility == Visibility.Visible); } }
        internal override IEnumerable<FrameworkElement> LogicalChildren { get { return Children.Cast<FrameworkElement>(); } }

        internal override void Draw(Surface surface, double x, double y, Size size)
        {
            surface.Fill(Background, x, y, size);
            foreach (var child in Shown)
            {
                var at = Place(child);
                child.DrawAt(surface, x + at.Width, y + at.Height);
            }
        }

        // Where a child's margin box starts, from the panel's top left corner.
        internal virtual Size Place(FrameworkElement child) { return Size.Empty; }
    }

    public class RowDefinition { }
    public class ColumnDefinition { }

    public class Grid : Panel
    {
        static readonly DependencyProperty RowProperty = new DependencyProperty(0);
        static readonly DependencyProperty ColumnProperty = new DependencyProperty(0);
        public static void SetRow(UIElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetRow(UIElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetColumn(UIElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetColumn(UIElement element) { return (int)element.GetValue(ColumnProperty); }

        // Each row and column is as large as its largest child with its margin.
        double[] Tracks(Func<FrameworkElement, int> index, Func<Size, double> length)
        {
            // Every row and column here is sized by its children, as Auto would be, with as many
            // tracks as the largest index needs. Silverlight takes tracks and fixed or star sizes
            // from RowDefinitions and ColumnDefinitions instead. For example, children in rows 0
            // and 2 give three rows, the middle one 0 high.
            var tracks = new double[Shown.Select(c => index(c) + 1).DefaultIfEmpty(0).Max()];
            foreach (var child in Shown)
                tracks[index(child)] = Math.Max(tracks[index(child)], length(child.OuterSize()));
            return tracks;
        }

        double[] Rows { get { return Tracks(GetRow, s => s.Height); } }
        double[] Columns { get { return Tracks(GetColumn, s => s.Width); } }

        internal override Size ContentSize() { return new Size(Columns.Sum(), Rows.Sum()); }

        internal override Size Place(FrameworkElement child)
        {
            return new Size(Columns.Take(GetColumn(child)).Sum(), Rows.Take(GetRow(child)).Sum());
        }
    }

    public class StackPanel : Panel
    {
        internal override Size ContentSize()
        {
            return new Size(Shown.Select(c => c.OuterSize().Width).DefaultIfEmpty(0).Max(), Shown.Sum(c => c.OuterSize().Height));
        }

        internal override Size Place(FrameworkElement child)
        {
            return new Size(0, Shown.TakeWhile(c => c != child).Sum(c => c.OuterSize().Height));
        }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = new DependencyProperty(0d);
        public static readonly DependencyProperty TopProperty = new DependencyProperty(0d);
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }

        internal override Size Place(FrameworkElement child) { return new Size(GetLeft(child), GetTop(child)); }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        UIElement _child;
        public Brush Background { get; set; }

        public UIElement Child
        {
            get { return _child; }
            // Setting Child to null throws here, because Parent is then set on null; Silverlight
            // lets Child be cleared.
            set { _child = value; ((FrameworkElement)value).Parent = this; }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren { get { return _child == null ? base.LogicalChildren : new[] { (FrameworkElement)_child }; } }
        internal override Size ContentSize() { return _child == null ? Size.Empty : ((FrameworkElement)_child).OuterSize(); }

        internal override void Draw(Surface surface, double x, double y, Size size)
        {
            surface.Fill(Background, x, y, size);
            ((FrameworkElement)_child)?.DrawAt(surface, x, y);
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : FrameworkElement
    {
        object _content;

        public object Content
        {
            get { return _content; }
            set
            {
                _content = value;
                if (value is FrameworkElement)
                    ((FrameworkElement)value).Parent = this;
            }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren { get { return _content is FrameworkElement ? new[] { (FrameworkElement)_content } : base.LogicalChildren; } }
        internal override Size ContentSize() { return (_content as FrameworkElement)?.OuterSize() ?? Size.Empty; }
        internal override void Draw(Surface surface, double x, double y, Size size) { (_content as FrameworkElement)?.DrawAt(surface, x, y); }
    }

    public class UserControl : ContentControl { }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; } = new NavigationContext();
        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        /// <summary>
        /// OnNavigatingFrom gets fresh arguments whose Cancel is never read, so a page cannot stop
        /// the navigation here as it can in Silverlight.
        /// </summary>
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatingFrom(new NavigatingCancelEventArgs()); OnNavigatedFrom(e); }
    }

    public class HyperlinkButton : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;
        internal bool RaiseClick() { Click?.Invoke(this, new RoutedEventArgs { OriginalSource = this }); return Click != null; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }

        internal override Size ContentSize()
        {
            var bitmap = Source as BitmapSource;
            return bitmap == null ? Size.Empty : new Size(bitmap.PixelWidth, bitmap.PixelHeight);
        }

        internal override void Draw(Surface surface, double x, double y, Size size)
        {
            var bitmap = Source as BitmapSource;
            if (bitmap != null)
                surface.DrawBitmap(bitmap, x, y, RenderTransform as CompositeTransform ?? new CompositeTransform());
        }
    }

    [ContentProperty("Items")]
    public class ItemsControl : FrameworkElement
    {
        public IList<object> Items { get; } = new List<object>();
    }
}
