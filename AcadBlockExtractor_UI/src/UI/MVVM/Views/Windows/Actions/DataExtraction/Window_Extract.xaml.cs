using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using AcadBlockExtractor_UI.UI.Navigation;
using MahApps.Metro.Controls;
using System.Reflection;
using System.Net;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.DataExtraction;
using Microsoft.Extensions.DependencyInjection;
using MenuItem = AcadBlockExtractor_UI.UI.MVVM.ViewModels.MenuItem;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.DataExtraction
{
    public partial class Window_Extract : MetroWindow
    {
        private readonly NavigationServiceEx navigationServiceEx;

        /// <summary>
        /// Singleton holder. The Closed handler below looks this field up by the name "lazy", so
        /// the name must stay as it is.
        /// </summary>
        private static readonly Lazy<Window_Extract> lazy =
            new Lazy<Window_Extract>(() => new Window_Extract());

        public static Window_Extract Instance => lazy.Value;

        public Window_Extract()
        {
            InitializeComponent();

            // Create NavigationServiceEx FIRST
            navigationServiceEx = new NavigationServiceEx();
            navigationServiceEx.Navigated += NavigationServiceEx_OnNavigated;
            // Place the frame in the content control:
            HamburgerMenuControl.Content = navigationServiceEx.Frame;

            // Navigate to the extraction output page when the window is loaded
            // This ensures the NavigationServiceEx is fully initialized before any navigation occurs
            this.Loaded += (sender, args) =>
            {
                // The menu lists the registered navigation view model's items.
                DataContext = App.ServiceProvider.GetRequiredService<Vm_DataExtraction_ShellNav>();
                // The output page is loaded only after the window has loaded and the frame has
                // been placed in the menu's content.
                navigationServiceEx.Navigate(new Uri("/UI/MVVM/Views/Pages/Actions/DataExtraction/Page_DataExtract_Output.xaml",
                    UriKind.RelativeOrAbsolute));
            };
            
            Helpers.WindowHelper.SizeToScreenPct(this, pctW: 35, pctH: 60);
            
            // Reset the singleton when this instance closes
            this.Closed += (s, e) => {
                // Replaces the singleton with a fresh Lazy so the next Instance builds a new
                // window. If the field is renamed, GetField returns null and the ?. skips the
                // reset silently.
                typeof(Window_Extract).GetField("lazy", BindingFlags.NonPublic | BindingFlags.Static)
                    ?.SetValue(null, new Lazy<Window_Extract>(() => new Window_Extract()));
            };
        }

        /// <summary>
        /// Displays the singleton instance of the Window_Extract window, either as a modal dialog or a non-modal window,
        /// ensuring it becomes visible and focused if it is already open.
        /// </summary>
        public static void ShowSingleton(bool modal = true)
        {
            // Restores a minimized window before activating it, since Activate alone leaves it
            // minimized. A hidden window is shown again with its previous page and history. A
            // modal show blocks the caller until the window is hidden.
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

        /// <summary>
        /// Overrides the default behavior when the window is being closed.
        /// Hides the window instead of closing it to preserve its state and reuse it later.
        /// </summary>
        /// <param name="e">Provides data for the <see cref="Window.Closing"/> event, including the cancel option.</param>
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                // Closing is always cancelled, so this window is hidden and reused rather than
                // destroyed.
                e.Cancel = true; // cancel window being closed via ALT+F4,or the X button at the upper corner
                this.Hide(); // instead just hide the window (Xaml above allows window resize also)
            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }

        /// <summary>
        /// Menu items whose IsNavigation is false are ignored here.
        /// </summary>
        private void HamburgerMenuControl_OnItemInvoked(object sender, HamburgerMenuItemInvokedEventArgs e)
        {
            try
            {
                if (e.InvokedItem is MenuItem menuItem && menuItem.IsNavigation)
                {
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
        /// <param name="e">Navigation event details including the target URI.</param>
        private void NavigationServiceEx_OnNavigated(object sender, NavigationEventArgs e)
        {
            // Each navigation rewrites the selection in both item lists. A list with no item whose
            // NavigationDestination equals e.Uri gets null, which clears its selection. The Uri
            // forms must therefore match exactly.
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
