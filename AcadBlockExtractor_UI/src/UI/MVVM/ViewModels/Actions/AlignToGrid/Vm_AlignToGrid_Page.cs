/*
 * Runs the align-to-grid action from its page: the command hides the window, then awaits
 * ExtractionMethods.DoAlignToGrid and turns any exception into an AutoCAD alert.
 */
using AcadBlockExtractor.Models.Setup.ModelCleanup;
using AcadBlockExtractor_UI.BusinessLogic;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.AlignToGrid;
using System.Threading.Tasks;
using AdWin = Autodesk.AutoCAD.ApplicationServices.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;



namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.AlignToGrid
{
    public class Vm_AlignToGrid_Page : ObservableObject
    {
        private readonly ModelCleanupSettingsService _settingsService;

        public Vm_AlignToGrid_Page()
        {
            _settingsService = new ModelCleanupSettingsService();

            // AsyncRelayCommand hands the task back to the toolkit, which by default refuses a
            // second run while the first is still awaiting.
            ClickCommand_DoAlignToGrid = new AsyncRelayCommand(DoGridAlign);
        }

        private ExtractionMethods extractionMethods = new();

        public IAsyncRelayCommand ClickCommand_DoAlignToGrid { get; }

        private async Task DoGridAlign()
        {
            try
            {
                // The window is hidden before the await and is not shown again in the catch, so it
                // stays hidden even if the action fails.
                Window_AlignToGrid.Instance.Hide();

                await extractionMethods.DoAlignToGrid();

            }
            catch (System.Exception ex)
            {
                AdWin.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
    }
}
