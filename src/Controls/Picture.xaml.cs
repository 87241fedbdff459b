/*
 * Pan, zoom and flick viewer for a single WriteableBitmap, driven by a toolkit gesture listener.
 * Setting Source centres the image on the canvas at its native pixel size and works out the scale
 * that fits the whole image in the control. Each gesture handler first returns if there is no
 * image, then pauses any running flick animation so the gesture takes over. Drag moves the image,
 * pinch scales it between the fit scale and 2, double tap toggles between fit and native size, and
 * flick animates the translation using the release velocity.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using PhotoBooth.Utilities;

namespace PhotoBooth.Controls
{
    public partial class Picture
    {
        /// <summary>
        /// ScaleX when the pinch began; every pinch delta multiplies this value rather than the
        /// current scale, so the ratios do not compound.
        /// </summary>
        double _pinchStartScale;
        /// <summary>
        /// Smallest allowed zoom: the scale at which the whole image fits inside the control.
        /// </summary>
        double _initialScale;

        public ImageSource Source
        {
            get { return Image.Source; }
            set
            {
                Image.Source = value;

                if (Image.Source != null)
                {
                    // The larger of the width and height ratios decides the fit. Example: a
                    // 746x960 image in a 373x480 control gives ratios 2 and 2, so the fit scale is
                    // 0.5. For 1000x480, the ratios are about 2.68 and 1, giving about 0.373.
                    _initialScale = 1d/Math.Max(((WriteableBitmap) Image.Source).PixelWidth/ActualWidth,
                                                ((WriteableBitmap) Image.Source).PixelHeight/ActualHeight);
                    ((CompositeTransform) Image.RenderTransform).ScaleX =
                        ((CompositeTransform) Image.RenderTransform).ScaleY = 1d;
                    ((CompositeTransform) Image.RenderTransform).CenterX =((WriteableBitmap) Image.Source).PixelWidth/2;
                    ((CompositeTransform) Image.RenderTransform).CenterY =((WriteableBitmap) Image.Source).PixelHeight/2;
                    ((CompositeTransform) Image.RenderTransform).TranslateX = 0;
                    ((CompositeTransform) Image.RenderTransform).TranslateY = 0;
                    // The image starts at scale 1 (native pixels), with the transform centre at
                    // the image centre, so later scaling happens around the middle of the image.
                    RecalculateImagePosition();
                    Image.Visibility = Visibility.Visible;
                }
                else
                    Image.Visibility = Visibility.Collapsed;
            }
        }

        public Picture()
        {
            InitializeComponent();
        }

        void Picture_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            RecalculateImagePosition();
        }

        /// <summary>
        /// Sets the unscaled image's top-left so its centre sits on the control's centre. Example:
        /// width 373 and image width 746 give left 186.5 minus 373, which is -186.5. Runs again on
        /// every size change.
        /// </summary>
        void RecalculateImagePosition()
        {
            if (Image.Source == null)
                return;

            Image.SetValue(Canvas.LeftProperty, ActualWidth/2 - ((WriteableBitmap) Image.Source).PixelWidth/2);
            Image.SetValue(Canvas.TopProperty, ActualHeight/2 - ((WriteableBitmap) Image.Source).PixelHeight/2);
        }

        void GestureListener_Tap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            if (Image.Source == null)
                return;

            FlickStoryboard.Pause();
        }

        void GestureListener_DoubleTap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            if (Image.Source == null)
                return;

            FlickStoryboard.Pause();

            // Compared as floats so that a scale just above the fit value, from rounding, still
            // counts as fitted.
            if ((float) ((CompositeTransform) Image.RenderTransform).ScaleX > (float) _initialScale)
            {
                ((CompositeTransform) Image.RenderTransform).ScaleX =
                    ((CompositeTransform) Image.RenderTransform).ScaleY = _initialScale;
                ((CompositeTransform) Image.RenderTransform).TranslateX = 0d;
                ((CompositeTransform) Image.RenderTransform).TranslateY = 0d;
            }
            else
            {
                ((CompositeTransform) Image.RenderTransform).ScaleX =
                    ((CompositeTransform) Image.RenderTransform).ScaleY = 1d;
                ((CompositeTransform) Image.RenderTransform).TranslateX = 0d;
                ((CompositeTransform) Image.RenderTransform).TranslateY = 0d;
            }
        }

        void GestureListener_DragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            if (Image.Source == null)
                return;

            // DragDelta offsets are added to the translation with no bounds, so the image can be
            // dragged out of view.
            FlickStoryboard.Pause();

            ((CompositeTransform) Image.RenderTransform).TranslateX += e.HorizontalChange;
            ((CompositeTransform) Image.RenderTransform).TranslateY += e.VerticalChange;
        }

        void GestureListener_PinchStarted(object s, PinchStartedGestureEventArgs e)
        {
            if (Image.Source == null)
                return;

            FlickStoryboard.Pause();

            _pinchStartScale = ((CompositeTransform) Image.RenderTransform).ScaleX;
        }

        void GestureListener_PinchDelta(object s, PinchGestureEventArgs e)
        {
            if (Image.Source == null)
                return;

            FlickStoryboard.Pause();

            // Out-of-range values are ignored, not clamped, so the scale stays at its last valid
            // value. Example: a start of 0.5 with ratio 3 gives 1.5, which is applied; ratio 5
            // gives 2.5, which is skipped.
            if (_pinchStartScale*e.DistanceRatio >= _initialScale && _pinchStartScale*e.DistanceRatio <= 2)
            {
                ((CompositeTransform) Image.RenderTransform).ScaleX =
                    ((CompositeTransform) Image.RenderTransform).ScaleY = _pinchStartScale*e.DistanceRatio;
            }
        }

        void GestureListener_Flick(object sender, FlickGestureEventArgs e)
        {
            if (Image.Source == null)
                return;

            FlickStoryboard.Pause();

            ((DoubleKeyFrame) ((DoubleAnimationUsingKeyFrames) FlickStoryboard.Children[0]).KeyFrames[0]).Value =
                ((CompositeTransform) Image.RenderTransform).TranslateX;
            ((DoubleKeyFrame) ((DoubleAnimationUsingKeyFrames) FlickStoryboard.Children[0]).KeyFrames[1]).Value =
                ((CompositeTransform) Image.RenderTransform).TranslateX + e.HorizontalVelocity/10d;
            ((DoubleKeyFrame) ((DoubleAnimationUsingKeyFrames) FlickStoryboard.Children[1]).KeyFrames[0]).Value =
                ((CompositeTransform) Image.RenderTransform).TranslateY;
            ((DoubleKeyFrame) ((DoubleAnimationUsingKeyFrames) FlickStoryboard.Children[1]).KeyFrames[1]).Value =
                ((CompositeTransform) Image.RenderTransform).TranslateY + e.VerticalVelocity/10d;

            FlickStoryboard.Begin();
        }

    }
}
