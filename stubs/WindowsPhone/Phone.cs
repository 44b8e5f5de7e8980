// Stands in for the phone's own assemblies: Microsoft.Phone's pages, frame and navigation, the
// application service and app bar, the toolkit's ContextMenu, the Marketplace review task, and
// XNA's MediaLibrary. Launch, Switch, Close and Tap are the host's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        public ApplicationBar ApplicationBar { get; set; }

        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; } = new NavigationContext();
    }

    /// <summary>
    /// Shows one page at a time; Navigate creates the page whose XAML the URI names, GoBack shows
    /// the previous one. Both happen on the Dispatcher, as on the phone.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public event EventHandler<NavigationEventArgs> Navigated;

        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Open(source.OriginalString));
            return true;
        }

        public void GoBack()
        {
            Dispatcher.BeginInvoke(() => Show(backStack.Pop()));
        }

        private void Open(string source)
        {
            string[] parts = source.Split(new[] { '?' }, 2);
            Assembly app = Application.Current.GetType().Assembly;
            XElement xaml = XamlLoader.Read(app, parts[0].TrimStart('/'));
            if (xaml == null)
            {
                // The args carry no Exception or Uri and have no Handled flag, unlike the phone's
                // NavigationFailedEventArgs.
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return;
            }
            Type type = app.GetType((string)xaml.Attribute(XamlLoader.X + "Class"));
            PhoneApplicationPage page = (PhoneApplicationPage)Activator.CreateInstance(type);
            foreach (string pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
            {
                int equals = pair.IndexOf('=');
                page.NavigationContext.QueryString[pair.Substring(0, equals)] = pair.Substring(equals + 1);
            }
            page.NavigationService = new NavigationService(this);
            if (Content != null)
                backStack.Push((PhoneApplicationPage)Content);
            Show(page);
        }

        /// <summary>
        /// Raises Navigated and Loaded but calls no OnNavigatedTo or OnNavigatedFrom on the pages,
        /// unlike the phone's frame.
        /// </summary>
        private void Show(PhoneApplicationPage page)
        {
            Content = page;
            Navigated?.Invoke(this, new NavigationEventArgs());
            page.RaiseLoaded();
        }
    }

    [ContentProperty("Items")]
    public class ContextMenu : FrameworkElement
    {
        public ContextMenu()
        {
            Items = new UIElementCollection(this);
        }

        public UIElementCollection Items { get; }
    }

    public class MenuItem : FrameworkElement
    {
        public object Header { get; set; }

        public object CommandParameter { get; set; }

        public event RoutedEventHandler Click;

        public void Tap()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    /// <summary>
    /// The menu becomes the element's child, so that it shares the element's DataContext.
    /// </summary>
    public static class ContextMenuService
    {
        /// <summary>
        /// The menu becomes a child at once, so the host prints and taps its items along with the
        /// element, unlike the toolkit, where the menu opens only on a tap-and-hold.
        /// </summary>
        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            ((FrameworkElement)element).Adopt(value);
        }
    }
}

namespace System.Windows.Navigation
{
    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            this.frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return frame.Navigate(source);
        }

        public void GoBack()
        {
            frame.GoBack();
        }
    }

    public sealed class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationEventArgs : EventArgs { }

    public class NavigationFailedEventArgs : EventArgs { }
}

namespace Microsoft.Phone.Shell
{
    /// <summary>
    /// The application's lifetime events; App.xaml creates it.
    /// </summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService()
        {
            Current = this;
        }

        public static PhoneApplicationService Current { get; private set; }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        public event EventHandler<ClosingEventArgs> Closing;

        public void Launch()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        /// <summary>
        /// The user switches away from the app and back.
        /// </summary>
        public void Switch()
        {
            // Fires Deactivated and then Activated back to back with the app still in memory; the
            // args carry no IsApplicationInstancePreserved, unlike the phone's.
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
            Activated?.Invoke(this, new ActivatedEventArgs());
        }

        public void Close()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }

    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }

    public class ActivatedEventArgs : EventArgs { }

    public class DeactivatedEventArgs : EventArgs { }

    public class ClosingEventArgs : EventArgs { }

    [ContentProperty("Buttons")]
    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
    }

    public class ApplicationBarIconButton
    {
        public Uri IconUri { get; set; }

        public string Text { get; set; }

        public event EventHandler Click;

        public void Tap()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class MarketplaceReviewTask
    {
        public void Show()
        {
            Console.WriteLine("[Marketplace] 已打开本应用的评价页");
        }
    }
}

namespace Microsoft.Phone.Info
{
    /// <summary>
    /// Nothing of this namespace is used; the app only names it in a using.
    /// </summary>
    public static class DeviceStatus
    {
    }
}

namespace Microsoft.Xna.Framework.Media
{
    /// <summary>
    /// The picture library is the user's Pictures folder.
    /// </summary>
    public class MediaLibrary
    {
        /// <summary>
        /// Returns nothing and writes a file by that name into the Pictures folder, replacing any
        /// file already there, unlike XNA's, which returns the saved Picture.
        /// </summary>
        public void SavePicture(string name, Stream source)
        {
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures, Environment.SpecialFolderOption.Create);
            using (FileStream picture = File.Create(Path.Combine(folder, name)))
            {
                source.CopyTo(picture);
            }
        }
    }
}
