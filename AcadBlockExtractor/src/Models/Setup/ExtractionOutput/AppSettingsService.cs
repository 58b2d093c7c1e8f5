/*
 * Keeps the general application settings, which hold only a terms-acceptance flag, and persists
 * them as JSON at DirectoriesHelper.Setup_App_FilePath. The setup_App getter loads lazily on first
 * use, a missing file is replaced by defaults that are written straight away, and errors go to
 * ActivityHub as status messages.
 */
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.Helpers;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace AcadBlockExtractor.Models.Setup.ExtractionOutput
{
    public class AppSettingsService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private Setup_App _setup_App = null;

        /// <summary>
        /// Returns null while no load has succeeded, for example when the file holds the JSON
        /// literal null or cannot be parsed; each such get retries the read.
        /// </summary>
        public Setup_App setup_App
        {
            get
            {
                if (_setup_App == null)
                {
                    ReadSettingsFromStorage();
                }
                return _setup_App;
            }
            set
            {
                // Compares references, so PropertyChanged fires only when a different object is
                // assigned.
                if (value != _setup_App)
                {
                    _setup_App = value;
                    OnPropertyChanged();
                }
            }
        }

        [DisplayName("Properties")]
        public class Setup_App
        {
            /// <summary>
            /// Browsable(false) hides this flag from a property grid, so the category, name and
            /// description attributes have no visible effect; it is false in new settings and in
            /// files that lack the key.
            /// </summary>
            [Category("Directories")]
            [DisplayName("File Output Directory")]
            [Description("Folder path to send output files to.")]
            [ReadOnly(true)]
            [Browsable(false)]
            public bool AcceptedUseTerms { get; set; } = false;
        }

        private void ReadSettingsFromStorage()
        {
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

                if (File.Exists(DirectoriesHelper.Setup_App_FilePath) == false)
                {
                    // Assigning before saving matters: SaveAppSettings reads setup_App, and a
                    // still-null field would re-enter this method.
                    setup_App = new Setup_App();
                    SaveAppSettings();
                    return;
                }

                string read = File.ReadAllText(DirectoriesHelper.Setup_App_FilePath);

                var deserialized = JsonConvert.DeserializeObject<Setup_App>(read);
              
                if (deserialized != null)
                {
                    setup_App = deserialized;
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
        /// Serializes setup_App and overwrites the file; if nothing was loaded yet, reading
        /// setup_App here loads it first.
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

                string serialized = JsonConvert.SerializeObject(this.setup_App);
                File.WriteAllText(DirectoriesHelper.Setup_App_FilePath, serialized);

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
