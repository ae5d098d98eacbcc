/*
 * Maps a slider value to a brush whose blue channel falls as the value rises. For example, 50
 * gives an intensity of 127 and a blue of 166 − 31 = 135.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace RenneRia
{
    public class SliderValueToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            byte intensity = (byte)((double)value * 2.55); 
            return new SolidColorBrush(System.Windows.Media.Color.FromRgb((byte)115, (byte)127, (byte)(166 - (intensity / 4))));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the source-to-brush direction is supported.
            throw new NotImplementedException();
        }
    }
}
