/*
 * Checks that BitmapConverter.ConvertBitmapToImageSource turns a System.Drawing Bitmap into a WPF
 * BitmapImage when called with true.
 */
using System.Drawing;
using System.Windows.Media.Imaging;
using Torritix.Digital.Delivery.ThickClient.Plugin.Core;
using NUnit.Framework;

namespace Torritix.Digital.Delivery.ThickClient.Plugin.Tests
{
    public class ConvertBitmapTests
    {
        [Test]
        public void Convert_Should_Return_BitmapImage_When_Bitmap_Is_Passed()
        {
            // A blank 100 by 100 bitmap is enough, because only the type of the result is checked,
            // not its pixels.
            Bitmap image = new(100, 100);

            Assert.That(BitmapConverter.ConvertBitmapToImageSource(image, true), Is.InstanceOf<BitmapImage>());

        }
    }
}
