/*
 * Hosts the align-to-grid pages in a hamburger-menu window kept as one shared instance. The
 * constructor creates a NavigationServiceEx whose frame becomes the menu's content; on Loaded the
 * window takes its menu view model from the app's service provider and navigates to the align
 * page. Each navigation then flows back through NavigationServiceEx_OnNavigated, which marks the
 * matching menu item as selected. Closing is turned into hiding, so ShowSingleton normally reshows
 * the same window with its pages intact.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.AlignToGrid;
using AcadBlockExtractor_UI.UI.Navigation;
using MahApps.Metro.Controls;
using Microsoft.Extensions.DependencyInjection;
using MenuItem = AcadBlockExtractor_UI.UI.MVVM.ViewModels.MenuItem;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.AlignToGrid
{
    public partial class Window_AlignToGrid : MetroWindow
    {
        private readonly NavigationServiceEx navigationServiceEx;
        /// <summary>
        /// Lazy creates the window on first access to Instance; this field is swapped for a new
        /// Lazy when the window is closed.
        /// </summary>
        private static readonly Lazy<Window_AlignToGrid> lazy = new Lazy<Window_AlignToGrid>(() => new Window_AlignToGrid());
        public static Window_AlignToGrid Instance => lazy.Value;

        public Window_AlignToGrid()
        {
            InitializeComponent();

            // create NavigationServiceEx FIRST
            this.navigationServiceEx = new NavigationServiceEx();
            // Subscribed before any Navigate call, so the first page already updates the menu
            // selection.
            this.navigationServiceEx.Navigated += NavigationServiceEx_OnNavigated;

            // place the frame in the content control:
            HamburgerMenuControl.Content = navigationServiceEx.Frame;
            // The service provider is read here rather than in the constructor, so it only has to
            // exist by the time the window is shown.
            this.Loaded += (sender, args) =>
            {
                // The menu lists the registered navigation view model's items.
                DataContext = App.ServiceProvider.GetRequiredService<Vm_AlignToGrid_ShellNav>();
                this.navigationServiceEx.Navigate(new Uri("/UI/MVVM/Views/Pages/Actions/AlignToGrid/Page_AlignToGrid.xaml",
                    UriKind.RelativeOrAbsolute));
            };

            Helpers.WindowHelper.SizeToScreenPct(this, pctW: 30, pctH: 60);

            // Reset the singleton when this instance closes
            this.Closed += (s, e) =>
            {
                // If this window does close, the static Lazy is replaced by reflection so the next
                // Instance access builds a new window, since a closed WPF window cannot be shown
                // again.
                typeof(Window_AlignToGrid).GetField("lazy", BindingFlags.NonPublic | BindingFlags.Static)
                    ?.SetValue(null, new Lazy<Window_AlignToGrid>(() => new Window_AlignToGrid()));
            };
        }

        public static void ShowSingleton(bool modal = true)
        {
            var window = Instance;
            // An open window is restored if minimized and brought to the front instead of being
            // shown a second time.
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
                // Cancelling and hiding keeps the instance, its frame and its navigation history
                // alive for the next ShowSingleton call.
                e.Cancel = true; // cancel window being closed via ALT+F4,or the X button at the upper corner
                this.Hide(); // instead just hide the window (Xaml above allows window resize also)
            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }

        private void HamburgerMenuControl_OnItemInvoked(object sender, HamburgerMenuItemInvokedEventArgs e)
        {
            try
            {
                // Only items flagged IsNavigation move the frame; any other invoked item is
                // ignored.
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
        /// Each list gets its first item whose NavigationDestination equals the new Uri, or null,
        /// which clears that list's selection; so after navigating from the options list the main
        /// list is deselected, and the other way round.
        /// </summary>
        private void NavigationServiceEx_OnNavigated(object sender, NavigationEventArgs e)
        {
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
