using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;

namespace AcadBlockExtractor.Helpers.Drawing
{
    /// <summary>
    /// The layer colours the settings name ("Available colors are: Red, Green, Blue, Yellow, Cyan,
    /// Magenta, White, Black, Orange, Purple, Gray, Charcoal, Pink").
    /// </summary>
    internal class MyAcadColorHelper
    {
        private static readonly Dictionary<string, byte[]> colors = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Red", new byte[] { 255, 0, 0 } },
            { "Green", new byte[] { 0, 255, 0 } },
            { "Blue", new byte[] { 0, 0, 255 } },
            { "Yellow", new byte[] { 255, 255, 0 } },
            { "Cyan", new byte[] { 0, 255, 255 } },
            { "Magenta", new byte[] { 255, 0, 255 } },
            { "White", new byte[] { 255, 255, 255 } },
            { "Black", new byte[] { 0, 0, 0 } },
            { "Orange", new byte[] { 255, 165, 0 } },
            { "Purple", new byte[] { 128, 0, 128 } },
            { "Gray", new byte[] { 128, 128, 128 } },
            { "Charcoal", new byte[] { 54, 69, 79 } },
            { "Pink", new byte[] { 255, 192, 203 } },
        };

        /// <summary>
        /// The colour of that name, any case ("gray" is Gray). A name not in the list gives white,
        /// so a layer still gets a visible colour.
        /// </summary>
        internal static Color GetColorByName(string colorName)
        {
            byte[] rgb;
            if (string.IsNullOrEmpty(colorName) || !colors.TryGetValue(colorName.Trim(), out rgb))
            {
                rgb = colors["White"];
            }
            return Color.FromRgb(rgb[0], rgb[1], rgb[2]);
        }
    }
}
