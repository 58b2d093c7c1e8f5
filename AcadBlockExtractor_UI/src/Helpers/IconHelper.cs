/*
 * Converts images between GDI+ bitmaps and WPF image sources, in both directions.
 * Image2ImageSource passes a Bitmap through the shared ImgHelp instance to get bytes and resize
 * them, then re-encodes the result as PNG and loads it into a BitmapImage.
 * ConvertIconToSystemDrawingImage renders a FontAwesome pack icon through a layout pass onto a
 * RenderTargetBitmap and turns the PNG-encoded result into a GDI+ Bitmap. Both methods show
 * exceptions in an AutoCAD alert and then return null.
 */
using Autodesk.AutoCAD.ApplicationServices.Core;
using MahApps.Metro.IconPacks;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadBlockExtractor_UI.Helpers;

internal class IconHelper
{
	/// <summary>
	/// Created once per IconHelper and used by Image2ImageSource for both the byte conversion and
	/// the resize.
	/// </summary>
	ImageHelper.ImgHelp imgHelp = new ImageHelper.ImgHelp();

	public System.Windows.Media.ImageSource Image2ImageSource(System.Drawing.Bitmap image, int width, int height, ImageFormat imageFormat)
	{
		try
		{
			// A null at any stage (input, bytes, resized bytes) ends the method with null instead
			// of an exception.
			if (image == null)
			{
				return null;
			}

			var img = imgHelp.ImageToByteArray(image, imageFormat);

			if (img == null)
			{
				return null;
			}

			img = imgHelp.ResizeImage(img, width, height);

			if (img == null)
			{
				return null;
			}

			using (MemoryStream memory = new MemoryStream())
			{
				using (MemoryStream mStream = new MemoryStream(img))
				{
					using System.Drawing.Image im = System.Drawing.Image.FromStream(mStream);
					// The image is re-encoded as PNG so that the BitmapImage always decodes PNG,
					// whatever imageFormat was passed in.
					im.Save(memory, ImageFormat.Png);
					// Save leaves the position at the end of the stream, so without this rewind
					// the BitmapImage would read nothing.
					memory.Seek(0, SeekOrigin.Begin);

					var btm = new System.Windows.Media.Imaging.BitmapImage();
					btm.BeginInit();
					// OnLoad makes EndInit read the whole stream, so the using blocks can dispose
					// memory after the return without breaking the image.
					btm.CacheOption = BitmapCacheOption.OnLoad;
					btm.StreamSource = memory;
					btm.EndInit();

					return btm;
				}
			}
		}
		catch (Exception ex)
		{
			Application.ShowAlertDialog("Error: " + ex.Message);
		}

		return null;
	}

	public Bitmap ConvertIconToSystemDrawingImage(PackIconFontAwesomeKind faKind, System.Windows.Media.Color color, double height, double width)
	{
		try
		{
			//https://stackoverflow.com/questions/1143427/how-do-i-convert-a-wpf-uielement-to-a-system-drawing-bitmap

			// wpf iconset definition
			var iconWpf = new PackIconFontAwesome()
			{
				Kind = faKind,
				Width = width,
				Height = height
			};

			iconWpf.Foreground = new SolidColorBrush(color);

			var sp = new StackPanel();
			sp.Children.Add(iconWpf);

			// Without Measure and Arrange the panel has no layout size, and Render would draw an
			// empty bitmap.
			sp.Measure(new System.Windows.Size(iconWpf.Width, iconWpf.Height));
			sp.Arrange(new Rect(0, 0, iconWpf.Width, iconWpf.Height));

			// Sizes are truncated to whole pixels (24.7 gives 24), and 96 DPI maps one
			// device-independent unit to one pixel.
			RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)iconWpf.Width,
				(int)iconWpf.Height, 96d, 96d, System.Windows.Media.PixelFormats.Pbgra32);

			// render the icon onto the render target bitmap
			renderTargetBitmap.Render(sp);

			// create the System.Drawing.Bitmap from PackIconFontAwesome
			using (MemoryStream outStream = new MemoryStream())
			{
				BitmapEncoder enc = new PngBitmapEncoder(); // PNG because I want transparency
				enc.Frames.Add(BitmapFrame.Create(renderTargetBitmap));
				enc.Save(outStream);
				// Rewinding is needed here because FromStream reads from the current position.
				outStream.Seek(0, SeekOrigin.Begin);

				// GDI+ keeps reading from its source stream, and this one is disposed when the
				// method returns, so the image is copied into a bitmap of its own.
				using var png = System.Drawing.Image.FromStream(outStream);
				return new Bitmap(png);
			}
		}
		catch (Exception ex)
		{
			Application.ShowAlertDialog("Error: " + ex.Message);
		}

		return null;
	}
}
