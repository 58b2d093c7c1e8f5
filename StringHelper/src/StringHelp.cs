/*
 * Reads thickness and width from material descriptions, zero-pads numbers and checks Windows file
 * names against a shared regex and fixed rule tables.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace StringHelper
{
    public class StringHelp
    {
        /// <summary>
        /// The first number pair joined by x, X or ×, spaces allowed around it: "18 x 600 LVL"
        /// gives 18 and 600.
        /// </summary>
        private static readonly Regex thickWidthRegex = new Regex(@"(\d+(?:\.\d+)?)\s*[xX×]\s*(\d+(?:\.\d+)?)");

        // The Windows rules, written out: Path.GetInvalidFileNameChars differs on other systems.
        private static readonly char[] invalidFileNameChars = { '<', '>', ':', '"', '/', '\\', '|', '?', '*' };
        /// <summary>
        /// CON, PRN, AUX, NUL, COM1 to COM9 and LPT1 to LPT9.
        /// </summary>
        private static readonly string[] reservedFileNames =
            new[] { "CON", "PRN", "AUX", "NUL" }
            .Concat(Enumerable.Range(1, 9).Select(i => "COM" + i))
            .Concat(Enumerable.Range(1, 9).Select(i => "LPT" + i)).ToArray();
        private const int maxFileNameLength = 255;

        public StringHelp()
        {
        }

        /// <summary>
        /// Reads "thickness x width" from a material description such as "2x4" or "18x600 LVL":
        /// thickness as Key, width as Value, (0,0) when the description holds none.
        /// </summary>
        public KeyValuePair<double, double> ThickWidthFromMaterialDescription(string description)
        {
            // A null description is searched as empty, so it gives (0,0).
            var m = thickWidthRegex.Match(description ?? string.Empty);
            if (!m.Success)
                return new KeyValuePair<double, double>(0, 0);
            // The invariant culture keeps "2.5x4" as 2.5 whatever the machine's decimal mark.
            return new KeyValuePair<double, double>(
                double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture),
                double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture));
        }

        /// <summary>Left-pads a number with zeros to len characters: "7",3 gives "007".</summary>
        public string PadNumbers(string num, int len)
        {
            // PadLeft never shortens: "1234",3 stays "1234".
            return (num ?? string.Empty).PadLeft(len, '0');
        }

        /// <summary>
        /// Checks run in order and only the first failing rule's message is returned.
        /// </summary>
        public (bool IsValid, string Error) ValidateWindowsFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return (false, "The name is empty.");
            if (name.Length > maxFileNameLength)
                return (false, $"The name is longer than {maxFileNameLength} characters.");
            var bad = name.FirstOrDefault(c => invalidFileNameChars.Contains(c) || char.IsControl(c));
            if (bad != default(char))
                return (false, char.IsControl(bad) ? "The name holds a control character." : $"The name may not hold '{bad}'.");
            if (name.EndsWith(".") || name.EndsWith(" "))
                return (false, "The name may not end with a dot or a space.");
            // Only the part before the first dot counts, trailing spaces removed: "con .txt" gives
            // "con", which is reserved.
            var stem = name.Split('.')[0].TrimEnd();
            if (reservedFileNames.Contains(stem, StringComparer.OrdinalIgnoreCase))
                return (false, $"'{stem}' is a reserved name.");
            return (true, string.Empty);
        }
    }
}
