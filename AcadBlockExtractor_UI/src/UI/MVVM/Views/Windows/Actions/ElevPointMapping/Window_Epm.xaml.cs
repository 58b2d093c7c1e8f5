/*
 * Single-instance window with a hamburger-menu shell. ShowSingleton shows the lazily created
 * instance either modally or modelessly, or brings it to front if it is already visible. The menu
 * hosts the navigation service's frame. When the window loads, it binds the shell view model from
 * the service provider and navigates to the start page. Menu clicks drive navigation, and each
 * completed navigation, back navigation included, re-selects the matching menu or options item.
 * Closing is cancelled and the window is only hidden, so the same instance is reused.
 */
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.Epm;
using MahApps.Metro.Controls;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.ElevPointMapping;

/// <summary>
/// Interaction logic for Window_Epm.xaml
/// </summary>
public partial class Window_Epm : MetroWindow
{
    /// <summary>
    /// The instance is created on the first Instance access, not when the type loads.
    /// </summary>
    private static readonly Lazy<Window_Epm> lazy = new Lazy<Window_Epm>(() => new Window_Epm());
    private readonly UI.Navigation.NavigationServiceEx navigationServiceEx;

    public Window_Epm()
    {
        InitializeComponent();

        #region Navigation Setup

        navigationServiceEx = new();
        navigationServiceEx.Navigated += NavigationServiceEx_OnNavigated;

        // Making the frame the menu's content means navigated pages appear inside the hamburger
        // menu.
        HamburgerMenuControl.Content = navigationServiceEx.Frame;

        // This is deferred to Loaded, so the view model is resolved and the first navigation
        // starts only once the window is being shown.
        Loaded += (sender, args) =>
        {
            // The menu lists the registered navigation view model's items.
            DataContext = App.ServiceProvider.GetRequiredService<Vm_Epm_ShellNav>();
            navigationServiceEx.Navigate(new Uri("/UI/MVVM/Views/Pages/Actions/ElevPointMapping/Page_Epm.xaml", UriKind.RelativeOrAbsolute), null);
        };

        #endregion

        UI.Helpers.WindowHelper.SizeToScreenPct(this, 30, 60);

        // Static handler to clear the lazy instance on close
        Closed += (s, e) =>
        {
            // Swapping in a fresh Lazy means the next Instance access builds a new window instead
            // of returning this one.
            typeof(Window_Epm)
                .GetField("lazy", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)
                ?.SetValue(null, new Lazy<Window_Epm>(() => new Window_Epm()));
        };
    }

    public static void ShowSingleton(bool modal = true)
    {
        var window = Instance;

        // A visible window is only restored and activated, because calling ShowDialog on an
        // already visible WPF window throws InvalidOperationException.
        if (window.IsVisible)
        {
            // Bring existing window to front
            if (window.WindowState == System.Windows.WindowState.Minimized)
                window.WindowState = System.Windows.WindowState.Normal;

            window.Activate();
        }
        else
        {
            // Show new instance
            if (modal)
                window.ShowDialog();
            else
                window.Show();
        }
    }

    public static Window_Epm Instance => lazy.Value;

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        try
        {
            // The instance survives cancelled closing, and once hidden, IsVisible is false, so the
            // next ShowSingleton shows it again.
            e.Cancel = true;   // Stop actual closing
            Hide();            // Just hide window
        }
        catch (Exception ex)
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Error: " + ex.Message);
        }
    }

    private void HamburgerMenuControl_OnItemInvoked(object sender, HamburgerMenuItemInvokedEventArgs e)
    {
        try
        {
            // Only MenuItem entries flagged as navigation move the frame; any other invoked item
            // is ignored.
            if (e.InvokedItem is ViewModels.MenuItem menuItem && menuItem.IsNavigation)
            {
                navigationServiceEx.Navigate(menuItem.NavigationDestination);
            }
        }
        catch (Exception ex)
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Error: " + ex.Message);
        }
    }

    private void NavigationServiceEx_OnNavigated(object sender, System.Windows.Navigation.NavigationEventArgs e)
    {
        try
        {
            // FirstOrDefault returns null when no item has the new Uri, which clears the selection
            // in that list. Both lists are set, so only the list that holds the page shows a
            // selection.
            HamburgerMenuControl.SetCurrentValue(HamburgerMenu.SelectedItemProperty, HamburgerMenuControl.Items.OfType<ViewModels.MenuItem>().FirstOrDefault(x => x.NavigationDestination == e.Uri));
            HamburgerMenuControl.SetCurrentValue(HamburgerMenu.SelectedOptionsItemProperty, HamburgerMenuControl.OptionsItems.OfType<ViewModels.MenuItem>().FirstOrDefault(x => x.NavigationDestination == e.Uri));
        }
        catch (Exception ex)
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Error: " + ex.Message);
        }
    }

    private void GoBack_OnClick(object sender, System.Windows.RoutedEventArgs e)
    {
        string methodName = "";

        #region Error Logging Attribute
        try
        {
            methodName = System.Reflection.MethodInfo.GetCurrentMethod().Name;
        }
        catch (System.Exception exLog)
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Error: " + exLog.Message);
        }
        #endregion

        try
        {
            // The frame goes to the previous journal entry, after which OnNavigated re-syncs the
            // menu selection.
            navigationServiceEx.GoBack();
        }
        catch (Exception ex)
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Error: " + ex.Message);
        }
    }
}
