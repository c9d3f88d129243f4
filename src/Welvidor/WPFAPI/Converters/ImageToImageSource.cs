using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Welvidor.WPFAPI.Converters
{
    /// <summary>
    /// Converts a System.Drawing image to a WPF image source.
    /// </summary>
    public class ImageToImageSource : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not an Image, null included, give null instead of throwing.
            Image image = value as Image;
            if (image == null)
            {
                return null;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                // PNG keeps transparency; the position is reset so the decoder reads from the
                // start.
                image.Save(stream, ImageFormat.Png);
                stream.Position = 0;

                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad decodes the whole stream in EndInit, so the stream may be disposed on
                // leaving the using; Freeze lets other threads use the bitmap.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = stream;
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: a binding that writes back throws.
            throw new NotSupportedException();
        }
    }
}
