/*
 * Keeps the model cleanup settings, the alignment precision and whether original geometry is
 * preserved, and persists them as JSON at DirectoriesHelper.Setup_ModelCleanup_FilePath. The
 * setupModelCleanup getter loads on first use; a missing file is replaced with defaults that are
 * written immediately, and read failures are reported to ActivityHub as status text.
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

namespace AcadBlockExtractor.Models.Setup.ModelCleanup
{
    public class ModelCleanupSettingsService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private Setup_ModelCleanup _setupModelCleanup = null;

        /// <summary>
        /// Returns null while no load has succeeded, as when the file is unreadable, unparsable or
        /// holds the JSON literal null; each such get tries the read again.
        /// </summary>
        public Setup_ModelCleanup setupModelCleanup
        {
            get
            {
                if (_setupModelCleanup == null)
                {
                    ReadSettingsFromStorage();
                }
                return _setupModelCleanup;
            }
            set
            {
                // Compares references, so reassigning the same edited object raises no
                // PropertyChanged.
                if (value != _setupModelCleanup)
                {
                    _setupModelCleanup = value;
                    OnPropertyChanged();
                }
            }
        }

        [DisplayName("Properties")]
        public class Setup_ModelCleanup
        {
            
            /// <summary>
            /// Range allows zero and is not checked when the JSON is deserialized, so a value in
            /// the file outside that range loads unchanged.
            /// </summary>
            [Category("Alignment")]
            [DisplayName("Construction Grid Precision (Fractional Inch)")]
            [Description("The fractional precision to be used for aligning objects to a physical construction grid.")]
            [Range(0, int.MaxValue, ErrorMessage = "Value must be greater than or equal to zero.")]
            public int FracPrecision { get; set; } = 32;

            /// <summary>
            /// The default true applies to new files and to files without this key.
            /// </summary>
            [Category("Layering")]
            [DisplayName("Preserve Geometry")]
            [Description("Preserves the orignial objects at their original geometry.  " +
                "When enabled, the newly generated objects will be drawn in new layers " +
                "with the prefix 'ATG'.  This option is useful for doing an overlayed before and after " +
                "comparison of the original objects versus the new aligned objects")]
            public bool PreserveOgTraced { get; set; } = true;
        }

        private void ReadSettingsFromStorage()
        {
            string methodName = "";
            try
            {
                // Used only as a label in the status message; it stays empty if reflection fails.
                methodName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception)
            {
            }

            try
            {

                if (File.Exists(DirectoriesHelper.Setup_ModelCleanup_FilePath) == false)
                {
                    // Set before saving because SaveAppSettings serializes through the getter,
                    // which would call back into this method while the field is null.
                    setupModelCleanup = new Setup_ModelCleanup();
                    SaveAppSettings();
                    return;
                }

                string read = File.ReadAllText(DirectoriesHelper.Setup_ModelCleanup_FilePath);

                // Keys missing from the file keep their property defaults; Json.NET ignores
                // unknown keys by default.
                var deserialized = JsonConvert.DeserializeObject<Setup_ModelCleanup>(read);

                if (deserialized != null)
                {
                    setupModelCleanup = deserialized;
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
        /// A failed write is reported through the status hub and in the result's error messages.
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

                // Reading setupModelCleanup here loads the file first if nothing has been loaded,
                // then the whole object overwrites the file.
                string setupModelCleanup_Serialized = JsonConvert.SerializeObject(this.setupModelCleanup);
                File.WriteAllText(DirectoriesHelper.Setup_ModelCleanup_FilePath, setupModelCleanup_Serialized);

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
