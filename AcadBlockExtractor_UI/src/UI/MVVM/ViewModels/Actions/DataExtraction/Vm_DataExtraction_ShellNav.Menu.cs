/*
 * Sets up the data-extraction window's navigation options: an Extract & Output entry followed by a
 * Settings entry. Each ties an icon and a label to a page type and its XAML through a relative
 * URI. The constructor adds both entries once.
 */
using AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.DataExtraction;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.DataExtraction;
using Autodesk.AutoCAD.ApplicationServices.Core;
using MahApps.Metro.Controls;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.ObjectModel;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.DataExtraction
{
    public partial class Vm_DataExtraction_ShellNav
    {
        public ObservableCollection<MenuItem> Menu { get; } = new();

        public ObservableCollection<MenuItem> OptionsMenu { get; } = new();

        public Vm_DataExtraction_ShellNav()
        {
            try
            {
                OptionsMenu.Add(new()
                {
                    Icon = new PackIconFontAwesome() { Kind = PackIconFontAwesomeKind.IdCardSolid },
                    Label = $"Extract & Output",
                    NavigationType = typeof(Page_DataExtract_Output),
                    NavigationDestination = new Uri("UI/MVVM/Views/Pages/Actions/DataExtraction/Page_DataExtract_Output.xaml", UriKind.RelativeOrAbsolute)
                });
                // Added second, so it is listed after the output page.
                OptionsMenu.Add(new()
                {
                    Icon = new PackIconFontAwesome() { Kind = PackIconFontAwesomeKind.CogsSolid },
                    Label = $"Settings",
                    NavigationType = typeof(Page_DataExtract_Settings),
                    NavigationDestination = new Uri("UI/MVVM/Views/Pages/Actions/DataExtraction/Page_DataExtract_Settings.xaml", UriKind.RelativeOrAbsolute)
                });
            }
            catch (System.Exception ex)
            {
                // If creating an entry throws, the alert is shown and any entry already added
                // remains.
                Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
    }
}
