/*
 * One-way converter that turns text bool.Parse reads as true, such as "True" or "true", into
 * Visible and everything else into Collapsed.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace DormeDor.ToolBox.High
{
    /// <summary>
    /// Bool型的值转换为Visibity型的转换器
    /// </summary>
    public class BoolToVisibilityConvert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (bool.Parse(value.ToString()))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            catch
            {
                // Text that is not a boolean, such as "1", makes bool.Parse throw and ends here as
                // Collapsed.
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
