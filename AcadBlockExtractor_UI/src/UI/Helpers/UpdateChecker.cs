/*
 * Compares the first line of a remote text file, parsed as a Version, against
 * VersionHelper.GetVersion(). If the remote version is newer, a Yes/No dialog offers the downloads
 * link and returns true on Yes. On No, a static flag suppresses every later check for the session.
 * All other paths return false, including any exception, which is swallowed.
 */
using AcadBlockExtractor_UI.Helpers;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.About;
using System;
using System.Diagnostics;
using System.Net;
using System.Windows.Forms;

namespace AcadBlockExtractor_UI.UI.Helpers;

internal class UpdateChecker
{
	/// <summary>
	/// Because this field is static, once set every later call returns false without touching the
	/// network.
	/// </summary>
	private static bool UserChoseToIgnoreUpdate;

	public static bool CheckForUpdate(bool showifcurrent)
	{
		try
		{
			if (UserChoseToIgnoreUpdate)
			{
				return false;
			}

			string currentVersionText = VersionHelper.VersionText;

			var client = new WebClient();

			string baseurl = "https://downloads.WelraTix.example";
			string endpoint = baseurl + "/versions/update.txt";

			// The version is expected on the first line and the link on the second; fewer lines
			// throw, and the exception is caught. Trim removes the '\r' that CRLF files leave
			// behind.
			string[] newversioninfo = client.DownloadString(endpoint).Split('\n');
			string newversion = newversioninfo[0].Trim();
			string latest_downloadlink = newversioninfo[1].Trim();

			// Version compares each component numerically, so 1.10.0 is newer than 1.9.2.
			Version newversioncheck = new Version(newversion);
			string newversioncompare = VersionHelper.GetVersion();

			Version currentversioncheck = new Version(newversioncompare);

			if (newversioncheck > currentversioncheck)
			{
				// New Version Found
				string message = "GREAT NEWS!\n";
				message = message + $"A new version of WelraTix is available for download!\n\n";
				message = message + $"Version: {newversion}\n\n";
				message = message + $"Would you like to go to the downloads page where you can check out the new features and download it?";
				DialogResult result = MessageBox.Show(message, "WelraTix Update", MessageBoxButtons.YesNo);
				if (result == DialogResult.Yes)
				{
					Process.Start(Vm_About.DownloadsLink);
					return true;
				}

				UserChoseToIgnoreUpdate = true;
			}
			else
			{
				// An equal or older remote version counts as current, and showifcurrent only
				// decides whether that is reported.
				if (showifcurrent == true)
					MessageBox.Show("There is no newer version available.  You are running the most current version.", "WelraTix", MessageBoxButtons.OK);
			}
		}
		catch (Exception)
		{
			//ignore the error
		}

		return false;
	}
}
