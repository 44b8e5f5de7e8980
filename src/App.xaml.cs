using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Net.NetworkInformation;
using Microsoft.Phone.Info;
using System.Collections.ObjectModel;
using System.Linq;

using System.Windows.Navigation;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace midano
{
    public partial class App : Application
    {
        /// <summary>
        /// 提供对电话应用程序的根框架的轻松访问。
        /// </summary>
        /// <returns>电话应用程序的根框架。</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        #region View Model

        /// <summary>
        /// One shared instance for every page, so all pages see the same CouponItems and
        /// MyCouponItems.
        /// </summary>
        private static MainViewModel viewModel = null;

        /// 为 MainViewModel 提供静态访问
        public static MainViewModel ViewModel
        {
            get
            {
                // 延迟创建视图模型
                if (viewModel == null)
                    viewModel = new MainViewModel();

                return viewModel;
            }
        }


        #endregion

        /// <summary>
        /// 构造 Application 对象。
        /// </summary>
        public App()
        {
            // 全局处理未捕获的异常。
            UnhandledException += Application_UnhandledException;

            // 标准 Silverlight 初始化
            InitializeComponent();

            // 特定于电话的初始化
            InitializePhoneApplication();

            // 显示在调试过程中分析应用程序性能所需的
            // 图形分析信息。
            if (Debugger.IsAttached)
            {
                // 显示当前帧速率计数器
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // 不建议将其用于发布方案
                // 注意: 这会禁用屏幕保护程序，而屏幕保护程序属于电话用户
                // 体验的一部分。
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Fetches again only if the list never finished loading. A failed fetch also sets the
            // flag, so it is not retried here.
            if (ViewModel.IsMainDataLoaded == false)
            {
                ViewModel.LoadMainData();
            }

        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region 特定于电话的应用程序初始化

        // 避免双重初始化
        private bool phoneApplicationInitialized = false;

        // 请勿向此方法中添加任何其他代码
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // 创建要用作呈现页面的导航上下文的框架。
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // 处理导航故障
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // 确保我们不会再次初始化
            phoneApplicationInitialized = true;
        }

        // 请勿向此方法中添加任何其他代码
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // 设置此选项可允许 XAML 呈现你应用程序的主机。不需要更改
            // 这是因为此应用程序不会更改它的主页。
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // 不再需要该处理程序
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }
        #endregion

    }

    /// <summary>
    /// In CouponItems, ImageUrl is a full web URL; in MyCouponItems it is a bare file name in
    /// isolated storage.
    /// </summary>
    public class ItemViewModel : INotifyPropertyChanged
    {
        private string _imageUrl;
        public string ImageUrl
        {
            get
            {
                return _imageUrl;
            }
            set
            {
                if (value != _imageUrl)
                {
                    _imageUrl = value;
                    NotifyPropertyChanged("ImageUrl");
                }
            }
        }

        /// <summary>
        /// Raises no PropertyChanged, so bound Visibility and ImgText update only when the list is
        /// rebound.
        /// </summary>
        public bool IsDownloaded { get; set; }

        /// <summary>
        /// The XAML binding turns this string into a Visibility value by name.
        /// </summary>
        public string Visibility
        {
            get
            {
                return IsDownloaded ? "Collapsed" : "Visible";
            }
        }

        public string ImgText
        {
            get
            {
                return IsDownloaded ? "已下载" : "下载到手机";
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // 用于帮助实现 INotifyPropertyChanged 接口
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    public class MainViewModel : INotifyPropertyChanged
    {
        public MainViewModel()
        {
            this.CouponItems = new ObservableCollection<ItemViewModel>();
            this.MyCouponItems = new ObservableCollection<ItemViewModel>();
        }

        /// 优惠券集合
        public ObservableCollection<ItemViewModel> CouponItems { get; private set; }

        /// 我的优惠券集合
        public ObservableCollection<ItemViewModel> MyCouponItems { get; private set; }

        /// <summary>
        /// Also becomes true after a failed fetch, because it marks completion, not success.
        /// </summary>
        private bool _isMainDataLoaded = false;
        public bool IsMainDataLoaded
        {
            get
            {
                return _isMainDataLoaded;
            }
            set
            {
                if (value != _isMainDataLoaded)
                {
                    _isMainDataLoaded = value;
                    NotifyPropertyChanged("IsMainDataLoaded");
                }
            }
        }


        /// <summary>
        /// Rebuilds MyCouponItems from every file at the store root, with the file name as
        /// ImageUrl. Clearing first keeps repeated calls from adding duplicates; an empty store
        /// gives an empty list.
        /// </summary>
        public void LoadMyCoupon()
        {

            using IsolatedStorageFile isolatedStore =
            IsolatedStorageFile.GetUserStoreForApplication();

            string[] fileNames = isolatedStore.GetFileNames();

            this.MyCouponItems.Clear();
            for (int i = 0; i < fileNames.Length; i++)
            {
                this.MyCouponItems.Add(new ItemViewModel() { ImageUrl = fileNames[i], IsDownloaded = true });
            }

        }

        public void LoadMainData()
        {
            // Uses a new WebClient on every call. If two fetches overlap, each completion clears
            // and refills CouponItems, and the last one to finish wins.
            WebClient wc = new WebClient();
            wc.OpenReadCompleted += new OpenReadCompletedEventHandler(wc_OpenReadCompleted);
            wc.OpenReadAsync(new Uri(Common.AppConst.Const_MdlCouponPage));
        }

        void wc_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            // Set before the error check so the waiting panel also hides on failure.
            IsMainDataLoaded = true;

            if (e.Error != null)
            {
                MessageBox.Show(Common.AppMsg.Const_Msg02, Common.AppConst.Const_MsgTitle_Error, MessageBoxButton.OK);
            }
            else
            {

                using StreamReader sRead = new StreamReader(e.Result);
                string webpageText = sRead.ReadToEnd();
                // A match runs from a '/' to "jpg" without crossing a quote or tag bracket, e.g.
                // src="/img/a.jpg" gives "/img/a.jpg", also with other slashes or images on the line.
                var matches = Regex.Matches(webpageText, @"/[^""'<>]+jpg");
                this.CouponItems.Clear();
                foreach (Match m in matches)
                {
                    bool blnHasFile = false;
                    var strFile = Common.AppFunction.Trim(m.Value);

                    if (this.MyCouponItems.Count > 0)
                    {
                        // A stored name matches the page path's last segment, e.g. "/img/a.jpg" has
                        // "a.jpg" but not "ba.jpg"; stored names are unique, so at most one matches.
                        var storedItem = this.MyCouponItems.SingleOrDefault(t => strFile.EndsWith("/" + t.ImageUrl));
                        blnHasFile = storedItem != null;
                    }

                    this.CouponItems.Add(new ItemViewModel() { ImageUrl = Common.AppConst.Const_MdlHomePage + strFile, IsDownloaded = blnHasFile });
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        // 用于帮助实现 INotifyPropertyChanged 接口
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
