/*
 * Two-way conversion between a comma-separated string and a string array.
 */
using System;
using System.Windows.Data;

namespace NormeVex.Converters
{

    public class CommaDelimitedStringConverter : IValueConverter
    {

        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string str = (value as string);
            if (string.IsNullOrWhiteSpace(str))
            {
                return new string[0];
            }
            // Empty entries are dropped but parts are not trimmed, so "a, b,,c" gives "a", " b"
            // and "c".
            return str.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }


        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var s = value as string[];
            // Anything but a string array converts back to an empty string.
            if (s == null)
            {
                return "";
            }
            return string.Join(",", s);
        }
    }
}
