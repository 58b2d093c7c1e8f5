/*
 * Keeps the RLO preparation inputs as strings: the DWG input and RLO output folders, project,
 * block, layer and tag names, numbering values, prefixes, a total length and a file name prefix.
 * Each property reads and writes a static field through SetProperty, so the values last for the
 * whole process rather than per view model. All of them start as null until a setter runs.
 */
using System;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor_UI.BusinessLogic;
using AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.RloPrep;
using MahApps.Metro.Controls;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.DataExtraction;
using ControlzEx.Theming;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.RloPrep
{
    /// <summary>
    /// The backing fields are static, so every instance reads and writes the same values.
    /// PropertyChanged fires only on the instance whose setter ran, so views bound to another
    /// instance are not refreshed. Static fields are not part of serialized state.
    /// </summary>
    [Serializable]
    public partial class Vm_RloPrep_Setup : BindableBase
    {
        

        /// <summary>
        /// Null until first set, like every field here, so code that reads these values must allow
        /// for null.
        /// </summary>
        private static String _DwgInputDirText;
        /// <summary>
        /// The static field is passed by ref to SetProperty, so the stored value is at once what
        /// every other instance's getter returns, even though only this instance notifies.
        /// </summary>
        public String DwgInputDirText { get => _DwgInputDirText; set => SetProperty(ref _DwgInputDirText, value); }
        private static String _RloOutputDirText;
        public String RloOutputDirText { get => _RloOutputDirText; set => SetProperty(ref _RloOutputDirText, value); }
        private static String _ProjectName;
        public String ProjectName { get => _ProjectName; set => SetProperty(ref _ProjectName, value); }
        private static String _BlockName;
        public String BlockName { get => _BlockName; set => SetProperty(ref _BlockName, value); }
        private static String _BlockLayer;
        public String BlockLayer { get => _BlockLayer; set => SetProperty(ref _BlockLayer, value); }
        private static String _CowTagName;
        public String CowTagName { get => _CowTagName; set => SetProperty(ref _CowTagName, value); }
        /// <summary>
        /// These numbers are held as text. Nothing here parses or range-checks them.
        /// </summary>
        private static String _DefaultStartingNum;
        public String DefaultStartingNum { get => _DefaultStartingNum; set => SetProperty(ref _DefaultStartingNum, value); }
        private static String _StartingNumOverride;
        public String StartingNumOverride { get => _StartingNumOverride; set => SetProperty(ref _StartingNumOverride, value); }
        private static String _SubtractNum;
        public String SubtractNum { get => _SubtractNum; set => SetProperty(ref _SubtractNum, value); }
        private static String _AttributePrefix;
        /// <summary>
        /// Prefixes are stored exactly as typed, spaces included, because the setters change
        /// nothing on the way in.
        /// </summary>
        public String AttributePrefix { get => _AttributePrefix; set => SetProperty(ref _AttributePrefix, value); }
        private static String _CowPrefix;
        public String CowPrefix { get => _CowPrefix; set => SetProperty(ref _CowPrefix, value); }
        /// <summary>
        /// The length is also held as text: an entry such as "12.5" stays a string until a caller
        /// converts it.
        /// </summary>
        private static String _TotalCowLength;
        public String TotalCowLength { get => _TotalCowLength; set => SetProperty(ref _TotalCowLength, value); }
        private static String _RloFileNamePrefix;
        public String RloFileNamePrefix { get => _RloFileNamePrefix; set => SetProperty(ref _RloFileNamePrefix, value); }

    }
}
