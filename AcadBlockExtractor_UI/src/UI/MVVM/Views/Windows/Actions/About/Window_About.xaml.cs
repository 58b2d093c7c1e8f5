using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.About;
using AcadBlockExtractor_UI.UI.Navigation;
using MahApps.Metro.Controls;
using Microsoft.Extensions.DependencyInjection;
using MenuItem = AcadBlockExtractor_UI.UI.MVVM.ViewModels.MenuItem;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.About
{
    public partial class Window_About : MetroWindow
    {
        public const string Url_Disclaimer = "/UI/MVVM/Views/Pages/Actions/About/Page_Disclaimer.xaml";
        public const string Url_AppInfo = "/UI/MVVM/Views/Pages/Actions/About/Page_AppInfo.xaml";
        private readonly NavigationServiceEx navigationServiceEx = new NavigationServiceEx();
        /// <summary>
        /// Settings are read once, when the window is built. The terms flag is checked only at that
        /// point.
        /// </summary>
        private readonly AcadBlockExtractor.Models.Setup.ExtractionOutput.AppSettingsService appSettingsService = new();

        public static Window_About Instance => lazy.Value;

        /// <summary>
        /// Singleton holder. The Closed handler below looks this field up by the name "lazy" via
        /// reflection.
        /// </summary>
        private static readonly Lazy<Window_About> lazy = new Lazy<Window_About>(() => new Window_About());

        public Window_About()
        {
            {
                InitializeComponent();

                // navigate to modules
                navigationServiceEx = new NavigationServiceEx();
                navigationServiceEx.Navigated += NavigationServiceEx_OnNavigated;
                // place the frame in the content control:
                HamburgerMenuControl.Content = navigationServiceEx.Frame;
                
                // on startup, show the disclaimer until the use terms are accepted:
                string landurl = Url_AppInfo;
                // Chooses the landing page once per instance: the disclaimer while
                // AcceptedUseTerms is false, otherwise the app info page. A hidden window keeps
                // its chosen page, so the flag is read again only after a new instance is built.
                bool accepted = appSettingsService.setup_App.AcceptedUseTerms;
                if (accepted == false)
                {
                    landurl = Url_Disclaimer;
                }
                this.Loaded += (sender, args) =>
                {
                    // Navigation waits for Loaded, after the frame has been placed in the menu's
                    // content. landurl is captured as it stood at construction.
                    // The menu lists the registered navigation view model's items; it is taken
                    // here, not in the constructor, because App builds one instance before its
                    // provider exists.
                    DataContext = App.ServiceProvider.GetRequiredService<Vm_About_ShellNav>();
                    navigationServiceEx.Navigate(new Uri(landurl,
                        UriKind.RelativeOrAbsolute));
                };
                
                Helpers.WindowHelper.SizeToScreenPct(this, pctW: 45, pctH: 80);
                
                // Reset the singleton when this instance closes
                this.Closed += (s, e) => {
                    // Replaces the singleton with a fresh Lazy so the next Instance builds a new
                    // window, which reads the terms flag again. A renamed field makes GetField
                    // return null and skips the reset.
                    typeof(Window_About).GetField("lazy", 
                            System.Reflection.BindingFlags.NonPublic | 
                            System.Reflection.BindingFlags.Static)
                        ?.SetValue(null, new Lazy<Window_About>(() => new Window_About()));
                };
            }
        }

        /// <summary>
        /// Restores and focuses an open window, otherwise shows it. A modal show blocks the caller
        /// until the window is hidden.
        /// </summary>
        public static void ShowSingleton(bool modal = true)
        {
            var window = Instance;
            if (window.IsVisible)
            {
                if (window.WindowState == WindowState.Minimized)
                    window.WindowState = WindowState.Normal;
                window.Activate();
            }
            else
            {
                if (modal)
                    window.ShowDialog();
                else
                    window.Show();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                // Closing is always cancelled, so the instance, its landing page and its history
                // survive until the Closed reset runs.
                e.Cancel = true; // cancel window being closed via ALT+F4,or the X button at the upper corner
                this.Hide(); // instead just hide the window (Xaml above allows window resize also)
            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Handles the menu item selection event in the hamburger navigation control,
        /// initiating navigation based on the selected item's navigation destination.
        /// </summary>
        /// <param name="sender">The source of the event, typically the hamburger navigation control.</param>
        /// <param name="e">Event data containing the invoked menu item information.</param>
        private void HamburgerMenuControl_OnItemInvoked(object sender, HamburgerMenuItemInvokedEventArgs e)
        {
            try
            {
                if (e.InvokedItem is MenuItem menuItem && menuItem.IsNavigation)
                {
                    // Only navigation items change the page. Other invoked items are ignored.
                    navigationServiceEx.Navigate(menuItem.NavigationDestination);
                }
            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Handles the navigation event of the navigation service, updating the selection state of menu items
        /// in the hamburger menu controls based on the navigated URI.
        /// </summary>
        /// <param name="sender">The source of the navigation event.</param>
        /// <param name="e">Navigation event details including the target URI and web response.</param>
        private void NavigationServiceEx_OnNavigated(object sender, NavigationEventArgs e)
        {
            // A list with no item matching e.Uri gets null, which clears its selection. This keeps
            // only the list holding the current page highlighted.
            try
            {
                // select the menu item with the frame's CurrentSource URI:
                HamburgerMenuControl.SetCurrentValue(HamburgerMenu.SelectedItemProperty,
                    HamburgerMenuControl.Items.OfType<MenuItem>().FirstOrDefault(x => x.NavigationDestination == e.Uri));

                // or when navigation is done from the options menu items, then select from the options items:
                HamburgerMenuControl.SetCurrentValue(HamburgerMenu.SelectedOptionsItemProperty,
                    HamburgerMenuControl.OptionsItems.OfType<MenuItem>().FirstOrDefault(x => x.NavigationDestination == e.Uri));
            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }

        private void GoBack_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                navigationServiceEx.GoBack();
            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
    }
}
