/*
 * Keeps the extraction output settings, chiefly the list of custom block definitions, and persists
 * them as JSON at DirectoriesHelper.Setup_DataExtractOutput_FilePath. Block names from a drawing
 * flow through PersistBlockNamesToCustomBlockInfos, which reloads the file and then, for each
 * block, either reuses the stored entry with the same name or builds a new one by matching
 * attribute names against a fixed keyword list. Each new entry is added to the in-memory list and
 * saved at once, so the file tracks additions as they are made. Failures are posted to ActivityHub
 * as status text.
 */
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace AcadBlockExtractor.Models.Setup.ExtractionOutput
{
    /// <summary>
    /// Unlike the other settings services, this one loads eagerly in its constructor. If the read
    /// fails or the file holds "null", setupExtractionOutput keeps its defaults.
    /// </summary>
    public class ExtractionOutputSettingsService : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts with defaults, so the getter never loads lazily and returns null only if null is
        /// assigned.
        /// </summary>
        private Setup_ExtractionOutput _setupExtractionOutput = new Setup_ExtractionOutput();

        public ExtractionOutputSettingsService()
        {
            this.ReadSettingsFromStorage();
        }

        public Setup_ExtractionOutput setupExtractionOutput
        {
            get
            {
                return _setupExtractionOutput;
            }
            set
            {
                // Reference comparison; mutating CustomBlockInfos in place raises no notification.
                if (value != _setupExtractionOutput)
                {
                    _setupExtractionOutput = value;
                    OnPropertyChanged();
                }
            }
        }

        [DisplayName("Properties")]
        public class Setup_ExtractionOutput
        {
            [Category("Directories")]
            [DisplayName("File Output Directory")]
            [Description("Folder path to send output files to.")]
            public string OutputFolderDirectory { get; set; } = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);

            /// <summary>
            /// Browsable(false) keeps the list out of a property grid; it starts empty and fills
            /// from the file or from PersistBlockNameToCustomBlockInfo.
            /// </summary>
            [Browsable(false)]
            [Category("Custom Blocks")]
            [DisplayName("Custom Blocks")]
            [Description("This is a list of targeted dynamic blocks and their properties.  " +
                "These are the blocks to be extracted and their custom parameters used for extracting information.")]
            public ObservableCollection<CustomBlockInfo> CustomBlockInfos { get; set; } = new ObservableCollection<CustomBlockInfo>();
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

                if (File.Exists(DirectoriesHelper.Setup_DataExtractOutput_FilePath) == false)
                {
                    // A missing file is created at once from defaults, so later reads find it.
                    setupExtractionOutput = new Setup_ExtractionOutput();
                    SaveAppSettings();
                    return;
                }

                string read = File.ReadAllText(DirectoriesHelper.Setup_DataExtractOutput_FilePath);

                var deserialized = JsonConvert.DeserializeObject<Setup_ExtractionOutput>(read);

             
                if (deserialized != null)
                {
                    setupExtractionOutput = deserialized;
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
        /// Returns every stored entry, not only those matched or added for blockInfos. Any
        /// exception, such as a null blockInfos array, is swallowed and the stored list is still
        /// returned.
        /// </summary>
        public async Task<CustomBlockInfo[]> PersistBlockNamesToCustomBlockInfos(BlockInfo[] blockInfos)
        {
            var newlyCreatedCustomBlockInfos = new System.Collections.Generic.List<CustomBlockInfo>();
            try
            {
                // Other long-lived instances (the settings page, the numbering step) save this
                // file too: start from what it holds now, so their changes are used and kept.
                this.ReadSettingsFromStorage();
                foreach (var blockInfo in blockInfos)
                {
                    // The call completes synchronously because it returns Task.FromResult; each
                    // newly added name triggers its own save, so n new names mean n file writes.
                    CustomBlockInfo newlyPersistedcustomBlockInfo = await PersistBlockNameToCustomBlockInfo(blockInfo);
                    newlyCreatedCustomBlockInfos.Add(newlyPersistedcustomBlockInfo);
                }

            }
            catch (Exception)
            {
            }

            return this.setupExtractionOutput.CustomBlockInfos.ToArray();

        }
        /// <summary>
        /// Returns the existing entry if the block name matches; otherwise it registers a new entry
        /// with guessed properties and saves. It returns null when the input is null or an error
        /// occurs; the error is posted as a status.
        /// </summary>
        public Task<CustomBlockInfo> PersistBlockNameToCustomBlockInfo(BlockInfo blockInfo)
        {
            try
            {
                if (blockInfo == null) return Task.FromResult<CustomBlockInfo>(null);

                // The empty-name replacement runs before the lookup, so an empty name matches an
                // already stored "Unknown" entry. The lookup is case-sensitive.
                if (string.IsNullOrEmpty(blockInfo.BlockName)) blockInfo.BlockName = "Unknown";

                var preExisting = setupExtractionOutput.CustomBlockInfos.FirstOrDefault(a => a.BlockName == blockInfo.BlockName);

                if (preExisting != null) return Task.FromResult(preExisting);


                // The name cannot be empty here because of the replacement above, so taking one
                // character does not throw: "Pipe Run" gives the prefix "P".
                var startCh = blockInfo.BlockName.Substring(0, 1);

                // New entries start enabled and cuttable, with LABEL as the holder tag and the
                // block name as its own alias.
                var newBlock = new CustomBlockInfo
                {
                    BlockName = blockInfo.BlockName,
                    BlockAlias = blockInfo.BlockName,
                    Enabled = true,
                    PartIdTextContent_Prefix = startCh,
                    IsCutable = true,
                    PartIdAttTag_Holder = "LABEL",
                    PropNamesDetected = blockInfo.AttNamesCommaSeparated,
                };

                // Lower-case keywords matched as substrings, so "Wall Depth" matches both "wall
                // depth" and "depth", and "Overall Length" matches "length".
                var defs = new[]
                { "length",
                "width",
                "height",
                "material",
                "c.l.",
                "wall depth",
                "depth",
                "label"};


                // Keeps the attribute order and drops null or empty names; a null
                // CustomAttributeNames throws, the catch posts a status, and no entry is added.
                var foundProps = blockInfo.CustomAttributeNames
                                            .Where(w => !string.IsNullOrEmpty(w))
                                            .Where(w => defs.Any(d => w.ToLower().Contains(d)))
                                            .ToArray();

                // Every match is appended to PropNames with commas, while each of the three role
                // fields takes the first name that contains its keyword. For Length, Width, Wall
                // Depth, C.L.: PropsToTotal is Length, DepthAttribute is Wall Depth,
                // InstructionsPropName is C.L., and Width only reaches PropNames.
                foreach (var prop in foundProps)
                {
                    if (newBlock.PropNames == null)
                    {
                        newBlock.PropNames = prop;
                    }
                    else
                    {
                        newBlock.PropNames = newBlock.PropNames + "," + prop;
                    }

                    if (string.IsNullOrEmpty(newBlock.DepthAttribute))
                    {
                        if (prop.ToLower().Contains("depth"))
                        {
                            newBlock.DepthAttribute = prop;
                        }

                    }


                    if (string.IsNullOrEmpty(newBlock.PropsToTotal))
                    {
                        if (prop.ToLower().Contains("length"))
                        {
                            newBlock.PropsToTotal = prop;
                        }

                    }


                    if (string.IsNullOrEmpty(newBlock.InstructionsPropName))
                    {
                        if (prop.ToLower().Contains("c.l."))
                        {
                            newBlock.InstructionsPropName = prop;
                        }
                    }





                }


                // The entry is added before saving and returned even if the save fails; it then
                // lives only in memory until a later save succeeds.
                setupExtractionOutput.CustomBlockInfos.Add(newBlock);
                this.SaveAppSettings();
                return Task.FromResult(newBlock);

            }
            catch (Exception exe)
            {
                ActivityHub.Instance.UpdateStatus($"Acad Tools: {nameof(PersistBlockNameToCustomBlockInfo)}: " + exe.Message);
            }

            return Task.FromResult<CustomBlockInfo>(null);


        }

        /// <summary>
        /// Writes the whole settings object over the file, so it stores every in-memory change made
        /// since the last save, not only the latest addition.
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

                string setupExtractionOutput_Serialized = JsonConvert.SerializeObject(this.setupExtractionOutput);
                File.WriteAllText(DirectoriesHelper.Setup_DataExtractOutput_FilePath, setupExtractionOutput_Serialized);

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
