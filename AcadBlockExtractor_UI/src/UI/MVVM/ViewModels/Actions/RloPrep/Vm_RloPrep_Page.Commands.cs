/*
 * Runs the RLO preparation from a button. The constructor binds ClickCommand_DoRloPrep to
 * DoRloPrep, which hides the RloPrep window singleton and then awaits the extraction routine held
 * in _extractionMethods; any failure is reported in an AutoCAD alert.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.Input;
using Window_RloPrep = AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.RloPrep.Window_RloPrep;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.RloPrep
{
    public partial class Vm_RloPrep_Page
    {
        // Relay Commands
        public RelayCommand ClickCommand_DoRloPrep {get;}

        AcadBlockExtractor_UI.BusinessLogic.ExtractionMethods _extractionMethods = new();

        public Vm_RloPrep_Page()
        {
            ClickCommand_DoRloPrep = new RelayCommand(DoRloPrep);
        }

        private async void DoRloPrep()
        {
            try
            {
                // Hiding comes first, so the window is off screen while the awaited work runs; on
                // failure it stays hidden and only the alert appears.
                Window_RloPrep.Instance.Hide();
                await _extractionMethods.DoRloPrep();
            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
    }

}
