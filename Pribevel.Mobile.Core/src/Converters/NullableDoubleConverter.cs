using System;
using System.Globalization;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Converters
{
    /// <summary>
    /// Turns a double? into entry text and back; null shows as an empty box, and empty or
    /// unreadable text gives null.
    /// </summary>
    public class NullableDoubleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is double d ? d.ToString(culture) : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (double.TryParse(value as string, NumberStyles.Float, culture, out var result))
            {
                return result;
            }
            return null;
        }
    }
}
