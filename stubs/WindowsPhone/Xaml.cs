// Stand-in for the XAML reader of the Silverlight runtime: builds a component's embedded XAML on
// it (elements, attributes, events, names, resources, property elements, attached properties).
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;

namespace WindowsPhone
{
    static class Xaml
    {
        /// <summary>
        /// Of x: attributes only x:Name is handled, and it is an Owner-level name table on the
        /// component's NameScope; Silverlight's x:Key on resources is read here only for
        /// property-element children, not for attribute usage.
        /// </summary>
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        const string X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] PresentationNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging" };

        // "/PhotoBooth;component/MainPage.xaml": the root element of that resource of that assembly.
        internal static XElement Read(Uri uri, object component)
        {
            var text = uri.OriginalString;
            var split = text.IndexOf(";component/", StringComparison.Ordinal);
            var name = text.Substring(1, split - 1);
            var assembly = new[] { component.GetType().Assembly, Application.Current?.GetType().Assembly }.First(a => a?.GetName().Name == name);
            return Read(assembly, text.Substring(split + 11));
        }

        internal static XElement Read(Assembly assembly, string path)
        {
            using (var stream = assembly.GetManifestResourceStream(path))
            {
                if (stream == null)
                    throw new InvalidOperationException("No XAML resource " + path + " in " + assembly.GetName().Name);
                return XDocument.Load(stream).Root;
            }
        }

        internal static void Load(object component, Uri uri)
        {
            var root = Read(uri, component);
            if (component is DependencyObject)
                ((DependencyObject)component).NameScope = new System.Collections.Generic.Dictionary<string, object>();
            new Builder(component).Fill(component, root);
        }

        internal static object Convert(object value, Type type)
        {
            var text = value as string;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (text == null || type == typeof(string) || type == typeof(object))
                return value;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(Thickness))
            {
                var p = text.Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                return p.Length == 1 ? new Thickness(p[0]) : new Thickness(p[0], p[1], p[2], p[3]);
            }
            if (type == typeof(Color) || type.IsAssignableFrom(typeof(SolidColorBrush)))
            {
                var named = typeof(Colors).GetProperty(text);
                var argb = named != null ? ((Color)named.GetValue(null)).Argb : text.Length == 7 ? unchecked((int)0xFF000000) | System.Convert.ToInt32(text.Substring(1), 16) : System.Convert.ToInt32(text.Substring(1), 16);
                var color = Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
                return type == typeof(Color) ? (object)color : new SolidColorBrush(color);
            }
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        sealed class Builder
        {
            readonly object _component;
            readonly Assembly[] _assemblies;

            internal Builder(object component)
            {
                _component = component;
                _assemblies = new[] { component.GetType().Assembly, typeof(Builder).Assembly, typeof(string).Assembly };
            }

            Type Resolve(XName name)
            {
                var ns = name.NamespaceName;
                var candidates = ns == Presentation || ns == "" ? PresentationNamespaces
                    : ns.StartsWith("clr-namespace:", StringComparison.Ordinal) ? new[] { ns.Substring(14).Split(';')[0] } : new string[0];
                return candidates.SelectMany(c => _assemblies.Select(a => a.GetType(c + "." + name.LocalName))).FirstOrDefault(t => t != null);
            }

            object Create(XElement element)
            {
                var type = Resolve(element.Name);
                if (type == null)
                    throw new InvalidOperationException("Unknown XAML element type " + element.Name);
                if (type == typeof(string))
                    return element.Value;
                object instance;
                try
                {
                    instance = Activator.CreateInstance(type);
                }
                catch (TargetInvocationException ex)
                {
                    throw ex.InnerException;
                }
                if (instance is DependencyObject)
                    ((DependencyObject)instance).Owner = _component;
                Fill(instance, element);
                return instance;
            }

            object Value(string text, Type type)
            {
                // Only {StaticResource key} is resolved; any other markup extension, such as
                // {Binding ...}, goes to Convert as literal text, unlike Silverlight's parser,
                // which evaluates it.
                if (!text.StartsWith("{StaticResource ", StringComparison.Ordinal))
                    return Convert(text, type);
                var key = text.Substring(16).TrimEnd('}').Trim();
                // The lookup reads only the root component's Resources and then the application's,
                // not the Resources of the elements enclosing this one, which Silverlight's
                // StaticResource lookup also searches.
                var value = (_component as FrameworkElement)?.Resources[key] ?? Application.Current?.Resources[key];
                if (value == null)
                    throw new InvalidOperationException("Cannot find a resource with the name " + key);
                return value;
            }

            internal void Fill(object target, XElement element)
            {
                var type = target.GetType();
                foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
                {
                    var name = attribute.Name.LocalName;
                    if (attribute.Name.NamespaceName == X)
                    {
                        if (name == "Name")
                        {
                            ((DependencyObject)_component).NameScope[attribute.Value] = target;
                            type.GetProperty("Name")?.SetValue(target, attribute.Value);
                        }
                    }
                    else if (name.Contains('.'))
                    {
                        var owner = Resolve(attribute.Name.Namespace + name.Split('.')[0]);
                        var setter = owner?.GetMethod("Set" + name.Split('.')[1]);
                        setter?.Invoke(null, new[] { target, Value(attribute.Value, setter.GetParameters()[1].ParameterType) });
                    }
                    else if (type.GetEvent(name) != null)
                    {
                        var e = type.GetEvent(name);
                        var method = _component.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, _component, method));
                    }
                    else if (type.GetProperty(name)?.CanWrite == true)
                        type.GetProperty(name).SetValue(target, Value(attribute.Value, type.GetProperty(name).PropertyType));
                }

                foreach (var child in element.Elements())
                {
                    var name = child.Name.LocalName;
                    if (!name.Contains('.'))
                    {
                        Add(target, type.GetCustomAttribute<ContentPropertyAttribute>()?.Name, Create(child), child);
                        continue;
                    }
                    var owner = Resolve(child.Name.Namespace + name.Split('.')[0]);
                    var member = name.Split('.')[1];
                    // An attached property: a collection that its getter hands out is filled, else it is set.
                    var attached = owner != null && !owner.IsInstanceOfType(target);
                    var list = attached ? owner.GetMethod("Get" + member)?.Invoke(null, new[] { target }) as IList : null;
                    foreach (var item in child.Elements())
                    {
                        var value = Create(item);
                        if (!attached)
                            Add(target, member, value, item);
                        else if (list != null)
                            list.Add(value);
                        else
                            owner.GetMethod("Set" + member)?.Invoke(null, new[] { target, value });
                    }
                }
            }

            // Adds a child to a resource dictionary by its key or name, to a collection property, or sets the property.
            static void Add(object target, string member, object value, XElement element)
            {
                var property = member == null ? null : target.GetType().GetProperty(member);
                var current = property?.GetValue(target) ?? target;
                if (current is ResourceDictionary)
                    ((ResourceDictionary)current).Add((string)element.Attribute(XName.Get("Key", X)) ?? (string)element.Attribute(XName.Get("Name", X)), value);
                else if (current is IList && !(value is IList))
                    ((IList)current).Add(value);
                else if (property?.CanWrite == true)
                    property.SetValue(target, value);
            }
        }
    }
}
