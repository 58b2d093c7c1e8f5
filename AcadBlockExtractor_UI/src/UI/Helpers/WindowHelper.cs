using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadBlockExtractor_UI.UI.Helpers;

internal class WindowHelper
{
	/// <summary>
	/// Percentages are on a 0 to 100 scale. On a 1920x1080 screen the defaults give 960x864 at left
	/// 480, top 108. Only the primary screen is measured.
	/// </summary>
	public static void SizeToScreenPct(Window window, double pctW = 50.00, double pctH = 80.00)
	{
		try
		{

			double screenW = SystemParameters.PrimaryScreenWidth;
			double screenH = SystemParameters.PrimaryScreenHeight;

			double pctWidth = pctW / 100;
			double pctHeight = pctH / 100;

			// Get width/height and center window on the screen
			window.Width = screenW * pctWidth; // e.g. screenW * 0.5
			window.Height = screenH * pctHeight; // e.g. screenH * 0.8

			window.Left = (screenW - window.Width) / 2; // Center the window horizontally
			window.Top = (screenH - window.Height) / 2; // Center the window vertically
		}
		catch (Exception ex)
		{
			Application.ShowAlertDialog("Error: " + ex.Message);
		}
	}
}
