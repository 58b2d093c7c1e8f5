/*
 * Fills the elevation point mapping window's navigation options with two entries, the mapping page
 * and its settings page. Each links an icon and a label to a page type and its XAML by relative
 * URI, in the order added.
 */
using AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.ElevPointMapping;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.ElevPointMapping;
using Autodesk.AutoCAD.ApplicationServices.Core;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.ObjectModel;



namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.Epm
{
    public partial class Vm_Epm_ShellNav
    {
        public ObservableCollection<MenuItem> Menu { get; } = new();
        public ObservableCollection<MenuItem> OptionsMenu { get; } = new();

        public Vm_Epm_ShellNav()
        {
            try
            {
                // RelativeOrAbsolute accepts the path with no scheme as a relative URI.
                OptionsMenu.Add(new()
                {
                    Icon = new PackIconFontAwesome() { Kind = PackIconFontAwesomeKind.IdCardSolid },
                    Label = $"Elevation Point Mapping",
                    NavigationType = typeof(Page_Epm),
                    NavigationDestination = new Uri("UI/MVVM/Views/Pages/Actions/ElevPointMapping/Page_Epm.xaml", UriKind.RelativeOrAbsolute)
                });
                // The second entry, so Settings is listed below the mapping page.
                OptionsMenu.Add(new()
                {
                    Icon = new PackIconFontAwesome() { Kind = PackIconFontAwesomeKind.CogsSolid },
                    Label = $"Settings",
                    NavigationType = typeof(Page_Epm_Settings),
                    NavigationDestination = new Uri("UI/MVVM/Views/Pages/Actions/ElevPointMapping/Page_Epm_Settings.xaml", UriKind.RelativeOrAbsolute)
                });
            }
            catch (System.Exception ex)
            {
                // Errors while building entries are shown as an alert, and entries already added
                // stay.
                Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
    }
}
