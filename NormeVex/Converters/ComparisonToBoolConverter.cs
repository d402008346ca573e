/*
 * Turns a value into a boolean by testing it against a comparison written in the converter
 * parameter, and can convert true back to the number of an equality test. The static DoConvert and
 * DoConvertBack do the work. The instance methods map their missing results to
 * DependencyProperty.UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace NormeVex.Converters
{
    /// <summary>
    /// Compares a double with an atring and gives a boolean. For example value=".4" parameter=", =, .4,"
    /// </summary>
    public class ComparisonToBoolConverter : IValueConverter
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
            return (DoConvertBack(value, parameter) ?? DependencyProperty.UnsetValue);
        }

        /// <summary>
        /// A null value gives no result and a null parameter gives false. A parameter of the same
        /// type as the value, or any parameter with an enum value, is matched with Equals instead
        /// of being parsed.
        /// </summary>
        public static bool? DoConvert(object value, object parameter)
        {
            if (value == null)
            {
                return null;
            }
            if (parameter == null)
            {
                return false;
            }

            if (value.GetType() == parameter.GetType())
            {
                return value.Equals(parameter);
            }

            double val = 0;
            var stringVal = value.ToString();
            if (stringVal != null)
            {
                var t = value.GetType();
                if (value != null && t.IsEnum)
                {
                    //Check for enums.
                    return Object.Equals(value, parameter);
                }
                else if (value is string && parameter is string)
                {
                    return string.Equals(stringVal, parameter as string);
                }
                // Value text that does not parse as a number leaves val at 0. This parse uses the
                // current culture, while the parameter parts below use the invariant culture.
                double.TryParse(stringVal, out val);
            }
            else
            {
                val = System.Convert.ToDouble(value);
            }

            // The parameter reads "operator,number" with an optional ",mod,divisor". Empty parts
            // between commas are ignored, and fewer than two parts gives false.
            var split = parameter.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (split == null || split.Length < 2)
                return false;

            var comparisonValue = double.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture);
            if (split.Length > 3)
            {
                if (split[2].Equals("mod", StringComparison.InvariantCultureIgnoreCase))
                {
                    // With mod, the value is shifted down by one before the remainder, so
                    // "=,0,mod,2" is true for 1, 3, 5 and so on: 3 gives (3 - 1) % 2 = 0.
                    val = (val - 1) % double.Parse(split[3], System.Globalization.CultureInfo.InvariantCulture);
                }
            }

            switch (split[0])
            {
                case "=":
                    return comparisonValue == val;
                case "==":
                    return comparisonValue == val;
                case "!=":
                case "<>":
                    return comparisonValue != val;
                case ">=":
                    return val >= comparisonValue;
                case "<=":
                    return val <= comparisonValue;
                case ">":
                    return val > comparisonValue;
                case "<":
                    return val < comparisonValue;
                // An operator not listed here gives true.
                default:
                    return true;
            }
        }


        public static object DoConvertBack(object value, object parameter)
        {
            // Only true converts back; the cast assumes a bool value.
            if ((bool)value == false)
            {
                return DependencyProperty.UnsetValue;
            }
            var split = parameter.ToString().Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            if (split == null || split.Length < 2)
                return null;

            var comparisonValue = double.Parse(split[1], System.Globalization.CultureInfo.InvariantCulture);

            // Only an "==" parameter maps back, to its number as a double. "=" and every other
            // operator give UnsetValue.
            if (split[0] == "==")
            {
                return comparisonValue;
            }

            return DependencyProperty.UnsetValue;
        }
    }
}
