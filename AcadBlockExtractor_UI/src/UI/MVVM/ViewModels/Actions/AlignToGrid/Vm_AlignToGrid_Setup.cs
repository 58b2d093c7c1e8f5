/*
 * Backs the align-to-grid settings page. Props wraps the current model-cleanup settings in a
 * SetupMetaData_ExtractOutput for display, and the save command writes them through the same
 * settings service. This class implements property change notification by hand instead of
 * inheriting it from a toolkit base.
 */
using AcadBlockExtractor.Models.Setup.ModelCleanup;
using System.ComponentModel;
using AdWin = Autodesk.AutoCAD.ApplicationServices.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;



namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.AlignToGrid
{
    public class Vm_AlignToGrid_Setup : INotifyPropertyChanged
    {
        private readonly ModelCleanupSettingsService _settingsService;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills propertyName with the calling member's name when no argument is
        /// given.
        /// </summary>
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public object Props
        {
            get
            {
                // A new wrapper and a new metadata object are built at every read; only the inner
                // setup_ModelCleanup reference is passed on.
                AlignToGridProps alignToGridProps = new()
                {
                    setup_ModelCleanup = _settingsService.setupModelCleanup,
                };

                return new SetupMetaData_ExtractOutput(alignToGridProps.setup_ModelCleanup);
            }
        }

        public class AlignToGridProps
        {
            [DisplayName("Machine Output Properties")]
            public ModelCleanupSettingsService.Setup_ModelCleanup setup_ModelCleanup { get; set; }
        }

        public RelayCommand ClickCommand_Save { get; }

        public Vm_AlignToGrid_Setup()
        {
            _settingsService = new ModelCleanupSettingsService();

            // Initialize commands
            ClickCommand_Save = new RelayCommand(SaveSettings);
        }

        private void SaveSettings()
        {
            try
            {
                // A save error is shown as an alert and not rethrown, so the page stays usable.
                _settingsService.SaveAppSettings();
            }
            catch (System.Exception ex)
            {
                AdWin.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
    }
}
