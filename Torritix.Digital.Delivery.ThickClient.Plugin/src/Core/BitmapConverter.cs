/*
 * Encodes a System.Drawing bitmap into an in-memory BMP or PNG and decodes it as a frozen WPF
 * BitmapImage; any exception is swallowed and the image object is returned as it stands.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Core
{
    public static class BitmapConverter
    {
        public static BitmapImage ConvertBitmapToImageSource(Bitmap bitmap, bool saveAsBmp = true)
        {
            var bitmapImage = new System.Windows.Media.Imaging.BitmapImage();

            try
            {
                using var memoryStream = new MemoryStream();
                bitmap.Save(memoryStream, saveAsBmp ? ImageFormat.Bmp : ImageFormat.Png);
                // Save leaves the stream at its end, so it is rewound before WPF reads it.
                memoryStream.Position = 0;

                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memoryStream;
                // OnLoad reads the whole stream during EndInit, so the image keeps its pixels
                // after the stream is disposed at the end of the try.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();
                // Freezing makes the image read-only and usable from other threads.
                bitmapImage.Freeze();
            }
            catch (Exception)
            {
            }

            return bitmapImage;
        }
    }
}
