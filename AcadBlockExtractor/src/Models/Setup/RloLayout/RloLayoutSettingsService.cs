/*
 * Keeps the layout settings in memory and persists them as JSON at
 * DirectoriesHelper.Setup_RloLayout_FilePath using Newtonsoft.Json. The nested Setup_RloLayout
 * class holds every setting with its default. Its System.ComponentModel attributes supply the
 * category, label and help text that an editor such as a property grid shows. The first read of
 * setupRloLayout calls ReadSettingsFromStorage, which either creates defaults and writes them to a
 * new file or loads the existing file. Both paths assign through the setter, which raises
 * PropertyChanged, and SaveAppSettings serializes whatever that getter returns.
 */
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.Helpers;
using AcadBlockExtractor.Models;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;

namespace AcadBlockExtractor.Models.Setup.RloLayout
{
    /// <summary>
    /// Only replacing the whole settings object raises PropertyChanged; editing a single setting
    /// inside it raises nothing here.
    /// </summary>
    public class RloLayoutSettingsService : INotifyPropertyChanged
    {
        /// <summary>
        /// Json.NET creates this class through its parameterless constructor and then sets only the
        /// properties present in the JSON, so a key missing from an older file keeps its
        /// initializer default.
        /// </summary>
        [DisplayName("Properties")]
        public class Setup_RloLayout
        {
            [Category("Wall Framing")]
            [DisplayName("Primary Side Identifier Key")]
            [Description("Line layer name inside dynamic block representing the primary side of a wall frame.")]
            public string WallPrimarySideKey { get; set; } = "s-wall-misc";


            [Category("Wall Framing")]
            [DisplayName("Auto-Layer Name")]
            [Description("A new layer will be automatically created with this name and all dynamic blocks identified as representing walls will be assigned to this layer.")]
            public string WallsAutolayerName { get; set; } = "DR-Walls";


            /// <summary>
            /// Kept as free text; nothing in this class checks it against the colors named in the
            /// description.
            /// </summary>
            [Category("Wall Framing")]
            [DisplayName("Layer color for wall framing layer.")]
            [Description("This is the color for the auto-layer. Available colors are: Red, Green, Blue, Yellow, Cyan, Magenta, White, Black, Orange, Purple, Gray, Charcoal, Pink.")]
            public string WallsAutolayerColor { get; set; } = "Pink";


            [Category("Wall Framing")]
            [DisplayName("Auto-Layer Prefix")]
            [Description("When generating automatic layers the block name is used plus this 'Auto-Layer Prefix' value which will be inserted before the block name.")]
            public string AutolayerPrefix { get; set; } = "W";


            /// <summary>
            /// Range is metadata only: neither the setter nor deserialization enforces it, so a
            /// negative value stays unless a validator reads the attribute.
            /// </summary>
            [Category("Wall Framing")]
            [DisplayName("Auto-Layer Minimum Length (Decimal Inches)")]
            [Description("Minimum length a block must be in order to be placed into an auto-generated layer.")]
            [System.ComponentModel.DataAnnotations.Range(0, double.MaxValue, ErrorMessage = "Value must be greater than or equal to zero.")]
            public double AutoLayerMinLength { get; set; } = 24;


            /// <summary>
            /// Evaluated whenever a new instance is built, so the default is the Desktop of the
            /// user running the code at that moment.
            /// </summary>
            [Category("Directories")]
            [DisplayName("File Output Directory")]
            [Description("This is where all file outputs related to robotic layout optimization are output to.")]
            public string OutputFolderDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);


            [Category("Labels")]
            [DisplayName("Label Size (Decimal Inches)")]
            [Description("Sets the height of all text labels in decimal inches.")]
            [System.ComponentModel.DataAnnotations.Range(0, double.MaxValue, ErrorMessage = "Value must be greater than or equal to zero.")]
            public double TextHeight { get; set; } = 2.5;


            [Category("Labels")]
            [DisplayName("Labels Layer Name")]
            [Description("This is the name of a new layer that will be created for copied MText objects inside of dynamic blocks.")]
            public string LabelsLayerName { get; set; } = "DR-Wall Labels";


            /// <summary>
            /// Several names share this one string, e.g. "DR-Obstacles,DR-Other".
            /// </summary>
            [Category("Layers")]
            [DisplayName("Blank Layer Creation Name(s)")]
            [Description("Creates blank layers with the specified name or names (use comma seperated list for multiple names)")]
            public string BlankLayeringNames { get; set; } = "DR-Obstacles";
        }








        /// <summary>
        /// Null means not yet loaded; the getter treats it as the signal to read from disk.
        /// </summary>
        private Setup_RloLayout _setupRloLayout = null;
        /// <summary>
        /// Lazy load: the first read goes to disk. If reading fails or the file deserializes to
        /// null, the field stays null and every later read tries again and may return null.
        /// </summary>
        public Setup_RloLayout setupRloLayout
        {
            get
            {
                if (_setupRloLayout == null)
                {
                    ReadSettingsFromStorage();
                }
                return _setupRloLayout;
            }
            set
            {
                // Reference comparison, so assigning the same instance raises no change
                // notification.
                if (value != _setupRloLayout)
                {
                    _setupRloLayout = value;
                    // Subscribers receive "setupRloLayout" as the property name, including on the
                    // assignments made while loading.
                    OnPropertyChanged(nameof(setupRloLayout));
                }
            }
        }

        private void ReadSettingsFromStorage()
        {
            string methodName = "";
            try
            {
                methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            }
            catch (System.Exception)
            {

            }

            try
            {
                // When no file exists, defaults are assigned first and then written out, because
                // SaveAppSettings serializes through the getter and must find a non-null field or
                // it would re-enter loading.
                if (!File.Exists(DirectoriesHelper.Setup_RloLayout_FilePath))
                {
                    setupRloLayout = new Setup_RloLayout();
                    // The returned result is ignored, so a failed first write is only logged and
                    // the defaults remain in memory.
                    SaveAppSettings();
                    return;
                }
                var json = File.ReadAllText(DirectoriesHelper.Setup_RloLayout_FilePath);
                // Keys in the file with no matching property are ignored under Json.NET's default
                // settings; malformed JSON throws and is caught below.
                var setup = JsonConvert.DeserializeObject<Setup_RloLayout>(json);
                // A JSON "null" or empty file deserializes to null; in that case the current value
                // is left unchanged.
                if (setup != null)
                {
                    setupRloLayout = setup;
                }
            }
            catch (Exception ex)
            {
                string msg = "Acad Tools: " + methodName + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(msg, true, false);
            }
        }

        /// <summary>
        /// Write failures are reported through ActivityHub and in the returned result's error
        /// messages.
        /// </summary>
        public ProcessingResult SaveAppSettings()
        {
            var rv = new ProcessingResult();
            string methodName = "";
            try
            {
                methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            }
            catch (System.Exception)
            {

            }

            try
            {
                // Reading through the getter can trigger a load; if it still yields null, the text
                // "null" is written, which the next load reads back as null.
                var json = JsonConvert.SerializeObject(setupRloLayout);
                // WriteAllText replaces the whole file and throws if the target directory does not
                // exist.
                File.WriteAllText(DirectoriesHelper.Setup_RloLayout_FilePath, json);
            }
            catch (Exception ex)
            {
                string msg = "Acad Tools: " + methodName + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(msg, true, false);
                rv.ErrorMessages.Add(msg);
            }

            // Success on this result is true unless the catch added a message.
            return rv;
        }



        // ========================
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The null-conditional call lets the setter run when nothing has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
