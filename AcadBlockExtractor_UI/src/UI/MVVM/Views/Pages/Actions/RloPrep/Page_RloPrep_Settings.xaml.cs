/*
 * Builds the RloPrep settings page and takes its data context from the shared Vm_RloPrep_Setup
 * singleton held by App.ServiceProvider.
 */
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.RloPrep;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;


namespace AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.RloPrep
{
    /// <summary>
    /// Interaction logic for Page_RloPrep_Settings.xaml
    /// </summary>
    public partial class Page_RloPrep_Settings : Page
    {
        public Page_RloPrep_Settings()
        {
            InitializeComponent();
            DataContext = App.ServiceProvider.GetRequiredService<Vm_RloPrep_Setup>();
        }
    }
}
