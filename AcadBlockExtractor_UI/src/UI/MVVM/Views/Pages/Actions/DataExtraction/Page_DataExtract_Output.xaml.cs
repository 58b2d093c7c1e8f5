/*
 * Builds the output page and binds it to the shared Vm_DataExtraction_Page singleton, so its
 * bindings show whatever command that view model currently holds.
 */
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.DataExtraction;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.DataExtraction
{
    /// <summary>
    /// Interaction logic for Page_DataExtract_Output.xaml
    /// </summary>
    public partial class Page_DataExtract_Output : Page
    {
        public Page_DataExtract_Output()
        {
            InitializeComponent();
            DataContext = App.ServiceProvider.GetRequiredService<Vm_DataExtraction_Page>();
        }
    }
}
