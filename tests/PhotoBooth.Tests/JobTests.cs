using System;
using System.Linq;
using Xunit;

namespace PhotoBooth.Tests
{
    public class JobTests : IDisposable
    {
        readonly Phone _phone = new Phone();

        public void Dispose() { _phone.Dispose(); }

        [Fact]
        public void LaunchShowsFourGreyFramesInOneByFourWithSaveDisabled()
        {
            _phone.Host.Launch();

            var screen = _phone.Host.Show();
            Assert.StartsWith("PhotoBooth.MainPage", screen);
            for (var i = 0; i < 4; i++)
                Assert.All(_phone.Shown("Frame1x4_" + i + "Image").Pixels, p => Assert.Equal(Phone.Grey, p));
            Assert.Contains("buttons: save (disabled), settings, help", screen);
        }
    }
}
