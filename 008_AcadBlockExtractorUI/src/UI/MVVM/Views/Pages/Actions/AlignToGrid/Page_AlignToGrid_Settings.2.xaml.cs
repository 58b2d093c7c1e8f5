using AcadBlockExtractor_UI.UI.Helpers;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using PropertyTools.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.AlignToGrid
{
    /// <summary>
    /// Interaction logic for Page_AlignToGrid_Settings.xaml
    /// </summary>
    public partial class Page_AlignToGrid_Settings : Page
    {
        #region Constructor
        /// <summary>
        /// Parameterless so the page can be created from XAML when a frame navigates to it by URI.
        /// </summary>
        public Page_AlignToGrid_Settings()
        {
        }
        #endregion //END Constructor
    }
}
