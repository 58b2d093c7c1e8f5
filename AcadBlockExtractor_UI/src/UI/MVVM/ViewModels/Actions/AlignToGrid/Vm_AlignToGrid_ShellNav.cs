/*
 * Fills the align-to-grid window's navigation options with two entries, the action page and its
 * settings page, each linking a page type to its XAML by relative URI. The list keeps the order of
 * the Add calls.
 */
using AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.AlignToGrid;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.AlignToGrid;
using Autodesk.AutoCAD.ApplicationServices.Core;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.ObjectModel;



namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.AlignToGrid
{
    public class Vm_AlignToGrid_ShellNav : BindableBase
    {
        public ObservableCollection<MenuItem> Menu { get; } = new();
        public ObservableCollection<MenuItem> OptionsMenu { get; } = new();

        public Vm_AlignToGrid_ShellNav()
        {
            try
            {
                OptionsMenu.Add(new()
                {
                    Icon = new PackIconFontAwesome() { Kind = PackIconFontAwesomeKind.RulerHorizontalSolid },
                    Label = $"Align To Grid",
                    NavigationType = typeof(Page_AlignToGrid),
                    NavigationDestination = new Uri("UI/MVVM/Views/Pages/Actions/AlignToGrid/Page_AlignToGrid.xaml", UriKind.RelativeOrAbsolute)
                });
                // The settings entry is added second, so it appears below the action entry.
                OptionsMenu.Add(new()
                {
                    Icon = new PackIconFontAwesome() { Kind = PackIconFontAwesomeKind.CogsSolid },
                    Label = $"Settings",
                    NavigationType = typeof(Page_AlignToGrid_Settings),
                    NavigationDestination = new Uri("UI/MVVM/Views/Pages/Actions/AlignToGrid/Page_AlignToGrid_Settings.xaml", UriKind.RelativeOrAbsolute)
                });
            }
            catch (System.Exception ex)
            {
                // A failure while building entries is reported as an alert, and any entry already
                // added stays in place.
                Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
    }
}
