// Stand-in for Silverlight's XAML parser: builds an embedded .xaml onto its component by
// reflection over this library's types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal class XamlLoader
    {
        private static readonly XNamespace _x = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] _namespaces = { "System.Windows", "System.Windows.Controls",
            "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Animation" };
        private object _component;
        private Dictionary<string, object> _names = new Dictionary<string, object>();
        private List<Timeline> _timelines = new List<Timeline>();

        public XamlLoader(object component)
        {
            _component = component;
        }

        // "/Assembly;component/File.xaml" names a resource embedded in that assembly
        public void Load(Uri uri)
        {
            string path = uri.OriginalString;
            int split = path.IndexOf(";component/");
            Assembly assembly = Assembly.Load(path.Substring(1, split - 1));
            using (Stream stream = assembly.GetManifestResourceStream(path.Substring(split + 11)))
            {
                fill(_component, XDocument.Load(stream).Root);
            }
            for (int i = 0; i < _timelines.Count; i++)
                if (_timelines[i].TargetName != null)
                    _timelines[i].Target = (DependencyObject)_names[_timelines[i].TargetName];
            if (_component is FrameworkElement)
                ((FrameworkElement)_component).NameScope = _names;
        }

        private void fill(object target, XElement element)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration)
                    continue;
                if (attribute.Name.Namespace == _x)
                {
                    if (attribute.Name.LocalName == "Name" || attribute.Name.LocalName == "Key")
                        _names[attribute.Value] = target;
                    if (attribute.Name.LocalName == "Name" && target is FrameworkElement)
                        ((FrameworkElement)target).Name = attribute.Value;
                    continue;
                }
                setMember(target, attribute.Name.LocalName, attribute.Value);
            }
            foreach (XElement child in element.Elements())
            {
                // A property element (<Grid.Resources>) holds the property's values
                string name = child.Name.LocalName;
                int dot = name.IndexOf('.');
                if (dot > 0)
                {
                    foreach (XElement value in child.Elements())
                        add(target, name.Substring(dot + 1), value);
                }
                else
                    add(target, target is Panel || target is Storyboard ? "Children" : "Content", child);
            }
        }

        // Into a collection or dictionary property if there is one, else set the property
        private void add(object target, string property, XElement element)
        {
            object child = create(element);
            PropertyInfo info = target.GetType().GetProperty(property);
            object current = info.GetValue(target);
            if (current is IDictionary)
                ((IDictionary)current).Add((string)element.Attribute(_x + "Key") ?? (string)element.Attribute(_x + "Name"), child);
            else if (current is IList)
                ((IList)current).Add(child);
            else
                info.SetValue(target, child);
        }

        private object create(XElement element)
        {
            Type type = findType(element.Name.LocalName);
            object created = !element.HasElements && element.Value.Trim() != ""
                ? convert(element.Value.Trim(), type) : Activator.CreateInstance(type);
            if (created is Timeline)
                _timelines.Add((Timeline)created);
            fill(created, element);
            return created;
        }

        /// <summary>
        /// Element and attached-property owner names are looked up only among this assembly's types
        /// in the five listed namespaces, and xmlns mappings are ignored. Silverlight's parser
        /// resolves them through their XML namespaces, including clr-namespace mappings to other
        /// assemblies, and reports an unknown name with XamlParseException rather than
        /// InvalidOperationException.
        /// </summary>
        private static Type findType(string name)
        {
            for (int i = 0; i < _namespaces.Length; i++)
            {
                Type type = typeof(XamlLoader).Assembly.GetType(_namespaces[i] + "." + name);
                if (type != null)
                    return type;
            }
            throw new InvalidOperationException("Unknown XAML element " + name);
        }

        // An attached property (Storyboard.TargetName), an event onto the component's method, or
        // a property
        private void setMember(object target, string name, string value)
        {
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                MethodInfo setter = findType(name.Substring(0, dot)).GetMethod("Set" + name.Substring(dot + 1));
                setter.Invoke(null, new object[] { target, convert(value, setter.GetParameters()[1].ParameterType) });
                return;
            }
            EventInfo e = target.GetType().GetEvent(name);
            if (e != null)
            {
                e.AddEventHandler(target, Delegate.CreateDelegate(e.EventHandlerType, _component, value));
                return;
            }
            PropertyInfo property = target.GetType().GetProperty(name);
            if (property == null)
                throw new InvalidOperationException("Unknown XAML member " + target.GetType().Name + "." + name);
            property.SetValue(target, convert(value, property.PropertyType));
        }

        private static object convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Brush))
                return new SolidColorBrush((Color)convert(text, typeof(Color)));
            if (type == typeof(Color) && text.StartsWith("#"))
            {
                // Only an eight-digit #AARRGGBB is read as written; a six-digit #RRGGBB comes out
                // with alpha 0 in this stub, while Silverlight's parser makes it opaque.
                uint argb = uint.Parse(text.Substring(1), NumberStyles.HexNumber);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(Duration))
                return new Duration(TimeSpan.Parse(text, CultureInfo.InvariantCulture));
            // Only the form {Binding path} is handled: all text after the word Binding becomes the
            // path. Settings such as Mode= or Converter=, which Silverlight's parser reads, end up
            // in the path text here.
            if (type == typeof(Binding))
                return new Binding(text.Trim('{', '}').Substring("Binding".Length).Trim());
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(PropertyPath))
                return new PropertyPath(text);
            if (type == typeof(Thickness) || type == typeof(Point))
            {
                string[] parts = text.Split(',');
                double[] n = new double[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                    n[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
                if (type == typeof(Point))
                    return new Point(n[0], n[1]);
                if (n.Length == 1)
                    return new Thickness(n[0]);
                if (n.Length == 2)
                    return new Thickness(n[0], n[1], n[0], n[1]);
                return new Thickness(n[0], n[1], n[2], n[3]);
            }
            // A named value: a static member of the type or of its plural (Colors.White,
            // Cursors.Hand, RepeatBehavior.Forever)
            Type plural = type.Assembly.GetType(type.FullName + "s");
            PropertyInfo named = type.GetProperty(text, BindingFlags.Public | BindingFlags.Static);
            if (named == null && plural != null)
                named = plural.GetProperty(text, BindingFlags.Public | BindingFlags.Static);
            if (named != null)
                return named.GetValue(null);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }
}
