/*
 * Loads an image from a URI into a WPF BitmapImage and converts it to a GDI+ Bitmap by
 * PNG-encoding it in memory. Errors show an AutoCAD alert and return null.
 */
using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Bitmap = System.Drawing.Bitmap;

namespace AcadBlockExtractor_UI.UI.Helpers;

internal class BitmapImageHelper
{
	public static Bitmap LoadResourceImageAsBitmap(string resourcepath)
	{
		try
		{
			BitmapImage bi = new BitmapImage();


			bi.BeginInit();
			bi.UriSource = new Uri(resourcepath);
			// OnLoad decodes at EndInit, so a bad path throws here, inside the try.
			bi.CacheOption = BitmapCacheOption.OnLoad;
			bi.EndInit();

			return PngImageToBitmap(bi);
		}
		catch (Exception ex)
		{
			Application.ShowAlertDialog("Error: " + ex.Message);
		}

		return null;
	}

	public static Bitmap PngImageToBitmap(BitmapImage bitmapImage)
	{
		// A null input gives a null result without raising an alert.
		if (bitmapImage == null)
			return null;

		try
		{
			using var ms = new MemoryStream();
			BitmapEncoder encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
			encoder.Save(ms);

			using var tempBitmap = new Bitmap(ms);
			tempBitmap.Save(ms, System.Drawing.Imaging.ImageFormat.Png);

			// Return a clone so it's safe after disposing the memory stream
			return new Bitmap(tempBitmap);
		}
		catch (Exception ex)
		{
			Application.ShowAlertDialog("Error: " + ex.Message);
		}

		return null;
	}
}
