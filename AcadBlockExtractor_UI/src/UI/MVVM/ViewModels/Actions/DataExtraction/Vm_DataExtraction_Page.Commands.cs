using AcadBlockExtractor.Models.Setup.ExtractionOutput;
using AcadBlockExtractor_UI.BusinessLogic;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.DataExtraction;
using AdWin = Autodesk.AutoCAD.ApplicationServices.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;



namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.DataExtraction
{
    /// <summary>
    /// Page view model that runs the block extraction with the saved output folder.
    /// </summary>
    public partial class Vm_DataExtraction_Page
    {
        private ExtractionMethods _extractionMethods = new();

        public Vm_DataExtraction_Page()
        {
            // Initialize commands
            ClickCommand_DoExport = new RelayCommand(DoDataExtraction);
        }

        public RelayCommand ClickCommand_DoExport { get; }

        private async void DoDataExtraction()
        {
            try
            {
                // The window is hidden before the extraction so it does not cover the drawing
                // while the work runs.
                Window_Extract.Instance.Hide();

                // The saved settings are read at each run, so a folder saved on the settings page
                // is used at once; unsaved edits there are not.
                var _outputFolderPath = new ExtractionOutputSettingsService().setupExtractionOutput.OutputFolderDirectory;

                // "Form Board" is passed as a fixed argument; every run from this page uses it.
                await _extractionMethods.DoAcadDBlockDataExtraction(_outputFolderPath, "Form Board");
            }
            catch (System.Exception ex)
            {
                AdWin.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
    }
}
