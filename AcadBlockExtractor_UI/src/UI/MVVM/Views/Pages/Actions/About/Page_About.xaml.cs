/*
 * Code-behind for the About page: after building its XAML content, it takes its view model from
 * the application's service provider and binds to it.
 */
using Microsoft.Extensions.DependencyInjection;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.About
{
    /// <summary>
    /// Interaction logic for Page_AppInfo.xaml
    /// </summary>
    public partial class Page_About : Page
    {
        #region Constructor
        public Page_About()
        {
            InitializeComponent();
            // GetRequiredService throws if Vm_Page_About is not registered, so the page cannot be
            // built without it.
            DataContext = App.ServiceProvider.GetRequiredService<Vm_Page_About>();
        }
        #endregion //END Constructor
    }
}
