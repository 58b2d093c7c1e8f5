/*
 * Saves the active drawing as a copy in a chosen folder and then opens that copy. The copy is
 * named after the current file with a suffix added. Any failure is shown in an alert instead of
 * being thrown.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Internal;
using System;
using System.IO;

namespace AcadBlockExtractor_UI.Helpers.Drawing
{
    internal class FileHelper
    {
        public static void CopyAndReopenDocument(string outputfolderpath, string append)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            // With no active drawing, nothing is saved and the method stops after the alert.
            if (doc == null)
            {
                Application.ShowAlertDialog("No active document.");
                return;
            }

            var db = doc.Database;
            var srcPath = db.Filename;

            try
            {
                string outputDir = outputfolderpath;

                // Ensure destination directory exists
                if (!Directory.Exists(outputDir))
                {
                    Directory.CreateDirectory(outputDir);
                }

                // Build destination filename
                string fileName = Path.GetFileNameWithoutExtension(srcPath) + append + ".dwg";
                string destPath = Path.Combine(outputDir, fileName);

                // Save current drawing as new file
                db.SaveAs(destPath, DwgVersion.AC1032); // AC1032 = AutoCAD 2018 format

                Utils.SetFocusToDwgView();
                // The false argument opens the copy for editing rather than read-only.
                Application.DocumentManager.Open(destPath, false);
            }

            catch (Exception ex)
            {
                Application.ShowAlertDialog("Error: " + ex.Message);
            }
        }
    }
}
