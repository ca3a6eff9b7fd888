/*
 * One-way converter that shows an element only when the value's text is exactly "0" or "1", so any
 * other value, such as 2, collapses it; ConvertBack returns null.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace DormeDor.ToolBox.High
{
    public class ToVisibilityConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value.ToString() != "0" && value.ToString() != "1")
            {
                return Visibility.Collapsed;
            }
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
