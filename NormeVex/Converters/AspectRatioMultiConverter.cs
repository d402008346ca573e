/*
 * Computes one display dimension for an image of known pixel size placed in an available area, so
 * that the image keeps its aspect ratio and fits inside it. The parameter picks width or height.
 * It returns a double, or DependencyProperty.UnsetValue when the inputs are unusable.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace NormeVex.Converters
{

    public class AspectRatioMultiConverter : IMultiValueConverter
    {

        public object Convert(object[] values, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Expects exactly five values: available width, available height, image width and
            // image height as boxed ints, then a mask factor as a boxed double. Any other shape or
            // type makes the binding fall back.
            if (string.IsNullOrEmpty(parameter as string) || values.Length != 5)
            {
                return DependencyProperty.UnsetValue;
            }
            for (var i = 0; i < 4; i++)
            {
                if (!(values[i] is int))
                {
                    return DependencyProperty.UnsetValue;
                }
            }
            if (!(values[4] is double))
            {
                return DependencyProperty.UnsetValue;
            }

            double? availableWidth = System.Convert.ToDouble(values[0], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            double? availableHeight = System.Convert.ToDouble(values[1], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            double? imageWidth = System.Convert.ToDouble(values[2], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            double? imageHeight = System.Convert.ToDouble(values[3], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            double? maskPercent = System.Convert.ToDouble(values[4], System.Globalization.CultureInfo.InvariantCulture.NumberFormat);
            // Zero image dimensions would be divisors below, and a zero mask factor is rejected as
            // well.
            if (imageWidth.Value == 0 || imageHeight.Value == 0 || maskPercent.Value == 0)
            {
                return DependencyProperty.UnsetValue;
            }
            var param = (parameter as string);
            double result = 0;
            // Width mode maps the scaled available width to a height through the image ratio. If
            // that height exceeds the available height, the width is derived from the available
            // height instead. Example: area 800x600, image 900x1600, mask 1.0 gives height 1422 >
            // 600, so the result is 600 * 900/1600 = 337.5. An image of 1600x900 gives height 450,
            // so the result is 800.
            if (param.Equals("width", StringComparison.InvariantCultureIgnoreCase))
            {
                var adjustedWidth = availableWidth.Value * maskPercent;
                var yFactor = imageHeight.Value / imageWidth.Value;
                var adjustedHeight = adjustedWidth * yFactor;
                if (adjustedHeight > availableHeight && adjustedHeight != null)
                {
                    // Choose height
                    result = availableHeight.Value * (imageWidth.Value / imageHeight.Value);
                }
                else
                {
                    // Choose width
                    result = availableWidth.Value;
                }
            }
            else if (param.Equals("height", StringComparison.InvariantCultureIgnoreCase))
            {
                // Height mode mirrors width mode, but here the available height is divided by the
                // mask factor before it is mapped to a width.
                var adjustedHeight = availableHeight.Value / maskPercent;
                var xFactor = imageWidth.Value / imageHeight.Value;
                var adjustedWidth = adjustedHeight * xFactor;
                if (adjustedWidth > availableWidth && adjustedWidth != null)
                {
                    // Choose width
                    result = availableWidth.Value * (imageHeight.Value / imageWidth.Value);
                }
                else
                {
                    // Choose height
                    result = availableHeight.Value;
                }
            }

            // A parameter other than width or height, in any case, returns 0.
            return result;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
