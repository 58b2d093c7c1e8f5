/*
 * Shows one reusable hamburger-menu window: invoking a menu item drives a navigation frame, and
 * each navigation feeds back into the menu selection. Callers use ShowSingleton, which brings a
 * visible window forward or else shows the lazily created instance modally or not. Closing is
 * turned into hiding, so the instance and its current page survive for the next show. The menu,
 * navigation and closing handlers catch exceptions and report the message in an AutoCAD alert
 * instead of letting it escape.
 */
using AcadBlockExtractor_UI.UI.Helpers;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.RloPrep;
using AcadBlockExtractor_UI.UI.Navigation;
using MahApps.Metro.Controls;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MenuItem = AcadBlockExtractor_UI.UI.MVVM.ViewModels.MenuItem;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.RloPrep
{
    /// <summary>
    /// Interaction logic for Window_RloPrep.xaml
    /// </summary>
    public partial class Window_RloPrep : MetroWindow
    {
        #region Constructor
        
        //Singleton
        private static readonly Lazy<Window_RloPrep> lazy
            = new Lazy<Window_RloPrep>(() => new Window_RloPrep());

        private readonly NavigationServiceEx navigationServiceEx;

        public Window_RloPrep()
        {
            InitializeComponent();

            navigationServiceEx = new NavigationServiceEx();
            navigationServiceEx.Navigated += NavigationServiceEx_OnNavigated;
            // Setting the service's frame as the menu content makes each navigated page appear in
            // the menu's content area.
            HamburgerMenuControl.Content = navigationServiceEx.Frame;
            Loaded += (sender, args) =>
            {
                // The menu lists the registered navigation view model's items.
                DataContext = App.ServiceProvider.GetRequiredService<Vm_RloPrep_ShellNav>();
                // The start page is loaded after the DataContext is set, so the Navigated handler
                // can match it against the menu's items.
                navigationServiceEx.Navigate(new Uri("/UI/MVVM/Views/Pages/Actions/RloPrep/Page_RloPrep.xaml", UriKind.RelativeOrAbsolute));
            };

            WindowHelper.SizeToScreenPct(this, 30, 60);

            //Cleanup on close
            Closed += (s, e) =>
            {
                // Looks up the private static field by name and swaps in a fresh Lazy, so the next
                // Instance access builds a new window; if the lookup finds nothing, nothing is
                // replaced.
                typeof(Window_RloPrep)
                .GetField("lazy", BindingFlags.NonPublic | BindingFlags.Static)
                ?.SetValue(null, new Lazy<Window_RloPrep>(() => new Window_RloPrep()));
            };
        }


        //Singleton
        public static void ShowSingleton(bool modal = true)
        {
            var instance = Instance;
            // A visible window is restored from minimized and activated rather than shown again; a
            // hidden one is shown with ShowDialog when modal, else with Show.
            if (instance.IsVisible)
            {
                if (instance.WindowState == WindowState.Minimized)
                    instance.WindowState = WindowState.Normal;
                instance.Activate();
            }
            else
            {
                if (modal) instance.ShowDialog();
                else instance.Show();
            }
        }
        //Public accessor to the singleton object
        public static Window_RloPrep Instance => lazy.Value;
        #endregion //END Constructor

        #region Event Handling
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // Cancelling and hiding keeps this instance alive, so a later ShowSingleton reuses
                // it.
                e.Cancel = true;
                Hide();

            }
            catch (Exception ea) { Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($@"Error: {ea.Message}"); }
        }
        private void HamburgerMenuControl_OnItemInvoked(object sender, MahApps.Metro.Controls.HamburgerMenuItemInvokedEventArgs e)
        {
            try
            {
                // Only items marked as navigation trigger a page change; other invoked items are
                // ignored.
                if (e.InvokedItem is MenuItem menuItem && menuItem.IsNavigation)
                    navigationServiceEx.Navigate(menuItem.NavigationDestination);
            }
            catch (Exception ea) { Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($@"Error: {ea.Message}"); }
        }
        private void NavigationServiceEx_OnNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
        {
            try
            {
                //Sync navigation menu item with the navigated page
                HamburgerMenuControl.SetCurrentValue(HamburgerMenu.SelectedItemProperty, HamburgerMenuControl.Items
                    .OfType<MenuItem>()
                    .FirstOrDefault(x => x.NavigationDestination == e.Uri));
                // The options list is synced the same way; FirstOrDefault yields null when no item
                // targets the Uri, clearing that selection, and SetCurrentValue changes it without
                // replacing any binding.
                HamburgerMenuControl.SetCurrentValue(HamburgerMenu.SelectedOptionsItemProperty, HamburgerMenuControl.OptionsItems
                    .OfType<MenuItem>()
                    .FirstOrDefault(x => x.NavigationDestination == e.Uri));
            }
            catch (Exception ea) { Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($@"Error: {ea.Message}"); }
        }
        private void GoBack_OnClick(object sender, RoutedEventArgs e)
        {
            var thisMethodName = "";
            try { thisMethodName = MethodBase.GetCurrentMethod().Name; }
            catch (Exception ea) { Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($@"Error: {ea.Message}"); }

            try
            {
                // Steps back in the frame's history; a failure is shown in an alert rather than
                // propagated.
                navigationServiceEx.GoBack();
            }
            catch (Exception ea) { Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($@"Error: {ea.Message}"); }
        }

        #endregion //END Event Handling
    }
}
