// Stand-ins for System.Windows.Interactivity (behaviours), Telerik's RadMessageBox and XNA's media
// library (Microsoft.Xna.Framework.Media), the last kept in a folder that PhoneHost names.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using WindowsPhone;

namespace System.Windows.Interactivity
{
    public abstract class Behavior : DependencyObject
    {
        internal abstract void Attach(DependencyObject associatedObject);
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }
        protected virtual void OnAttached() { }
        protected virtual void OnDetaching() { }

        /// <summary>
        /// A behaviour already attached elsewhere is simply attached again here, where
        /// System.Windows.Interactivity throws. Nothing calls OnDetaching, and removing a behaviour
        /// from its collection does not detach it as the library does.
        /// </summary>
        internal override void Attach(DependencyObject associatedObject)
        {
            AssociatedObject = (T)associatedObject;
            OnAttached();
        }
    }

    public sealed class BehaviorCollection : Collection<Behavior>
    {
        readonly DependencyObject _owner;
        internal BehaviorCollection(DependencyObject owner) { _owner = owner; }

        protected override void InsertItem(int index, Behavior item)
        {
            base.InsertItem(index, item);
            item.Attach(_owner);
        }
    }

    public static class Interaction
    {
        static readonly DependencyProperty BehaviorsProperty = new DependencyProperty(null);

        public static BehaviorCollection GetBehaviors(DependencyObject obj)
        {
            if (obj.GetValue(BehaviorsProperty) == null)
                obj.SetValue(BehaviorsProperty, new BehaviorCollection(obj));
            return (BehaviorCollection)obj.GetValue(BehaviorsProperty);
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class MessageBoxClosedEventArgs : EventArgs
    {
        public object ClickedButton { get; internal set; }
        public int ButtonIndex { get; internal set; }
    }

    public static class RadMessageBox
    {
        // The open box, closed by PhoneHost's answer or back.
        internal static string Open;
        static List<object> _buttons;
        static Action<MessageBoxClosedEventArgs> _closed;

        public static void Show(IEnumerable<object> buttonsContent, string title = null, string message = null, Action<MessageBoxClosedEventArgs> closedCallback = null)
        {
            _buttons = buttonsContent.ToList();
            _closed = closedCallback;
            Open = title + ": " + message + " " + string.Concat(_buttons.Select((b, i) => "[" + i + ": " + b + "]"));
            PhoneHost.Say("message box: " + Open);
        }

        // A button's index, or -1 for none.
        internal static void Close(int index)
        {
            Open = null;
            _closed?.Invoke(new MessageBoxClosedEventArgs { ClickedButton = index < 0 ? null : _buttons[index], ButtonIndex = index });
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Picture
    {
        readonly string _path;
        internal Picture(string path) { _path = path; }
        public Stream GetImage() { return File.OpenRead(_path); }
    }

    public sealed class MediaLibrary
    {
        internal static string Folder = "Pictures";

        public Picture GetPictureFromToken(string token)
        {
            var path = Path.Combine(Folder, token);
            if (!File.Exists(path))
                throw new InvalidOperationException("No picture in the media library for the token " + token);
            return new Picture(path);
        }

        public Picture SavePicture(string name, byte[] imageBuffer)
        {
            Directory.CreateDirectory(Folder);
            var path = Path.Combine(Folder, name);
            File.WriteAllBytes(path, imageBuffer);
            PhoneHost.Say("media library: saved " + path);
            return new Picture(path);
        }
    }
}
