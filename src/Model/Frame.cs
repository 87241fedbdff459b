/*
 * Holds one photo slot: the effect name and its source, cropped and preview bitmaps.
 */
using System.Windows.Media.Imaging;

namespace PhotoBooth.Model
{
    public class Frame
    {
        public string Effect { get; set; }
        public WriteableBitmap SourceBitmap { get; set; }
        public WriteableBitmap CroppedBitmap { get; set; }
        public WriteableBitmap PreviewBitmap { get; set; }

        public Frame()
        {
            Effect = "none";
            SourceBitmap = null;
            CroppedBitmap = null;
            // The preview has App.FrameSize and one fixed pixel value everywhere, so an empty slot
            // still shows a fill. MainPage treats the null SourceBitmap as the sign of an empty
            // slot.
            PreviewBitmap = new WriteableBitmap((int)App.FrameSize.Width, (int)App.FrameSize.Height);
            for (int i = 0; i < PreviewBitmap.Pixels.Length; i++)
            {
                PreviewBitmap.Pixels[i] = unchecked((int)0xFF333333);
            }
        }
    }
}
