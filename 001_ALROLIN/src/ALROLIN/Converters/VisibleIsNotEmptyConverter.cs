/*
 * Gives true for a non-empty string and false for null, empty or any non-string value, so a view
 * shows only when its bound text has characters.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ALROLIN.Converters
{
    /// <summary>
    /// Visible quand le texte n'est pas vide
    /// </summary>
    public class VisibleIsNotEmptyConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
