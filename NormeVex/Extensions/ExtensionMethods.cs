/*
 * Extension helpers for WPF and general code: they wrap a visual's window handle for Windows Forms
 * APIs, copy or clone array slices, keep values within bounds or wrap them, turn a page number
 * into skip and take counts, split text on a delimiter outside qualified sections, and read an
 * enum's display attribute. Each method stands alone except that the three-argument Clamp and Loop
 * overloads forward the receiver to the four-argument forms as the value to test, where the
 * receiver itself is otherwise ignored.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace NormeVex.Extensions
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The visual must already be shown in a window-backed HwndSource, because the handle is
        /// read straight from the cast result.
        /// </summary>
        public static System.Windows.Forms.IWin32Window GetIWin32Window(this Visual visual)
        {
            var source = PresentationSource.FromVisual(visual) as HwndSource;
            return new Win32Window(source.Handle);
        }
        private class Win32Window : System.Windows.Forms.IWin32Window
        {
            private readonly IntPtr _handle;
            public Win32Window(IntPtr handle) { _handle = handle; }
            IntPtr System.Windows.Forms.IWin32Window.Handle { get { return _handle; } }
        }
        /// <summary>
        /// Length is cut to what remains after index: 10 items, index 7, length 5 gives 3 items (7
        /// to 9); the default length of 0 yields an empty array.
        /// </summary>
        public static T[] SubArray<T>(this T[] data, int index, int length = 0)
        {
            length = Math.Min(length, data.Length - index);
            var result = new T[length];
            Array.Copy(data, index, result, 0, length);
            return result;
        }
        public static T[] SubArray<T>(this Collection<T> data, int index, int length = 0)
        {
            length = Math.Min(length, data.Count - index);
            var result = new T[length];
            for (var i = 0; i < length; i++)
                result[i] = data[index + i];
            return result;
        }
        /// <summary>
        /// Does not shorten length, so the range must fit in data; null entries stay default in the
        /// result.
        /// </summary>
        public static T[] CloneSubArray<T>(this T[] data, int index, int length) where T : ICloneable
        {
            var result = new T[length];
            for (var i = 0; i < length; i++)
            {
                var value = data[index + i];
                if (value != null)
                    result[i] = (T)value.Clone();
            }
            return result;
        }
        /// <summary>
        /// A null bound leaves that side open; 15 with bounds 0 and 10 returns 10.
        /// </summary>
        public static T Clamp<T>(this T val, T? min, T? max, T value) where T : struct, IComparable<T>
        {
            if (min != null && value.CompareTo(min.Value) < 0) // if (value < min)
                return min.Value;
            if (max != null && value.CompareTo(max.Value) > 0) // if (value > max)
                return max.Value;
            return value;
        }
        public static T Clamp<T>(this T val, T? min, T? max) where T : struct, IComparable<T>
        {
            return val.Clamp(min, max, val);
        }
        public static T Loop<T>(this T val, T first, T last) where T : IComparable<T>
        {
            return val.Loop(first, last, val);
        }
        /// <summary>
        /// Only the upper end wraps: a value above last becomes first, and a value below first
        /// comes back unchanged.
        /// </summary>
        public static T Loop<T>(this T val, T first, T last, T value) where T : IComparable<T>
        {
            if (value.CompareTo(last) > 0) // if (value > last)
                return first;
            return value;
        }
        public static T ResetToMin<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(max) > 0) // if (val > max)
                return min;
            return val;
        }
        public static T ResetToMax<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) // if (val < min)
                return max;
            return val;
        }
        /// <summary>
        /// Returns (skip, take): 25 items, 10 per page and page 3 give a top page of 3, skip 20 and
        /// take 5; page 0 gives skip 0 and take 10, the same as page 1.
        /// </summary>
        public static Tuple<int, int> ClampPage(this int val, int itemCount, int itemsPerPage)
        {
            var value = val;

            value = value.Clamp(0, (int)Math.Ceiling((double)itemCount / itemsPerPage));

            var skip = Math.Max(0, itemsPerPage * (value - 1));
            var take = Math.Min(itemsPerPage, itemCount - skip);

            return new Tuple<int, int>(skip, take);
        }
        /// <summary>
        /// The delimiter matches only when an even number of qualifiers follows it, so it is
        /// ignored inside a qualified section; qualifiers stay in the pieces, as with a,"b,c",d
        /// giving a, "b,c" and d.
        /// </summary>
        public static string[] Split(this string val, string delimiter, string qualifier, bool ignoreCase)
        {
            var pattern = string.Format("{0}(?=(?:[^{1}]*{1}[^{1}]*{1})*(?![^{1}]*{1}))", Regex.Escape(delimiter), Regex.Escape(qualifier));
            var options = RegexOptions.Multiline | RegexOptions.Compiled;
            if (ignoreCase) options = options | RegexOptions.IgnoreCase;
            
            Regex expression = new Regex(pattern, options);
            return expression.Split(val);
        }

        /// <summary>
        /// Falls back to the enum's name when its field carries no EnumDisplayNameAttribute.
        /// </summary>
        public static string DisplayName(this Enum value)
        {
            var attr = Attribute.GetCustomAttribute(value.GetType().GetField(value.ToString()),
                        typeof(EnumDisplayNameAttribute)) as EnumDisplayNameAttribute;

            return attr != null ? attr.DisplayName : value.ToString();
        }
    }
}
