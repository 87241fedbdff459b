// Stand-in for the phone itself: starts the app as the phone does (manifests, a fresh process in a
// collectible load context, lifecycle events, tombstoning) and turns typed touches into the
// events the app's pages receive, printing what the phone shows outside the app.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Media;
using Telerik.Windows.Controls;

namespace WindowsPhone
{
    public sealed class PhoneHost
    {
        static PhoneHost _current;
        // The open camera or photo chooser.
        internal static Action<TaskEventArgs> Chooser;

        readonly string _folder;
        readonly TextWriter _output;
        AssemblyLoadContext _process;
        IDictionary<string, object> _state;
        List<Uri> _journal;

        public PhoneHost(TextWriter output, string picturesFolder, string folder = null)
        {
            _output = output;
            _folder = folder ?? AppContext.BaseDirectory;
            MediaLibrary.Folder = picturesFolder;
            _current = this;
        }

        public bool Running { get { return _process != null; } }
        public bool Tombstoned { get { return _journal != null; } }
        public PhoneApplicationPage Page { get { return (PhoneApplicationPage)PhoneApplicationFrame.Current.Content; } }

        internal static void Say(string text) { _current?._output.WriteLine(text); }

        XElement Manifest(string name) { return XDocument.Load(Path.Combine(_folder, name)).Root; }

        // A new app process: the app assembly in a fresh load context, its App created.
        void Start()
        {
            Dispatcher.Queue.Clear();
            Storyboard.Running.Clear();
            IsolatedStorageSettings.Reset();
            Chooser = null;
            RadMessageBox.Open = null;
            var deployment = Manifest("AppManifest.xml");
            _process = new AssemblyLoadContext("app process", true);
            var assembly = _process.LoadFromAssemblyPath(Path.Combine(_folder, (string)deployment.Attribute("EntryPointAssembly") + ".dll"));
            try
            {
                Activator.CreateInstance(assembly.GetType((string)deployment.Attribute("EntryPointType"), true));
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }

        public void Launch(string token = null)
        {
            Start();
            var page = (string)Manifest("WMAppManifest.xml").Descendants("DefaultTask").First().Attribute("NavigationPage");
            Touch(() =>
            {
                PhoneApplicationService.Current.RaiseLaunching();
                PhoneApplicationFrame.Current.Navigate(new Uri("/" + page + (token == null ? "" : "?token=" + Uri.EscapeDataString(token)), UriKind.Relative));
            });
        }

        // Tombstones the app: its state is kept by the phone, its process dropped.
        public void Deactivate()
        {
            Touch(() =>
            {
                // Leaving for the start screen navigates the page away, as to a new page.
                Page.NavigatedFrom(new NavigationEventArgs { NavigationMode = NavigationMode.New });
                PhoneApplicationService.Current.RaiseDeactivated();
            });
            if (!Running)
                return;
            // Unlike a real phone, which first keeps a deactivated app dormant with its process in
            // memory and tombstones it only when memory runs short, this always tombstones: the
            // process is unloaded, and only the State dictionary and the back stack are kept for
            // Activate.
            IsolatedStorageSettings.ApplicationSettings.Save();
            _state = PhoneApplicationService.Current.State;
            _journal = PhoneApplicationFrame.Current.Journal;
            End("app deactivated");
        }

        public void Activate()
        {
            var journal = _journal;
            _journal = null;
            Start();
            PhoneApplicationService.Current.State = _state;
            Touch(() =>
            {
                PhoneApplicationService.Current.RaiseActivated();
                PhoneApplicationFrame.Current.Restore(journal);
            });
        }

        void End(string why)
        {
            _process.Unload();
            _process = null;
            Application.Current = null;
            Say(why);
        }

        void Close()
        {
            PhoneApplicationService.Current.RaiseClosing();
            IsolatedStorageSettings.ApplicationSettings.Save();
            End("app closed");
        }

        // One touch: storyboards begun before it end, then the app's handlers and what they queued run.
        void Touch(Action action)
        {
            // Time passes only between touches here. Storyboards begun earlier all finish at once
            // at the next touch, rather than running over their durations as on a phone.
            Storyboard.Tick();
            try
            {
                action();
                Dispatcher.Run();
            }
            catch (Exception ex)
            {
                while (ex is TargetInvocationException)
                    ex = ex.InnerException;
                Dispatcher.Queue.Clear();
                if (!Application.Current.RaiseUnhandledException(ex))
                    End("app closed by an unhandled " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        static bool Raise(object target, string name, object sender, EventArgs e)
        {
            for (var type = target?.GetType(); type != null; type = type.BaseType)
            {
                var handler = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(target) as Delegate;
                if (handler != null)
                {
                    handler.DynamicInvoke(sender, e);
                    return true;
                }
            }
            return false;
        }

        static bool Visible(FrameworkElement element)
        {
            for (; element != null; element = element.Parent)
                if (element.Visibility != Visibility.Visible)
                    return false;
            return true;
        }

        static string Text(FrameworkElement element)
        {
            return (element as TextBlock)?.Text ?? ((element as ContentControl)?.Content as string);
        }

        // The element with that x:Name in any name scope of the page, or the visible one showing that text.
        public FrameworkElement Find(string name)
        {
            var all = Page.Descendants().ToList();
            var found = all.FirstOrDefault(e => e.Name == name) ?? all.FirstOrDefault(e => Visible(e) && Text(e) == name);
            if (found == null)
                throw new ArgumentException("nothing on the page is named or shows " + name);
            return found;
        }

        static GestureListener Listener(FrameworkElement element, out FrameworkElement owner)
        {
            owner = element.Descendants().FirstOrDefault(e => GestureService.GetGestureListener(e) != null);
            if (owner == null)
                throw new ArgumentException(element.Name + " takes no gestures");
            return GestureService.GetGestureListener(owner);
        }

        void Gesture(string element, string gesture, GestureEventArgs e)
        {
            FrameworkElement owner;
            var listener = Listener(Find(element), out owner);
            e.OriginalSource = owner;
            Touch(() => Raise(listener, gesture, owner, e));
        }

        void Tap(FrameworkElement element)
        {
            Touch(() =>
            {
                // Only the first handler found going up from the element runs, whether a gesture
                // Tap, MouseLeftButtonUp or a link's Click. On a phone these routed events bubble
                // on to parents until a handler marks them handled.
                for (var at = element; at != null; at = at.Parent)
                    if (Raise(GestureService.GetGestureListener(at), "Tap", at, new GestureEventArgs { OriginalSource = element })
                        || Raise(at, "MouseLeftButtonUp", at, new System.Windows.Input.MouseButtonEventArgs { OriginalSource = element })
                        || Raise(at as HyperlinkButton, "Click", at, new RoutedEventArgs { OriginalSource = element }))
                        return;
                Say("nothing happens");
            });
        }

        void Hold(FrameworkElement element, string header)
        {
            var menu = ContextMenuService.GetContextMenu(element);
            if (menu == null)
                throw new ArgumentException(element.Name + " has no context menu");
            Touch(() =>
            {
                Raise(menu, "Opened", menu, new RoutedEventArgs { OriginalSource = menu });
                var item = menu.Items.OfType<MenuItem>().First(i => Equals(i.Header, header));
                if (item.IsEnabled)
                    Raise(item, "Click", item, new RoutedEventArgs { OriginalSource = item });
                else
                    Say(header + " is disabled");
            });
        }

        void Bar(System.Collections.IList items, string text)
        {
            var item = items.Cast<ApplicationBarMenuItem>().FirstOrDefault(i => i.Text == text);
            if (item == null)
                throw new ArgumentException("no app bar item " + text);
            if (item.IsEnabled)
                Touch(() => Raise(item, "Click", item, EventArgs.Empty));
            else
                Say(text + " is disabled");
        }

        void Complete(TaskEventArgs result)
        {
            var chooser = Chooser;
            Chooser = null;
            if (chooser == null)
                throw new InvalidOperationException("no camera or photo chooser is open");
            Touch(() => chooser(result));
        }

        void Photo(string file)
        {
            PhotoResult result;
            try
            {
                result = new PhotoResult { TaskResult = TaskResult.OK, ChosenPhoto = new MemoryStream(File.ReadAllBytes(file)) };
            }
            catch (Exception ex)
            {
                result = new PhotoResult { TaskResult = TaskResult.None, Error = ex };
            }
            Complete(result);
        }

        void Back()
        {
            if (RadMessageBox.Open != null)
            {
                Touch(() => RadMessageBox.Close(-1));
                return;
            }
            Touch(() =>
            {
                var e = new CancelEventArgs();
                Page.BackKeyPress(e);
                if (e.Cancel)
                    return;
                if (PhoneApplicationFrame.Current.CanGoBack)
                    PhoneApplicationFrame.Current.GoBack();
                else
                    Close();
            });
        }

        // What the page shows: its texts, named images, pickers, app bar and an open message box.
        public string Show()
        {
            var text = new StringBuilder(Page.GetType().FullName + "\n");
            foreach (var element in Page.Descendants().Where(Visible))
            {
                var bitmap = (element as Image)?.Source as BitmapSource;
                if (element is TextBlock)
                    text.Append("text: " + ((TextBlock)element).Text + "\n");
                else if (element is Image && element.Name != null)
                    text.Append("image " + element.Name + ": " + (bitmap == null ? "empty" : bitmap.PixelWidth + "x" + bitmap.PixelHeight
                        + ", centre #" + ((uint)bitmap.Data[bitmap.PixelHeight / 2 * bitmap.PixelWidth + bitmap.PixelWidth / 2]).ToString("X8")) + "\n");
                else if (element is HyperlinkButton)
                    text.Append("link: " + Text(element) + "\n");
                else if (element is ListPicker)
                    text.Append("picker " + element.Name + ": " + ((ListPicker)element).SelectedItem + "\n");
            }
            var bar = Page.ApplicationBar;
            Func<System.Collections.IList, string> items = list => string.Join(", ", list.Cast<ApplicationBarMenuItem>().Select(i => i.Text + (i.IsEnabled ? "" : " (disabled)")));
            if (bar != null)
                text.Append("buttons: " + items(bar.Buttons) + "\n" + (bar.MenuItems.Count > 0 ? "menu: " + items(bar.MenuItems) + "\n" : ""));
            if (RadMessageBox.Open != null)
                text.Append("message box: " + RadMessageBox.Open + "\n");
            return text.ToString();
        }

        // Carries out one typed line; false once the app has ended and is not tombstoned.
        public bool Execute(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            var args = rest.Split(' ');
            Func<int, double> number = i => double.Parse(args[i], System.Globalization.CultureInfo.InvariantCulture);
            if (words[0] == "activate" && Tombstoned)
                Activate();
            else if (!Running)
                Say("the app is not running");
            else
                switch (words[0])
                {
                    case "tap": Tap(Find(rest)); break;
                    case "hold": Hold(Find(args[0]), rest.Substring(args[0].Length).Trim()); break;
                    case "doubletap": Gesture(args[0], "DoubleTap", new GestureEventArgs()); break;
                    case "drag": Gesture(args[0], "DragDelta", new DragDeltaGestureEventArgs { HorizontalChange = number(1), VerticalChange = number(2) }); break;
                    case "pinch":
                        Gesture(args[0], "PinchStarted", new PinchStartedGestureEventArgs());
                        Gesture(args[0], "PinchDelta", new PinchGestureEventArgs { DistanceRatio = number(1) });
                        break;
                    case "flick": Gesture(args[0], "Flick", new FlickGestureEventArgs { HorizontalVelocity = number(1), VerticalVelocity = number(2) }); break;
                    case "button": Bar(Page.ApplicationBar.Buttons, rest); break;
                    case "menu": Bar(Page.ApplicationBar.MenuItems, rest); break;
                    case "pick":
                        var picker = (ListPicker)Find(args[0]);
                        Touch(() => picker.SelectedItem = picker.Items.First(i => i.ToString() == args[1]));
                        break;
                    case "answer":
                        if (RadMessageBox.Open == null)
                            throw new InvalidOperationException("no message box is open");
                        Touch(() => RadMessageBox.Close(int.Parse(rest)));
                        break;
                    case "photo": Photo(rest); break;
                    case "cancel": Complete(new PhotoResult { TaskResult = TaskResult.Cancel }); break;
                    case "back": Back(); break;
                    case "show": _output.Write(Show()); break;
                    case "screen":
                        using (var file = File.Create(args[1]))
                            new WriteableBitmap(Find(args[0]), null).WritePng(file);
                        break;
                    case "deactivate": Deactivate(); break;
                    default: Say("unknown command " + words[0]); break;
                }
            return Running || Tombstoned;
        }
    }
}
