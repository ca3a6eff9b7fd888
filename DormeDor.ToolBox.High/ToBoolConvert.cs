/*
 * Converts a status to bool and back: text "1" gives true, while "0" and any other text give
 * false; back, true gives int 1 and false gives int 0.
 */
using System;
using System.Windows.Data;
using System.Windows;
using PC.Common;

namespace DormeDor.ToolBox.High
{
    /// <summary>
    /// Bool转换器
    /// 源类型：0或其它 目标类型：bool
    /// 源类型：1 目标类型：bool
    /// </summary>
    public class ToBoolConvert: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value.ToString() == "0")
            {
                return false;
            }
            if (value.ToString() == "1")
            {
                return true;
            }

            return false;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // bool.Parse accepts "True" or "False" in any case and throws on other text.
            if (bool.Parse(value.ToString()))
            {
                return 1;
            }
            return 0;
        }
    }
}
