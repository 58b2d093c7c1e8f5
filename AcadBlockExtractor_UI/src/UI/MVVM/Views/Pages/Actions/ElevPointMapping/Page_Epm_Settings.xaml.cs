/*
 * Builds the elevation point mapping settings page from its XAML and binds it to a Vm_Epm_Setup.
 */
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.Epm;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.ElevPointMapping
{
    /// <summary>
    /// Interaction logic for Page_Epm_Settings.xaml
    /// </summary>
    public partial class Page_Epm_Settings : Page
    {
        public Page_Epm_Settings()
        {
            InitializeComponent();
            // GetRequiredService throws when no Vm_Epm_Setup is registered, so this settings page
            // cannot be created without one.
            DataContext = App.ServiceProvider.GetRequiredService<Vm_Epm_Setup>();
        }
    }
}
