/*
 * Detail page that shows one coupon image full size, chosen by two query values from the main
 * page: div picks the source and f names the image. A div of url loads the image from the address
 * in f. Any other div value opens f as an isolated storage file and reads it into a bitmap. If
 * either value is absent, nothing is shown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Info;
using System.IO;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;


namespace midano
{
    public partial class PrintPage : PhoneApplicationPage
    {
        public PrintPage()
        {
            InitializeComponent();
        }

        private void btnHome_Click(object sender, EventArgs e)
        {
            // Returns to the page that opened this one.
            this.NavigationService.GoBack();
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            string _div = string.Empty;
            string _file = string.Empty;

            if (this.NavigationContext.QueryString.TryGetValue("div", out _div))
            {
                if (this.NavigationContext.QueryString.TryGetValue("f", out _file))
                {
                    if (_div == "url")
                    {
                        // The bitmap fetches the web image itself from the address, so no download
                        // code is needed here.
                        imgDetail.Source = new BitmapImage(new Uri(_file));
                    }
                    else
                    {
                        BitmapImage image = new BitmapImage();
                        using (IsolatedStorageFile isolatedStore =
                            IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            // open isolated storage file
                            using (IsolatedStorageFileStream isolatedStoreFile =
                                isolatedStore.OpenFile(_file, FileMode.Open, FileAccess.Read))
                            {
                                // As in AppImageFileConverter, OpenFile throws when the named file
                                // is missing from the store.
                                image.SetSource(isolatedStoreFile);
                            }
                        }
                        imgDetail.Source = image;
                    }
                }
            }
        }

    }
}
