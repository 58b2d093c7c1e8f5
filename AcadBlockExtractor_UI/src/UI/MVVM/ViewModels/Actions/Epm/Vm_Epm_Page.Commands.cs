/*
 * Runs elevation point mapping from its page: the command hides the Epm window, then awaits
 * ExtractionMethods.DoElevationPointMapping.
 */
using AcadBlockExtractor_UI.BusinessLogic;
using System.ComponentModel;
using AdWin = Autodesk.AutoCAD.ApplicationServices.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.ElevPointMapping;



namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.Epm
{
    public partial class Vm_Epm_Page
    {
        public RelayCommand ClickCommand_DoEpm { get; }

        private ExtractionMethods _extractionMethods = new();

        public Vm_Epm_Page()
        {
            // Initialize commands
            ClickCommand_DoEpm = new RelayCommand(DoEpm);
        }

        /// <summary>
        /// This is async void under a plain RelayCommand, so the command returns at the first await
        /// and the button is not disabled during the run; this try block is the only place its
        /// exceptions are caught.
        /// </summary>
        private async void DoEpm()
        {
            try
            {
                Window_Epm.Instance.Hide();

                await _extractionMethods.DoElevationPointMapping();
            }
            catch (System.Exception ex)
            {
                AdWin.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
    }
}
