// Stand-in for the phone's System.Windows.Markup types the app uses: a small XAML reader that builds stand-in
// elements by reflection (XamlReader.Load, and Application.LoadComponent for the .xaml user controls), and XmlLanguage.
// Bindings and other markup extensions ({...}) and event handler attributes are skipped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public sealed class XmlLanguage
    {
        private XmlLanguage(string tag)
        {
            IetfLanguageTag = tag;
        }

        public string IetfLanguageTag { get; private set; }

        public static XmlLanguage GetLanguage(string ietfLanguageTag)
        {
            return new XmlLanguage(ietfLanguageTag);
        }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message)
        {
        }
    }

    public static class XamlReader
    {
        private const string XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml";

        private static readonly string[] PresentationClrNamespaces =
        {
            "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Documents", "System.Windows.Media",
            "System.Windows.Media.Animation", "System.Windows.Media.Imaging", "System.Windows.Shapes", "System.Windows"
        };

        private static readonly Dictionary<XName, Type> TypeCache = new Dictionary<XName, Type>();

        /// <summary>Builds the object tree the XAML text describes; x:Name'd objects can be found with FindName on the root.</summary>
        public static object Load(string xaml)
        {
            var scope = new Dictionary<string, object>();
            // Malformed XML fails in XElement.Parse with its own XmlException, where the phone's
            // XamlReader reports a XamlParseException.
            var root = Build(XElement.Parse(xaml), scope);
            SetScope(root, scope);
            return root;
        }

        internal static void LoadInto(object component, string xaml)
        {
            var scope = new Dictionary<string, object>();
            Fill(component, XElement.Parse(xaml), scope);
            SetScope(component, scope);
        }

        /// <summary>Reads "/Asm;component/Path.xaml": the file with that path (or at least that name) under the program's folder.</summary>
        internal static string ReadComponentFile(Uri resourceLocator)
        {
            var path = resourceLocator.OriginalString;
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            var relative = (component >= 0 ? path.Substring(component + ";component/".Length) : path.TrimStart('/')).Split('?')[0];
            var files = Directory.EnumerateFiles(AppContext.BaseDirectory, "*.xaml", SearchOption.AllDirectories).ToList();
            var file = files.FirstOrDefault(f => f.Replace('\\', '/').EndsWith("/" + relative, StringComparison.OrdinalIgnoreCase))
                ?? files.FirstOrDefault(f => Path.GetFileName(f).Equals(Path.GetFileName(relative), StringComparison.OrdinalIgnoreCase));
            if (file == null)
            {
                throw new FileNotFoundException("No " + relative + " under " + AppContext.BaseDirectory);
            }
            return File.ReadAllText(file);
        }

        private static void SetScope(object root, Dictionary<string, object> scope)
        {
            var element = root as FrameworkElement;
            if (element != null)
            {
                element.NameScope = scope;
            }
        }

        private static object Build(XElement element, Dictionary<string, object> scope)
        {
            var type = ResolveType(element.Name);
            if (typeof(FrameworkTemplate).IsAssignableFrom(type))
            {
                var template = (FrameworkTemplate)Activator.CreateInstance(type);
                var content = element.Elements().FirstOrDefault(c => !c.Name.LocalName.Contains('.'));
                if (content != null)
                {
                    template.Factory = () =>
                    {
                        var templateScope = new Dictionary<string, object>();
                        var root = (FrameworkElement)Build(content, templateScope);
                        root.NameScope = templateScope;
                        return root;
                    };
                }
                return template;
            }
            if (!element.HasElements && (type.IsEnum || type.IsPrimitive || type == typeof(string)))
            {
                return ConvertValue(element.Value, type);
            }
            var instance = Activator.CreateInstance(type);
            var storyboard = instance as Storyboard;
            if (storyboard != null)
            {
                storyboard.NameScope = scope;
            }
            Fill(instance, element, scope);
            return instance;
        }

        private static void Fill(object instance, XElement element, Dictionary<string, object> scope)
        {
            var type = instance.GetType();
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                var name = attribute.Name.LocalName;
                if (attribute.Name.Namespace == XamlNamespace || name == "Name")
                {
                    if (name == "Name")
                    {
                        scope[attribute.Value] = instance;
                        SetProperty(instance, "Name", attribute.Value, element);
                    }
                    continue;
                }
                if (attribute.Value.StartsWith("{"))
                {
                    continue;
                }
                int dot = name.IndexOf('.');
                if (dot < 0)
                {
                    SetProperty(instance, name, attribute.Value, element);
                }
                else
                {
                    var ownerName = attribute.Name.Namespace == XNamespace.None ? element.GetDefaultNamespace() + name.Substring(0, dot) : attribute.Name.Namespace + name.Substring(0, dot);
                    SetAttached(instance, ResolveType(ownerName), name.Substring(dot + 1), attribute.Value, element);
                }
            }

            var content = new List<KeyValuePair<object, object>>();
            foreach (var node in element.Nodes())
            {
                var text = node as XText;
                if (text != null && !string.IsNullOrWhiteSpace(text.Value))
                {
                    content.Add(new KeyValuePair<object, object>(null, text.Value.Trim()));
                }
                var child = node as XElement;
                if (child == null)
                {
                    continue;
                }
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    content.Add(BuildEntry(child, scope));
                    continue;
                }
                var owner = ResolveType(child.Name.Namespace + child.Name.LocalName.Substring(0, dot));
                var property = child.Name.LocalName.Substring(dot + 1);
                var values = child.Elements().Select(c => BuildEntry(c, scope)).ToList();
                if (!child.HasElements && !string.IsNullOrWhiteSpace(child.Value))
                {
                    values.Add(new KeyValuePair<object, object>(null, child.Value.Trim()));
                }
                if (owner.IsAssignableFrom(type))
                {
                    SetMember(instance, FindProperty(type, property), values, element);
                }
                else
                {
                    var getter = owner.GetMethod("Get" + property, BindingFlags.Public | BindingFlags.Static);
                    var collection = getter == null ? null : getter.Invoke(null, new[] { instance }) as IList;
                    foreach (var value in values)
                    {
                        if (collection != null)
                        {
                            collection.Add(value.Value);
                        }
                        else
                        {
                            SetAttached(instance, owner, property, value.Value, element);
                        }
                    }
                }
            }

            if (content.Count == 0)
            {
                return;
            }
            var contentProperty = type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).Cast<ContentPropertyAttribute>().FirstOrDefault();
            if (contentProperty == null)
            {
                AddAll(instance, content);
            }
            else
            {
                SetMember(instance, FindProperty(type, contentProperty.Name), content, element);
            }
        }

        private static KeyValuePair<object, object> BuildEntry(XElement element, Dictionary<string, object> scope)
        {
            var value = Build(element, scope);
            object key = (string)element.Attribute(XName.Get("Key", XamlNamespace)) ?? (string)element.Attribute(XName.Get("Name", XamlNamespace));
            var style = value as Style;
            if (key == null && style != null)
            {
                key = style.TargetType;
            }
            return new KeyValuePair<object, object>(key, value);
        }

        private static void SetMember(object instance, PropertyInfo property, List<KeyValuePair<object, object>> values, XElement context)
        {
            if (property == null)
            {
                return;
            }
            if (values.Count == 1 && property.CanWrite && property.PropertyType.IsInstanceOfType(values[0].Value))
            {
                property.SetValue(instance, values[0].Value);
                return;
            }
            var current = property.GetValue(instance);
            if (current is IDictionary || current is IList || (current != null && current.GetType().GetMethod("Add") != null && !(current is string)))
            {
                AddAll(current, values);
            }
            else if (values.Count > 0 && property.CanWrite)
            {
                property.SetValue(instance, ConvertValue(values[0].Value, property.PropertyType, context));
            }
        }

        private static void AddAll(object collection, List<KeyValuePair<object, object>> values)
        {
            foreach (var value in values)
            {
                var dictionary = collection as IDictionary;
                var list = collection as IList;
                if (dictionary != null)
                {
                    dictionary[value.Key ?? value.Value] = value.Value;
                }
                else if (list != null)
                {
                    list.Add(value.Value is string && collection is InlineCollection ? new Run { Text = (string)value.Value } : value.Value);
                }
                else
                {
                    collection.GetType().GetMethod("Add").Invoke(collection, new[] { value.Value });
                }
            }
        }

        private static void SetProperty(object instance, string name, string value, XElement context)
        {
            var property = FindProperty(instance.GetType(), name);
            // An attribute that names no writable property is dropped silently in this stub,
            // unlike the phone's XAML parser, which fails with a XamlParseException on an unknown
            // attribute.
            if (property != null && property.CanWrite)
            {
                property.SetValue(instance, ConvertValue(value, property.PropertyType, context));
            }
        }

        private static void SetAttached(object instance, Type owner, string name, object value, XElement context)
        {
            var setter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsInstanceOfType(instance));
            // When the owner has no matching static Set method, the attached value is dropped
            // silently, unlike the phone's parser, which rejects an unknown attached property.
            if (setter != null)
            {
                setter.Invoke(null, new[] { instance, ConvertValue(value, setter.GetParameters()[1].ParameterType, context) });
            }
        }

        private static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property;
                }
            }
            return null;
        }

        private static Type ResolveType(XName name)
        {
            Type type;
            lock (TypeCache)
            {
                if (TypeCache.TryGetValue(name, out type))
                {
                    return type;
                }
            }
            var ns = name.NamespaceName;
            IEnumerable<string> candidates;
            if (ns.StartsWith("clr-namespace:"))
            {
                candidates = new[] { ns.Substring("clr-namespace:".Length).Split(';')[0] + "." + name.LocalName };
            }
            else if (ns == XamlNamespace)
            {
                candidates = new[] { "System." + name.LocalName };
            }
            else
            {
                candidates = PresentationClrNamespaces.Select(n => n + "." + name.LocalName);
            }
            var assemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
            int assembly = ns.IndexOf(";assembly=", StringComparison.Ordinal);
            if (assembly >= 0 && !assemblies.Any(a => a.GetName().Name == ns.Substring(assembly + ";assembly=".Length)))
            {
                assemblies.Add(Assembly.Load(new AssemblyName(ns.Substring(assembly + ";assembly=".Length))));
            }
            type = candidates.SelectMany(c => assemblies.Select(a => a.GetType(c))).FirstOrDefault(t => t != null);
            if (type == null)
            {
                throw new XamlParseException("Unknown XAML type " + name);
            }
            lock (TypeCache)
            {
                TypeCache[name] = type;
            }
            return type;
        }

        internal static object ConvertValue(object value, Type type)
        {
            return ConvertValue(value, type, null);
        }

        private static object ConvertValue(object value, Type type, XElement context)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            var text = value as string;
            if (text == null)
            {
                return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            }
            Func<double[]> parts = () => text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
            if (type == typeof(object) || type == typeof(string))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(double))
            {
                return text == "Auto" ? double.NaN : double.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Thickness))
            {
                var p = parts();
                return p.Length == 1 ? new Thickness(p[0]) : p.Length == 2 ? new Thickness(p[0], p[1], p[0], p[1]) : new Thickness(p[0], p[1], p[2], p[3]);
            }
            if (type == typeof(CornerRadius))
            {
                // Only the first number is kept, so "4,4,0,0" gives a radius of 4 on every corner,
                // where the phone gives each corner its own value.
                return new CornerRadius(parts()[0]);
            }
            if (type == typeof(Point))
            {
                var p = parts();
                return new Point(p[0], p[1]);
            }
            if (type == typeof(Rect))
            {
                var p = parts();
                return new Rect(p[0], p[1], p[2], p[3]);
            }
            if (type == typeof(GridLength))
            {
                if (text == "Auto")
                {
                    return GridLength.Auto;
                }
                if (text.EndsWith("*"))
                {
                    return new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star);
                }
                return new GridLength(double.Parse(text, CultureInfo.InvariantCulture));
            }
            if (type == typeof(TimeSpan))
            {
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Duration))
            {
                // "Forever" becomes Duration.Automatic here, unlike the phone, which gives
                // Duration.Forever for it.
                return text == "Automatic" || text == "Forever" ? Duration.Automatic : new Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
            }
            if (type == typeof(KeyTime))
            {
                return KeyTime.FromTimeSpan(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
            }
            if (type == typeof(Color))
            {
                return Colors.Parse(text);
            }
            if (type.IsAssignableFrom(typeof(SolidColorBrush)))
            {
                return new SolidColorBrush(Colors.Parse(text));
            }
            if (type == typeof(FontWeight))
            {
                return typeof(FontWeights).GetProperty(text).GetValue(null);
            }
            if (type == typeof(FontFamily))
            {
                return new FontFamily(text);
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            if (type.IsAssignableFrom(typeof(BitmapImage)))
            {
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            }
            if (type == typeof(PropertyPath))
            {
                return new PropertyPath(text);
            }
            if (type == typeof(Type))
            {
                int colon = text.IndexOf(':');
                var ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(text.Substring(0, colon));
                return ResolveType(ns + text.Substring(colon + 1));
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
