using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.Models.MyObjects;
using AcadBlockExtractor.Models.Setup.ElevPointMapping;

namespace BusinessLogic.FileOutputs.EDI
{
    /// <summary>
    /// Writes elevation point map points to a CSV file for the devices that take them.
    /// </summary>
    internal class EpmCsvExporter
    {
        /// <summary>
        /// Writes [OutputFolderDirectory]\EPM\[epmName].csv with one row per point: point id, X, Y,
        /// Z, with a dot as the decimal mark. Returns the EPM folder, or null when writing fails.
        /// </summary>
        internal string Export(List<PlotPoint_Cm> points, string epmName)
        {
            try
            {
                var epmSettingsService = new EpmSettingsService();

                // The "EPM" subfolder is made the way RLO and DEX make theirs, by plain string
                // concatenation.
                var outfolder = epmSettingsService.setupEpm.OutputFolderDirectory + "\\EPM";
                if (!Directory.Exists(outfolder))
                {
                    Directory.CreateDirectory(outfolder);
                }

                var rows = points.Select(s => string.Join(",", s.PointId,
                    s.X.ToString(CultureInfo.InvariantCulture), s.Y.ToString(CultureInfo.InvariantCulture), s.Z.ToString(CultureInfo.InvariantCulture)));
                File.WriteAllLines(outfolder + "\\" + epmName + ".csv", rows);

                ActivityHub.Instance.UpdateStatus(points.Count + " points written to " + epmName + ".csv.");
                return outfolder;
            }
            catch (Exception ex)
            {
                ActivityHub.Instance.UpdateStatus("Error writing the EPM CSV file: " + ex.Message, true);
            }
            return null;
        }
    }
}
