/*
 * Shows the status list held by the ActivityHub singleton in a window without a close button,
 * clearing earlier statuses each time a window is built. Both closing and the close button only
 * hide the window, so the same object can be shown again.
 */
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor_UI.UI.Helpers;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels;
using MahApps.Metro.Controls;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace AcadBlockExtractor_UI.UI.MVVM.Views.Windows
{
    /// <summary>
    /// Interaction logic for Window_ProcessStat.xaml
    /// </summary>
    public partial class Window_ProcessStat : MetroWindow
    {
        #region Constructor
        public Window_ProcessStat()
        {
            InitializeComponent();

            // Clearing before binding means a new window starts with an empty list instead of
            // leftover entries.
            ActivityHub.Instance.ClearStatuses();
            DataContext = ActivityHub.Instance;
            ShowCloseButton = false;

            WindowHelper.SizeToScreenPct(this, 40, 80);
        }

        private void MetroWindow_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {

        }
        #endregion //END Constructor

        #region Event Handling
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Cancelling after the base handler runs turns every close request into a hide.
            e.Cancel = true;
            Hide();
        }

        private void Button_CloseMe_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
        #endregion //END Event Handling
    }
}
