/*
 * Converts between TimeSpan and minutes:seconds text. Parse tries a whole number of seconds first,
 * then a set of exact formats, then a split on ':' with each part parsed as a number. Blank input,
 * and input that none of these accept, give TimeSpan.Zero.
 */
using System;
using System.Globalization;

namespace NormeVex
{
    public static class TimeFormatter
    {
        public static TimeSpan Parse(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return TimeSpan.Zero;
            }
            else
            {
                TimeSpan result = new TimeSpan();

                // backwards compatibility, accepting just seconds
                int seconds;
                // Example: "90" gives 1 min 30 s, and "-5" gives minus five seconds.
                if (int.TryParse(value, out seconds))
                {
                    result = new TimeSpan(0, 0, seconds);
                }
                else if (!TimeSpan.TryParseExact(value,
                                                new string[]{/*Old*/@"m\:s", @"m\:s\.f", /*Alt*/@"s", @"s\.f", @"s\.ff", @"s\.fff",/*TotalSeconds*/@"fffffff"},
                                                CultureInfo.CurrentCulture, out result))
                {
                    // Reached for text the exact formats reject, such as "75:30", whose minutes
                    // exceed 59, giving 75 min 30 s. The parts use the current culture, and if the
                    // seconds part throws, the minutes already set are kept.
                    try
                    {
                        // attempt to parse min:sec (but with no decimal support)
                        var split = value.Split(':');
                        if (split.Length == 2)
                        {
                            if(!string.IsNullOrWhiteSpace(split[0]))
                            {
                                result = TimeSpan.FromMinutes(double.Parse(split[0]));
                            }

                            if(!string.IsNullOrWhiteSpace(split[1]))
                            {
                                result = result.Add(TimeSpan.FromSeconds(double.Parse(split[1])));
                            }
                        }
                    }
                    catch
                    {
                    }
                }


                return result;
            }
        }

        public static string ToString(TimeSpan time)
        {
            // Truncates to whole minutes and drops fractions of a second: 1 h 2 min 3.8 s prints
            // "62:03", which Parse reads back through the split on ':' as 62 min 3 s.
            return String.Format("{0}:{1:D2}", (int)(time.TotalMinutes), time.Seconds);
        }
    }
}
