/*
 * Exposes the RLO layout settings for display and saves them. One RloLayoutSettingsService is
 * created in the constructor, Props reads its current setup on every get, and the Save command
 * writes the service's settings back, showing an AutoCAD alert if saving fails.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using AcadBlockExtractor.Models.Setup.RloLayout;
using AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.DataExtraction;
using CommunityToolkit.Mvvm.Input;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.RloPrep
{
    public partial class Vm_RloPrep_Setup
    {
        private readonly RloLayoutSettingsService _settingsService;

        /// <summary>
        /// Each get builds a fresh RloPrepProps and wraps its setup_RloLayout in a new
        /// SetupRloPrepMetadata, so nothing is cached between reads and each read reflects the
        /// service's setup at that moment.
        /// </summary>
        public object? Props
        {
            get
            {
                var rp = new RloPrepProps
                {
                    setup_RloLayout = _settingsService.setupRloLayout,
                };
                return new SetupRloPrepMetadata(rp.setup_RloLayout);
            }
        }

        // Relay Commands
        public RelayCommand ClickCommand_Save { get; }

        public Vm_RloPrep_Setup()
        {
            _settingsService = new RloLayoutSettingsService();
            ClickCommand_Save = new RelayCommand(SaveSettings);
        }

        private void SaveSettings()
        {
            try
            {
                _settingsService.SaveAppSettings();
            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }

        public class RloPrepProps
        {
            /// <summary>
            /// The display name labels this property as "RLO Properties" in any component that
            /// reads DisplayName attributes.
            /// </summary>
            [System.ComponentModel.DisplayName("RLO Properties")]
            public RloLayoutSettingsService.Setup_RloLayout setup_RloLayout { get; set; }
        }
    }
}
