/*
 * Builds the settings page and binds it to the shared Vm_AlignToGrid_Setup singleton. App must
 * already have built its service provider, or the lookup throws.
 */
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.AlignToGrid;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.AlignToGrid
{
    /// <summary>
    /// Interaction logic for Page_AlignToGrid_Settings.xaml
    /// </summary>
    public partial class Page_AlignToGrid_Settings : Page
    {
        public Page_AlignToGrid_Settings()
        {
            InitializeComponent();
            DataContext = App.ServiceProvider.GetRequiredService<Vm_AlignToGrid_Setup>();
        }
    }
}
