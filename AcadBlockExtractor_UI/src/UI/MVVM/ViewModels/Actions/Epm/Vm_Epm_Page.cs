/*
 * Holds one bindable command slot that is filled from outside; replacing it notifies any bound
 * control.
 */
using System.Windows.Input;
using MahApps.Metro.Controls;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.Epm
{
    public partial class Vm_Epm_Page : BindableBase
    {
        // Grid - View 0:

        private ICommand _extractEpm;
        public ICommand ExtractEpm { get => _extractEpm; set => SetProperty(ref _extractEpm, value); }

    }
}
