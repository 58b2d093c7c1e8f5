using System.Windows.Controls;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.RloPrep
{
    /// <summary>
    /// Interaction logic for Page_RloPrep.xaml
    /// </summary>
    public partial class Page_RloPrep : Page
    {
        /// <summary>
        /// One instance is reused whenever the service provider supplies this page.
        /// </summary>
        public Page_RloPrep()
        {
        }
    }
}
