/*
 * Numbers block attributes clockwise around a selection's centre, and creates, resizes and
 * measures single-line text labels in the active drawing. NumberClockwise loads the configured
 * custom block infos and sorts the selected references by angle around their centroid, starting
 * from a chosen reference. It then groups them by block name and writes a prefixed, padded
 * sequence number into each group's configured attribute, committing each attribute in its own
 * nested transaction. ReduceEntityFontSize and CreateLabel each lock the active document, run one
 * transaction and report failures through ActivityHub instead of throwing. GetTextWidth measures a
 * temporary DBText that is never added to the drawing.
 */
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.Helpers;
using AcadBlockExtractor.Models;
using AcadBlockExtractor.Models.Setup.ExtractionOutput;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using GeometryHelper;
using GeometryHelper.Models;
using StringHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using BlockHelper = AcadBlockExtractor.Helpers.Drawing.BlockHelper;
using Polyline3d = Autodesk.AutoCAD.DatabaseServices.Polyline3d;

namespace AcadBlockExtractor.Helpers.Drawing
{
    /// <summary>
    /// The instance fields below serve only NumberClockwise; the other three methods are static and
    /// do not touch them.
    /// </summary>
    internal class LabelsHelper
    {
        private readonly BlockHelper blockHelper = new BlockHelper();
        private readonly GeometryHelp geometryHelp = new GeometryHelp();
        private readonly StringHelp stringHelp = new StringHelp();
        /// <summary>
        /// Supplies the setup whose CustomBlockInfos must be non-null before any numbering happens,
        /// and maps selected block names to custom block infos.
        /// </summary>
        private readonly ExtractionOutputSettingsService extractionOutputSettingsService = new ExtractionOutputSettingsService();

        /// <summary>
        /// Returns a result whose ErrorMessages is empty both on success and when nothing was
        /// numbered, such as when no start object was given, no custom block infos match, or the
        /// start object is not among the selected block references.
        /// </summary>
        internal ProcessingResult NumberClockwise(Database db, ObjectId? startObject, ObjectId[] objectIds)
        {
            ProcessingResult retVal = new ProcessingResult();
            string methodName = "";
            try
            {
                // Reflection only supplies the method name for status messages; if it fails, the
                // name stays empty and numbering goes on.
                methodName = MethodBase.GetCurrentMethod().Name;
            }
            catch (System.Exception)  {}

            try
            {
                if (startObject.HasValue && this.extractionOutputSettingsService != null && this.extractionOutputSettingsService.setupExtractionOutput != null
                        && this.extractionOutputSettingsService.setupExtractionOutput.CustomBlockInfos != null && this.extractionOutputSettingsService.setupExtractionOutput.CustomBlockInfos.Count >= 0)
                {
                    // Gets the BlockReference
                    List<EntityInfo> blockReferences_perRow = EntityHelper.GetEntityInfos(true, typeof(BlockReference), objectIds);
                    // The block infos built here only feed the name lookup on the next line; the
                    // transaction below reopens the references itself.
                    List<BlockInfo> blockInfos_perRow = BlockHelper.GetBlockInfos(blockReferences_perRow);

                    // Result blocks until the service's task completes; each returned entry gives
                    // one numbering pass, so block names without an entry are left untouched.
                    CustomBlockInfo[] customBlockInfos = extractionOutputSettingsService.PersistBlockNamesToCustomBlockInfos(blockInfos_perRow.ToArray()).Result;
                    if (customBlockInfos != null && customBlockInfos.Any())
                    {
                        Active.UsingTransaction(tr =>
                        {
                            List<BlockReference> blockReferences = BlockHelper.GetBlockReferencesFromObjId(db, tr, objectIds, true);
                            if (blockReferences == null) return;
                            // Returning here only leaves the transaction callback; the method
                            // still returns an empty result.
                            if (blockReferences.Count == 0) return;

                            // Build the centroid set points...
                            List<PlotPoint> plotPoints = blockReferences.Select(s => new PlotPoint { X = s.Position.X, Y = s.Position.Y }).ToList();
                            // The centre is taken from the insertion points in X and Y only, so Z
                            // is ignored for the angle sort.
                            PlotPoint center = this.geometryHelp.GetCenterPoint(plotPoints);

                            // Sort by angle around the centre point
                            BlockReference blockReference_start = blockReferences.SingleOrDefault(s => s.ObjectId == startObject.Value);
                            // Atan2 takes the X offset first, so the angle is measured from
                            // straight up and grows clockwise: a point above the centre gives 0,
                            // to the right π/2, below π and to the left −π/2. Ascending order
                            // therefore runs clockwise, beginning just past straight down.
                            blockReferences = blockReferences.OrderBy(o => Math.Atan2(o.Position.X - center.X, o.Position.Y - center.Y)).ToList();

                            // The start reference must be one of the selected block references;
                            // otherwise no attribute is changed.
                            if (blockReference_start == null) return;

                            int startIdx = blockReferences.IndexOf(blockReference_start);

                            // Shuffle the array to support the clock wise going from start point...
                            List<BlockReference> blockReferences_A = blockReferences.Take(startIdx).ToList();
                            // Rotating the list puts the start first while keeping the clockwise
                            // order; for example [A, B, C, D] with start C at index 2 becomes [C,
                            // D, A, B].
                            List<BlockReference> blockReferences_B = blockReferences.Skip(startIdx).ToList();
                            List<BlockReference> blockReferences_sorted = new List<BlockReference>();
                            blockReferences_sorted.AddRange(blockReferences_B);
                            blockReferences_sorted.AddRange(blockReferences_A);
                            // Now, let's sort by block name
                            blockReferences_sorted = blockReferences_sorted.OrderBy(o => BlockHelper.GetBlockName(o, tr)).ToList();

                            for (int i = 0; customBlockInfos.Length > i; i++)
                            {
                                CustomBlockInfo customBlockInfo = customBlockInfos[i];
                                // Block names are matched with exact, case-sensitive string
                                // equality against each custom block info's name.
                                BlockReference[] blkRefs = blockReferences_sorted.Where(w => BlockHelper.GetBlockName(w, tr) == customBlockInfo.BlockName).ToArray();


                                // Now, find the AttributeReference w/ the defined 'PartIdAttTag_Holder'
                                for (int i_blkRef = 0; i_blkRef < blkRefs.Length; i_blkRef++)
                                {
                                    BlockReference blockReference = blkRefs[i_blkRef];

                                    // Each reference gets its own transaction, so one failed or
                                    // skipped attribute does not undo numbers already committed
                                    // for earlier references.
                                    using (Transaction acTrans = db.TransactionManager.StartTransaction())
                                    {
                                        try
                                        {
                                            AttributeReference acAttRef = blockHelper.GetAttributeReferenceByName(customBlockInfo.PartIdAttTag_Holder, blockReference, acTrans);
                                            // Skipping here disposes the transaction without a
                                            // commit, and the counter still advances, leaving a
                                            // gap in the numbers for that position.
                                            if (acAttRef == null) continue;

                                            // Count the number of items in the Collection
                                            int padlen = blkRefs.Length.ToString().Length;
                                            padlen++;
                                            // Numbers are 1-based positions within the block-name
                                            // group, not across the whole selection.
                                            string strNum = this.stringHelp.PadNumbers((i_blkRef + 1).ToString(), padlen);
                                            if (!string.IsNullOrEmpty(customBlockInfo.PartIdTextContent_Prefix))
                                            {
                                                strNum = customBlockInfo.PartIdTextContent_Prefix + strNum;
                                            }

                                            // The attribute comes open for read and is upgraded
                                            // here; it is only written and committed when it is
                                            // open for write, otherwise the change is abandoned.
                                            if (!acAttRef.IsWriteEnabled) acAttRef.UpgradeOpen();
                                            if (acAttRef.IsWriteEnabled)
                                            {
                                                acAttRef.TextString = strNum;
                                                acTrans.Commit();
                                            }
                                            else
                                            {
                                                acTrans.Abort();
                                            }
                                        }
                                        catch (System.Exception ex)
                                        {
                                            // A failure on one reference is reported and the loop
                                            // moves on; the disposed transaction leaves that
                                            // attribute unchanged.
                                            var s = "Acad Tools: " + methodName;
                                            var msg = s + ": " + ex.Message;
                                            ActivityHub.Instance.UpdateStatus(msg, true, false);
                                        }
                                    }


                                }
                            }

                        });
                    }

                }
            }
            catch (System.Exception ex)
            {
                // Only failures outside the per-reference handler reach here, and they end the
                // whole run.
                retVal.ErrorMessages.Add("Error: " + ex.Message);
            }

            return retVal;
        }

        /// <summary>
        /// Only entities whose exact runtime type is MText or DBText are changed; any other entity
        /// is opened for write and then left unchanged by the abort.
        /// </summary>
        internal static void ReduceEntityFontSize(ObjectId objectId, double MaxHeight, bool ForceToMaxHeight = true)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // Get the current document and database
            Database acCurDb = acDoc.Database;
            Editor acDocEd = acDoc.Editor;
            // The document lock is held for the whole write transaction on the active document.
            using (acDoc.LockDocument())
            {
                // Start a transaction
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    string methodName = "";
                    try
                    {
                        methodName = MethodBase.GetCurrentMethod().Name;
                    }
                    catch (System.Exception)  {}

                    try
                    {
                        Entity ent = acTrans.GetObject(objectId, OpenMode.ForWrite) as Entity;
                        if (ent == null) return;
                        Type t = ent.GetType();
                        if (t == null) return;

                        // Limit the MText height
                        if (t == typeof(MText))
                        {
                            MText mtext = (MText)ent;
                            if (mtext != null)
                            {
                                // With ForceToMaxHeight true, the default, the height is set to
                                // MaxHeight even when it is smaller, so text is enlarged as well
                                // as reduced. For example, with MaxHeight 2.5 a 1.8-high text
                                // becomes 2.5, but with the flag false it stays 1.8.
                                if (mtext.TextHeight > MaxHeight || ForceToMaxHeight)
                                {
                                    mtext.TextHeight = MaxHeight;
                                    // Committing and returning here skips the Abort below, which
                                    // otherwise undoes the write-open when no height changed.
                                    acTrans.Commit();
                                    return;
                                }
                            }
                        }

                        // Limit the DBText height
                        if (t == typeof(DBText))
                        {
                            DBText dbText = (DBText)ent;
                            if (dbText != null)
                            {
                                if (dbText.Height > MaxHeight || ForceToMaxHeight)
                                {
                                    dbText.Height = MaxHeight;
                                    acTrans.Commit();
                                    return;
                                }
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        var s = "Acad Tools: " + methodName;
                        var msg = s + ": " + ex.Message;
                        ActivityHub.Instance.UpdateStatus(msg, true, false);
                    }

                    // Reached when the entity is neither text type, needs no change, or an
                    // exception was reported.
                    acTrans.Abort();
                }
            }
        }
        /// <summary>
        /// Copies the text of an MText or DBText, optionally nested in a block, into a new
        /// annotative DBText in model space on the given label layer, centred on the source text's
        /// extents.
        /// </summary>
        internal static void CreateLabel(EntityInfo entityInfo, EntityInfo labelLayer, double? TextHeight)
        {
            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

            // Get the current document and database
            Database acCurDb = acDoc.Database;
            Editor acDocEd = acDoc.Editor;
            using (acDoc.LockDocument())
            {
                // Start a transaction
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    string methodName = "";
                    try
                    {
                        methodName = MethodBase.GetCurrentMethod().Name;
                    }
                    catch (System.Exception)  {}

                    try
                    {
                        Entity ent = acTrans.GetObject(entityInfo.objectId, OpenMode.ForRead) as Entity;
                        // Early returns dispose the transaction uncommitted, so nothing is
                        // written.
                        if (ent == null) return;
                        Type t = ent.GetType();
                        if (t == null) return;

                        // These values are populated dependant on the type of entity supplied.
                        string textToAdd = String.Empty;
                        // Stays null for any type other than MText or DBText, which makes the
                        // method return before anything is created.
                        Point3d? textPosition = null;
                        double textRotation = 0.00;
                        Extents3d? geometricExtents = null;

                        // Read the MText values
                        if (t == typeof(MText))
                        {
                            MText mtext = (MText)ent;
                            // MText.Text gives the text without formatting codes, so the label is
                            // plain single-line text.
                            textToAdd = mtext.Text;
                            textPosition = mtext.Location;
                            textRotation = mtext.Rotation;
                            geometricExtents = mtext.GeometricExtents;
                        }

                        // Read the DBText values
                        if (t == typeof(DBText))
                        {
                            DBText dbText = (DBText)ent;
                            textToAdd = dbText.TextString;
                            textPosition = dbText.Position;
                            textRotation = dbText.Rotation;
                            geometricExtents = dbText.GeometricExtents;
                        }

                        // Text read from a block's definition is moved to where the reference stands.
                        var parentRef = BlockHelper.GetBlockReferenceFromObjId(acTrans, entityInfo.parentBlockId, false, false);
                        if (parentRef != null && textPosition != null)
                        {
                            textPosition = textPosition.Value.TransformBy(parentRef.BlockTransform);
                            // Adding the reference's rotation keeps the label turned the same way
                            // as the text appears in the inserted block.
                            textRotation += parentRef.Rotation;
                            var extents = geometricExtents.Value;
                            // Extents3d is a struct, so it is transformed as a local copy and
                            // stored back into geometricExtents.
                            extents.TransformBy(parentRef.BlockTransform);
                            geometricExtents = extents;
                        }

                        if (String.IsNullOrEmpty(textToAdd)) return;
                        if (textPosition == null) return;


                        // Open the Block table for read
                        BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                        // Open the model space record for write
                        BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                        // Set the horizontal and vertical modes
                        TextHorizontalMode acTextHorMode = TextHorizontalMode.TextLeft;
                        TextVerticalMode acTextVertMode = TextVerticalMode.TextBase;

                        // Create a new DBText object
                        DBText acDBText = new DBText
                        {
                            Position = textPosition.Value,
                            TextString = textToAdd
                        };
                        // Without a requested height, labels default to 2.5 drawing units.
                        acDBText.Height = TextHeight != null ? TextHeight.Value : 2.5;
                        acDBText.Rotation = textRotation;
                        acDBText.HorizontalMode = acTextHorMode;
                        acDBText.VerticalMode = acTextVertMode;
                        acDBText.AlignmentPoint = textPosition.Value;
                        acDBText.Annotative = AnnotativeStates.True;
                        using (DBText txt = acDBText)
                        {
                            if (geometricExtents != null)
                            {
                                // Calculate the center
                                var min = geometricExtents.Value.MinPoint;
                                var max = geometricExtents.Value.MaxPoint;

                                // The label is placed at the midpoint of the source text's
                                // extents; for example, extents from (0,0,0) to (10,4,0) give
                                // (5,2,0).
                                Point3d totalPoint = new Point3d((min.X + max.X) / 2, (min.Y + max.Y) / 2, (min.Z + max.Z) / 2);

                                txt.AlignmentPoint = totalPoint;
                                txt.Position = txt.AlignmentPoint;
                            }

                            acBlkTblRec.AppendEntity(txt);
                            acTrans.AddNewlyCreatedDBObject(txt, true);

                            // Setting the layer after the entity is added to the transaction is
                            // the order used here for the new text.
                            txt.SetLayerId(labelLayer.objectId, true);

                            // Set the high quality rendering for the text...
                            var mTextStyleTableRecord = acTrans.GetObject(txt.TextStyleId, OpenMode.ForWrite) as TextStyleTableRecord;
                            mTextStyleTableRecord.Annotative = AnnotativeStates.True;

                            // Position is set again from AlignmentPoint after the text has joined
                            // the database and been placed on its layer.
                            txt.Position = txt.AlignmentPoint;

                            txt.RecordGraphicsModified(true);
                        }

                        // Commit the changes and dispose of the transaction
                        acTrans.Commit();
                    }
                    catch (System.Exception ex)
                    {
                        // Aborting discards the new text and any style change made before the
                        // failure.
                        acTrans.Abort();

                        var s = "Acad Tools: " + methodName;
                        var msg = s + ": " + ex.Message;
                        ActivityHub.Instance.UpdateStatus(msg, true, false);
                    }
                }
            }
        }
        /// <summary>
        /// Returns 0 for empty text and when measuring throws; otherwise it returns the measured
        /// width plus one unit.
        /// </summary>
        internal static double GetTextWidth(string text, Database db, ObjectId? textStyleId, double textHeight, Transaction tr)
        {
            try
            {
                if (String.IsNullOrEmpty(text))
                {
                    return 0.00;
                }

                // The temporary text is never appended to the drawing, so it only serves for
                // measuring and is disposed at once.
                using (DBText acText = new DBText())
                {
                    // Database defaults supply the current style and other settings; a given,
                    // non-null style id then overrides the style.
                    acText.SetDatabaseDefaults(db);
                    acText.TextString = text;

                    if (textStyleId != null && !textStyleId.Value.IsNull)
                        acText.TextStyleId = textStyleId.Value;

                    acText.Height = textHeight;
                    acText.Position = Point3d.Origin;

                    acText.HorizontalMode = TextHorizontalMode.TextLeft;
                    acText.VerticalMode = TextVerticalMode.TextBase;
                    // AdjustAlignment makes the geometry reflect the new string, height and style
                    // before the extents are read.
                    acText.AdjustAlignment(db);

                    Extents3d extents = acText.GeometricExtents;
                    // The width is the X span of the extents; for example, extents from 0 to 12.3
                    // give 12.3, and 13.3 is returned below.
                    double textModelSpaceWidth = extents.MaxPoint.X - extents.MinPoint.X;
                    // Add 1 paper space unit to the text width
                    double paperSpaceWidth = textModelSpaceWidth + 1;
                    return paperSpaceWidth;
                }
            }
            catch (System.Exception)  { }

            return 0.00;
        }
    }
}
