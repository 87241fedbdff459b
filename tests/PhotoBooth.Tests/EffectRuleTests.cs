/*
 * Checks the Grayscale and Sepia bitmap extensions on a 2 by 3 bitmap: alpha passes through, each
 * channel is the weighted sum the assertions spell out, a sepia sum above 255 is capped, and an
 * untouched pixel stays 0.
 */
using System.Windows.Media.Imaging;
using Xunit;

namespace PhotoBooth.Tests
{
    public class EffectRuleTests
    {
        [Fact]
        public void GrayscaleAndSepiaKeepAlphaUseTheirWeightsAndCapSepia()
        {
            // Two columns, three rows, so a walk that mixes up rows and columns shows.
            var bitmap = new WriteableBitmap(2, 3);
            bitmap.Pixels[0] = unchecked((int)0x80FFFFFF);
            bitmap.Pixels[5] = 0x7F0A141E;

            var grey = bitmap.Grayscale();
            var sepia = bitmap.Sepia();

            Assert.Equal(unchecked((int)0x80FFFFFF), grey.Pixels[0]);
            var g = (byte)(10 * 0.3f + 20 * 0.59f + 30 * 0.11f);
            Assert.Equal(0x7F << 24 | g << 16 | g << 8 | g, grey.Pixels[5]);
            // White under sepia: red 255 * 1.351 and green 255 * 1.203 are capped at 0xFF, blue
            // 255 * 0.937 = 238.9 is cut to 238, 0xEE.
            Assert.Equal(unchecked((int)0x80FFFFEE), sepia.Pixels[0]);
            Assert.Equal(0x7F000000 | (byte)(10 * 0.393f + 20 * 0.769f + 30 * 0.189f) << 16 | (byte)(10 * 0.349f + 20 * 0.686f + 30 * 0.168f) << 8 | (byte)(10 * 0.272f + 20 * 0.534f + 30 * 0.131f), sepia.Pixels[5]);
            Assert.Equal(0, sepia.Pixels[3]);
        }
    }
}
