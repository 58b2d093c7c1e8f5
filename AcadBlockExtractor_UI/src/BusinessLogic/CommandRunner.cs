using AcadBlockExtractor_UI.Helpers;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Threading.Tasks;

namespace AcadBlockExtractor_UI.BusinessLogic
{
    /// <summary>
    /// Typed AutoCAD commands that mirror the ribbon buttons. Unlike the ribbon, they skip the
    /// terms and update checks and go straight to the extraction methods.
    /// </summary>
    public class CommandRunner
    {
        /// <summary>
        /// One static ExtractionMethods instance is shared by all commands for the lifetime of the
        /// loaded assembly.
        /// </summary>
        private static ExtractionMethods extractionMethods = new();

        #region CustomAutoCAD commands

        /// <summary>
        /// Runs the 'Align-To-Grid command to align lines to a uniform construction grid.
        /// </summary>

        [CommandMethod("ATG")]
        [CommandDescription("Runs the 'Align-To-Grid command to align lines to a uniform construction grid.")]
        public static async Task AlignToGridByCommand()
        {
            try
            {
                // Exceptions raised after the await are caught here because the awaited task is
                // observed inside the try block.
                await extractionMethods.DoAlignToGrid();
            }

            catch (System.Exception ex)
            {
                Application.ShowAlertDialog("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the RLO 'Robotic Layout Optimization' which prepares and optimizes
        /// data for devices that utilize robotic vehicles to print construction layouts
        /// onto foundations.
        /// </summary>

        [CommandMethod("RLO")]
        [CommandDescription("Runs the RLO 'Robotic Layout Optimization' which prepares and optimizes data for devices that utilize robotic vehicles to print construction layouts onto foundations.")]
        public static async Task RloPrepByCommand()
        {
            try
            {
                await extractionMethods.DoRloPrep();
            }
            catch (System.Exception ex)
            {
                Application.ShowAlertDialog("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Elevation Point Mapping.  Creates a system of points within a perimeter of objects defined
        /// by user selection and outputs a data files containing the point data to be used for automated
        /// device applicaitons.
        /// </summary>

        [CommandMethod("EPM")]
        [CommandDescription("Elevation Point Mapping.  Creates a system of points within a perimeter of objects defined by user selection and outputs a data files containing the point data to be used for automated device applicaitons.")]
        public static async Task RunElevationPointMapping()
        {
            try
            {
                await extractionMethods.DoElevationPointMapping();
            }
            catch (System.Exception ex)
            {
                Application.ShowAlertDialog("Error: " + ex.Message);
            }
        }
        #endregion CustomAutoCAD commands
    }
}
