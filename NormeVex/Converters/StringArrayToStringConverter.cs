using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using NormeVex.Collections;

namespace NormeVex.Converters {

  /// <summary>
  /// Converts a string array into a string using separating text, or vice versa
  /// </summary>
  /// <remarks>
  /// Used when converting log entires i.e. errors, which are each lines into a single string
  /// </remarks>
  /// <seealso cref="System.Windows.Data.IValueConverter" />
  public class StringArrayToStringConverter : IValueConverter {

    /// <summary>
    /// Converts any collection of strings into a single string
    /// </summary>
    /// <param name="value">string array</param>
    /// <param name="targetType">ignored</param>
    /// <param name="parameter">separator text, or null/empty string for default line break</param>
    /// <param name="culture">ignored</param>
    /// <returns>string, or possible null if not convertible</returns>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      IEnumerable<string> items = value as IEnumerable<string>;
      if (items == null) return null;
      string parm = parameter as string;
      // Only a non-string or null parameter falls back to a line break; an empty string joins the
      // lines with nothing between them.
      if (parm == null) parm = "\r\n";
      return string.Join(parm, items);
    }

    /// <summary>
    /// Converts a string into an observable collection of strings using spearting separator
    /// </summary>
    /// <param name="value">string to convert</param>
    /// <param name="targetType">ignored</param>
    /// <param name="parameter">separator text, or null/empty string for default line break</param>
    /// <param name="culture">ignored</param>
    /// <returns>an observable collection of strings</returns>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
      string strsplit = parameter as string;
      if (strsplit == null) strsplit = "\r\n";
      // The whole separator text splits, as Convert joins with it, and RemoveEmptyEntries drops
      // blank pieces. A non-string value throws here.
      return new ObservableCollection<string>((value as string).Split(new[] { strsplit }, StringSplitOptions.RemoveEmptyEntries));
    }

  }

}
