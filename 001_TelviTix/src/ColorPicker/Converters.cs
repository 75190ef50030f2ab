using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;

using TelviTix.Device;

namespace TelviTix.ColorPicker
{
    /// <summary>
    /// Only values[1] is used, and it must be a boxed double; values[0] is not read. An int or an
    /// unset values[1] throws InvalidCastException. For example, 300 gives 296.
    /// </summary>
    public class ListBoxWidthMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType,
                object parameter, CultureInfo culture)
        {
            double totalwidth = (double)values[1];
            var recommendedWidth = totalwidth-4;

            return recommendedWidth;
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
                object parameter, CultureInfo culture)
        {
            // One-way bindings only.
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(System.Windows.Media.Color), typeof(System.Windows.Media.Brush))]
    public class ElmeViaToBrushConverter : IValueConverter
    {


        /// <summary>
        /// Returns null unless the target type is exactly Brush and the value is a ElmeVia. Each
        /// call creates a new brush.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(System.Windows.Media.Brush))
                return null;
            if (!(value is ElmeVia))
                return null;

            return new SolidColorBrush(((ElmeVia)value).RgbColor);
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    [ValueConversion(typeof(System.Windows.Media.Color), typeof(System.Windows.Media.Brush))]
    public class ColorToBrushConverter : IValueConverter
    {


        /// <summary>
        /// Returns null unless the target type is exactly Brush and the value is a WPF Color.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(Brush))
                return null;

            if (!(value is Color))
                return null;

            return new SolidColorBrush((Color)value);

        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    
}
