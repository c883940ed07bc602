/*
 * Turns a bound byte array into an image source, or, when the value is null, loads the file named
 * by the converter parameter; with neither it returns null.
 */
using System;
using System.IO;
using System.Globalization;
using Xamarin.Forms;

namespace Mobile {

    public class ByteArrayToImageSourceConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            if (value != null) {
                byte[] buff = (byte[])value;
                // Each call of the factory wraps the same buffer in a fresh stream.
                return ImageSource.FromStream(() => { return new MemoryStream(buff); });
            }

            if (parameter != null) {
                var filename = (string)parameter;
                return ImageSource.FromFile(filename);
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }
}
