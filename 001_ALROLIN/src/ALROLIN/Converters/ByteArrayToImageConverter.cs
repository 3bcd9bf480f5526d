/*
 * Turns a stored photo's bytes into an image source for display; a null or non-byte-array value
 * gives null.
 */
using System;
using System.Globalization;
using System.IO;
using Xamarin.Forms;

namespace ALROLIN.Converters
{
    /// <summary>
    /// Photo enregistrée (byte[]) vers l'image affichée
    /// </summary>
    public class ByteArrayToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            byte[] photo = value as byte[];
            if (photo == null)
                return null;
            // Each call of the factory opens a fresh stream over the same bytes.
            return ImageSource.FromStream(() => new MemoryStream(photo));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
