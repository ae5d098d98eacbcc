/*
 * Turns a scroll offset, a scrollable extent and a track width into the width of a progress fill,
 * for a one-way multi-binding. ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace RenneRia
{
    public class ProgressWidthConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 3) return 0.0;
            if (values[0] == DependencyProperty.UnsetValue || values[1] == DependencyProperty.UnsetValue
                || values[2] == DependencyProperty.UnsetValue) return 0.0;
            double offset     = System.Convert.ToDouble(values[0]);
            double scrollable = System.Convert.ToDouble(values[1]);
            double trackWidth = System.Convert.ToDouble(values[2]);

            // A zero extent means there is nothing to scroll, so the fill stays empty. The clamp
            // keeps the fraction within [0, 1]. Example: offset 150 of 600 on a 400-wide track
            // gives 100.
            if (scrollable <= 0) return 0.0;
            double fraction = Math.Max(0, Math.Min(1.0, offset / scrollable));
            return trackWidth * fraction;
        }
        public object[] ConvertBack(object value, Type[] targetTypes,
                                    object parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
