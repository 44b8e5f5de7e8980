// Stands in for Silverlight's XAML parser and data binding: builds elements from the embedded XAML,
// and {Binding Path[, Converter={StaticResource Key}]} with System.Windows.Data's types.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces = { "System.Windows.Controls.", "System.Windows." };

        /// <summary>
        /// The page or application whose XAML this is: it owns the event handlers.
        /// </summary>
        private readonly object root;

        internal XamlLoader(object root)
        {
            this.root = root;
        }

        internal static XElement Read(Assembly assembly, string name)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
            {
                return stream == null ? null : XElement.Load(stream);
            }
        }

        internal object Create(XElement element)
        {
            object created = Activator.CreateInstance(TypeOf(element.Name));
            Apply(created, element);
            return created;
        }

        private Type TypeOf(XName name)
        {
            string ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:"))
            {
                string full = ns.Substring(14).Split(';')[0] + "." + name.LocalName;
                return root.GetType().Assembly.GetType(full) ?? typeof(Application).Assembly.GetType(full, true);
            }
            return DefaultNamespaces.Select(n => typeof(Application).Assembly.GetType(n + name.LocalName)).First(t => t != null);
        }

        internal void Apply(object target, XElement element)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.Name == X + "Name")
                    ((FrameworkElement)target).Name = attribute.Value;
                else if (!attribute.IsNamespaceDeclaration && attribute.Name.Namespace != X)
                    SetMember(target, attribute.Name.LocalName, attribute.Value);
            }
            foreach (XElement child in element.Elements())
            {
                string[] parts = child.Name.LocalName.Split('.');
                if (parts.Length == 1)
                    AddContent(target, Create(child));
                else
                    SetPropertyElement(target, TypeOf(child.Name.Namespace + parts[0]), parts[1], child);
            }
        }

        private void SetMember(object target, string name, string text)
        {
            EventInfo ev = target.GetType().GetEvent(name);
            PropertyInfo property = target.GetType().GetProperty(name);
            // Only {Binding Name} with an optional Converter matches; other binding forms, such as
            // Mode or ConverterParameter, fall through and are converted as plain text, unlike
            // Silverlight's parser.
            Match binding = Regex.Match(text, @"^\{Binding (\w+)(?:, Converter=(\{StaticResource \w+\}))?\}$");
            if (ev != null)
                ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, root, text));
            else if (binding.Success)
                ((FrameworkElement)target).Bindings.Add(new Binding { Target = property, Path = binding.Groups[1].Value, Converter = (IValueConverter)Resource(binding.Groups[2].Value) });
            else
                property.SetValue(target, Resource(text) ?? Convert(text, property.PropertyType));
        }

        /// <summary>
        /// The application resource that "{StaticResource Key}" names, else null.
        /// </summary>
        private static object Resource(string text)
        {
            Match key = Regex.Match(text, @"^\{StaticResource (\w+)\}$");
            // Looks only in Application.Current.Resources, and a missing key throws
            // KeyNotFoundException; page and element resources are not searched as they are in
            // Silverlight.
            return key.Success ? Application.Current.Resources[key.Groups[1].Value] : null;
        }

        private void SetPropertyElement(object target, Type owner, string name, XElement element)
        {
            PropertyInfo property = target.GetType().GetProperty(name);
            XElement first = element.Elements().FirstOrDefault();
            if (property == null)
                owner.GetMethod("Set" + name).Invoke(null, new[] { target, Create(first) });
            else if (property.PropertyType == typeof(DataTemplate))
                property.SetValue(target, new DataTemplate(this, first.Elements().First()));
            else if (property.GetValue(target) is IDictionary dictionary)
                foreach (XElement item in element.Elements())
                    dictionary.Add((string)item.Attribute(X + "Key"), Create(item));
            else
                foreach (XElement item in element.Elements())
                    Add(target, property, Create(item));
        }

        private static void AddContent(object target, object content)
        {
            ContentPropertyAttribute attribute = target.GetType().GetCustomAttribute<ContentPropertyAttribute>(true);
            Add(target, target.GetType().GetProperty(attribute.Name), content);
        }

        /// <summary>
        /// Adds the content to a collection property, else sets the property to it.
        /// </summary>
        private static void Add(object target, PropertyInfo property, object content)
        {
            if (property.GetValue(target) is IList list)
                list.Add(content);
            else
                property.SetValue(target, content);
        }

        /// <summary>
        /// Converts attribute text or a bound value to the property's type.
        /// </summary>
        internal static object Convert(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            string text = value.ToString();
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(ImageSource))
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            // Types with no case above, such as Brush from a colour name like Red, reach
            // ChangeType and throw, where Silverlight's parser uses type converters.
            return System.Convert.ChangeType(text, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }

    public class DataTemplate
    {
        private readonly XamlLoader loader;
        private readonly XElement template;

        internal DataTemplate(XamlLoader loader, XElement template)
        {
            this.loader = loader;
            this.template = template;
        }

        public DependencyObject LoadContent()
        {
            return (DependencyObject)loader.Create(template);
        }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>
    /// A one-way binding of a target property to a property of the DataContext.
    /// </summary>
    internal class Binding
    {
        internal PropertyInfo Target;
        internal string Path;
        internal IValueConverter Converter;

        /// <summary>
        /// Read only when UpdateBindings runs; a later PropertyChanged on the source does not
        /// update the target, unlike Silverlight's Binding.
        /// </summary>
        internal object Evaluate(object source)
        {
            object value = source.GetType().GetProperty(Path).GetValue(source);
            return Converter == null ? value : Converter.Convert(value, Target.PropertyType, null, CultureInfo.CurrentCulture);
        }
    }
}
