using System;
using NumberHelper;

namespace Models.MyObjects
{
    /// <summary>
    /// A dynamic block property read by name. An empty one (no PropObj) means the property was not
    /// found: its texts are empty and its number is 0.
    /// </summary>
    public class BlockPropVal
    {
        private static readonly NumHelp numHelp = new NumHelp();

        public string PropName { get; set; }
        public object PropObj { get; set; }

        /// <summary>The value as text in the current culture, e.g. 36.5 gives "36.5".</summary>
        public string TextValue
        {
            get
            {
                return PropObj == null ? string.Empty : Convert.ToString(PropObj);
            }
        }

        public bool IsNumeric
        {
            get
            {
                return numHelp.IsNumeric(TextValue);
            }
        }

        /// <summary>The value as a number rounded to 4 decimals; 0 when it is not numeric.</summary>
        public double NumericValue
        {
            get
            {
                return IsNumeric ? numHelp.EnsureDoubleOrZero(TextValue) : 0;
            }
        }

        /// <summary>What tables and part ids show: a number without its float noise
        /// (35.99999999 gives "36"), any other value as its text.</summary>
        public string FriendlyValue
        {
            get
            {
                return IsNumeric ? NumericValue.ToString() : TextValue;
            }
        }
    }
}
