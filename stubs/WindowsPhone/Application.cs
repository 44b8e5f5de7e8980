// Stands in for Silverlight's System.Windows: the application object, MessageBox and the base
// types of the elements, as far as the app and its XAML use them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Interop;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>
        /// Builds the elements of the XAML embedded under the locator's name onto the component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            XamlLoader loader = new XamlLoader(component);
            loader.Apply(component, XamlLoader.Read(component.GetType().Assembly, path.Substring(path.IndexOf("component/") + 10)));
        }

        /// <summary>
        /// Raises UnhandledException; true when a handler marked it handled.
        /// </summary>
        internal bool Handle()
        {
            ApplicationUnhandledExceptionEventArgs e = new ApplicationUnhandledExceptionEventArgs();
            UnhandledException?.Invoke(this, e);
            return e.Handled;
        }
    }

    /// <summary>
    /// Carries only Handled, unlike Silverlight's args, which also give the ExceptionObject, so
    /// handlers here cannot see what was thrown.
    /// </summary>
    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    /// <summary>
    /// Holds only OK, unlike Silverlight's enum, which also has OKCancel.
    /// </summary>
    public enum MessageBoxButton { OK }

    /// <summary>
    /// Prints caption and text on the host's screen; the user answers OK.
    /// </summary>
    public static class MessageBox
    {
        /// <summary>
        /// Returns nothing and only writes a line to the console, unlike Silverlight's
        /// MessageBox.Show, which shows a dialog, waits for the user and returns a
        /// MessageBoxResult.
        /// </summary>
        public static void Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[" + caption + "] " + messageBoxText);
        }
    }

    public class DependencyProperty
    {
        public static readonly object UnsetValue = new object();
    }

    public enum Visibility { Visible, Collapsed }

    public class RoutedEventArgs : EventArgs { }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class DependencyObject
    {
        public Threading.Dispatcher Dispatcher
        {
            get { return Threading.Dispatcher.UI; }
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        internal readonly List<FrameworkElement> Kids = new List<FrameworkElement>();
        internal readonly List<Binding> Bindings = new List<Binding>();
        private object dataContext;

        public DependencyObject Parent { get; private set; }

        public string Name { get; set; }

        public object Tag { get; set; }

        /// <summary>
        /// Inherited from the parent unless set; setting it evaluates the bindings below.
        /// </summary>
        public object DataContext
        {
            get { return dataContext ?? (Parent as FrameworkElement)?.DataContext; }
            set
            {
                dataContext = value;
                UpdateBindings();
            }
        }

        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            if (Name == name)
                return this;
            foreach (FrameworkElement kid in Kids)
            {
                object found = kid.FindName(name);
                if (found != null)
                    return found;
            }
            return null;
        }

        internal void Adopt(FrameworkElement kid)
        {
            kid.Parent = this;
            Kids.Add(kid);
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }

        internal void UpdateBindings()
        {
            object source = DataContext;
            if (source == null)
                return;
            foreach (Binding binding in Bindings)
                binding.Target.SetValue(this, XamlLoader.Convert(binding.Evaluate(source), binding.Target.PropertyType));
            foreach (FrameworkElement kid in Kids.ToArray())
                kid.UpdateBindings();
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Markup
{
    /// <summary>
    /// Names the property that a XAML element's content goes to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
