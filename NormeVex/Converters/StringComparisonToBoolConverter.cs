/*
 * Yields true when the bound string matches the first comma-separated part of the parameter,
 * ignoring case. An optional second part of "not" inverts the result.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace NormeVex.Converters
{
    /// <summary>
    /// Performs string comparison and gives a boolean. Optionally add "Not" as a second parameter to get inverse results.
    /// </summary>
    public class StringComparisonToBoolConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var res = DoConvert(value, parameter);
            if (res.HasValue == false)
            {
                return DependencyProperty.UnsetValue;
            }
            return res.Value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public static bool? DoConvert(object value, object parameter)
        {
            var split = parameter.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            // An empty parameter, or one made only of commas, has no parts and gives false.
            if (split == null || split.Length < 1)
                return false;

            var comparisonValue = split[0];

            bool invert = split.Length > 1 && string.Equals(split[1], "not", StringComparison.CurrentCultureIgnoreCase);

            // A non-string value becomes null, which never compares equal to a non-empty part, so
            // it gives false, or true when inverted.
            bool res = string.Compare(value as string, comparisonValue, true) == 0;

            if(invert)
            {
                return !res;
            }
            return res;
        }
    }
}
