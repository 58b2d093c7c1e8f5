/*
 * Builds the RloPrep page and binds it to the Vm_RloPrep_Page singleton resolved from App's static
 * service provider.
 */
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.RloPrep;
using Microsoft.Extensions.DependencyInjection;
using System.Windows.Controls;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.RloPrep
{
    /// <summary>
    /// Interaction logic for Page_RloPrep.xaml
    /// </summary>
    public partial class Page_RloPrep : Page
    {
        public Page_RloPrep()
        {
            InitializeComponent();
            DataContext = App.ServiceProvider.GetRequiredService<Vm_RloPrep_Page>();
        }
    }
}
