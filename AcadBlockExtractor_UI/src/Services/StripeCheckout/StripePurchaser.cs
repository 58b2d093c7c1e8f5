/*
 * Starts a purchase by asking for an email address in a modal dialog. It joins the address with
 * the device hardware signature and the product id into a JSON body and posts it to a remote
 * checkout-session function. When the response is successful, the checkout_url it returns is
 * opened in the default browser. A response that is not successful shows no message, while
 * exceptions are shown in an AutoCAD alert.
 */
using Autodesk.AutoCAD.ApplicationServices;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.UserDialogs;
using DeviceHelper;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadBlockExtractor_UI.Services.StripeCheckout;

internal class StripePurchaser
{
	public async Task StartCheckoutAsync(string productId)
	{
		try
		{
			// Ask for the email
			string emailaddress = AskForEmail();
			// AskForEmail returns an empty string when the user cancels, so a cancel ends the
			// method here.
			if (string.IsNullOrEmpty(emailaddress))
			{
				Application.ShowAlertDialog("Email input was cancelled or invalid.");
				return;
			}

			// hardware signature
			var hwsig = DeviceHelp.GetDeviceHardwareSignature();

			// Anonymous object
			var payload = new
			{
				deviceSignature = hwsig,
				productId = productId,
				email = emailaddress  // from the input box
			};

			// Newtonsoft uses the anonymous property names as written, so the body keys are
			// deviceSignature, productId and email.
			string json = JsonConvert.SerializeObject(payload);

			using (var client = new HttpClient())
			{
				var content = new StringContent(json, Encoding.UTF8, "application/json");

				var response = await client.PostAsync(
					"https://downloads.welratix.example/.netlify/functions/create-checkout-session",
					content
				);

				string result = await response.Content.ReadAsStringAsync();

				// Status codes that are not successful fall through silently, and the body read
				// above goes unused.
				if (response.IsSuccessStatusCode)
				{
					var jsonDoc = JsonDocument.Parse(result);
					// GetProperty throws KeyNotFoundException if checkout_url is missing, and that
					// is caught below. UseShellExecute lets the shell open the URL with the
					// default browser.
					string checkoutUrl = jsonDoc.RootElement.GetProperty("checkout_url").GetString();

					// Open that URL in the default browser
					Process.Start(new ProcessStartInfo
					{
						FileName = checkoutUrl,
						UseShellExecute = true
					});
				}
			}
		}
		catch (Exception ex)
		{
			Application.ShowAlertDialog("Error: " + ex.Message);
		}
	}

	/// Shows a dialog that asks the user for their email address.
	/// Returns null or empty if user cancels.
	private string AskForEmail()
	{
		try
		{
			var emaildialog = new EmailInputDialog("");

			// Show it modally
			if (emaildialog.ShowDialog() == true)
			{
				var useremail = emaildialog.EmailAddress;
				return useremail;
			}
			else
			{
				// An empty return tells StartCheckoutAsync that the input was cancelled.
				MessageBox.Show("User cancelled input.");
				return string.Empty;
			}
		}
		catch (Exception ex)
		{
			return $"{ex.Message}";
		}
	}
}
