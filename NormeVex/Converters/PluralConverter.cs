using System;
using System.Windows;
using System.Windows.Data;

namespace NormeVex.Converters {
  /// <summary>
  /// Converts a integer value to a display string i.e. 1 item, 2 items
  /// </summary>
  public class PluralConverter : IValueConverter {

    /// <summary>
    /// Converts an integer into a (non)plural string
    /// </summary>
    /// <param name="value">Count value</param>
    /// <param name="targetType">ignored</param>
    /// <param name="parameter">a comma delimited string of single and plural descriptors</param>
    /// <param name="culture">ignored</param>
    /// <returns>a string</returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      // This throws if the value cannot be converted to an integer; a null value gives zero, which
      // takes the plural form.
      int count = System.Convert.ToInt32(value);
      string parm = parameter as string;
      if (parm == null) return DependencyProperty.UnsetValue;
      string[] units = parm.Split(',');
      // At least two comma-separated names are needed, singular then plural; any extra entries are
      // ignored.
      if (units.Length < 2) return DependencyProperty.UnsetValue;
      if (count == 1) {
        return string.Format("{0} {1}", count, units[0]);
      }
      else {
        // Every count other than one, including zero and negatives, uses the plural name, e.g. "0
        // items".
        return string.Format("{0} {1}", count, units[1]);
      }
    }

    /// <summary>
    /// Currently unimplemetned - can never go back
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      throw new NotImplementedException();
    }

  }

}
