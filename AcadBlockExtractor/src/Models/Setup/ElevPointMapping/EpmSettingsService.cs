/*
 * Keeps the elevation point mapping settings in memory and persists them as JSON at
 * DirectoriesHelper.Setup_Epm_FilePath. The first read of setupEpm triggers
 * ReadSettingsFromStorage, which either loads the file or, when it is missing, installs defaults
 * and writes them out through SaveAppSettings. Assigning setupEpm raises PropertyChanged, and read
 * or write failures are posted to ActivityHub as status text rather than thrown.
 */
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.Helpers;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace AcadBlockExtractor.Models.Setup.ElevPointMapping
{
    public class EpmSettingsService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private Setup_Epm _setupEpm = null;

        /// <summary>
        /// If the file read fails or the file holds the JSON literal null, _setupEpm stays null,
        /// the getter returns null, and every later get retries the read.
        /// </summary>
        public Setup_Epm setupEpm
        {
            get
            {
                if (_setupEpm == null)
                {
                    ReadSettingsFromStorage();
                }
                return _setupEpm;
            }
            set
            {
                // Reference comparison: editing properties on the current object and assigning it
                // again raises no notification.
                if (value != _setupEpm)
                {
                    _setupEpm = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The System.ComponentModel attributes on this class supply the grouping, labels and help
        /// text a property grid shows.
        /// </summary>
        [DisplayName("Properties")]
        public class Setup_Epm
        {
            /// <summary>
            /// Stored as free text; the colour names listed in the description are not checked
            /// here.
            /// </summary>
            [Category("Layer")]
            [DisplayName("Layer color.")]
            [Description("This is the color for the layer that the EPM points will be stored in." +
                " Available colors are: Red, Green, Blue, Yellow, Cyan, Magenta, White, Black, Orange, Purple, Gray, Charcoal, Pink.")]
            public string LayerColor { get; set; } = "Green";

            [Category("Layer")]
            [DisplayName("Layer Name")]
            [Description("This is the name to be used for the layer that the EPM points will be stored in.")]
            public string LayerName { get; set; } = "Elevation Marker Points";

            [Category("Points")]
            [DisplayName("Point Id Prefix")]
            [Description("When generating id for each point, this is the prefix to be used in the id name.")]
            public string PointIdPrefix { get; set; } = "E";


            /// <summary>
            /// Range is a DataAnnotations attribute and only takes effect where something runs that
            /// validation; Json.NET deserialization does not check it, so a negative value in the
            /// file loads as is.
            /// </summary>
            [Category("Points")]
            [DisplayName("Grid Spacing (Inches)")]
            [Description("The grid spacing to be used for creating grid pattern for the elevation point map.")]
            [Range(0, double.MaxValue, ErrorMessage = "Value must be greater than or equal to zero.")]
            public double GridSpac { get; set; } = 24.0;  // Default value

            [Category("Boundary")]
            [DisplayName("Boundary Layer Name")]
            [Description("This is the name of the layer that contains the Line objects defining the boundary of the points.")]
            public string BoundaryLayerName { get; set; } = "DR-Obstacle";


            /// <summary>
            /// Resolved to the current user's desktop when a Setup_Epm is constructed, so a saved
            /// file stores that concrete path.
            /// </summary>
            [Category("Directories")]
            [DisplayName("File Output Directory")]
            [Description("This is where all file outputs related to elevation point mapping are output to.")]
            public string OutputFolderDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);


        }

        private void ReadSettingsFromStorage()
        {
            string methodName = "";
            try
            {
                // Used only to label error messages; if reflection fails the label stays empty.
                methodName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception)
            {
            }

            try
            {

                if (File.Exists(DirectoriesHelper.Setup_Epm_FilePath) == false)
                {
                    // The defaults must be assigned before saving: SaveAppSettings serializes
                    // through the setupEpm getter, which would otherwise find the field null and
                    // call this method again.
                    setupEpm = new Setup_Epm();
                    SaveAppSettings();
                    return;
                }

                string read = File.ReadAllText(DirectoriesHelper.Setup_Epm_FilePath);

                var deserialized = JsonConvert.DeserializeObject<Setup_Epm>(read);

                if (deserialized != null)
                {
                    setupEpm = deserialized;
                }
            }
            catch (Exception exe)
            {
                var msg = $"Acad Tools: {methodName}";
                var errMsg = $"{msg}: " + exe.Message;
                ActivityHub.Instance.UpdateStatus(errMsg);

            }
        }
        /// <summary>
        /// Overwrites the whole file with the current setupEpm; a failure is both posted as status
        /// and added to the returned result's ErrorMessages.
        /// </summary>
        public ProcessingResult SaveAppSettings()
        {

            ProcessingResult proRes = new ProcessingResult();

            string methodName = "";
            try
            {
                methodName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception)
            {
            }

            try
            {

                string serialized = JsonConvert.SerializeObject(this.setupEpm);
                File.WriteAllText(DirectoriesHelper.Setup_Epm_FilePath, serialized);

            }
            catch (Exception exe)
            {
                var msg = $"Acad Tools: {methodName}";
                var errMsg = $"{msg}: " + exe.Message;
                ActivityHub.Instance.UpdateStatus(errMsg);
                proRes.ErrorMessages.Add(errMsg);

            }
            return proRes;
        }
    }

}
