/*
 * Extension helpers for pixel effects and navigation. Grayscale and Sepia read each ARGB pixel of
 * a WriteableBitmap and write to a new bitmap of the same size, leaving the source unchanged and
 * keeping each pixel's alpha. FromInt32Array copies raw pixels into an existing bitmap, and
 * Navigate<T> opens a page by its type name.
 */
using System;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace PhotoBooth
{
    public static class Extensions
    {
        /// <summary>
        /// These weights sum to 1.0, so a weighted value never goes above 255 and needs no
        /// clamping.
        /// </summary>
        const float GrayscaleRedPercentage = 0.3f;
        const float GrayscaleGreenPercentage = 0.59f;
        const float GrayscaleBluePercentage = 0.11f;

        /// <summary>
        /// Each output channel's weights sum to more than 1 for red and green, so Sepia clamps its
        /// results before the byte cast.
        /// </summary>
        const float SepiaRedRedPercentage = 0.393f;
        const float SepiaRedGreenPercentage = 0.769f;
        const float SepiaRedBluePercentage = 0.189f;
        const float SepiaGreenRedPercentage = 0.349f;
        const float SepiaGreenGreenPercentage = 0.686f;
        const float SepiaGreenBluePercentage = 0.168f;
        const float SepiaBlueRedPercentage = 0.272f;
        const float SepiaBlueGreenPercentage = 0.534f;
        const float SepiaBlueBluePercentage = 0.131f;

        public static WriteableBitmap Grayscale(this WriteableBitmap bmp)
        {
            WriteableBitmap result = new WriteableBitmap(bmp.PixelWidth, bmp.PixelHeight);

            int w = bmp.PixelWidth;
            int h = bmp.PixelHeight;

            for (int x = 0; x < w; x++)
            {
                // Walks the image column by column: p starts at column x and steps by the width,
                // so it equals y*w+x in the row-major Pixels array. Example: with w=4, the pixel
                // at x=1, y=2 is reached at p=1+4+4=9.
                int p = x;

                for (int y = 0; y < h; y++)
                {
                    int rgb = bmp.Pixels[p];

                    byte a = (byte)(rgb >> 24);
                    byte r = (byte)(rgb >> 16);
                    byte g = (byte)(rgb >> 8);
                    byte b = (byte)(rgb);

                    byte val = (byte)(r * GrayscaleRedPercentage + g * GrayscaleGreenPercentage + b * GrayscaleBluePercentage);

                    result.Pixels[p] = (a << 24) | (val << 16) | (val << 8) | val;

                    p += w;
                }
            }

            return result;
        }

        public static WriteableBitmap Sepia(this WriteableBitmap bmp)
        {
            WriteableBitmap result = new WriteableBitmap(bmp.PixelWidth, bmp.PixelHeight);

            int w = bmp.PixelWidth;
            int h = bmp.PixelHeight;

            for (int x = 0; x < w; x++)
            {
                int p = x;

                for (int y = 0; y < h; y++)
                {
                    int rgb = bmp.Pixels[p];

                    byte a = (byte)(rgb >> 24);
                    byte r = (byte)(rgb >> 16);
                    byte g = (byte)(rgb >> 8);
                    byte b = (byte)(rgb);

                    var resultRed = r * SepiaRedRedPercentage + g * SepiaRedGreenPercentage + b * SepiaRedBluePercentage;
                    var resultGreen = r * SepiaGreenRedPercentage + g * SepiaGreenGreenPercentage + b * SepiaGreenBluePercentage;
                    var resultBlue = r * SepiaBlueRedPercentage + g * SepiaBlueGreenPercentage + b * SepiaBlueBluePercentage;

                    // Clamping keeps bright colours from wrapping around in the byte cast.
                    // Example: white (255,255,255) gives red 344.5 and green 306.8, both of which
                    // become 255, and blue 238.9, which becomes 238.
                    result.Pixels[p] = (a << 24) | ((byte) Math.Min(resultRed, 255) << 16) | ((byte) Math.Min(resultGreen, 255) << 8) | (byte) Math.Min(resultBlue, 255);

                    p += w;
                }
            }

            return result;
        }

        public static WriteableBitmap FromInt32Array(this WriteableBitmap bmp, int[] buffer)
        {
            // The count is in bytes, four per int. The buffer must not be longer than the bitmap's
            // Pixels array, and the same bitmap is returned so calls can be chained.
            System.Buffer.BlockCopy(buffer, 0, bmp.Pixels, 0, buffer.Length * 4);

            return bmp;
        }

        public static bool Navigate<T>(this NavigationService navigationService) where T : PhoneApplicationPage
        {
            // Builds the URI from the class name, so the page's XAML must sit at the application
            // root under the same name. Example: Navigate<EditPage>() opens "/EditPage.xaml".
            return navigationService.Navigate(new Uri(string.Format("/{0}.xaml", typeof (T).Name), UriKind.Relative));
        }
    }
}
