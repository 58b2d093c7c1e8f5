/*
 * Code-behind that builds the page from XAML, then takes the shared Vm_AlignToGrid_Page singleton
 * from App.ServiceProvider as its data context, so every instance shows the same state.
 */
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.AlignToGrid;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.AlignToGrid
{
    /// <summary>
    /// Interaction logic for Page_AlignToGrid.xaml
    /// </summary>
    public partial class Page_AlignToGrid : Page
    {
        public Page_AlignToGrid()
        {
            InitializeComponent();
            DataContext = App.ServiceProvider.GetRequiredService<Vm_AlignToGrid_Page>();
        }
    }
}
