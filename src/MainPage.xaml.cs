/*
 * Runs the main preview of the photo strip. Each slot of App.Frames is shown in a 1x4 or 2x2 grid.
 * Tapping a slot lets the user take or pick a photo, a context menu applies an effect, and Save
 * renders the visible grid into the media library. A picked photo or a "token" query argument is
 * put into App.EditorBitmap, with the slot index in CacheHelper.CurrentFrame, before the app goes
 * to EditPage. OnNavigatedTo rebuilds the layout, images, border and Save state each time the page
 * appears. _helpVisible is the shared flag that the help button, a tap on the overlay and the back
 * key all consult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using PhotoBooth.Model;
using PhotoBooth.Utilities;
using Telerik.Windows.Controls;

namespace PhotoBooth
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Positions in ApplicationBar.Buttons. GetApplicationBarIconButton casts these to plain
        /// indexes, so they must follow the order of the buttons in the bar.
        /// </summary>
        private enum ApplicationBarIconButtonIndex
        {
            Save = 0,
            Settings = 1,
            Help = 2
        }

        /// <summary>
        /// Positions in ApplicationBar.MenuItems. The third item exists only while the trial "buy"
        /// item has been added, which is why GetApplicationBarMenuItem returns null for an index
        /// past the current count.
        /// </summary>
        private enum ApplicationBarMenuItemIndex
        {
            First = 0,
            Second = 1,
            Third = 2
        }

        /// <summary>
        /// Set before the in or out storyboard starts. ShowHelp and HideHelp check it first, so
        /// repeated calls do not restart an animation.
        /// </summary>
        private Boolean _helpVisible;

        public MainPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            #region Sprawdzenie argumentu, nadanie odpowiednich wartosci

            // czy przekazano token obrazu?
            if (NavigationContext.QueryString.ContainsKey("token"))
            {
                // pobranie z biblioteki obrazu
                Picture picture = new MediaLibrary().GetPictureFromToken(NavigationContext.QueryString["token"]);
                // The token is removed so that a later OnNavigatedTo on this page, such as one on
                // the way back, does not import the same picture again.
                NavigationContext.QueryString.Remove("token");

                // zapisanie w target jako pierwsza klatka
                BitmapImage b = new BitmapImage();
                b.SetSource(picture.GetImage());

                // An imported picture always goes into slot 0, and that slot's effect is reset to
                // "none" before the image is placed in App.EditorBitmap.
                CacheHelper.CurrentFrame = 0;
                App.Frames[CacheHelper.CurrentFrame].Effect = "none";
                App.EditorBitmap = new WriteableBitmap(b);
                // No return follows this call, so the rest of this method still runs.
                NavigationService.Navigate<EditPage>();
            } 

            #endregion

            #region Pomoc + view zleznie od wybranego layoutu

            // czy uzytkownik widzial pomoc dla glownej strony? 
            if (!SettingsHelper.MainHelp) 
            {
                // pokaz, przerwij
                ShowHelp();
                // The flag is stored right away, so the help opens by itself only on the first
                // visit.
                SettingsHelper.MainHelp = true;
            }

            // czy pokazac buy to unlock?
            Boolean trial = new Microsoft.Phone.Marketplace.LicenseInformation().IsTrial();
            // The menu count shows whether the buy item is present. With two items in trial mode
            // it is added; with three items and a full license it is removed. Repeated visits
            // therefore add it only once.
            if (trial && ApplicationBar.MenuItems.Count == 2)
            {
                var buy = new ApplicationBarMenuItem("buy / unlock save");
                buy.Click += new EventHandler(BuyMenu_Click);
                ApplicationBar.MenuItems.Add(buy);
            } 
            else if(!trial && ApplicationBar.MenuItems.Count == 3)
            {
                ApplicationBar.MenuItems.RemoveAt(2);
            }

            // Any layout value other than "1x4" shows the 2x2 grid.
            if(SettingsHelper.Layout == "1x4")
            {
                Preview1x4Grid.Visibility = Visibility.Visible;
                Preview2x2Grid.Visibility = Visibility.Collapsed;
            }
            else
            {
                Preview1x4Grid.Visibility = Visibility.Collapsed;
                Preview2x2Grid.Visibility = Visibility.Visible;
            }

            // Both grids get every slot's preview, so changing layout needs no rebinding. The
            // image names are built from the index: with four frames, i = 3 gives
            // "Frame1x4_3Image" and "Frame2x2_3Image". App.Frames therefore cannot be longer than
            // the images the page declares.
            for (int i = 0; i < App.Frames.Length; i++)
            {
                ((Image)(this.FindName("Frame1x4_" + i + "Image"))).Source = App.Frames[i].PreviewBitmap;
                ((Image)(this.FindName("Frame2x2_" + i + "Image"))).Source = App.Frames[i].PreviewBitmap;
            }

            // Any border value other than white or black clears the preview background.
            if (SettingsHelper.Border == "white")
            {
                Preview1x4Grid.Background = new SolidColorBrush(Colors.White);
                Preview2x2Grid.Background = new SolidColorBrush(Colors.White);
            }
            else if (SettingsHelper.Border == "black")
            {
                Preview1x4Grid.Background = new SolidColorBrush(Colors.Black);
                Preview2x2Grid.Background = new SolidColorBrush(Colors.Black);
            }
            else
            {
                Preview1x4Grid.Background = null;
                Preview2x2Grid.Background = null;
            }

            // Save starts out enabled and is switched off at the first slot without a source
            // photo, so it stays enabled only when all slots are filled.
            GetApplicationBarIconButton(ApplicationBarIconButtonIndex.Save).IsEnabled = true;
            // wylaczyc save? tzn. nie robic zapisu
            foreach(Model.Frame f in App.Frames)
            {
                if (f.SourceBitmap == null)
                {
                    GetApplicationBarIconButton(ApplicationBarIconButtonIndex.Save).IsEnabled = false;
                    break;
                }
            }

            #endregion
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
        {
            base.OnNavigatingFrom(e);
        }

        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            // The back key first closes an open help overlay and cancels the navigation. It leaves
            // the page only when help is hidden.
            if (_helpVisible)
            {
                HideHelp();
                e.Cancel = true;
                return;
            }

            base.OnBackKeyPress(e);
        }

        #region ApplicationBar

        private void SaveButton_Click(object sender, EventArgs e)
        {
            #region Sprawdzenie, dodanie do zasobów i zapisanie do biblioteki

            // Trial mode blocks saving and offers the store page instead. Button 0 is "buy". When
            // the box is closed without a button, ClickedButton is null and nothing happens.
            if (new Microsoft.Phone.Marketplace.LicenseInformation().IsTrial())
            {
                RadMessageBox.Show(new string[] { "buy", "cancel" }, "Save", "Save is not available in trial version. Buy application to unlock this function.",
                    closedCallback: args =>
                    {
                        if (args.ClickedButton == null)
                        {
                            return;
                        }

                        if (args.ButtonIndex == 0)
                        {
                            ShowMarketplaceDetailTask();
                        }
                    });
                return;
            }

            try
            {
                // The whole grid for the current layout is rendered, border background included,
                // and saved under a new GUID-based name such as "PhotoBooth-<guid>.jpg", so each
                // save gets its own file.
                WriteableBitmapExtensions.SaveToMediaLibrary(new WriteableBitmap(GetPreviewGrid(), null), string.Concat("PhotoBooth-", Guid.NewGuid().ToString(), ".jpg"), false);
                this.SaveTextBlock.Text = "Save successful";
            }
            catch
            {
                this.SaveTextBlock.Text = "Save failed";
            }
            // Runs after both success and failure to show the status text set above.
            this.SaveStoryboard.Begin();

            #endregion
        }

        private void SettingsButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate<SettingsPage>();
        }

        private void HelpButton_Click(object sender, EventArgs e)
        {
            ToggleHelp();
        }

        private void AboutMenu_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate<AboutPage>();
        }

        /// <summary>
        /// Frames are replaced by new empty frames, and the page shows them at once.
        /// </summary>
        private void NewMenu_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < App.Frames.Length; i++)
            {
                App.Frames[i] = new Model.Frame();
                ((Image)(this.FindName("Frame1x4_" + i + "Image"))).Source = App.Frames[i].PreviewBitmap;
                ((Image)(this.FindName("Frame2x2_" + i + "Image"))).Source = App.Frames[i].PreviewBitmap;
            }
            // All slots are now empty, so Save is disabled without scanning them. The cached files
            // are then deleted and the current slot goes back to 0.
            GetApplicationBarIconButton(ApplicationBarIconButtonIndex.Save).IsEnabled = false;
            CacheHelper.DeleteFiles();
            CacheHelper.CurrentFrame = 0;           
        }

        private void BuyMenu_Click(object sender, EventArgs e)
        {
            ShowMarketplaceDetailTask();
        }

        /// <summary>
        /// Any exception while opening the store task is caught, and the user stays on this page.
        /// </summary>
        private static void ShowMarketplaceDetailTask()
        {
            try
            {
                var task = new MarketplaceDetailTask();
                task.ContentType = MarketplaceContentType.Applications;
                task.ContentIdentifier = "YOUR-MARKETPLACE-APP-ID";
                task.Show(); 
            }
            catch 
            { 
            }
        } 
        #endregion

        #region help

        private void Help_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HideHelp();
        }

        /// <summary>
        /// Switches the overlay according to _helpVisible. The guards in ShowHelp and HideHelp
        /// still apply.
        /// </summary>
        private void ToggleHelp()
        {
            if (_helpVisible)
            {
                HideHelp();
            } 
            else 
            {
                ShowHelp();
            }
        }

        private void ShowHelp()
        {
            // The guard stops HelpInStoryboard from restarting when the overlay is already shown.
            if (_helpVisible)
            {
                return;
            }

            _helpVisible = true;
            this.HelpInStoryboard.Begin();
        }

        private void HideHelp()
        {
            // The guard stops HelpOutStoryboard from playing when the overlay is already hidden.
            if (!_helpVisible)
            {
                return;
            }

            _helpVisible = false;
            this.HelpOutStoryboard.Begin();
        }

        #endregion

        private ApplicationBarIconButton GetApplicationBarIconButton(ApplicationBarIconButtonIndex index)
        {
            // The cast is needed because Buttons holds untyped items.
            return (ApplicationBarIconButton)ApplicationBar.Buttons[(int)index];
        }

        private ApplicationBarMenuItem GetApplicationBarMenuItem(ApplicationBarMenuItemIndex index)
        {
            if ((int)index >= ApplicationBar.MenuItems.Count)
            {
                return null;
            }

            return (ApplicationBarMenuItem)ApplicationBar.MenuItems[(int)index];
        }

        #region context menu

        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            // The menu's Tag holds the slot index. Its items are enabled only when that slot has a
            // source photo, because each effect is redrawn from the slot's CroppedBitmap.
            ContextMenu contextMenu = (ContextMenu)sender;

            // czy ramka ma zdjecie
            if (App.Frames[Convert.ToInt32(contextMenu.Tag)].SourceBitmap != null)
            {
                foreach (MenuItem m in contextMenu.Items)
                {
                    m.IsEnabled = true;
                }
            }
            else
            {
                foreach (MenuItem m in contextMenu.Items)
                {
                    m.IsEnabled = false;
                }
            }
        }

        private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {
            // The item's Tag picks the slot and its CommandParameter names the effect. For
            // example, Tag "2" with "sepia" makes slot 2 current, sets it to sepia, and redraws
            // it.
            MenuItem mi = (MenuItem)sender;

            // zmiana wybranej klatki
            CacheHelper.CurrentFrame = Convert.ToInt32(mi.Tag);
            // zmiana efektu z wybranej klatki
            App.Frames[CacheHelper.CurrentFrame].Effect = mi.CommandParameter.ToString();

            RedrawPreviewCurrentFrame();
        }

        private void RedrawPreviewCurrentFrame()
        {
            // Each effect starts again from CroppedBitmap, so switching from sepia to grayscale
            // does not stack the two. An unknown effect name leaves PreviewBitmap as it is, but
            // the images are still rebound.
            switch (App.Frames[CacheHelper.CurrentFrame].Effect)
            {
                case "none":
                    App.Frames[CacheHelper.CurrentFrame].PreviewBitmap = App.Frames[CacheHelper.CurrentFrame].CroppedBitmap.Clone();
                    break;
                case "grayscale":
                    App.Frames[CacheHelper.CurrentFrame].PreviewBitmap = App.Frames[CacheHelper.CurrentFrame].CroppedBitmap.Grayscale();
                    break;
                case "sepia":
                    App.Frames[CacheHelper.CurrentFrame].PreviewBitmap = App.Frames[CacheHelper.CurrentFrame].CroppedBitmap.Sepia();
                    break;
            }
            ((Image)(this.FindName("Frame1x4_" + CacheHelper.CurrentFrame + "Image"))).Source = App.Frames[CacheHelper.CurrentFrame].PreviewBitmap;
            ((Image)(this.FindName("Frame2x2_" + CacheHelper.CurrentFrame + "Image"))).Source = App.Frames[CacheHelper.CurrentFrame].PreviewBitmap;
        }

        #endregion

        private void ImageGestureListener_Tap(object sender, Microsoft.Phone.Controls.GestureEventArgs e)
        {
            // Only taps that land on an Image go on. The sender's Tag gives the slot index, which
            // is stored before the source dialog opens, so Load later fills that slot.
            if (e.OriginalSource is Image)
            {
                CacheHelper.CurrentFrame = Convert.ToInt32(((Image)sender).Tag);

                ShowNewMessageBox();
            }
        }

        private void ShowNewMessageBox()
        {
            // Button 0 starts the camera. Button 1 starts the photo picker with its own camera
            // option hidden. Both completions lead to Load, and closing the box without a button
            // does nothing.
            RadMessageBox.Show(new string[] { "camera", "open" }, "Source", "You can make new photo or open it from picture hub.",
                closedCallback: args =>
                {
                    if (args.ClickedButton == null)
                    {
                        return;
                    }

                    if (args.ButtonIndex == 0)
                    {
                        try
                        {
                            CameraCaptureTask cameraCaptureTask = new CameraCaptureTask();
                            cameraCaptureTask.Completed +=cameraCaptureTask_Completed;
                            cameraCaptureTask.Show();
                        }
                        catch
                        {
                        }
                    }
                    else if (args.ButtonIndex == 1)
                    {
                        try
                        {
                            PhotoChooserTask photoChooserTask = new PhotoChooserTask();
                            photoChooserTask.ShowCamera = false;
                            photoChooserTask.Completed += photoChooserTask_Completed;
                            photoChooserTask.Show();
                        }
                        catch
                        {
                        }
                    }
                });
        }

        private void cameraCaptureTask_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK && e.ChosenPhoto != null)
            {
                Load(e.ChosenPhoto);
                return;
            }

            // A plain cancel with no error is silent. Any other result without a photo shows the
            // camera message.
            if (e.TaskResult != TaskResult.Cancel || e.Error != null)
            {
                MessageBox.Show("Cannot access camera. If the device is connected to a computer, please disconnect it and try again.", "Camera", MessageBoxButton.OK);
            }
        }

        private void photoChooserTask_Completed(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK && e.ChosenPhoto != null)
            {
                Load(e.ChosenPhoto);
                return;
            }

            // Same rule as for the camera: only a result that is not a plain cancel, or that
            // carries an error, shows the message.
            if (e.TaskResult != TaskResult.Cancel || e.Error != null)
            {
                MessageBox.Show("Cannot access picture hub. If the device is connected to a computer, please disconnect it and try again.", "Open", MessageBoxButton.OK);
            }
        }

        private void Load(Stream stream)
        {
            // Load the bitmap image from the camerastream.
            BitmapImage bitmap = new BitmapImage();
            // The stream is decoded into a BitmapImage and then copied into the WriteableBitmap
            // the editor receives. The target slot is whatever CacheHelper.CurrentFrame holds from
            // the tap.
            bitmap.SetSource(stream);

            // Create the WriteableBitmap for the editor.
            App.EditorBitmap = new WriteableBitmap(bitmap);

            // Navigation is posted to the Dispatcher, so it runs after the task's completion
            // handler has returned.
            Dispatcher.BeginInvoke(() =>
            {
                NavigationService.Navigate<EditPage>();
            });
        }

        private Grid GetPreviewGrid()
        {
            // Builds "Preview1x4Grid" or "Preview2x2Grid" from the layout setting, so the saved
            // image matches the grid that OnNavigatedTo made visible.
            return (Grid)this.FindName("Preview" + SettingsHelper.Layout + "Grid");
        }
    }
}
