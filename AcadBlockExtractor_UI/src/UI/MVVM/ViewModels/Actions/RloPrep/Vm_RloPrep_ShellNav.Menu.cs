/*
 * Builds the navigation entries for the RLO preparation window. The constructor fills OptionsMenu
 * with two items, each pairing an icon and label with the page type and XAML location that
 * selecting it should open.
 */
using System;
using System.Collections.ObjectModel;
using AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.RloPrep;
using MahApps.Metro.IconPacks;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.RloPrep
{
    public partial class Vm_RloPrep_ShellNav
    {
        /// <summary>
        /// Left empty by this constructor; only OptionsMenu receives entries.
        /// </summary>
        public ObservableCollection<MenuItem> Menu { get; } = new();
        public ObservableCollection<MenuItem> OptionsMenu { get; } = new();

        public Vm_RloPrep_ShellNav()
        {
            try
            {
                // Items keep insertion order, so Robotic Layout is listed before Settings.
                OptionsMenu.Add(new MenuItem
                {
                    Icon = new PackIconFontAwesome { Kind = PackIconFontAwesomeKind.HomeSolid },
                    Label = "Robotic Layout",
                    NavigationType = typeof(Page_RloPrep),
                    NavigationDestination = new Uri("UI/MVVM/Views/Pages/Actions/RloPrep/Page_RloPrep.xaml", UriKind.RelativeOrAbsolute)
                });
                OptionsMenu.Add(new MenuItem
                {
                    Icon = new PackIconFontAwesome { Kind = PackIconFontAwesomeKind.CogSolid },
                    Label = "Settings",
                    NavigationType = typeof(Page_RloPrep_Settings),
                    NavigationDestination = new Uri("UI/MVVM/Views/Pages/Actions/RloPrep/Page_RloPrep_Settings.xaml", UriKind.RelativeOrAbsolute)
                });
            }
            catch (System.Exception ex)
            {
                // A failure here leaves the collection with whatever was added before it and shows
                // an alert instead of throwing out of the constructor.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
    }
}
