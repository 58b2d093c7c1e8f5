/*
 * Decodes image bytes with System.Drawing, scales them by a percentage or to fit a bounding box,
 * and re-encodes the result in the format the input was decoded from; it can also turn an Image
 * object into bytes. Each call opens its own memory streams and disposes the decoded and resized
 * images before returning, so calls share no state. Errors are written to the console. The
 * percentage resize and the byte conversion rethrow them, while the bounding-box resize returns
 * null instead.
 */
using System;
using System.Drawing;

using System.IO;

namespace ImageHelper
{
    public class ImgHelp
    {
        public byte[] ResizeImageByPercentage(byte[] imageBytes, float percentage)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(imageBytes))
                {
                    using (Image originalImage = Image.FromStream(ms))
                    {
                        // Calculate new dimensions based on the percentage
                        int newWidth = (int)(originalImage.Width * (percentage / 100));
                        // For example, 50 on a 640x480 image gives 320x240. The cast truncates, so
                        // a small percentage can give a width or height of 0, and the Bitmap
                        // constructor then throws an ArgumentException, which the handler below
                        // logs.
                        int newHeight = (int)(originalImage.Height * (percentage / 100));

                        // Resize the image
                        using (Bitmap resizedImage = new Bitmap(originalImage, newWidth, newHeight))
                        {
                            using (MemoryStream resizedMs = new MemoryStream())
                            {
                                // RawFormat of the still-open source image is read here, so the
                                // output keeps the input's encoding, such as a JPEG staying a
                                // JPEG.
                                resizedImage.Save(resizedMs, originalImage.RawFormat);
                                return resizedMs.ToArray();
                            }
                        }
                    }
                }
            }
            catch (FileNotFoundException ex)
            {
                Console.WriteLine("File not found: " + ex.Message);
                // A bare throw rethrows the same exception with its original stack trace after
                // logging.
                throw;
            }
            catch (ArgumentException ex)
            {
                Console.WriteLine("Invalid argument: " + ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while resizing the image: " + ex.Message);
                throw;
            }
        }

        public byte[] ImageToByteArray(Image image, System.Drawing.Imaging.ImageFormat imageFormat = null)
        {
            try
            {
                // A null image gives a null result rather than an exception.
                if (image == null)
                {
                    return null;
                }

                if (imageFormat == null)
                {
                    // With no format given, the image is saved in the format it was loaded from; a
                    // bitmap made in memory has no encoder for its format and is saved as PNG.
                    imageFormat = image.RawFormat.Equals(System.Drawing.Imaging.ImageFormat.MemoryBmp) ? System.Drawing.Imaging.ImageFormat.Png : image.RawFormat;
                }

                using (var memoryStream = new MemoryStream())
                {
                    image.Save(memoryStream, imageFormat);
                    return memoryStream.ToArray();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("An error occurred while extracting bytes from image: " + ex.Message);
                throw;
            }
        }
        public byte[] ResizeImage(byte[] imageBytes, int maxWidth, int maxHeight)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(imageBytes))
                {
                    using (Image originalImage = Image.FromStream(ms))
                    {
                        int originalWidth = originalImage.Width;
                        int originalHeight = originalImage.Height;

                        // Calculate new dimensions while maintaining aspect ratio
                        int newWidth = originalWidth;
                        int newHeight = originalHeight;

                        // Only a shrink happens. An image already inside both limits keeps its
                        // size, because neither branch runs and the original dimensions are used.
                        if (originalWidth > maxWidth)
                        {
                            float ratio = (float)maxWidth / originalWidth;
                            newWidth = maxWidth;
                            newHeight = (int)(originalImage.Height * ratio);
                        }

                        // The height is checked after the width step. For example, 4000x3000 with
                        // limits 1000x500 first becomes 1000x750. Then 500/750 scales the width to
                        // 666, which gives 666x500.
                        if (newHeight > maxHeight)
                        {
                            float ratio = (float)maxHeight / newHeight;
                            newHeight = maxHeight;
                            newWidth = (int)(newWidth * ratio);
                        }

                        // Resize the image
                        using (Bitmap resizedImage = new Bitmap(originalImage, new Size(newWidth, newHeight)))
                        {
                            using (MemoryStream resizedMs = new MemoryStream())
                            {
                                resizedImage.Save(resizedMs, originalImage.RawFormat);
                                return resizedMs.ToArray();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error resizing image: " + ex.Message);
                // Unlike the other methods, any failure here, including bad input bytes, returns
                // null, so callers must check the result.
                return null;
            }
        }
    }
}
