/*
 * Runs the app end to end: xUnit builds a fresh JobTests, and with it a fresh Phone, for each test
 * and disposes it afterwards. Each test launches the host, sends it command lines through Phone.Do
 * and Phone.Edit, and checks the screen text, what the app said, element visibility and pixels of
 * the frames' bitmaps. The colour constants are opaque ARGB values whose channels the effect
 * checks reuse.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Marketplace;
using StbImageSharp;
using Xunit;

namespace PhotoBooth.Tests
{
    // One test a job, driven through the host as a user drives the app.
    public class JobTests : IDisposable
    {
        const int Red = unchecked((int)0xFFC86432), Blue = unchecked((int)0xFF143CDC), Green = unchecked((int)0xFF30A040);
        readonly Phone _phone = new Phone();

        public void Dispose() { _phone.Dispose(); }

        /// <summary>
        /// Writes a one-colour PNG of the default 373 by 480 size into the phone's pictures folder
        /// and returns its path, which is what the photo command takes.
        /// </summary>
        string Solid(string name, int argb) { return _phone.Photo(name, (x, y) => argb); }

        /// <summary>
        /// Fills all four 1x4 frames, confirming each edit with ok; with every frame filled the
        /// save button is enabled, which the save and new tests rely on.
        /// </summary>
        void FillAll()
        {
            var colours = new[] { Red, Blue, Green, Red };
            for (var i = 0; i < 4; i++)
                _phone.Edit(i, Solid(i + ".png", colours[i]), "button ok");
        }

        [Fact]
        public void LaunchShowsFourGreyFramesInOneByFourWithHelpOnlyTheFirstTime()
        {
            _phone.Host.Launch();

            // Screen starts with the type name of the page shown.
            Assert.StartsWith("PhotoBooth.MainPage", _phone.Screen);
            for (var i = 0; i < 4; i++)
                Assert.All(_phone.Shown("Frame1x4_" + i + "Image").Pixels, p => Assert.Equal(Phone.Grey, p));
            Assert.Equal(Visibility.Collapsed, _phone.Visibility("Preview2x2Grid"));
            Assert.Equal(Visibility.Visible, _phone.Visibility("Help"));
            // Save is disabled because no frame holds a photo yet.
            Assert.Contains("buttons: save (disabled), settings, help\nmenu: new, about, buy / unlock save", _phone.Screen);

            // The first back only hides the help overlay and the second leaves the app; on the
            // next launch help stays hidden, so its having been shown is kept across launches.
            _phone.Do("back", "back");
            Assert.False(_phone.Host.Running);
            _phone.Host.Launch();
            Assert.Equal(Visibility.Collapsed, _phone.Visibility("Help"));
        }

        [Fact]
        public void PhotosFromTheChooserFillTheFramesAndEnableSave()
        {
            _phone.Host.Launch();
            _phone.Edit(0, Solid("red.png", Red));
            Assert.StartsWith("PhotoBooth.EditPage", _phone.Screen);
            _phone.Do("button ok");
            // 186, 240 is the middle of the 373 by 480 photo (373 / 2 = 186).
            Assert.Equal(Red, _phone.Pixel("Frame1x4_0Image", 186, 240));
            // One filled frame of four still leaves save disabled; it becomes enabled only once
            // the other three are filled below.
            Assert.Contains("save (disabled)", _phone.Screen);

            for (var i = 1; i < 4; i++)
                _phone.Edit(i, Solid(i + ".png", Blue), "button ok");
            Assert.Equal(Blue, _phone.Pixel("Frame1x4_3Image", 186, 240));
            Assert.Contains("buttons: save, settings, help", _phone.Screen);
        }

        [Fact]
        public void CameraPhotoReachesTheEditorCancelIsSilentAndAFailureIsReported()
        {
            _phone.Host.Launch();
            // answer 0 picks the camera in the source question, where Phone.Edit answers 1 for the
            // chooser, and the photo line hands the camera's result in as a file path.
            _phone.Do("tap Frame1x4_1Image", "answer 0", "photo " + Solid("red.png", Red));
            Assert.StartsWith("PhotoBooth.EditPage", _phone.Screen);
            // Cancelling the camera returns without any Camera message box.
            _phone.Do("button cancel", "tap Frame1x4_1Image", "answer 0", "cancel");
            Assert.DoesNotContain("message box: Camera", _phone.Said);

            // A path to a file that does not exist makes the camera step fail; the app reports it
            // and stays on the main page.
            _phone.Do("tap Frame1x4_1Image", "answer 0", "photo " + Path.Combine(_phone.Pictures, "missing.png"));
            Assert.Contains("message box: Camera: Cannot access camera.", _phone.Said);
            Assert.StartsWith("PhotoBooth.MainPage", _phone.Screen);
        }

        [Fact]
        public void TheEditorCropsWhatIsDraggedAndPinchedWithinItsLimits()
        {
            // Red left of x = 100, blue right of it, at the frame's own size.
            var photo = _phone.Photo("split.png", (x, y) => x < 100 ? Red : Blue);
            _phone.Host.Launch();
            _phone.Edit(0, photo);
            Assert.Equal(Visibility.Visible, _phone.Visibility("Help"));
            _phone.Do("back");
            Assert.Equal(Visibility.Collapsed, _phone.Visibility("Help"));
            // Dragging 10 to the right moves the boundary from x = 100 to 110, so 105 is now red
            // and 115 blue.
            _phone.Do("drag Picture 10 0", "button ok");
            Assert.Equal(Red, _phone.Pixel("Frame1x4_0Image", 105, 240));
            Assert.Equal(Blue, _phone.Pixel("Frame1x4_0Image", 115, 240));

            // A 1.5 pinch zooms in and pushes the boundary left of 80, turning 80 blue; a 2.5
            // pinch is expected to leave 80 red, so it must not zoom the way 1.5 does.
            _phone.Edit(0, photo, "pinch Picture 1.5", "button ok");
            Assert.Equal(Blue, _phone.Pixel("Frame1x4_0Image", 80, 240));
            _phone.Edit(0, photo, "pinch Picture 2.5", "button ok");
            Assert.Equal(Red, _phone.Pixel("Frame1x4_0Image", 80, 240));
            // A double tap after the pinch undoes the zoom, so 80 is red again.
            _phone.Edit(0, photo, "pinch Picture 1.5", "doubletap Picture", "button ok");
            Assert.Equal(Red, _phone.Pixel("Frame1x4_0Image", 80, 240));

            // Cancel drops the 50 pixel drag, which would have moved the boundary right past 105;
            // the frame keeps its last crop, where 105 is blue.
            _phone.Edit(0, photo, "drag Picture 50 0", "button cancel");
            Assert.Equal(Blue, _phone.Pixel("Frame1x4_0Image", 105, 240));
        }

        [Fact]
        public void EffectsRecolourAFilledFrameAndAreDisabledOnAnEmptyOne()
        {
            _phone.Host.Launch();
            _phone.Edit(0, Solid("red.png", Red), "button ok");

            _phone.Do("hold Frame1x4_0Image grayscale");
            // Red's channels are 200, 100 and 50: 60 + 59 + 5.5 = 124.5, cut to 124 by the byte
            // cast, with alpha left at 0xFF.
            var grey = (byte)(0xC8 * 0.3f + 0x64 * 0.59f + 0x32 * 0.11f);
            Assert.Equal(unchecked((int)0xFF000000) | grey << 16 | grey << 8 | grey, _phone.Pixel("Frame1x4_0Image", 10, 10));
            _phone.Do("hold Frame1x4_0Image sepia");
            // Sepia is computed from the original red, not from the grey just shown: 200 * 0.393 +
            // 100 * 0.769 + 50 * 0.189 = 164.95 gives 0xA4, and green 146.8 and blue 114.35 give
            // 0x92 and 0x72.
            Assert.Equal(unchecked((int)0xFFA49272), _phone.Pixel("Frame1x4_0Image", 10, 10));
            _phone.Do("hold Frame1x4_0Image none");
            // none brings back the unaltered photo.
            Assert.Equal(Red, _phone.Pixel("Frame1x4_0Image", 10, 10));

            // On an empty frame the effect entries are disabled, and the frame stays grey.
            _phone.Do("hold Frame1x4_1Image sepia");
            Assert.Contains("sepia is disabled", _phone.Said);
            Assert.Equal(Phone.Grey, _phone.Pixel("Frame1x4_1Image", 10, 10));
        }

        [Fact]
        public void SaveIsRefusedInTrialAndWritesTheStripWhenBought()
        {
            _phone.Host.Launch();
            FillAll();
            _phone.Do("button save");
            Assert.Contains("Save is not available in trial version.", _phone.Said);
            // Answering 0 to the trial message opens the marketplace, and no strip file is
            // written.
            _phone.Do("answer 0");
            Assert.Contains("marketplace: Applications", _phone.Said);
            Assert.Empty(Directory.GetFiles(_phone.Pictures, "PhotoBooth-*"));

            // Trial is a static flag; Phone.Dispose sets it back to true so later tests start in
            // trial.
            LicenseInformation.Trial = false;
            _phone.Do("button save");
            Assert.Equal("Save successful", ((TextBlock)_phone.Host.Find("SaveTextBlock")).Text);
            var strip = ImageResult.FromMemory(File.ReadAllBytes(Directory.GetFiles(_phone.Pictures, "PhotoBooth-*.jpg").Single()), ColorComponents.RedGreenBlue);
            // The 1x4 strip is 385 wide and four 492-pixel cells tall.
            Assert.Equal(new[] { 385, 4 * 492 }, new[] { strip.Width, strip.Height });
            Func<int, int, int[]> rgb = (x, y) => strip.Data.Skip(3 * (y * strip.Width + x)).Take(3).Select(b => (int)b).ToArray();
            // Column 192 is the middle; row 492, where the second cell starts, is expected near
            // white, and row 738, half a cell lower, within 8 of Blue's channels, which leaves
            // room for JPEG loss.
            Assert.All(rgb(192, 492), c => Assert.InRange(c, 245, 255));
            Assert.All(rgb(192, 492 + 246).Zip(new[] { 0x14, 0x3C, 0xDC }, (c, e) => c - e), d => Assert.InRange(d, -8, 8));

            // Replacing the pictures folder by a file of the same name makes the next save fail;
            // Phone.Dispose then deletes that file.
            Directory.Delete(_phone.Pictures, true);
            File.WriteAllText(_phone.Pictures, "");
            _phone.Do("button save");
            Assert.Equal("Save failed", ((TextBlock)_phone.Host.Find("SaveTextBlock")).Text);
        }

        [Fact]
        public void SettingsAreKeptAcrossLaunchesAndShownOnTheMainPage()
        {
            _phone.Host.Launch();
            _phone.Do("button settings", "pick LayoutListPicker 2x2", "pick BorderListPicker black", "back");
            // Help shows on this fresh store's first launch, so of these two backs the first hides
            // it and the second leaves the app; the relaunch then reads the 2x2 layout and black
            // border back.
            _phone.Do("back", "back");
            _phone.Host.Launch();
            Assert.Equal(Visibility.Visible, _phone.Visibility("Preview2x2Grid"));
            Assert.Equal(Colors.Black, ((SolidColorBrush)((Grid)_phone.Host.Find("Preview2x2Grid")).Background).Color);

            _phone.Do("button settings", "pick BorderListPicker white", "back", "button settings", "pick BorderListPicker none", "back");
            // Border none leaves the preview grid with no background brush at all.
            Assert.Null(((Grid)_phone.Host.Find("Preview2x2Grid")).Background);
        }

        [Fact]
        public void AboutShowsTheVersionAndOpensTheWebsite()
        {
            _phone.Host.Launch();
            // Tapping the website opens the browser, which the host logs to Said.
            _phone.Do("menu about", "tap website");
            Assert.Contains("text: version 1.0\n", _phone.Screen);
            Assert.Contains("web browser: http://www.appmaker.example/", _phone.Said);
        }

        [Fact]
        public void NewEmptiesTheFramesAndTheCache()
        {
            _phone.Host.Launch();
            FillAll();
            _phone.Edit(1, Solid("green.png", Green));
            // Deactivating with the editor open writes .dat files to the isolated store,
            // activating brings the editor back, and cancel returns to the main page.
            _phone.Do("deactivate", "activate", "button cancel");
            Assert.NotEmpty(Phone.StoreFiles("*.dat"));

            // New must grey every frame, disable save and delete the .dat files, and save must
            // stay disabled after a settings round trip.
            _phone.Do("menu new");
            for (var i = 0; i < 4; i++)
                Assert.Equal(Phone.Grey, _phone.Pixel("Frame1x4_" + i + "Image", 10, 10));
            Assert.Contains("save (disabled)", _phone.Screen);
            Assert.Empty(Phone.StoreFiles("*.dat"));
            _phone.Do("button settings", "back");
            Assert.Contains("save (disabled)", _phone.Screen);
            _phone.Do("tap Frame1x4_2Image");
            // Tapping a frame after New still asks for the photo source.
            Assert.Contains("message box: Source", _phone.Screen);
        }

        [Fact]
        public void HelpOnTheMainPageTogglesAndHides()
        {
            _phone.Host.Launch();
            // Help is visible on this first launch; tapping the overlay hides it.
            _phone.Do("tap Help");
            Assert.Equal(Visibility.Collapsed, _phone.Visibility("Help"));
            _phone.Do("button help");
            Assert.Equal(Visibility.Visible, _phone.Visibility("Help"));
            _phone.Do("button help");
            Assert.Equal(Visibility.Collapsed, _phone.Visibility("Help"));
            // Back while help is shown hides it and keeps the app on the main page.
            _phone.Do("button help", "back");
            Assert.Equal(Visibility.Collapsed, _phone.Visibility("Help"));
            Assert.StartsWith("PhotoBooth.MainPage", _phone.Screen);
        }

        [Fact]
        public void ResumeBringsBackTheFramesTheirEffectsAndTheEditor()
        {
            _phone.Host.Launch();
            _phone.Edit(0, Solid("red.png", Red), "button ok");
            _phone.Edit(2, Solid("blue.png", Blue), "button ok");
            _phone.Do("hold Frame1x4_2Image sepia");
            var sepia = _phone.Pixel("Frame1x4_2Image", 10, 10);
            _phone.Edit(3, Solid("green.png", Green));
            // Deactivation stops the host with the editor for frame 3 still open.
            _phone.Do("deactivate");
            Assert.False(_phone.Host.Running);

            _phone.Do("activate");
            // Activation reopens the editor with the green photo in its Image, before ok applies
            // it.
            Assert.Equal(Green, _phone.Pixel("Image", 186, 240));
            _phone.Do("button ok");
            Assert.Equal(Red, _phone.Pixel("Frame1x4_0Image", 10, 10));
            Assert.Equal(Phone.Grey, _phone.Pixel("Frame1x4_1Image", 10, 10));
            // The sepia effect of frame 2 survives the restart pixel for pixel.
            Assert.Equal(sepia, _phone.Pixel("Frame1x4_2Image", 10, 10));
            Assert.Equal(Green, _phone.Pixel("Frame1x4_3Image", 10, 10));

            Assert.NotEmpty(Phone.StoreFiles("*.dat"));
            // Back from the main page ends the app and deletes the .dat files.
            _phone.Do("back");
            Assert.False(_phone.Host.Running);
            Assert.Empty(Phone.StoreFiles("*.dat"));
        }

        [Fact]
        public void AStartFromThePicturesHubEditsThePictureForTheFirstFrame()
        {
            Solid("hub.png", Blue);
            // Launching with a file name starts the app as the pictures hub does, opening the
            // editor on that picture for frame 0.
            _phone.Host.Launch("hub.png");
            Assert.Equal(Blue, _phone.Pixel("Image", 186, 240));
            _phone.Do("button ok");
            Assert.Equal(Blue, _phone.Pixel("Frame1x4_0Image", 10, 10));

            _phone.Do("back", "back");
            // A name with no file in the pictures folder ends in the app's unexpected-error
            // message and the host stopping.
            _phone.Host.Launch("unknown.png");
            Assert.Contains("message box: Photo Booth: An unexpected error occurred. Application will be closed.", _phone.Said);
            Assert.False(_phone.Host.Running);
        }

        [Fact]
        public void TheSaveBannerHasTheThemesAccentColour()
        {
            _phone.Host.Launch();
            // The banner is expected to use the host theme's accent brush.
            Assert.Equal("#FFE3A21A", ((SolidColorBrush)((Border)_phone.Host.Find("Save")).Background).Color.ToString());
        }
    }
}
