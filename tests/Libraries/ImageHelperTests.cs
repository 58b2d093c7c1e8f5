/*
 * Tests ImgHelp resizing of PNG bytes. Results must keep the aspect ratio, fit both limits, never
 * grow and stay PNG. Input that cannot be decoded gives null from ResizeImage but throws from
 * ResizeImageByPercentage.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using ImageHelper;
using Xunit;

namespace AcadBlockExtractor.Tests.Libraries
{
    public class ImageHelperTests
    {
        private readonly ImgHelp help = new ImgHelp();

        /// <summary>
        /// Builds a blank PNG of the given size as bytes.
        /// </summary>
        private static byte[] Png(int width, int height)
        {
            using (var bmp = new Bitmap(width, height))
            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// Decodes the result to check both its pixel size and that it is still PNG.
        /// </summary>
        private static void AssertPng(byte[] bytes, int width, int height)
        {
            using (var img = Image.FromStream(new MemoryStream(bytes)))
            {
                Assert.Equal(new Size(width, height), img.Size);
                Assert.Equal(ImageFormat.Png.Guid, img.RawFormat.Guid);
            }
        }

        [Theory]
        [InlineData(200, 100, 50, 50, 50, 25)]
        [InlineData(2000, 1000, 800, 300, 600, 300)] // the height limit applies to the width-scaled height
        [InlineData(40, 20, 100, 100, 40, 20)] // never enlarged
        public void ResizeImage_KeepsAspectWithinBothLimits(int w, int h, int maxW, int maxH, int expW, int expH)
        {
            AssertPng(help.ResizeImage(Png(w, h), maxW, maxH), expW, expH);
        }

        [Fact]
        public void ResizeImageByPercentage_ScalesAndTruncates()
        {
            // 50% of 101x75 is 50.5x37.5, truncated to 50x37.
            AssertPng(help.ResizeImageByPercentage(Png(101, 75), 50), 50, 37);
        }

        [Fact]
        public void FailuresGiveNullOrRethrow()
        {
            var junk = new byte[] { 1, 2, 3, 4 };
            // Four bytes decode as no image.
            Assert.Null(help.ResizeImage(junk, 10, 10));
            Assert.Throws<ArgumentException>(() => help.ResizeImageByPercentage(junk, 50));
            // 1% of 10 is 0.1, truncated to 0, and a 0x0 bitmap throws.
            Assert.Throws<ArgumentException>(() => help.ResizeImageByPercentage(Png(10, 10), 1)); // 0x0
        }
    }
}
