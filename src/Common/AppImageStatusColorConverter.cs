/*
 * Binding converter that maps a boolean to a brush, red for true and black for false; ConvertBack
 * returns UnsetValue.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Phone.Controls;

namespace midano.Common
{
    public class AppImageStatusColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws for null or any non-boolean value, so the bound source must
            // be a bool.
            bool blnResult = (bool)value;
            

            if (blnResult==true)
            {
                return new SolidColorBrush(Colors.Red);
            }
            else
            {
                return new SolidColorBrush(Colors.Black);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Not implemented
            return System.Windows.DependencyProperty.UnsetValue;
        }
    }
}
