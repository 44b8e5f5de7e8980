/*
 * Tests the coupon app end to end by driving its pages through the Host harness, with its web
 * requests served from a temporary folder. The static constructor starts a local server on that
 * folder and makes it the default HttpClient proxy. Each instance constructor then clears isolated
 * storage, drops the cached view model, captures console output and rewrites the coupon page. The
 * tests share the site folder, the store, the proxy and Console, so the assembly attribute runs
 * them one at a time.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using midano;
using midano.Common;
using Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace midano.Tests
{
    /// <summary>
    /// Each job run through the host's start and taps, against the coupon site's replacement on a
    /// page of the test's own: /img/a.jpg and /img/b.jpg.
    /// </summary>
    public class JobTests
    {
        private static readonly string site = Directory.CreateTempSubdirectory("coupon-site").FullName;
        private readonly StringWriter output = new StringWriter();
        private readonly IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();

        static JobTests()
        {
            // The value Server.Start returns is used as the proxy's port, so every HttpClient
            // request goes to the local server rather than the real host.
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + CouponSite.Server.Start(site, 0));
            Directory.CreateDirectory(Path.Combine(site, "mclub"));
            Directory.CreateDirectory(Path.Combine(site, "img"));
            File.WriteAllBytes(Path.Combine(site, "img", "a.jpg"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(site, "img", "b.jpg"), new byte[] { 4, 5 });
        }

        /// <summary>
        /// Runs before every test, so no test sees files, a list or messages left by another.
        /// </summary>
        public JobTests()
        {
            foreach (string file in store.GetFileNames())
                store.DeleteFile(file);
            // A new phone process: the view model is made anew.
            typeof(App).GetField("viewModel", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // App messages written to Console land in this writer, where the tests search for
            // them.
            Console.SetOut(output);
            CouponPage("a.jpg", "b.jpg");
        }

        private static void CouponPage(params string[] images)
        {
            // Writes one img tag per name, in the given order, which becomes the order of the
            // fetched list.
            File.WriteAllLines(Path.Combine(site, "mclub", "coupon_print2.aspx"), images.Select(i => "<img src=\"/img/" + i + "\" />"));
        }

        private static string Url(string image)
        {
            // The absolute address the app is expected to give a coupon that is not stored, as
            // used in item URLs and button or checkbox tags.
            return AppConst.Const_MdlHomePage + "/img/" + image;
        }

        private static byte[] Served(string image)
        {
            return File.ReadAllBytes(Path.Combine(site, "img", image));
        }

        /// <summary>
        /// Stores a coupon under its bare file name with the same bytes the site serves.
        /// </summary>
        private void Store(string image)
        {
            using (IsolatedStorageFileStream file = store.CreateFile(image))
                file.Write(Served(image));
        }

        private static BitmapImage Detail
        {
            get { return (BitmapImage)((Image)Host.Page.FindName("imgDetail")).Source; }
        }

        private static UIElement Waiting
        {
            get { return (UIElement)Host.Page.FindName("spWaiting"); }
        }

        private static ApplicationBarIconButton AppBar(string text)
        {
            return Host.Page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Single(b => b.Text == text);
        }

        private static T Shown<T>(Func<T, bool> which)
        {
            // Host.Screen is called before Host.Tappables is read, the same order the download
            // test keeps at its end.
            Host.Screen();
            return Host.Tappables.OfType<T>().First(which);
        }

        [Fact]
        public void MyCouponsListTheStoredFilesOnly()
        {
            Store("a.jpg");
            Store("b.jpg");
            // The first load sees both files. The reload after b.jpg is deleted must rebuild the
            // list rather than add to it, or b.jpg or a second a.jpg would remain.
            App.ViewModel.LoadMyCoupon();
            store.DeleteFile("b.jpg");
            App.ViewModel.LoadMyCoupon();
            Assert.Equal(new[] { "a.jpg" }, App.ViewModel.MyCouponItems.Select(i => i.ImageUrl));
        }

        [Fact]
        public void StartListsThePageCouponsAndHidesTheWaitingPanel()
        {
            Host.Start();
            Assert.Equal(new[] { Url("a.jpg"), Url("b.jpg") }, App.ViewModel.CouponItems.Select(i => i.ImageUrl));
            Assert.Equal(Visibility.Collapsed, Waiting.Visibility);
            // The store is empty, so each of the two coupons shows the download label once.
            Assert.Equal(2, Regex.Matches(Host.Screen(), "下载到手机").Count);
        }

        [Fact]
        public void RefreshShowsTheWaitingPanelThenTheNewList()
        {
            Host.Start();
            CouponPage("b.jpg");
            AppBar("刷新").Tap();
            // Checked before the dispatcher runs, so the panel must show as soon as the button is
            // tapped, while the fetch is still pending.
            Assert.Equal(Visibility.Visible, Waiting.Visibility);
            Dispatcher.RunUntilIdle();
            Assert.Equal(new[] { Url("b.jpg") }, App.ViewModel.CouponItems.Select(i => i.ImageUrl));
            Assert.Equal(Visibility.Collapsed, Waiting.Visibility);
        }

        [Fact]
        public void FailedFetchShowsTheMessageAndHidesTheWaitingPanel()
        {
            // With the page gone the fetch fails, which must still write Const_Msg02 and collapse
            // the panel.
            File.Delete(Path.Combine(site, "mclub", "coupon_print2.aspx"));
            Host.Start();
            Assert.Contains(AppMsg.Const_Msg02, output.ToString());
            Assert.Equal(Visibility.Collapsed, Waiting.Visibility);
        }

        [Fact]
        public void DownloadStoresTheCouponOrShowsError()
        {
            CouponPage("a.jpg", "missing.jpg");
            Host.Start();
            // Looked up before anything is tapped, because after a.jpg downloads the tappable list
            // holds only this checkbox.
            CheckBox missing = Shown<CheckBox>(b => b.Tag.Equals(Url("missing.jpg")));
            Host.Tap(Shown<CheckBox>(b => b.Tag.Equals(Url("a.jpg"))));
            Host.Tap(missing);
            using (IsolatedStorageFileStream stored = store.OpenFile("a.jpg", FileMode.Open))
                Assert.Equal(Served("a.jpg"), new BinaryReader(stored).ReadBytes(10));
            string screen = Host.Screen();
            Assert.Contains("已下载", screen);
            Assert.Contains("Error!", screen);
            Assert.Equal(new[] { missing }, Host.Tappables.OfType<CheckBox>());
            Assert.False(missing.IsChecked);
            Assert.Equal(new[] { "a.jpg" }, App.ViewModel.MyCouponItems.Select(i => i.ImageUrl));
        }

        [Fact]
        public void StoredCouponIsListedAsDownloaded()
        {
            Store("b.jpg");
            // ab.jpg ends with b.jpg, so the expected false, true shows the stored-file match uses
            // the whole name, not a suffix.
            CouponPage("ab.jpg", "b.jpg");
            Host.Start();
            Assert.Equal(new[] { false, true }, App.ViewModel.CouponItems.Select(i => i.IsDownloaded));
            Assert.Single(Regex.Matches(Host.Screen(), "已下载"));
        }

        [Fact]
        public void ViewShowsTheCouponFromItsUrlOrFromStorage()
        {
            Store("b.jpg");
            Host.Start();
            Host.Tap(Shown<Button>(b => b.Tag.Equals(Url("a.jpg"))));
            // An unstored coupon is shown from its web address. The stored b.jpg is then found by
            // its bare-name tag and shown from its stored bytes.
            Assert.Equal(new Uri(Url("a.jpg")), Detail.UriSource);
            Host.Tap(AppBar("返回"));
            Host.Tap(Shown<Button>(b => b.Tag.Equals("b.jpg")));
            Assert.Equal(Served("b.jpg"), Detail.Bytes);
            Host.Tap(AppBar("返回"));
            Assert.IsType<MainPage>(Host.Page);
        }

        [Fact]
        public void DeleteRemovesTheStoredCoupon()
        {
            Store("a.jpg");
            // One stored file and three entries, two of them for a.jpg and one for ba.jpg, which
            // ends with a.jpg. After the delete, all three must show the download label again.
            CouponPage("a.jpg", "ba.jpg", "a.jpg");
            Host.Start();
            Host.Tap(Shown<MenuItem>(m => m.Header.Equals("删除")));
            Assert.False(store.FileExists("a.jpg"));
            Assert.Equal(3, Regex.Matches(Host.Screen(), "下载到手机").Count);
            Assert.Empty(App.ViewModel.MyCouponItems);
        }

        [Fact]
        public void SaveWritesThePictureLibrary()
        {
            Store("a.jpg");
            Host.Start();
            Host.Tap(Shown<MenuItem>(m => m.Header.Equals("保存到图片库")));
            string pictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            // The picture is expected under its own name in the user's Pictures folder, followed
            // by the Const_Msg03 message.
            Assert.Equal(Served("a.jpg"), File.ReadAllBytes(Path.Combine(pictures, "a.jpg")));
            Assert.Contains(AppMsg.Const_Msg03, output.ToString());
        }

        [Fact]
        public void AboutPageGoesBackAndBothPagesOpenTheReview()
        {
            Host.Start();
            Host.Tap(AppBar("评价"));
            Host.Tap(AppBar("关于"));
            Assert.IsType<AboutPage>(Host.Page);
            Host.Tap(AppBar("评价"));
            Host.Tap(AppBar("返回"));
            Assert.IsType<MainPage>(Host.Page);
            // Review is tapped once on each page, and each tap writes one line containing
            // Marketplace.
            Assert.Equal(2, Regex.Matches(output.ToString(), "Marketplace").Count);
        }

        [Fact]
        public void ComingBackFetchesOnlyIfTheListNeverLoaded()
        {
            // Host.Switch is used here in place of Start. The first switch fetches the two
            // coupons. The second, after the page changes to one coupon, must not fetch again, so
            // the count stays at 2.
            new App();
            Host.Switch();
            Assert.Equal(2, App.ViewModel.CouponItems.Count);
            CouponPage("b.jpg");
            Host.Switch();
            Assert.Equal(2, App.ViewModel.CouponItems.Count);
        }

        [Fact]
        public void StatusColourIsRedWhenDownloadedElseBlack()
        {
            AppImageStatusColorConverter converter = new AppImageStatusColorConverter();
            // Only the bool value is used. The other arguments are null.
            Assert.Equal(Colors.Red, ((SolidColorBrush)converter.Convert(true, null, null, null)).Color);
            Assert.Equal(Colors.Black, ((SolidColorBrush)converter.Convert(false, null, null, null)).Color);
        }

        [Fact]
        public void AppFunctionReadsHexColoursAndTrims()
        {
            // A six-digit code gets alpha 255. In an eight-digit code the first pair is alpha, so
            // 80 gives 0x80.
            Assert.Equal(Color.FromArgb(255, 0x12, 0x34, 0x56), AppFunction.GetHexToColor("#123456"));
            Assert.Equal(Color.FromArgb(0x80, 255, 0, 0), AppFunction.GetHexToColor("#80FF0000"));
            // Tabs and newlines are trimmed as well as spaces, but the inner space stays.
            Assert.Equal("a b", AppFunction.Trim(" \ta b \n"));
        }
    }
}
