// The host example: stands in for the phone that runs the app. It starts the app at the manifest's
// DefaultTask page, prints the screen and takes the user's taps from standard input: a number taps
// that element, "back" is the back key, "switch" leaves the app and comes back, "quit" ends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using midano;

namespace Phone
{
    public static class Host
    {
        /// <summary>
        /// What can be tapped on the last printed screen, numbered from 1.
        /// </summary>
        public static readonly List<object> Tappables = new List<object>();

        public static PhoneApplicationPage Page
        {
            get { return (PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content; }
        }

        public static void Start()
        {
            XElement manifest = XElement.Load(Path.Combine(AppContext.BaseDirectory, "WMAppManifest.xml"));
            string page = (string)manifest.Descendants("DefaultTask").First().Attribute("NavigationPage");
            App app = new App();
            PhoneApplicationService.Current.Launch();
            app.RootFrame.Navigate(new Uri("/" + page, UriKind.Relative));
            Dispatcher.RunUntilIdle();
        }

        public static void Tap(object element)
        {
            ((dynamic)element).Tap();
            Dispatcher.RunUntilIdle();
        }

        /// <summary>
        /// The back key: false when it leaves the first page, which closes the app.
        /// </summary>
        public static bool Back()
        {
            PhoneApplicationFrame frame = (PhoneApplicationFrame)Application.Current.RootVisual;
            if (!frame.CanGoBack)
            {
                PhoneApplicationService.Current.Close();
                return false;
            }
            frame.GoBack();
            Dispatcher.RunUntilIdle();
            return true;
        }

        public static void Switch()
        {
            PhoneApplicationService.Current.Switch();
            Dispatcher.RunUntilIdle();
        }

        /// <summary>
        /// The current page's visible texts and images, and what can be tapped, numbered.
        /// </summary>
        public static string Screen()
        {
            StringBuilder screen = new StringBuilder("==== " + Page.GetType().Name + " ====\n");
            Tappables.Clear();
            Print(Page, screen);
            foreach (ApplicationBarIconButton button in Page.ApplicationBar?.Buttons ?? new object[0])
                Add(screen, button, "应用栏 " + button.Text);
            return screen.ToString();
        }

        private static void Print(DependencyObject element, StringBuilder screen)
        {
            if (((UIElement)element).Visibility == Visibility.Collapsed)
                return;
            if (element is TextBlock text)
                screen.AppendLine(text.Text);
            else if (element is Image image && image.Source is BitmapImage source)
                screen.AppendLine("图片 " + (source.UriSource?.ToString() ?? source.Bytes.Length + " 字节"));
            else if (element is CheckBox box && box.IsEnabled)
                Add(screen, box, "复选框");
            else if (element is Button)
                Add(screen, element, "按钮");
            else if (element is MenuItem item)
                Add(screen, item, "菜单 " + item.Header);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                Print(VisualTreeHelper.GetChild(element, i), screen);
        }

        private static void Add(StringBuilder screen, object element, string what)
        {
            Tappables.Add(element);
            screen.AppendLine("[" + Tappables.Count + "] " + what);
        }

        public static void Main()
        {
            Console.OutputEncoding = Encoding.UTF8;
            Start();
            Console.Write(Screen());
            string line;
            while ((line = Console.ReadLine()) != null && line != "quit")
            {
                if (line == "back" && !Back())
                    break;
                if (line == "switch")
                    Switch();
                else if (int.TryParse(line, out int number) && number >= 1 && number <= Tappables.Count)
                    Tap(Tappables[number - 1]);
                Console.Write(Screen());
            }
        }
    }
}
