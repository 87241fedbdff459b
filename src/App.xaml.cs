/*
 * Holds the application-wide state that pages share: four Frame slots and the bitmap passed to the
 * editor. It also builds the phone root frame, copies theme colours into the app resources, and
 * passes activation, deactivation and closing to CacheHelper. The constructor's order matters: the
 * exception handler is hooked first, then the XAML resources load, then LoadTheme overwrites their
 * brush colours, and then the root frame is built.
 */
using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhotoBooth.Model;
using PhotoBooth.Utilities;
using Frame = PhotoBooth.Model.Frame;

namespace PhotoBooth
{
    public partial class App : Application
    {
        public const int BorderLength = 25;

        /// <summary>
        /// Readonly, so it can only be assigned in the static constructor, which sets it to 373 by
        /// 480.
        /// </summary>
        public static readonly Size FrameSize;

        /// <summary>
        /// Filled with four fresh Frame objects before any instance code runs, so indexes 0 to 3
        /// are never null unless a caller replaces the array through the Frames setter.
        /// </summary>
        private static Frame[] _frames;

        public static Frame[] Frames
        {
            get { return _frames; }
            set { _frames = value; }
        }

        /// <summary>
        /// Hands a bitmap to the edit page, which shows it and clears it again when navigated back
        /// from.
        /// </summary>
        static System.Windows.Media.Imaging.WriteableBitmap _editorBitmap;

        public static System.Windows.Media.Imaging.WriteableBitmap EditorBitmap
        {
            get { return _editorBitmap; }
            set { _editorBitmap = value; }
        }

        public PhoneApplicationFrame RootFrame { get; private set; }

        static App()
        {
            FrameSize = new Size(373,480);

            _frames = new Frame[4];

            for (var i = 0; i < _frames.Length; i++)
                _frames[i] = new Frame();
        }

        public App()
        {
            // Hooked before InitializeComponent, so failures while loading XAML or the theme also
            // reach the handler.
            UnhandledException += Application_UnhandledException;

            InitializeComponent();
            LoadTheme();
            InitializePhoneApplication();

            if (Debugger.IsAttached)
            {
                // Keeps the phone from locking while a debugger is attached.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }
        }

        void Application_Launching(object sender, LaunchingEventArgs e)
        {}

        void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Only when the instance was not preserved in memory does CacheHelper get called,
            // because a preserved instance still holds its static state.
            if (!e.IsApplicationInstancePreserved)
                CacheHelper.ApplicationActivated();
        }

        void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            CacheHelper.ApplicationDeactivated();
        }

        void Application_Closing(object sender, ClosingEventArgs e)
        {
            CacheHelper.ApplicationClosing();
        }

        void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Handled is not set, so after the message the exception is left to the runtime.
            MessageBox.Show("An unexpected error occurred. Application will be closed.", "Photo Booth",
                            MessageBoxButton.OK);

            if (Debugger.IsAttached)
                Debugger.Break();
        }

        bool phoneApplicationInitialized;

        // Do not add any additional code to this method
        void InitializePhoneApplication()
        {
            // Guard so the root frame is created and wired at most once.
            if (phoneApplicationInitialized)
                return;

            RootFrame = new TransitionFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        /// <summary>
        /// Shows the frame only after its first navigation completes, then unhooks itself so it
        /// runs once.
        /// </summary>
        void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        void LoadTheme()
        {
            var themes = new ResourceDictionary();
            var theme = new ResourceDictionary {Source = new Uri("/PhotoBooth;component/Resources/Theme.xaml", UriKind.Relative)};
            themes.MergedDictionaries.Add(theme);

            // Current.Resources already holds the brushes from App.xaml, since InitializeComponent
            // runs before LoadTheme.
            var res = Current.Resources;

            // Changes the Color of the existing brush objects instead of replacing them, so
            // everything already using those brushes picks up the new colour. A pair is skipped
            // when either side is not a SolidColorBrush.
            foreach (var brush in themes.MergedDictionaries[0])
            {
                var b = brush.Value as SolidColorBrush;
                var br = res[brush.Key] as SolidColorBrush;

                if (br != null && b != null)
                    br.Color = b.Color;
            }
        }
    }
}
