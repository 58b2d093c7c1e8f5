/*
 * Builds the option entries of the About window's navigation shell: three items, each pairing an
 * icon and a label with a page type and a relative URI to its XAML. The constructor adds the
 * entries once, and a bound list shows them in the order they were added.
 */
using AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.About;
using Autodesk.AutoCAD.ApplicationServices.Core;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.ObjectModel;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.About
{
    public class Vm_About_ShellNav : BindableBase
    {
        public ObservableCollection<MenuItem> Menu { get; } = new();

        public ObservableCollection<MenuItem> OptionsMenu { get; } = new();

        public Vm_About_ShellNav()
        {
            try
            {
                // RelativeOrAbsolute lets a path with no scheme parse as a relative URI instead of
                // throwing.
                OptionsMenu.Add(new()
                {
                    Icon = new PackIconFontAwesome() { Kind = PackIconFontAwesomeKind.IdCardSolid },
                    Label = $"Info",
                    NavigationType = typeof(Page_About),
                    NavigationDestination = new Uri("UI/MVVM/Views/Pages/Actions/About/Page_AppInfo.xaml", UriKind.RelativeOrAbsolute)
                });
                OptionsMenu.Add(new()
                {
                    Icon = new PackIconFontAwesome() { Kind = PackIconFontAwesomeKind.BalanceScaleLeftSolid },
                    Label = $"Disclaimer",
                    NavigationType = typeof(Page_Disclaimer),
                    NavigationDestination = new Uri("UI/MVVM/Views/Pages/Actions/About/Page_Disclaimer.xaml", UriKind.RelativeOrAbsolute)
                });
                OptionsMenu.Add(new()
                {
                    Icon = new PackIconFontAwesome() { Kind = PackIconFontAwesomeKind.CrownSolid },
                    Label = $"Licesne & Subscription",
                    NavigationType = typeof(Page_License),
                    NavigationDestination = new Uri("UI/MVVM/Views/Pages/Actions/About/Page_License.xaml", UriKind.RelativeOrAbsolute)
                });
            }
            catch (System.Exception ex)
            {
                // If building an entry throws, the alert is shown and any entries added before it
                // stay in OptionsMenu.
                Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
    }
}
