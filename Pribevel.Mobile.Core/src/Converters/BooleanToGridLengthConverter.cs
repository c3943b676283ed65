using System;
using System.Globalization;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Converters
{
    /// <summary>
    /// True gives a star-sized column, false a column of zero width.
    /// </summary>
    public class BooleanToGridLengthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool b && b ? GridLength.Star : new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
