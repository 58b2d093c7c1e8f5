/*
 * Command slots for the RloPrep page, used as the data context of Page_RloPrep. Both commands
 * start null and are set from outside, so bound buttons have no action until they are assigned.
 */
using System.Windows.Input;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.RloPrep
{
    public partial class Vm_RloPrep_Page : BindableBase
    {
        // Extraction Settings - View 1:
        private ICommand _extractEpm;

        public ICommand ExtractEpm
        {
            get => _extractEpm;
            set => SetProperty(ref _extractEpm, value);
        }

        private ICommand _executeRloPrep;

        public ICommand ExecuteRloPrep
        {
            get => _executeRloPrep;
            set => SetProperty(ref _executeRloPrep, value);
        }
    }
}
