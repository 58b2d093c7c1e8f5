/*
 * Holds the command slot bound by Page_DataExtract_Output; assigning a new command notifies the
 * bound control.
 */
using System.Windows.Input;


namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.DataExtraction
{
    public partial class Vm_DataExtraction_Page : BindableBase
    {
        // Extraction Settings - View 1:

        private ICommand _extractEpm;
        public ICommand ExtractEpm { get => _extractEpm; set => SetProperty(ref _extractEpm, value); }
       
    }
}
