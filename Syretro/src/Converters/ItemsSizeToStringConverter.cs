/*
 * Formats a byte count bound from the UI as a whole number with a localized unit, stepping down
 * through binary thresholds of 1024³, 1024² and 1024 bytes.
 */
using Syretro.Localization;
using System;
using System.Globalization;
using System.Windows.Data;

namespace Syretro.Converters
{
    public class ItemsSizeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            long fileSize = 0;
            // A null value, or one whose string form is not a whole number, yields an empty
            // string.
            if (value == null || !long.TryParse(value.ToString(), out fileSize))
                return string.Empty;

            string res = "";
            string format = "{0} {1}";
            // Integer division truncates, so 1,610,612,736 bytes gives 1 with the GB unit and 1023
            // bytes stays in bytes. Zero and negative sizes fall through to the zero text alone,
            // with no number.
            if (fileSize >= 1073741824)
                res = string.Format(format, fileSize / 1073741824, Texts.Current.Size_GB);
            else if (fileSize >= 1048576)
                res = string.Format(format, fileSize / 1048576, Texts.Current.Size_MB);
            else if (fileSize >= 1024)
                res = string.Format(format, fileSize / 1024, Texts.Current.Size_KB);
            else if (fileSize > 0)
                res = string.Format(format, fileSize, Texts.Current.Size_B);
            else
                res = string.Format("{0}", Texts.Current.Size_Zero);

            return res;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
