using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Windows.Data;

namespace NormeVex.Converters {
  /// <summary>
  /// Converts strings to IP addresses and back
  /// </summary>
  public class IpAddressToTextConverter : IValueConverter {

    /// <summary>
    /// Converts a string to a IP address
    /// </summary>
    /// <param name="value">IP address like string (i.e. "172.16.0.0")</param>
    /// <param name="targetType">ignored</param>
    /// <param name="parameter">ignored</param>
    /// <param name="culture">ignored</param>
    /// <returns>IP address or equivalent string</returns>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
      // Only strings are parsed; any other value, including an IPAddress, passes through unchanged
      // at the end.
      if (value is string) {
        IPAddress address;
        if (IPAddress.TryParse((string) value, out address)) {
          // Returning the parsed address as text normalises the string form rather than returning
          // the IPAddress object.
          return address.ToString();
        }
      }
      return value;
    }

    /// <summary>
    /// Converts a string to a IPAddress.  Will also do DNS lookup from a hostname
    /// </summary>
    /// <param name="value">Address string</param>
    /// <param name="targetType">ignored</param>
    /// <param name="parameter">ignored</param>
    /// <param name="culture">ignored</param>
    /// <returns>IP address</returns>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
      if (value is string) {
        IPAddress address = null;
        if (IPAddress.TryParse((string) value, out address)) {
          return address;
        }
        else {
          // A string that is not an address is treated as a host name; an unknown or partial
          // name fails the blocking lookup and gives None below.
          try {
            IPHostEntry entry = Dns.GetHostEntry((string) value);
            if ((entry != null) && (entry.AddressList.Length > 0)) {
              // The last address in the host entry's list is used, not the first.
              return entry.AddressList[entry.AddressList.Length - 1];
            }
          }
          catch (SocketException) {
          }
        }
      }
      // Non-string input, and a lookup that fails or finds no addresses, give IPAddress.None.
      return IPAddress.None;
    }

  }

}
