/*
 * Holds the user-editable settings that control how one kind of block is found and extracted, such
 * as its drawing name and alias, origin direction, attribute tags, and the custom properties to
 * extract and total. The Category, DisplayName, Description, Browsable and ReadOnly attributes
 * shape how a PropertyGrid groups, labels, hides or locks each setting. The comma-separated
 * PropNames and PropsToTotal are edited as plain text and reach code as arrays through the hidden
 * internal properties.
 */
using System;
using System.ComponentModel;

namespace AcadBlockExtractor.Models
{
    /// <summary>
    ///   <br>
    ///        Describes a custom block and how its processed during interrogation of the DWG file.
    /// </br>
    /// </summary>
    public class CustomBlockInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// A fresh GUID string per instance gives each entry an identity independent of its block
        /// name; it is hidden from the grid.
        /// </summary>
        [Browsable(false)]
        public string Uid { get; set; } = Guid.NewGuid().ToString();

        /// <summary>
        /// Enabled and OriginInward both default to true, so a new entry is active and faces inward
        /// until changed.
        /// </summary>
        [Category("General")]
        [DisplayName("Enabled")]
        [Description("Enables this entire block extraction to be included in block data extractions.")]
        public bool Enabled { get; set; } = true;


        // ====================

        [Category("Block Properties")]
        [DisplayName("Block Name")]
        [Description("Misc > Name. The name of the block in the drawing file.")]
        public string BlockName { get; set; }


        [Category("Block Properties")]
        [DisplayName("Display Name")]
        [Description("The name of the block as it will be displayed in the UI.")]
        public string BlockAlias { get; set; }


        // ==========================
        [Category("Spatial")]
        [DisplayName("Face Origin Inward")]
        [Description("Dictates the origin method whether the origin is inward toward the center of the structure, otherwise is outward.")]
        public bool OriginInward { get; set; } = true;

        [Category("Block Child Objects")]
        [DisplayName("Part ID Prefix")]
        [Description("Text > Content.  The content of the text object used for the part ID prefix  For example: the 'B' in B05.")]
        public string PartIdTextContent_Prefix { get; set; }

        // ==============================
        [Category("Block Properties")]
        [DisplayName("Properties Detected")]
        [Description("Block's 'Custom' properites detected upon first discovery.")]
        [ReadOnly(true)]
        public string PropNamesDetected
        {
            get
            {
                // A null or empty backing value reads as an empty string, so callers never see
                // null here.
                if (string.IsNullOrEmpty(this.propNamesDetected))
                {
                    return "";
                }
                return this.propNamesDetected;
            }
            set
            {
                this.propNamesDetected = value;
                // This is the only change notification in the class; editing any other property
                // raises no event.
                this.OnPropertyChanged(nameof(this.PropNamesDetected));
            }
        }
        /// <summary>
        /// Private backing store for PropNamesDetected; it may hold null, which the public getter
        /// hides.
        /// </summary>
        private string propNamesDetected { get; set; }

        /// <summary>
        /// Entered as one comma-separated string, for example "Length,Width"; code reads it through
        /// PropNamesArray.
        /// </summary>
        [Category("Block Properties")]
        [DisplayName("Active Properties (Comma-Separated)")]
        [Description("The names of the properties that will be extracted from the block into other usages such as tables and reports.")]
        public string PropNames { get; set; }

        [Category("Block Properties")]
        [DisplayName("Total Rounded Footage (Comma-Separated)")]
        [Description("The names of the properties to calculate total nearest footage total on.")]
        public string PropsToTotal { get; set; }


        [Category("Atribute Definition")]
        [DisplayName("Part ID Holder")]
        [Description("Property > Tag (Value).  The object where the auto-numbered part id is stored.")]
        public string PartIdAttTag_Holder { get; set; }

        [Category("Atribute Definition")]
        [DisplayName("Item Depth Attribute")]
        [Description("The attribute that contains the item depth.")]
        public string DepthAttribute { get; set; }

        [Category("Atribute Definition")]
        [DisplayName("Instructions Attribute")]
        [Description("The attribute that contains the instructions.")]
        public string InstructionsPropName { get; set; }


        [Category("Fabrication")]
        [DisplayName("Is Cutable")]
        [Description("Indicates whether the block is cutable.")]
        public bool IsCutable { get; set; }

        /// <summary>
        /// Hidden from the grid and internal, so only code in this assembly reads the split form.
        /// </summary>
        [Browsable(false)]
        internal string[] PropNamesArray
        {
            get
            {
                string[] rv = Array.Empty<string>();
                try
                {
                    // Null or empty text gives an empty array rather than the single empty entry
                    // that Split would return for "".
                    if (string.IsNullOrEmpty(this.PropNames))
                    {
                        rv = Array.Empty<string>();
                    }
                    else
                    {
                        // Splitting keeps spaces and empty entries: "Length, Width,,Depth" yields
                        // "Length", " Width", "" and "Depth", so entries carry any spaces typed
                        // around the commas.
                        var data = this.PropNames.Split(',');
                        rv = data;
                    }
                }
                catch (Exception)
                {
                    rv = Array.Empty<string>();
                }
                return rv;
            }
        }

        [Browsable(false)]
        internal string[] PropsToTotalArray
        {
            get
            {
                string[] rv = Array.Empty<string>();
                try
                {
                    if (string.IsNullOrEmpty(this.PropsToTotal))
                    {
                        rv = Array.Empty<string>();
                    }
                    else
                    {
                        // Same splitting rules as PropNamesArray: no trimming, and empty entries
                        // are kept.
                        var data = this.PropsToTotal.Split(',');
                        rv = data;
                    }
                }
                catch (Exception)
                {
                    rv = Array.Empty<string>();
                }
                return rv;
            }
        }




        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            // The null-conditional call makes raising a no-op when nothing has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
