// Stand-in for Silverlight's System.Windows.Media, its Animation and Imaging namespaces and
// WriteableBitmapEx: colours, brushes, transforms, storyboards that run by touches, bitmaps of
// ARGB ints decoded with StbImageSharp and encoded with StbImageWriteSharp.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Markup;
using StbImageSharp;
using StbImageWriteSharp;
using WindowsPhone;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        internal int Argb { get { return A << 24 | R << 16 | G << 8 | B; } }
        public override string ToString() { return "#" + ((uint)Argb).ToString("X8"); }
    }

    public static class Colors
    {
        public static Color Transparent { get { return Color.FromArgb(0, 0xFF, 0xFF, 0xFF); } }
        public static Color White { get { return Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF); } }
        public static Color Black { get { return Color.FromArgb(0xFF, 0, 0, 0); } }
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class Transform : DependencyObject { }

    public class CompositeTransform : Transform
    {
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double TranslateX { get; set; }
        public double TranslateY { get; set; }
    }

    public class Geometry : DependencyObject { }

    public class RectangleGeometry : Geometry
    {
        public Rect Rect { get; set; }
    }

    public class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        internal abstract object First { get; }
        internal abstract object Last { get; }
    }

    [ContentProperty("Children")]
    public sealed class Storyboard : Timeline
    {
        static readonly DependencyProperty TargetNameProperty = new DependencyProperty(null);
        static readonly DependencyProperty TargetPropertyProperty = new DependencyProperty(null);
        // Storyboards begun since the last touch: they reach their last values at the next one.
        internal static readonly List<Storyboard> Running = new List<Storyboard>();

        public List<Timeline> Children { get; } = new List<Timeline>();
        internal override object First { get { return null; } }
        internal override object Last { get { return null; } }

        public static void SetTargetName(Timeline element, string name) { element.SetValue(TargetNameProperty, name); }
        public static string GetTargetName(Timeline element) { return (string)element.GetValue(TargetNameProperty); }
        public static void SetTargetProperty(Timeline element, string path) { element.SetValue(TargetPropertyProperty, path); }
        public static string GetTargetProperty(Timeline element) { return (string)element.GetValue(TargetPropertyProperty); }

        /// <summary>
        /// Begin sets each animation's From or first key frame at once, and the next Tick jumps to
        /// its To or last key frame; Silverlight animates over the Duration instead. An animation
        /// with no From leaves the property as it is until that Tick.
        /// </summary>
        public void Begin()
        {
            Apply(c => c.First);
            Running.Remove(this);
            Running.Add(this);
        }

        /// <summary>
        /// Pause drops the storyboard from Running, so its last values are never applied and
        /// nothing resumes it; Silverlight holds the current values and can resume.
        /// </summary>
        public void Pause() { Running.Remove(this); }

        internal static void Tick()
        {
            var running = Running.ToList();
            Running.Clear();
            running.ForEach(s => s.Apply(c => c.Last));
        }

        void Apply(Func<Timeline, object> value)
        {
            foreach (var child in Children.Where(c => value(c) != null))
            {
                object target = null;
                Scope?.TryGetValue(GetTargetName(child), out target);
                var property = target?.GetType().GetProperty(GetTargetProperty(child));
                if (property == null)
                    throw new InvalidOperationException("Cannot resolve TargetName " + GetTargetName(child));
                property.SetValue(target, Xaml.Convert(value(child), property.PropertyType));
            }
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
        internal override object First { get { return From; } }
        internal override object Last { get { return To; } }
    }

    public abstract class DoubleKeyFrame : DependencyObject
    {
        public double Value { get; set; }
    }

    public class LinearDoubleKeyFrame : DoubleKeyFrame { }
    public class EasingDoubleKeyFrame : DoubleKeyFrame { }

    [ContentProperty("KeyFrames")]
    public class DoubleAnimationUsingKeyFrames : Timeline
    {
        public List<DoubleKeyFrame> KeyFrames { get; } = new List<DoubleKeyFrame>();
        internal override object First { get { return KeyFrames.FirstOrDefault()?.Value; } }
        internal override object Last { get { return KeyFrames.LastOrDefault()?.Value; } }
    }

    public abstract class ObjectKeyFrame : DependencyObject
    {
        public object Value { get; set; }
    }

    public class DiscreteObjectKeyFrame : ObjectKeyFrame { }

    [ContentProperty("KeyFrames")]
    public class ObjectAnimationUsingKeyFrames : Timeline
    {
        public List<ObjectKeyFrame> KeyFrames { get; } = new List<ObjectKeyFrame>();
        internal override object First { get { return KeyFrames.FirstOrDefault()?.Value; } }
        internal override object Last { get { return KeyFrames.LastOrDefault()?.Value; } }
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        // ARGB values, 0xAARRGGBB, row by row.
        internal int[] Data = new int[0];
        public int PixelWidth { get; internal set; }
        public int PixelHeight { get; internal set; }

        public void SetSource(Stream streamSource)
        {
            var image = ImageResult.FromStream(streamSource, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            PixelWidth = image.Width;
            PixelHeight = image.Height;
            Data = new int[image.Width * image.Height];
            for (var i = 0; i < Data.Length; i++)
                Data[i] = image.Data[4 * i + 3] << 24 | image.Data[4 * i] << 16 | image.Data[4 * i + 1] << 8 | image.Data[4 * i + 2];
        }

        internal byte[] Rgba()
        {
            return Data.SelectMany(p => new[] { (byte)(p >> 16), (byte)(p >> 8), (byte)p, (byte)(p >> 24) }).ToArray();
        }

        internal void WriteJpeg(Stream stream)
        {
            new ImageWriter().WriteJpg(Rgba(), PixelWidth, PixelHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, 90);
        }

        internal void WritePng(Stream stream)
        {
            new ImageWriter().WritePng(Rgba(), PixelWidth, PixelHeight, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
        }
    }

    public sealed class BitmapImage : BitmapSource { }

    public sealed class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Data = new int[pixelWidth * pixelHeight];
        }

        public WriteableBitmap(BitmapSource source) : this(source.PixelWidth, source.PixelHeight)
        {
            Array.Copy(source.Data, Data, Data.Length);
        }

        // Renders the element at its Width and Height, or at its content's size.
        public WriteableBitmap(UIElement element, Transform transform)
        {
            // The transform argument is ignored here; Silverlight renders the element through it.
            var root = (FrameworkElement)element;
            var size = root.Measure();
            var surface = new Surface((int)size.Width, (int)size.Height);
            root.Draw(surface, 0, 0, size);
            PixelWidth = surface.Width;
            PixelHeight = surface.Height;
            Data = surface.Pixels;
        }

        /// <summary>
        /// Pixels are straight ARGB here, not premultiplied, as SetSource fills them and
        /// Surface.Blend mixes them; Silverlight's WriteableBitmap.Pixels holds premultiplied ARGB.
        /// </summary>
        public int[] Pixels { get { return Data; } }
    }

    public static class WriteableBitmapExtensions
    {
        public static WriteableBitmap Clone(this WriteableBitmap bmp) { return new WriteableBitmap(bmp); }

        public static void SaveToMediaLibrary(this WriteableBitmap bitmap, string name, bool saveToCameraRoll)
        {
            var jpeg = new MemoryStream();
            bitmap.WriteJpeg(jpeg);
            new Microsoft.Xna.Framework.Media.MediaLibrary().SavePicture(name, jpeg.ToArray());
        }
    }
}

namespace WindowsPhone
{
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    // The pixels an element is drawn into.
    sealed class Surface
    {
        internal readonly int Width, Height;
        internal readonly int[] Pixels;

        internal Surface(int width, int height)
        {
            Width = width;
            Height = height;
            Pixels = new int[width * height];
        }

        internal void Fill(Brush brush, double x, double y, Size size)
        {
            var solid = brush as SolidColorBrush;
            if (solid == null || solid.Color.A == 0)
                return;
            for (var py = Math.Max(0, (int)y); py < Math.Min(Height, (int)(y + size.Height)); py++)
                for (var px = Math.Max(0, (int)x); px < Math.Min(Width, (int)(x + size.Width)); px++)
                    Pixels[py * Width + px] = Blend(Pixels[py * Width + px], solid.Color.Argb);
        }

        // The bitmap at (x, y), scaled about the transform's centre, then translated.
        internal void DrawBitmap(BitmapSource bitmap, double x, double y, CompositeTransform t)
        {
            double left = x + t.TranslateX + t.CenterX - t.CenterX * t.ScaleX, top = y + t.TranslateY + t.CenterY - t.CenterY * t.ScaleY;
            for (var py = Math.Max(0, (int)Math.Floor(top)); py < Math.Min(Height, Math.Ceiling(top + bitmap.PixelHeight * t.ScaleY)); py++)
                for (var px = Math.Max(0, (int)Math.Floor(left)); px < Math.Min(Width, Math.Ceiling(left + bitmap.PixelWidth * t.ScaleX)); px++)
                {
                    var sx = (int)Math.Floor((px + 0.5 - left) / t.ScaleX);
                    var sy = (int)Math.Floor((py + 0.5 - top) / t.ScaleY);
                    if (sx >= 0 && sy >= 0 && sx < bitmap.PixelWidth && sy < bitmap.PixelHeight)
                        Pixels[py * Width + px] = Blend(Pixels[py * Width + px], bitmap.Data[sy * bitmap.PixelWidth + sx]);
                }
        }

        static int Blend(int under, int over)
        {
            var a = (over >> 24) & 0xFF;
            if (a == 0xFF || under == 0)
                return over;
            Func<int, int> channel = s => (((over >> s) & 0xFF) * a + ((under >> s) & 0xFF) * (255 - a)) / 255 << s;
            return Math.Max(a, (under >> 24) & 0xFF) << 24 | channel(16) | channel(8) | channel(0);
        }
    }
}
