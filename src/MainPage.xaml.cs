/*
 * Code-behind for the main page, bound to the shared view model. The page shows a waiting panel
 * until the coupon list has loaded, then lets the user download, view, delete or export coupon
 * images. On load it relists the stored files and starts the web download only when no list is
 * loaded yet; IsMainDataLoaded change notifications then hide or show the waiting panel. Ticking
 * an item's check box downloads that image into isolated storage with a progress bar, finding
 * sibling controls by their position in the parent StackPanel. Context-menu items delete a stored
 * file and reset matching coupon entries, or copy the file to the phone's picture library.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using System.IO;
using System.ComponentModel;
using Microsoft.Xna.Framework.Media;


namespace midano
{
    public partial class MainPage : PhoneApplicationPage
    {
        // 构造函数
        public MainPage()
        {
            InitializeComponent();

            // 将页面的 DataContext 属性设置为 ViewModel 的
            this.DataContext = App.ViewModel;
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);

            // This keeps the waiting panel in step with IsMainDataLoaded, which
            // wc_OpenReadCompleted sets to true on both success and error.
            App.ViewModel.PropertyChanged += new PropertyChangedEventHandler(ViewModel_PropertyChanged);
        }

        private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other property names are ignored; only the load flag drives spWaiting.
            if (e.PropertyName == "IsMainDataLoaded")
            {
                if (App.ViewModel.IsMainDataLoaded == true)
                {
                    spWaiting.Visibility = Visibility.Collapsed;
                }
                else
                {
                    spWaiting.Visibility = Visibility.Visible;
                }
            }
        }

        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Stored files are listed first because the web download's completion handler marks a
            // coupon as downloaded by comparing it against MyCouponItems.
            App.ViewModel.LoadMyCoupon();

            // When the flag is already true, the setter raises no change, so the panel is hidden
            // directly in the else branch.
            if (App.ViewModel.IsMainDataLoaded == false)
            {
                App.ViewModel.LoadMainData();
            }
            else
            {
                spWaiting.Visibility = Visibility.Collapsed;
            }

        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // Clearing the flag first raises a change that shows the waiting panel; the completion
            // handler later sets it back to true, which hides the panel.
            App.ViewModel.IsMainDataLoaded = false;
            App.ViewModel.LoadMainData();
        }

        private void btnAbout_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/AboutPage.xaml", UriKind.Relative));
        }

        private void ButtonUrl_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag becomes the f query value that PrintPage reads; div=url tells it to
            // load from the web, and div=file from isolated storage.
            this.NavigationService.Navigate(new Uri("/PrintPage.xaml?div=url&f="
                + ((Button)sender).Tag.ToString(), UriKind.Relative));
        }
        private void ButtonFile_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/PrintPage.xaml?div=file&f="
                 + ((Button)sender).Tag.ToString(), UriKind.Relative));
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

            // The item template must hold the check box, message text and progress bar at child
            // indexes 0, 1 and 2 of one StackPanel; any other layout makes these casts throw.
            CheckBox cb = (CheckBox)sender;
            StackPanel sp = (StackPanel)cb.Parent;
            TextBlock tbmsg = (TextBlock)sp.Children[1];
            ProgressBar myProgressBar = (ProgressBar)sp.Children[2];
            WebClient client = new WebClient();
            // Disabling the box stops a second download of the same image while this one runs.
            cb.IsEnabled = false;
            client.OpenReadCompleted += new OpenReadCompletedEventHandler(client_OpenReadCompleted);
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            // The progress bar travels as user state, so both callbacks can reach this item's
            // controls without fields.
            client.OpenReadAsync(new Uri(cb.Tag.ToString()), myProgressBar);
            tbmsg.Foreground = new SolidColorBrush(Colors.Blue);
            tbmsg.Text = "下载中. . .";
            myProgressBar.Visibility = Visibility.Visible;
        }

        void client_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // From the user state the handler walks up to the parent StackPanel and back down to
            // the check box, whose Tag still holds the download address.
            ProgressBar myProgressBar = (ProgressBar)e.UserState;
            StackPanel sp = (StackPanel)myProgressBar.Parent;
            CheckBox chb = (CheckBox)sp.Children[0];
            TextBlock tbmsg = (TextBlock)sp.Children[1];

            if (e.Error == null)
            {
                // open for write
                using IsolatedStorageFile isolatedStore =
                    IsolatedStorageFile.GetUserStoreForApplication();

                // The whole response length is requested as space; if the quota cannot be raised,
                // nothing is written and the box is reset so the user can retry.
                if (IncreaseIsolatedStorageSpace(e.Result.Length))
                {
                    string strUrl = chb.Tag.ToString();
                    // The stored file name is the URL's last segment, e.g. /img/a.jpg gives a.jpg;
                    // LoadMyCoupon lists this name, and the delete handler matches it with a
                    // leading slash.
                    string strFile = strUrl.Substring(strUrl.LastIndexOf("/") + 1);

                    // open isolated storage file
                    using (IsolatedStorageFileStream isolatedStoreFile =
                         new IsolatedStorageFileStream(strFile, FileMode.Create, isolatedStore))
                    {
                        // The buffer is sized to the whole response, and FileMode.Create replaces
                        // any older file with the same name.
                        long imageSize = e.Result.Length;
                        byte[] buffer = new byte[imageSize];

                        // read image file from the http response
                        e.Result.Read(buffer, 0, buffer.Length);

                        // save to the local isolated storage file
                        isolatedStoreFile.Write(buffer, 0, buffer.Length);
                    }

                    myProgressBar.Visibility = Visibility.Collapsed;
                    chb.Visibility = Visibility.Collapsed;
                    tbmsg.Foreground = new SolidColorBrush(Colors.Red);
                    tbmsg.Text = "已下载";

                    // Relisting stored files is queued on the UI dispatcher, so it runs after the
                    // file stream has been closed.
                    this.Dispatcher.BeginInvoke(() => { App.ViewModel.LoadMyCoupon(); });

                }
                else
                {
                    myProgressBar.Visibility = Visibility.Collapsed;
                    chb.IsEnabled = true;
                    chb.IsChecked = false;
                    tbmsg.Text = "空间不足";
                }
                // The response stream is closed after both quota outcomes.
                e.Result.Close();
            }
            else
            {
                // A failed download resets the row the same way as a quota refusal, but with an
                // error text.
                myProgressBar.Visibility = Visibility.Collapsed;
                chb.IsEnabled = true;
                chb.IsChecked = false;
                tbmsg.Text = "Error!";
            }

        }
        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            ProgressBar myProgressBar = (ProgressBar)e.UserState;
            // Each progress event updates only the bar of the item whose download raised it, found
            // through the user state.
            myProgressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Returns true when the store already has quotaSizeDemand bytes free. Otherwise it asks to
        /// raise the quota by that amount over the current quota and returns whether the request
        /// was granted. Example: quota 5 MB, 1 MB free, 3 MB needed leads to a request for 8 MB.
        /// </summary>
        protected bool IncreaseIsolatedStorageSpace(long quotaSizeDemand)
        {
            // Calculate available size before quota increase request
            using IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
            long availableSize = iso.AvailableFreeSpace;

            if (quotaSizeDemand > availableSize)
            {
                // Try increasing isolated storage quota size
                if (!iso.IncreaseQuotaTo(iso.Quota + quotaSizeDemand))
                {
                    // Denied
                    return false;
                }
                else
                {
                    return true;
                }
            }
            else
                return true;

        }

        private void miDel_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Phone.Controls.MenuItem menuItem = (Microsoft.Phone.Controls.MenuItem)sender;
            //删除文件
            using (IsolatedStorageFile isolatedStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string strFile = menuItem.CommandParameter.ToString();
                // A file that is already gone is skipped, but coupon entries are still reset and
                // the list is still rebuilt.
                if (isolatedStore.FileExists(strFile) == true)
                {
                    isolatedStore.DeleteFile(strFile);
                }

                //修改对应的图片状态
                if (App.ViewModel.CouponItems.Count > 0)
                {
                    // Every coupon URL whose last segment is this file name, e.g. ".../a.jpg" but not ".../ba.jpg".
                    var matchingItems = App.ViewModel.CouponItems.Where(t => t.ImageUrl.EndsWith("/" + strFile)).ToList();
                    if (matchingItems.Count > 0)
                    {
                        matchingItems.ForEach(t => t.IsDownloaded = false);
                        // IsDownloaded raises no change notification, so the list is rebound to
                        // make its templates read the new values.
                        lbMain.ItemsSource = null;
                        lbMain.ItemsSource = App.ViewModel.CouponItems;
                    }
                }
                // Rebuilds MyCouponItems from the files now in the store.
                App.ViewModel.LoadMyCoupon();
            }
        }
        private void miSave_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Phone.Controls.MenuItem menuItem = (Microsoft.Phone.Controls.MenuItem)sender;
            using (IsolatedStorageFile isolatedStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string strFile = menuItem.CommandParameter.ToString();
                // Only an existing file is exported, under its stored name, and the confirmation
                // appears only in that case.
                if (isolatedStore.FileExists(strFile) == true)
                {
                    using (IsolatedStorageFileStream isostream = isolatedStore.OpenFile(strFile, FileMode.Open, FileAccess.Read))
                    {
                        MediaLibrary mdl = new MediaLibrary();
                        mdl.SavePicture(strFile, isostream);
                    }
                    MessageBox.Show(Common.AppMsg.Const_Msg03, Common.AppConst.Const_MsgTitle_Info, MessageBoxButton.OK);
                }

            }
        }

        private void btnReview_Click(object sender, EventArgs e)
        {
            // Opens the same store review screen as the about page.
            Microsoft.Phone.Tasks.MarketplaceReviewTask review = new Microsoft.Phone.Tasks.MarketplaceReviewTask();
            review.Show();
        }
    }
}
