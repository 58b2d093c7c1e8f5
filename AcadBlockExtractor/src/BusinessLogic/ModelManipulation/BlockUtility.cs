/*
 * Snaps the lines of selected block references to a fractional grid whose precision comes from the
 * model cleanup settings. Start, finish and error messages are posted to the ActivityHub status.
 */
using AcadBlockExtractor.Helpers.Drawing;
using AcadBlockExtractor.Models;
using AcadBlockExtractor.Models.Setup.ModelCleanup;
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;

namespace AcadBlockExtractor.BusinessLogic.ModelManipulation
{
    internal class BlockUtility
    {
        /// <summary>
        /// Returns the block info list that was passed to the alignment call. It returns null when
        /// no block references are found or when an exception occurs, and callers cannot tell these
        /// cases apart; only the exception posts an error status.
        /// </summary>
        internal static List<BlockInfo> AlignBlockLinesToGrid(ObjectId[] objectIds)
        {
            try
            {
                var modelCleanupSettingsService = new ModelCleanupSettingsService();
                var fracPrecision = modelCleanupSettingsService.setupModelCleanup.FracPrecision;
                var msg = string.Format("Aligning block lines to a {0} fractional grid", fracPrecision);
                ActivityHub.Instance.UpdateStatus(msg);
                // Only BlockReference entities among objectIds are collected, so other selected
                // objects take no part in the alignment.
                var eis = EntityHelper.GetEntityInfos(true, typeof(BlockReference), objectIds);
                if (eis == null) return null;
                if (eis.Count == 0) return null;

                // get block infos
                var bis = BlockHelper.GetBlockInfos(eis);

                BlockHelper.AlignBlocksToGrid(bis, true, fracPrecision);

                // report progress
                msg = "Aligning block lines to a " + fracPrecision + " fractional grid completed!";
                ActivityHub.Instance.UpdateStatus(msg);
                return bis;
            }
            catch (Exception ex)
            {
                var msg = "Error aligning lines to grid. " + ex.Message;
                ActivityHub.Instance.UpdateStatus(msg);
            }
            return null;
        }
    }
}
