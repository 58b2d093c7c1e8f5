/*
 * Singleton settings view model for the Epm action. The drawing directory, RLO directory and
 * project name are inputs; the output file name and target layer are outputs.
 */
using System;
using System.Runtime.CompilerServices;
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor_UI.BusinessLogic;
using MahApps.Metro.Controls;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.Epm
{
    public partial class Vm_Epm_Setup : BindableBase
    {
        // Extraction Settings - View 1:
        private String _dwgDirectory;
        /// <summary>
        /// Stored exactly as entered. Like the other properties here, nothing checks that the
        /// directory exists or is non-empty.
        /// </summary>
        public String DwgDirectory { get => _dwgDirectory; set => SetProperty(ref _dwgDirectory, value); }
        private String _rloDirectory;
        public String RloDirectory { get => _rloDirectory; set => SetProperty(ref _rloDirectory, value); }
        private String _projectName;
        public String ProjectName { get => _projectName; set => SetProperty(ref _projectName, value); }
        

        // Output View:

        private String _outputFilename;
        public String OutputFilename { get => _outputFilename; set => SetProperty(ref _outputFilename, value); }
        private String _tgtLayer;
        public String TgtLayer { get => _tgtLayer; set => SetProperty(ref _tgtLayer, value); }
     
    }
}
