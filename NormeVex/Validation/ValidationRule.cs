/*
 * Two WPF validation rules. TimeValidationRule parses text through TimeFormatter and checks it
 * against a configurable range. IpAddressValidationRule accepts any text that DNS resolves to at
 * least one address.
 */
using System;
using System.Windows.Controls;
using System.Globalization;
using System.Net;
using System.Net.Sockets;

namespace NormeVex.Validation
{
    public class TimeValidationRule : ValidationRule
    {
        public TimeValidationRule()
            : base()
        { }

        public TimeSpan MinimumTime { get; set; }
        public TimeSpan MaximumTime { get; set; }
        public int ExtraTime { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            TimeSpan ts = TimeFormatter.Parse(value as String);

            // Equal bounds, including both left at zero, switch off the range check entirely.
            if (MinimumTime != MaximumTime)
            {
                // ExtraTime adds minutes of tolerance above the maximum only. For example, with a
                // maximum of 1:00:00 and ExtraTime 5, 1:04:00 passes and 1:06:00 fails.
                if (ts > MaximumTime.Add(TimeSpan.FromMinutes(ExtraTime)))
                {
                    return new ValidationResult(false, "Time is higher than allowed!");
                }

                if (ts < MinimumTime)
                {
                    return new ValidationResult(false, "Time is smaller than allowed!");
                }
            }

            return new ValidationResult(true, null);
        }
    }

    public class IpAddressValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            IPHostEntry hostInfo;
            try
            {
                // Host names pass too if they resolve. Socket and argument failures leave hostInfo
                // null, which counts as invalid.
                hostInfo = Dns.GetHostEntry(value.ToString());
            }
            catch (SocketException)
            {
                hostInfo = null;
            }
            catch (ArgumentException)
            {
                hostInfo = null;
            }
            var isIpAddress = hostInfo != null && hostInfo.AddressList.Length > 0;

            if (isIpAddress)
            {
                return ValidationResult.ValidResult;
            }

            return new ValidationResult(false, "Not a valid IP Address");
        }
    }
}
