/*
 * Edits the data-extraction output settings. The list of custom block definitions is the settings
 * object's own collection, so adding or deleting here changes what SaveAppSettings later writes.
 * The selected block drives three derived values for the view. Those values are computed, or set
 * without a notification of their own, so the SelectedBlockInfo setter and the add and delete
 * commands raise the change events by hand.
 */
using AcadBlockExtractor.Models;
using AcadBlockExtractor.Models.Setup.ExtractionOutput;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using AdWin = Autodesk.AutoCAD.ApplicationServices.Core;
using static AcadBlockExtractor.Models.Setup.ExtractionOutput.ExtractionOutputSettingsService;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;



namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.DataExtraction
{
    public partial class Vm_DataExtraction_Setup
    {
        private readonly ExtractionOutputSettingsService _settingsService;

        public Vm_DataExtraction_Setup()
        {
            _settingsService = new ExtractionOutputSettingsService();

            // Initialize commands
            ClickCommand_Save = new RelayCommand(SaveSettings);
            AddBlockCommand = new RelayCommand(AddNewBlock);
            DeleteBlockCommand = new RelayCommand(DeleteBlock);
        }

        /// <summary>
        /// Each read wraps the current setupExtractionOutput in a fresh
        /// SetupMetaData_ExtractOutput; the DataExtractOutputProps instance only carries the
        /// reference.
        /// </summary>
        public SetupMetaData_ExtractOutput Props
        {
            get
            {
                DataExtractOutputProps DataExtractOutputProps = new()
                {
                    setup_DataExtractOutput = _settingsService.setupExtractionOutput
                };

                return new SetupMetaData_ExtractOutput(DataExtractOutputProps.setup_DataExtractOutput);
            }
        }

        public class DataExtractOutputProps
        {
            [DisplayName("Machine Output Properties")]
            public Setup_ExtractionOutput setup_DataExtractOutput { get; set; }
        }

        public RelayCommand ClickCommand_Save { get; }
        public RelayCommand AddBlockCommand { get; }
        public RelayCommand DeleteBlockCommand { get; }

        public ObservableCollection<CustomBlockInfo> CustomBlockInfos => _settingsService.setupExtractionOutput.CustomBlockInfos;

        /// <summary>
        /// Empty with no selection; otherwise the prefix plus the detected names, so a
        /// PropNamesDetected of "Width, Height" gives "Properties: Width, Height".
        /// </summary>
        public string PropNamesAvailable { 
            get {
                if (SelectedBlockInfo == null)
                {
                    return "";
                }
                else
                {
                    return $"Properties: {SelectedBlockInfo!.PropNamesDetected}";
                }
            }
        }

        private CustomBlockInfo _selectedBlockInfo;
        public CustomBlockInfo SelectedBlockInfo
        {
            get => _selectedBlockInfo;
            set
            {
                // Events fire only on a real change; assigning the same block again does nothing.
                if (_selectedBlockInfo != value)
                {
                    _selectedBlockInfo = value;
                    OnPropertyChanged(nameof(SelectedBlockInfo));

                    // IsBlockSelected's setter raises no event itself, so the event is raised here
                    // right after it is set.
                    IsBlockSelected = SelectedBlockInfo != null ? Visibility.Visible : Visibility.Hidden;
                    OnPropertyChanged(nameof(IsBlockSelected));

                    OnPropertyChanged(nameof(PropNamesAvailable));
                }
            }
        }

        /// <summary>
        /// Starts Hidden to match the initial empty selection.
        /// </summary>
        private Visibility _isBlockSelected = Visibility.Hidden;

        public Visibility IsBlockSelected
        {
            get => _isBlockSelected;
            set => _isBlockSelected = value;
        }

        /// <summary>
        /// A new collection is built at each read, so the view sees additions and deletions only
        /// when this property is raised; names A, B, A give A, B.
        /// </summary>
        public ObservableCollection<string> DistinctBlockNames => new(CustomBlockInfos.Select(x => x.BlockName).Distinct());

        private void SaveSettings()
        {
            try
            {
                // A save failure becomes an alert, and the in-memory edits stay as they are.
                _settingsService.SaveAppSettings();
            }
            catch (System.Exception ex)
            {
                AdWin.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }

        private void AddNewBlock()
        {
            try
            {
                // The name is built from the local time down to the millisecond, with the parts
                // unpadded and joined by underscores.
                var d = DateTime.Now;

                CustomBlockInfo newBlock = new()
                {
                    BlockName =
                        $"New Block {d.Year}_{d.Month}_{d.Day}_{d.Hour}_{d.Minute}_{d.Second}_{d.Millisecond}",
                };
                _settingsService.setupExtractionOutput.CustomBlockInfos.Add(newBlock);

                // Raised after the Add so bindings re-read both properties; without it the
                // distinct-name list would keep its old snapshot.
                OnPropertyChanged(nameof(CustomBlockInfos));
                OnPropertyChanged(nameof(DistinctBlockNames));
            }
            catch (System.Exception ex)
            {
                AdWin.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }

        private void DeleteBlock()
        {
            try
            {
                // With no selection there is nothing to remove, so the command returns quietly.
                if (SelectedBlockInfo == null)
                    return;

                // Remove drops the first equal entry and returns false, not an error, if the entry
                // is absent.
                _settingsService.setupExtractionOutput.CustomBlockInfos.Remove(SelectedBlockInfo);
                OnPropertyChanged(nameof(CustomBlockInfos));
                OnPropertyChanged(nameof(DistinctBlockNames));
            }
            catch (System.Exception ex)
            {
                AdWin.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
    }
}
