/*
 * Upper-cases the value's ToString using the current culture's rules; the culture argument is not
 * used. ConvertBack hands the value back unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Pribevel.Mobile.Core.Converters
{
    /// <summary>
    /// Shows text in upper case; null stays null.
    /// </summary>
    public class UpperCaseConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString().ToUpper();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
