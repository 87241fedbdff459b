/*
 * Clips an attached FrameworkElement to its own bounds so that content drawn outside it is cut
 * off. It subscribes to SizeChanged when attached and unsubscribes when detached.
 */
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Media;

namespace PhotoBooth.Core
{
    public class AutoClipBehavior : Behavior<FrameworkElement>
    {
        protected override void OnAttached()
        {
            AssociatedObject.SizeChanged += AssociatedObject_SizeChanged;
            base.OnAttached();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.SizeChanged -= AssociatedObject_SizeChanged;
            base.OnDetaching();
        }

        private void AssociatedObject_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var element = AssociatedObject;
            if (element != null)
            {
                // The clip is rebuilt on each resize, so a 200x100 element clips to the rectangle
                // from (0,0) to (200,100).
                element.Clip = new RectangleGeometry() { Rect = new Rect(0, 0, element.ActualWidth, element.ActualHeight) };
            }
        }
    }
}
