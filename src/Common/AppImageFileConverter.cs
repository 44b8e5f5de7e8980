/*
 * Binding converter that turns a file name in the application's isolated storage into a bitmap. It
 * opens the bound value's string form read-only and loads those bytes into a BitmapImage.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.IO;
using System.IO.IsolatedStorage;

namespace midano.Common
{
    public class AppImageFileConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BitmapImage image = new BitmapImage();
            using (IsolatedStorageFile isolatedStore =
                IsolatedStorageFile.GetUserStoreForApplication())
            {
                // open isolated storage file
                using (IsolatedStorageFileStream isolatedStoreFile =
                    isolatedStore.OpenFile(value.ToString(), FileMode.Open, FileAccess.Read))
                {
                    image.SetSource(isolatedStoreFile);
                }
            }

            return image;
        }

        /// <summary>
        /// Conversion runs one way only; the reverse direction yields UnsetValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Not implemented
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
