/*
 * Shows a TimeSpan, or a number of seconds held as a double or int, as TimeSpan text, and parses
 * such text back. Conversion errors are logged and become DependencyProperty.UnsetValue.
 */
using MineRia;
using System;
using System.Windows;
using System.Windows.Data;

namespace NormeVex.Converters
{
    public class TimeSpanToStringConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (value == null)
                {
                    return "";
                }
                else if (value is TimeSpan)
                    return ((TimeSpan)value).ToString();
                else if (value is double)
                {
                    // Numbers are read as seconds, so 90 gives "00:01:30". An out-of-range or NaN
                    // double throws and is logged.
                    return TimeSpan.FromSeconds((double)value).ToString();
                }
                else if (value is int)
                {
                    return TimeSpan.FromSeconds((int)value).ToString();
                }
            }
            catch (Exception err)
            {
                ErrorLog.Log("TimeSpanConverter.Convert", err);
            }
            // Values of any other type fall through to UnsetValue.
            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var s = value as string;
                if (string.IsNullOrEmpty(s))
                {
                    // Empty text converts back to zero rather than failing.
                    return TimeSpan.Zero;
                }
                return TimeSpan.Parse(s);
            }
            catch (Exception err)
            {
                ErrorLog.Log("TimeSpanConverter.ConvertBack", err);
            }
            return DependencyProperty.UnsetValue;
        }
    }
}
