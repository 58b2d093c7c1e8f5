/*
 * Settings view model shared as a singleton and used as the data context of
 * Page_DataExtract_Settings. It carries the input fields for the extraction, plus output fields
 * for the file name, target layer and block name. Each setter notifies bindings only when the
 * value changes, and because the instance is shared, entered values persist across page visits.
 */
using System;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor_UI.BusinessLogic;
using AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.DataExtraction;
using MahApps.Metro.Controls;


namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.DataExtraction
{
    public partial class Vm_DataExtraction_Setup : BindableBase
    {
        // Extraction Settings - View 1:
        private String _dwgDirectory;
        public String DwgDirectory { get => _dwgDirectory; set => SetProperty(ref _dwgDirectory, value); }
        private String _projectName;
        public String ProjectName { get => _projectName; set => SetProperty(ref _projectName, value); }
        private String _measurementUnit;
        public String MeasurementUnit { get => _measurementUnit; set => SetProperty(ref _measurementUnit, value); }
        /// <summary>
        /// Nullable, so null is a third state distinct from false, which matches what a three-state
        /// check box reports.
        /// </summary>
        private bool? _readSelectionNames;
        public bool? ReadSelectionNames { get => _readSelectionNames; set => SetProperty(ref _readSelectionNames, value); }

        // Output View:

        private String _outputFilename;
        /// <summary>
        /// Nothing here validates the values; whatever the view writes is stored as given.
        /// </summary>
        public String OutputFilename { get => _outputFilename; set => SetProperty(ref _outputFilename, value); }
        private String _tgtLayer;
        public String TgtLayer { get => _tgtLayer; set => SetProperty(ref _tgtLayer, value); }
        private String _tgtBlockName;
        public String TgtBlockName { get => _tgtBlockName; set => SetProperty(ref _tgtBlockName, value); }
    
    }
}
