/*
 * Shows a bound element only when the value's string form is non-empty; null or empty collapses it
 * out of layout, and converting back is unsupported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Syretro.Converters
{
    public class StringToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (value != null && !string.IsNullOrEmpty(value.ToString())) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
