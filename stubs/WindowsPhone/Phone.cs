// Stand-in for the Windows Phone SDK (Microsoft.Phone: pages and frame, shell, tasks, marketplace,
// and IsolatedStorageSettings): what the app calls, with the phone's part played by PhoneHost.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;
using WindowsPhone;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public ApplicationBar ApplicationBar { get; set; }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }
        internal void BackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }
    }

    public class PhoneApplicationFrame : ContentControl
    {
        internal static PhoneApplicationFrame Current;
        readonly List<KeyValuePair<Uri, PhoneApplicationPage>> _back = new List<KeyValuePair<Uri, PhoneApplicationPage>>();
        readonly Queue<Uri> _pending = new Queue<Uri>();
        bool _navigating;
        Uri _source;

        public PhoneApplicationFrame() { Current = this; }
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;
        public bool CanGoBack { get { return _back.Count > 0; } }

        // The back stack's URIs and the current page's, for tombstoning.
        internal List<Uri> Journal { get { return _back.Select(e => e.Key).Concat(new[] { _source }).ToList(); } }

        // Brings back a journal: pages gone back to are made anew.
        internal void Restore(List<Uri> journal)
        {
            _back.AddRange(journal.Take(journal.Count - 1).Select(u => new KeyValuePair<Uri, PhoneApplicationPage>(u, null)));
            Navigate(journal.Last());
        }

        /// <summary>
        /// Here the whole navigation, page creation and events included, finishes before Navigate
        /// returns. The result is true even when NavigationFailed handles a failure; on the phone
        /// Navigate returns at once and the page arrives later.
        /// </summary>
        public bool Navigate(Uri source)
        {
            _pending.Enqueue(source);
            Drain();
            return true;
        }

        public void GoBack()
        {
            var entry = _back.Last();
            _back.RemoveAt(_back.Count - 1);
            Show(entry.Key, entry.Value, false);
            Drain();
        }

        // A navigation asked for while one is under way runs after it.
        void Drain()
        {
            while (!_navigating && _pending.Count > 0)
                Show(_pending.Dequeue(), null, true);
        }

        void Show(Uri uri, PhoneApplicationPage page, bool forward)
        {
            _navigating = true;
            try
            {
                try
                {
                    page = page ?? Create(uri);
                }
                catch (Exception ex) when (!(ex is TargetInvocationException))
                {
                    // A page that cannot be made fails the navigation; unless handled, it escapes.
                    var failed = new NavigationFailedEventArgs();
                    NavigationFailed?.Invoke(this, failed);
                    if (failed.Handled)
                        return;
                    throw;
                }
                var old = Content as PhoneApplicationPage;
                var e = new NavigationEventArgs { NavigationMode = forward ? NavigationMode.New : NavigationMode.Back };
                if (old != null)
                {
                    old.NavigatedFrom(e);
                    if (forward)
                        _back.Add(new KeyValuePair<Uri, PhoneApplicationPage>(_source, old));
                }
                Content = page;
                _source = uri;
                page.NavigationService = new NavigationService(this);
                PhoneHost.Say("page: " + uri);
                page.NavigatedTo(e);
                Navigated?.Invoke(this, e);
                page.RaiseLoaded();
            }
            catch
            {
                _pending.Clear();
                throw;
            }
            finally
            {
                _navigating = false;
            }
        }

        static PhoneApplicationPage Create(Uri uri)
        {
            var parts = uri.OriginalString.Split('?');
            var assembly = Application.Current.GetType().Assembly;
            var name = (string)Xaml.Read(assembly, parts[0].TrimStart('/')).Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
            PhoneApplicationPage page;
            try
            {
                page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(name, true));
            }
            catch (TargetInvocationException ex)
            {
                throw new TargetInvocationException(ex.InnerException);
            }
            foreach (var pair in parts.Skip(1).SelectMany(q => q.Split('&')).Select(p => p.Split('=')))
                page.NavigationContext.QueryString[Uri.UnescapeDataString(pair[0])] = Uri.UnescapeDataString(pair.Length > 1 ? pair[1] : "");
            return page;
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }
    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs
    {
        public bool IsApplicationInstancePreserved { get; internal set; }
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; internal set; }
        public IDictionary<string, object> State { get; internal set; } = new Dictionary<string, object>();
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
        /// <summary>
        /// IsApplicationInstancePreserved is always false here, so every activation looks like a
        /// return from tombstoning; the phone sets it true when the app was only dormant.
        /// </summary>
        internal void RaiseActivated() { Activated?.Invoke(this, new ActivatedEventArgs()); }
        internal void RaiseDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
    }

    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { }
        public ApplicationBarMenuItem(string text) { Text = text; }
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem { }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { None, OK, Cancel }
    public enum MarketplaceContentType { Applications, Music }

    public class TaskEventArgs : EventArgs
    {
        public TaskResult TaskResult { get; internal set; }
        public Exception Error { get; internal set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public Stream ChosenPhoto { get; internal set; }
    }

    // A chooser shows the phone's own screen; PhoneHost hands back what the user chose.
    public abstract class ChooserBase<TTaskEventArgs> where TTaskEventArgs : TaskEventArgs
    {
        public event EventHandler<TTaskEventArgs> Completed;

        public void Show()
        {
            PhoneHost.Chooser = r => Completed?.Invoke(this, (TTaskEventArgs)r);
            PhoneHost.Say(GetType().Name + ": waiting for a photo (photo FILE, or cancel)");
        }
    }

    public class CameraCaptureTask : ChooserBase<PhotoResult> { }

    public class PhotoChooserTask : ChooserBase<PhotoResult>
    {
        public bool ShowCamera { get; set; }
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public void Show() { PhoneHost.Say("web browser: " + Uri); }
    }

    public class MarketplaceDetailTask
    {
        public MarketplaceContentType ContentType { get; set; }
        public string ContentIdentifier { get; set; }
        public void Show() { PhoneHost.Say("marketplace: " + ContentType + " " + ContentIdentifier); }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        // The store answers trial: nothing here buys the app; only a test's own call may set it.
        internal static bool Trial = true;
        public bool IsTrial() { return Trial; }
    }
}

namespace System.IO.IsolatedStorage
{
    // The application's settings, kept in a file of the app's isolated store: read on first use
    // in a process, written by Save().
    public sealed class IsolatedStorageSettings
    {
        const string FileName = "__ApplicationSettings";
        static IsolatedStorageSettings _settings;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new IsolatedStorageSettings();
                    using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                        if (store.FileExists(FileName))
                            using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open)))
                                for (var line = reader.ReadLine(); line != null; line = reader.ReadLine())
                                {
                                    var parts = line.Split('\t');
                                    _settings._values[parts[0]] = Convert.ChangeType(parts[2], Type.GetType(parts[1]), Globalization.CultureInfo.InvariantCulture);
                                }
                }
                return _settings;
            }
        }

        internal static void Reset() { _settings = null; }

        public bool Contains(string key) { return _values.ContainsKey(key); }

        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        /// <summary>
        /// Each value becomes one tab-separated line of key, type name and invariant text, read
        /// back with Convert.ChangeType. So only types Convert can parse back survive here, and a
        /// null value throws; the phone serialises data-contract types and can store null.
        /// </summary>
        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var writer = new StreamWriter(store.OpenFile(FileName, FileMode.Create)))
                foreach (var pair in _values)
                    writer.WriteLine(pair.Key + "\t" + pair.Value.GetType().FullName + "\t" + Convert.ToString(pair.Value, Globalization.CultureInfo.InvariantCulture));
        }
    }
}
