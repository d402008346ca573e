using System;
using System.Windows;
using System.Windows.Data;
using MineRia;

namespace NormeVex.Converters {

  /// <summary>
  /// Converts TimeSpan, integer or double values to an HH:MM:SS string
  /// </summary>
  /// <remarks>
  /// Hours can grow beyond 24, and will include days when that happends.
  /// 
  /// Example: a days and 12 hours will come across as 36:15:21
  /// </remarks>
  /// <seealso cref="System.Windows.Data.IValueConverter" />
  public class TimeSpanConverter : IValueConverter {
    /// <summary>
    /// Converts a TimeSpan, integer or double value into a time formatted string
    /// </summary>
    /// <param name="value">TimeSpan, double or integer seconds value to be converted</param>
    /// <param name="targetType">requested type - ignored</param>
    /// <param name="parameter">ignored</param>
    /// <param name="culture">ignored</param>
    /// <returns>string formatted time</returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      try {
        // Null shows as empty text, while an unsupported type falls through to UnsetValue.
        if (value == null) return "";
        if (value is TimeSpan) return TimeFormatter.ToString((TimeSpan) value);
        // The cast to int drops fractional seconds, so 90.9 shows as 90 seconds, and values
        // outside the int range cannot be represented.
        if (value is double) return TimeFormatter.ToString(TimeSpan.FromSeconds((int) ((double) value)));
        if (value is int) return TimeFormatter.ToString(TimeSpan.FromSeconds((int) value));
      }
      catch (Exception e) {
        // Formatting errors are logged and then swallowed so the binding gets UnsetValue instead
        // of an exception.
        ErrorLog.Log("TimeSpanConverter.Convert", e);
      }
      return DependencyProperty.UnsetValue;
    }

    /// <summary>
    /// converts a time formatted string into a TimeSpan
    /// </summary>
    /// <param name="value">string value to be converted</param>
    /// <param name="targetType">requeste type - ignored</param>
    /// <param name="parameter">ignored</param>
    /// <param name="culture">ignored</param>
    /// <returns>converted TimeSpan</returns>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      try {
        // A non-string value reaches Parse as null; any exception is logged and yields UnsetValue.
        return TimeFormatter.Parse(value as string);
      }
      catch (Exception e) {
        ErrorLog.Log("TimeSpanConverter.ConvertBack", e);
      }
      return DependencyProperty.UnsetValue;
    }
  }

}
