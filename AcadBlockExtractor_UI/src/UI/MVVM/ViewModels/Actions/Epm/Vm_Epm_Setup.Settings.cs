/*
 * Backs the EPM settings page: Props exposes the current setupEpm wrapped in
 * SetupElevPointMapMetadata, and the save command persists the settings through the same
 * EpmSettingsService.
 */
using System.ComponentModel;
using AcadBlockExtractor.Models.Setup.ElevPointMapping;
using AdWin = Autodesk.AutoCAD.ApplicationServices.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;



namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.Epm
{
    public partial class Vm_Epm_Setup
    {
        private readonly EpmSettingsService _settingsService;

        public object Props
        {
            get
            {
                EpmProps EpmProps = new()
                {
                    setup_Epm = _settingsService.setupEpm
                };

                // A fresh metadata object is built on every read; the EpmProps wrapper only
                // carries the setupEpm reference.
                return new SetupElevPointMapMetadata(EpmProps.setup_Epm);
            }
        }

        public class EpmProps
        {
            /// <summary>
            /// DisplayName supplies the label that component-model tools such as property grids
            /// show for this property.
            /// </summary>
            [DisplayName("EPM Properties")]
            public EpmSettingsService.Setup_Epm setup_Epm { get; set; }
        }

        public RelayCommand ClickCommand_Save { get; }

        public Vm_Epm_Setup()
        {
            _settingsService = new EpmSettingsService();

            // Initialize commands
            ClickCommand_Save = new RelayCommand(SaveSettings);
        }

        private void SaveSettings()
        {
            try
            {
                // A failure is shown as an alert and not rethrown.
                _settingsService.SaveAppSettings();
            }
            catch (System.Exception ex)
            {
                AdWin.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
    }
}
