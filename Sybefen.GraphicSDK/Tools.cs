/*
 * Converts WPF colors to text and parses text back into colors.
 */
using System.Windows.Media;

namespace Sybefen.GraphicSDK {
    public static class Tools {
        public static string ColorToString(Color color) {
            return color.ToString();
        }

        /// <summary>
        /// A null or empty string gives black; other text that ColorConverter cannot parse throws.
        /// </summary>
        public static Color StringToColor(string color) {
            if (string.IsNullOrEmpty(color)) {
                return Colors.Black;
            }

            return (Color)ColorConverter.ConvertFromString(color);
        }
    }
}
