/*
 * Shows the stored border and layout choices in two list pickers and writes any new selection
 * straight back to SettingsHelper. The handlers are hooked only while the page is shown, which
 * avoids saving during setup and avoids double subscriptions on repeat visits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using PhotoBooth.Utilities;

namespace PhotoBooth
{
    public partial class SettingsPage
    {
        public SettingsPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The stored values are selected before the handlers are attached, so this initial
            // selection is not written back to the settings.
            BorderListPicker.SelectedItem = SettingsHelper.Border;
            LayoutListPicker.SelectedItem = SettingsHelper.Layout;

            BorderListPicker.SelectionChanged += BorderListPicker_SelectionChanged;
            LayoutListPicker.SelectionChanged += LayoutListPicker_SelectionChanged;

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Removed on leaving, because OnNavigatedTo adds the handlers again on every visit and
            // would otherwise stack them.
            BorderListPicker.SelectionChanged -= BorderListPicker_SelectionChanged;
            LayoutListPicker.SelectionChanged -= LayoutListPicker_SelectionChanged;

            base.OnNavigatedFrom(e);
        }

        void BorderListPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast requires the picker items to be strings.
            SettingsHelper.Border = (string) BorderListPicker.SelectedItem;
        }

        void LayoutListPicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SettingsHelper.Layout = (string) LayoutListPicker.SelectedItem;
        }
    }
}
