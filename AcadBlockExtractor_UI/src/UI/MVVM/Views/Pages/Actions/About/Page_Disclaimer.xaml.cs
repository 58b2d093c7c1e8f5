/*
 * Code-behind for the disclaimer page: after building its XAML content, it binds to a Vm_About
 * view model taken from the application's service provider.
 */
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.About;
using Microsoft.Extensions.DependencyInjection;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.About
{
    /// <summary>
    /// Interaction logic for Page_Disclaimer.xaml
    /// </summary>
    public partial class Page_Disclaimer : Page
    {
        #region Constructor
        public Page_Disclaimer()
        {
            InitializeComponent();
            // Page_License resolves the same view model type, so registering Vm_About is required
            // for both pages.
            DataContext = App.ServiceProvider.GetRequiredService<Vm_About>();
        }
        #endregion //END Constructor
    }
}
