/*
 * Lets the user position the bitmap held in App.EditorBitmap inside a Picture control, then saves
 * what is visible into the current Frame slot. The help overlay is shown automatically on the
 * first visit only, tracked through SettingsHelper.EditHelp. While help is open, the Back key
 * closes it instead of leaving the page. OK and Cancel both go back, and going back clears the
 * shared editor bitmap.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhotoBooth.Utilities;

namespace PhotoBooth
{
    public partial class EditPage
    {
        /// <summary>
        /// Tracks whether the help overlay is shown; the Show and Hide methods check it so a
        /// storyboard is never restarted for a state that is already in place.
        /// </summary>
        bool _helpVisible;

        public EditPage()
        {
            InitializeComponent();
        }

        void EditPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Set on Loaded rather than in the constructor, because Picture computes its fit scale
            // from its own ActualWidth and ActualHeight, which are only known after layout.
            Picture.Source = App.EditorBitmap;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (!SettingsHelper.EditHelp)
            {
                ShowHelp();
                SettingsHelper.EditHelp = true;
            }

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // The editor bitmap is dropped only when the page is gone back from (OK, Cancel or
            // Back); leaving the app keeps it for the return.
            if (e.NavigationMode == NavigationMode.Back)
                App.EditorBitmap = null;

            base.OnNavigatedFrom(e);
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            if (_helpVisible)
            {
                HideHelp();
                e.Cancel = true;
                return;
            }

            base.OnBackKeyPress(e);
        }

        void OkButton_Click(object sender, EventArgs e)
        {
            // Renders the Picture control as it appears, including pan and zoom, at the control's
            // size. This is how the crop is produced.
            var m = new WriteableBitmap(Picture, null);

            // Choosing a new image resets the effect, and the cropped and preview bitmaps get
            // separate clones so that changing one does not touch the other.
            App.Frames[CacheHelper.CurrentFrame].Effect = "none";
            App.Frames[CacheHelper.CurrentFrame].SourceBitmap = App.EditorBitmap;
            App.Frames[CacheHelper.CurrentFrame].CroppedBitmap = m.Clone();
            App.Frames[CacheHelper.CurrentFrame].PreviewBitmap = m.Clone();
            // Leaving by GoBack runs OnNavigatedFrom, which nulls EditorBitmap; the frame keeps
            // its own reference in SourceBitmap.
            NavigationService.GoBack();
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            NavigationService.GoBack();
        }

        void HelpButton_Click(object sender, EventArgs e)
        {
            ToggleHelp();
        }

        void Help_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HideHelp();
        }

        void ToggleHelp()
        {
            if (_helpVisible)
                HideHelp();
            else
                ShowHelp();
        }

        void ShowHelp()
        {
            if (_helpVisible) return;

            _helpVisible = true;
            HelpInStoryboard.Begin();
        }

        void HideHelp()
        {
            if (!_helpVisible) return;

            _helpVisible = false;
            HelpOutStoryboard.Begin();
        }
    }
}
