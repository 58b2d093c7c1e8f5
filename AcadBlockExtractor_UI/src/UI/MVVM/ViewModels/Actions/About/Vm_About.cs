/*
 * Backs the About window: it loads a disclaimer from a file next to the running assembly, exposes
 * strings built from the product name, and wires four buttons to actions. Acceptance of the terms
 * of use is a flag in the settings held by appSettingsService. UserAccTerms sets and saves that
 * flag. It then raises change events so that ShowAccTermsButton and UaccGreeting, which are worked
 * out again on every read, refresh in the view. Each action catches its own exceptions and shows
 * them in an AutoCAD alert dialog.
 */
using System;
using System.Linq;
using System.Diagnostics;
using AcadBlockExtractor.Models.Setup.ExtractionOutput;
using AcadBlockExtractor_UI.UI.Navigation;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using System.IO;
using System.Reflection;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.DataExtraction;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RelayCommand = CommunityToolkit.Mvvm.Input.RelayCommand;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.About;
using AcadBlockExtractor_UI.UI.Helpers;
using AcadBlockExtractor_UI.Helpers;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.About
{
    public class Vm_About : ObservableObject
    {
        /// <summary>
        /// This view model owns this settings instance; the acceptance flag it reads and the save
        /// in UserAccTerms both go through this one object.
        /// </summary>
        private readonly AppSettingsService appSettingsService = new();

        private readonly NavigationServiceEx navigationServiceEx = new();

        /// <summary>
        /// The disclaimer is loaded before the commands are built, so an alert from a failed read
        /// appears while the view model is being constructed.
        /// </summary>
        public Vm_About()
        {
            // Initialize commands
            LoadDisclaimerText();
            // These are plain RelayCommands with no can-execute check, so the bound buttons are
            // always enabled.
            ClickCommand_AccTerms = new RelayCommand(UserAccTerms);
            ClickCommand_CheckForUpdates = new RelayCommand(Check4Updates);
            ClickCommand_GoToDownloads = new RelayCommand(GoToDownloads);
            ClickCommand_GoToManSubscription = new RelayCommand(GoToManageSubscription);

        }

        public RelayCommand ClickCommand_AccTerms { get; }
        public RelayCommand ClickCommand_CheckForUpdates { get; }
        public RelayCommand ClickCommand_GoToDownloads { get; }
        public RelayCommand ClickCommand_GoToManSubscription { get; }

        /// <summary>
        /// Hides the accept button once the terms are accepted; with no settings object or no
        /// setup_App it falls back to Visible so the user can still accept. Hidden, not Collapsed,
        /// keeps the button's layout space.
        /// </summary>
        public Visibility ShowAccTermsButton
        {
            get
            {
                if (appSettingsService == null)
                    return Visibility.Visible;

                if (appSettingsService.setup_App == null)
                    return Visibility.Visible;

                bool accepted = appSettingsService.setup_App.AcceptedUseTerms;

                if (accepted)
                {
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// The static strings below are built from ProdName at each read, so they follow whatever
        /// AppHelper.ProductName returns.
        /// </summary>
        public static string ProdName
        {
            get
            {
                return AppHelper.ProductName;
            }
        }
        public static readonly string DownloadsLink = "https://downloads.WelraTix.com/versions";

        public static string WhatIsThisProgram
        {
            get
            {
                return "What is " + ProdName + "?";
            }
        }
        public static string ProgDescription
        {
            get
            {
                return $"{ProdName} is a program that provides specialized tool for automating, optimizing, and enhancing tasks associated with construction work both on and off job sites.";
            }
        }
        public static string UpdatesInfo
        {
            get
            {
                return $"Version information and updates for {ProdName} are listed on it's web site's versions page.";
            }
        }

        /// <summary>
        /// Static, so every Vm_About shares it and each construction reloads it; if the read
        /// throws, the field keeps its earlier value, which is null before any successful load.
        /// </summary>
        private static string? disclaimer;

        /// <summary>
        /// Looks for Disclaimer.txt in the folder of the executing assembly, not the working
        /// directory, so the file must sit beside the DLL; a missing file yields a fixed notice
        /// instead of an error.
        /// </summary>
        private void LoadDisclaimerText()
        {
            try
            {
                // Construct the file path for the .txt file
                string dllPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!;
                string txtFilePath = Path.Combine(dllPath, "Disclaimer.txt");

                // Check if the file exists
                if (File.Exists(txtFilePath))
                {
                    // Read all text from the file
                    disclaimer = File.ReadAllText(txtFilePath);
                }
                else
                {
                    // Handle the case where the file does not exist
                    disclaimer = "Disclaimer file not found.";
                }
            }
            catch (System.Exception ex)
            {
                Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
        public string Disclaimer
        {
            get
            {
                return disclaimer;
            }
        }
        /// <summary>
        /// Picks the thanks or the request message from the acceptance flag at each read, so the
        /// text on screen changes only when UserAccTerms raises its notification.
        /// </summary>
        public string UaccGreeting
        {
            get
            {
                string uac = string.Empty;

                if (appSettingsService.setup_App.AcceptedUseTerms)
                {
                    uac = "Thank you for reading and agreeing to our terms of use.";
                }
                else
                {
                    uac = "First, please read and agree to some basic terms of use. Thank you.";
                }

                return uac;
            }
        }
        public string LicGreeting
        {
            get
            {
                string lic = "This product requires an official license to use.\n\n";
                lic += $"Below is important information about your status regarding licensing.";

                return lic;
            }
        }

        #region Navigation Buttons

        /// <summary>
        /// Hands the update check to UpdateChecker; any exception it throws is shown as an alert
        /// and does not escape the command.
        /// </summary>
        private void Check4Updates()
        {
            try
            {
                UpdateChecker.CheckForUpdate(true);
            }
            catch (System.Exception ex)
            {
                Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
        private void GoToDownloads()
        {
            try
            {
                Process.Start(DownloadsLink);
            }
            catch (System.Exception ex)
            {
                Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Order matters: the flag is set and saved before the two notifications so the view
        /// re-reads the new value, and the blocking message box comes last, after the window is
        /// hidden.
        /// </summary>
        private void UserAccTerms()
        {
            try
            {
                // The about window is hidden first so the message box is not hidden behind it.
                Window_About.Instance.Hide();
                appSettingsService.setup_App.AcceptedUseTerms = true;
                appSettingsService.SaveAppSettings();
                OnPropertyChanged(nameof(ShowAccTermsButton));
                OnPropertyChanged(nameof(UaccGreeting));

                MessageBox.Show("Thank You.  Welcome To WelraTix!");

                // Check if the instance is visible
                if (Window_About.Instance.Visibility == Visibility.Visible)
                {
                    Window_About.Instance.Hide();
                }
            }
            catch (System.Exception ex)
            {
                Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// UseShellExecute is set so the shell opens the link in the default browser instead of
        /// treating it as an executable path.
        /// </summary>
        private void GoToManageSubscription()
        {
            try
            {
                string link = "https://billing.stripe.com/p/login/YOUR_PORTAL_LOGIN_ID";

                Process.Start(new ProcessStartInfo(link) { UseShellExecute = true });
            }
            catch (System.Exception ex)
            {
                Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }

        #endregion
    }
}
