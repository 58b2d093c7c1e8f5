/*
 * Provides static helpers that create, look up, hide, activate, empty and erase layers of the
 * active AutoCAD drawing, and that move, explode or annotate the entities on them. Each method
 * except SetNoteVal and TraverseAndChangeLayer fetches MdiActiveDocument itself, and most lock it
 * and run a private transaction. Those two work inside a transaction the caller passes in. Most
 * failures are reported through ActivityHub.Instance.UpdateStatus rather than thrown, and misses
 * come back as null, false or an empty string. The methods build on each other:
 * DeleteAllEmptyLayers chains IsLayerEmpty, GetLayerName and DeleteLayerByName; MoveEntityLayers
 * uses GetLayerIdByName and SetNoteVal; ExplodeObjectsByLayerName uses GetLayerIdByName and
 * GetLayerEntities, and helpers called while a transaction is open start nested transactions on
 * the same database.
 */
using System;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using System.Collections.Generic;
using System.Linq;
using AcadBlockExtractor.Models;
using AcadBlockExtractor.BusinessLogic;
using System.Reflection;
using Autodesk.AutoCAD.Colors;
using System.Threading;

namespace AcadBlockExtractor.Helpers.Drawing
{
    /// <summary>
    /// Holds no instance state; apart from the note key, each method reads the active document at
    /// call time, so the methods can be called independently of one another.
    /// </summary>
    internal class LayerHelper
    {
        /// <summary>
        /// Dictionary key under which SetNoteVal stores the note object in an entity's extension
        /// dictionary; a later call for the same entity finds and reuses the entry under this key
        /// instead of adding another.
        /// </summary>
        private const string NoteKey = "AEC_TEXT_NOTE";

        /// <summary>
        /// Erases the named layer record of the active drawing and reports each outcome as a status
        /// message rather than throwing; the forceful flag decides whether model-space entities on
        /// the layer are erased first.
        /// </summary>
        internal static void DeleteLayerByName(string layerName, bool forceful)
        {
            string FunctionName = string.Empty;
            // The method name only labels error messages; if it cannot be read, the label stays
            // empty and the call carries on.
            try { FunctionName = System.Reflection.MethodBase.GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                //delete objects in the layer
                if (forceful)
                {
                    // DeleteObjectsInLayer commits its own transaction and reports its own errors,
                    // so its erasures stand even if the layer erase below fails; it only clears
                    // model space, so entities in layouts or block definitions still use the
                    // layer.
                    DeleteObjectsInLayer(layerName);
                }

                string msg = "Deleting layer: " + layerName + ".";
                ActivityHub.Instance.UpdateStatus(msg, false, false);

                // Get the current document and database
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                Editor acDocEditor = acDoc.Editor;

                // The document is locked because the layer table is changed; the using block
                // releases the lock on every return path.
                using (DocumentLock acLckDoc = acDoc.LockDocument())
                {
                    // Start a transaction
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Open the Layer table for write
                            LayerTable acLyrTbl;
                            acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId,
                                                          OpenMode.ForWrite) as LayerTable;

                            // Returning here disposes the transaction without a commit, which
                            // rolls it back just as the explicit aborts do.
                            if (acLyrTbl is null)
                            {
                                return;
                            }

                            if (!acLyrTbl.Has(layerName))
                            {
                                ActivityHub.Instance.UpdateStatus("Layer '" + layerName + "' does not exist.", false, false);
                                acTrans.Abort();
                                return;
                            }

                            ObjectId LayerId = acLyrTbl[layerName];

                            LayerTableRecord acLyrTblRec = acTrans.GetObject(LayerId, OpenMode.ForWrite) as LayerTableRecord;

                            // A current layer cannot be erased, so current is moved to layer 0
                            // first. Example: deleting current layer "Walls" makes "0" current,
                            // and the erase goes ahead.
                            if (acCurDb.Clayer == LayerId)
                            {
                                if (acCurDb.Clayer != acCurDb.LayerZero)
                                {
                                    acCurDb.Clayer = acCurDb.LayerZero;
                                }
                            }

                            // The ids can still match only when the target is layer 0 itself,
                            // which this method never erases; layer 0 stays current and the call
                            // ends with nothing changed.
                            if (acCurDb.Clayer == LayerId)
                            {
                                acCurDb.Clayer = acCurDb.LayerZero;
                                ActivityHub.Instance.UpdateStatus("Cannot delete the current layer '" + layerName + "'.", false, false);
                                acTrans.Abort();
                                return;
                            }

                            // Erase the layer
                            acLyrTblRec.Erase();

                            // Commit the transaction
                            acTrans.Commit();

                            msg = "Layer deleted: " + layerName + ".";
                            ActivityHub.Instance.UpdateStatus(msg, false, false);
                        }
                        catch (System.Exception ex)
                        {
                            acTrans.Abort();
                            // The error text reads "Acad Tools: DeleteLayerByName: " followed by
                            // the exception message; the other handlers in this class build their
                            // text the same way.
                            string fnResult = "Acad Tools: " + FunctionName;
                            string errorMsg = fnResult + ": " + ex.Message;
                            ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the transaction, such as a missing active document,
                // whose null Database access throws before any lock is taken.
                string fnResult = "Acad Tools: " + FunctionName;
                string errorMsg = fnResult + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
            }
        }

        /// <summary>
        /// Returns the name of the layer record with this id. It returns an empty string when the
        /// id opens any other kind of object or the lookup fails, and it never writes, so every
        /// path leaves the transaction uncommitted.
        /// </summary>
        internal static string GetLayerName(ObjectId objectId)
        {
            string FunctionName = string.Empty;
            try { FunctionName = System.Reflection.MethodBase.GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                Editor acDocEditor = acDoc.Editor;

                using (DocumentLock acLckDoc = acDoc.LockDocument())
                {
                    // Start a transaction
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            DBObject dbObject = acTrans.GetObject(objectId, OpenMode.ForRead);

                            if (dbObject == null)
                            {
                                return string.Empty;
                            }

                            Type type = dbObject.GetType();

                            if (type == null)
                            {
                                return string.Empty;
                            }

                            // Exact runtime type comparison: the id of an entity or a block record
                            // yields an empty string instead of a cast exception.
                            if (type != typeof(LayerTableRecord))
                            {
                                return string.Empty;
                            }

                            LayerTableRecord acLyrTblRec;
                            acLyrTblRec = (LayerTableRecord)dbObject;

                            string layerName = acLyrTblRec.Name;
                            return layerName;
                        }
                        catch (System.Exception ex)
                        {
                            string fnResult = "Acad Tools: " + FunctionName;
                            string errorMsg = fnResult + ": " + ex.Message;
                            ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
                        }
                        // Reached only after an exception, since the success and mismatch paths
                        // return earlier; either way nothing was changed.
                        acTrans.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                // This outer handler reports the full exception text, including the stack trace,
                // and passes false where the inner handler passes true.
                string msg = "Error: " + ex.ToString();
                ActivityHub.Instance.UpdateStatus(msg, false, false);
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns an EntityInfo describing the named layer and creates the layer with the given
        /// color only when it is missing. An existing layer is returned as it is, with its color
        /// untouched and nothing written; null means the lookup or the creation failed.
        /// </summary>
        internal static EntityInfo CreateNewLayer(string layerName, string colorName)
        {
            string FunctionName = string.Empty;
            try { FunctionName = System.Reflection.MethodBase.GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                // Get the current document and database
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                Editor acDocEditor = acDoc.Editor;

                //get the color
                Autodesk.AutoCAD.Colors.Color mycolor = MyAcadColorHelper.GetColorByName(colorName);

                EntityInfo entityInfo = null;

                using (DocumentLock acLckDoc = acDoc.LockDocument())
                {
                    // Start a transaction
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Open the Layer table for read
                            LayerTable acLyrTbl;
                            // The table stays open for read during the existence check, so finding
                            // an existing layer writes nothing.
                            acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId,
                                                         OpenMode.ForRead) as LayerTable;

                            // Check if the layer already exists
                            if (acLyrTbl.Has(layerName))
                            {
                                // Fills the same four EntityInfo fields as the creation path
                                // below, so callers cannot tell from the result whether the layer
                                // was just made.
                                ObjectId LayerId = acLyrTbl[layerName];

                                LayerTableRecord olayertablerecord = acTrans.GetObject(LayerId, OpenMode.ForRead) as LayerTableRecord;

                                // layer already exists
                                entityInfo = new EntityInfo();
                                entityInfo.objectType = typeof(LayerTableRecord);
                                entityInfo.objectId = olayertablerecord.ObjectId;
                                entityInfo.LayerId = olayertablerecord.ObjectId;
                                entityInfo.LayerName = olayertablerecord.Name;

                                // Nothing was written, so the transaction is rolled back instead
                                // of committed.
                                acTrans.Abort();

                                return entityInfo;
                            }

                            // Open for write in the Layer table
                            acLyrTbl.UpgradeOpen();

                            // Create a new layer with specified name and color
                            LayerTableRecord acLyrTblRec = new LayerTableRecord();

                            // Set the name and color of the new layer
                            acLyrTblRec.Name = layerName;
                            // The table was opened for read for the existence check and is
                            // upgraded to write only here, when a record is really going to be
                            // added.
                            acLyrTblRec.Color = mycolor;

                            // Add the new layer to the Layer table
                            acLyrTbl.Add(acLyrTblRec);

                            // Add the new object to the transaction
                            acTrans.AddNewlyCreatedDBObject(acLyrTblRec, true);

                            string msg = "Created new layer: " + acLyrTblRec.Name + ".";

                            ActivityHub.Instance.UpdateStatus(msg, false, false);

                            entityInfo = new EntityInfo();
                            entityInfo.objectType = typeof(LayerTableRecord);
                            // The record is read before the commit, while it is still open.
                            entityInfo.objectId = acLyrTblRec.ObjectId;
                            // Add has already assigned the record its id, so objectId and LayerId
                            // both hold the new layer's id; for a layer record the two fields are
                            // equal.
                            entityInfo.LayerId = acLyrTblRec.ObjectId;
                            entityInfo.LayerName = acLyrTblRec.Name;

                            // Commit the transaction
                            acTrans.Commit();

                            return entityInfo;
                        }
                        catch (System.Exception ex)
                        {
                            // A failure after the existence check rolls back the new record, and
                            // the method falls through to return null.
                            acTrans.Abort();

                            string fnResult = "Acad Tools: " + FunctionName;
                            string errorMsg = fnResult + ": " + ex.Message;
                            ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                string msg = "Error: " + ex.ToString();
                ActivityHub.Instance.UpdateStatus(msg, false, false);
            }

            // Null means failure; both success paths return from inside the transaction.
            return null;
        }

        /// <summary>
        /// Returns every id the layer table enumerates, or null on failure. It takes no lock, opens
        /// no record and writes nothing, and its transaction is always rolled back.
        /// </summary>
        internal static ObjectId[] GetLayers()
        {
            try
            {
                // Get the current document and database
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                Editor acDocEditor = acDoc.Editor;

                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    try
                    {
                        LayerTable acLyrTbl;
                        acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId,
                                                     OpenMode.ForRead) as LayerTable;

                        // The ids are copied into an array while the table is open, so the result
                        // remains usable after the transaction ends; callers must open each id in
                        // their own transaction.
                        ObjectId[] layerids = acLyrTbl.Cast<ObjectId>().ToArray();

                        acTrans.Abort();

                        return layerids;
                    }
                    catch (System.Exception)
                    {
                        // An error while reading is swallowed without a message, and the method
                        // returns null.
                        acTrans.Abort();
                    }
                }
            }
            catch (System.Exception ex)
            {
                string FunctionName = MethodBase.GetCurrentMethod().Name;
                string fnResult = "Acad Tools: " + FunctionName;
                string errorMsg = fnResult + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
            }

            return null;
        }

        /// <summary>
        /// Finds layers that no entity of any space or block definition uses and erases them. Layer
        /// 0, Defpoints, dependent (xref) layers and erased records are always kept.
        /// </summary>
        internal static void DeleteAllEmptyLayers()
        {
            try
            {
                // Get the current document and database
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                Editor acDocEditor = acDoc.Editor;

                // The scan takes no document lock because it only reads; each erasure later takes
                // its own lock inside DeleteLayerByName.
                string msg = "Looking for empty layers to target for deletion.";

                ActivityHub.Instance.UpdateStatus(msg, true, false);

                // Holds the ids of layers chosen for erasure. They are gathered first and erased
                // only after the scanning transaction has been disposed, so the erasures are not
                // nested inside it.
                List<ObjectId> emptylayers = new List<ObjectId>();

                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    try
                    {
                        LayerTable acLyrTbl;
                        acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId,
                                                     OpenMode.ForRead) as LayerTable;

                        ObjectId[] layerids = acLyrTbl.Cast<ObjectId>().ToArray();

                        // The scan runs from the last id to the first, and the erase loop below
                        // also runs backwards, so layers are erased in table order. Example: empty
                        // layers A, B and C are listed as C, B, A and then erased as A, B, C.
                        for (int i = layerids.Length - 1; i >= 0; i--)
                        {
                            try
                            {
                                // Each record is checked through IsLayerEmpty, which opens a
                                // nested transaction and walks every block table record, so the
                                // scan's cost grows with the number of layers times the number of
                                // entities.
                                LayerTableRecord acLyrTblRec = (LayerTableRecord)acTrans.GetObject(layerids[i], OpenMode.ForRead);

                                // Emptiness covers every space and block definition, so a layer
                                // used only in paper space or inside a block is kept.
                                bool isempty = IsLayerEmpty(acLyrTblRec.Name);

                                if (!isempty)
                                {
                                    continue;
                                }

                                // Empty layers that are 0, Defpoints, xref-dependent or erased are
                                // still kept; the name checks are ordinal and case-sensitive, so
                                // only these exact spellings are matched.
                                if (acLyrTblRec.IsDependent || acLyrTblRec.IsErased || acLyrTblRec.Name == "0" || acLyrTblRec.Name == "Defpoints")
                                {
                                    continue;
                                }

                                emptylayers.Add(acLyrTblRec.Id);
                            }
                            catch (System.Exception)
                            {
                                // A record that cannot be opened or checked is skipped, so one bad
                                // layer does not stop the scan.
                                continue;
                            }
                        }

                        // Only reads took place, so the scan transaction is rolled back.
                        acTrans.Abort();
                    }
                    catch (System.Exception)
                    {
                        acTrans.Abort();
                    }
                }

                // The "N0" format adds group separators and no decimals. Example: 1234 layers are
                // reported as "Found 1,234 empty layers." under a culture that groups digits with
                // commas.
                msg = "Found " + emptylayers.Count.ToString("N0") + " empty layers.";

                ActivityHub.Instance.UpdateStatus(msg, false, false);

                if (emptylayers.Count > 0)
                {
                    msg = "Deleting empty layers.";

                    ActivityHub.Instance.UpdateStatus(msg, false, false);

                    for (int i = emptylayers.Count - 1; i >= 0; i--)
                    {
                        try
                        {
                            // The id is turned back into a name because DeleteLayerByName works by
                            // name. Forceful is false, so no entities are erased; the scan found
                            // none on these layers.
                            string layername = LayerHelper.GetLayerName(emptylayers[i]);
                            LayerHelper.DeleteLayerByName(layername, false);
                        }
                        catch (System.Exception ex)
                        {
                            // GetLayerName and DeleteLayerByName report their own failures, so
                            // this command-line message appears only for exceptions that escape
                            // them.
                            acDocEditor.WriteMessage("Failed to delete layer. " + ex.Message + "\n");
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                string FunctionName = MethodBase.GetCurrentMethod().Name;
                string fnResult = "Acad Tools: " + FunctionName;
                string errorMsg = fnResult + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
            }
        }

        /// <summary>
        /// True only when no entity of any space or block definition uses the layer. A missing layer
        /// or an error returns false, so callers do not treat it as empty.
        /// </summary>
        internal static bool IsLayerEmpty(string layerName)
        {
            string FunctionName = string.Empty;
            try { FunctionName = System.Reflection.MethodBase.GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                // Get the current document and database
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                Editor acDocEditor = acDoc.Editor;

                // Start a transaction
                using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                {
                    // Open the Layer table for read
                    LayerTable acLyrTbl = (LayerTable)acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForRead);

                    // A missing layer is reported on the command line rather than through the
                    // status hub, and it counts as not empty, so it is never selected for
                    // deletion.
                    if (!acLyrTbl.Has(layerName))
                    {
                        acDocEditor.WriteMessage($"\nLayer '{layerName}' does not exist.");
                        return false;
                    }

                    // Open the Block table for read
                    BlockTable acBlkTbl = (BlockTable)acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead);

                    // Iterate through the block table records: model and paper space and the block
                    // definitions
                    foreach (ObjectId acBlkTblRecId in acBlkTbl)
                    foreach (ObjectId acObjId in (BlockTableRecord)acTrans.GetObject(acBlkTblRecId, OpenMode.ForRead))
                    {
                        // Objects in a record that are not entities yield null here and are
                        // skipped. The first matching entity in any space or definition ends the
                        // scan.
                        Entity ent = acTrans.GetObject(acObjId, OpenMode.ForRead) as Entity;
                        // The match is an ordinal, case-sensitive comparison with the entity's
                        // layer name, so callers must pass the name exactly as it is stored in the
                        // layer record, as DeleteAllEmptyLayers does.
                        if (ent != null && ent.Layer == layerName)
                        {
                            // Returning from inside the loops disposes the transaction
                            // uncommitted; the method only reads.
                            return false; // Layer is not empty
                        }
                    }

                    return true; // Layer is empty
                }
            }
            catch (System.Exception ex)
            {
                string fnResult = "Acad Tools: " + FunctionName;
                string errorMsg = fnResult + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
            }

            // Reached only after a reported exception, which is treated as not empty.
            return false;
        }

        /// <summary>
        /// Returns EntityInfo items for the model-space entities on the named layer, optionally
        /// limited to entities whose runtime type is exactly entityType. A missing layer or a setup
        /// failure gives null and no match gives an empty list; an error midway gives a partial
        /// list, because the inner handler falls through to return what was gathered.
        /// </summary>
        internal static List<EntityInfo> GetLayerEntities(string layerName, Type entityType = null)
        {
            List<EntityInfo> entities = new List<EntityInfo>();

            string FunctionName = string.Empty;
            try { FunctionName = System.Reflection.MethodBase.GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                // Get the current document and database
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                Editor acDocEditor = acDoc.Editor;

                using (DocumentLock acLckDoc = acDoc.LockDocument())
                {
                    // Start a transaction
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Open the Layer table for write
                            LayerTable acLyrTbl;
                            acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId,
                                                         OpenMode.ForWrite) as LayerTable;

                            // A missing layer returns null, which callers such as
                            // ExplodeObjectsByLayerName treat as an error.
                            if (!acLyrTbl.Has(layerName))
                            {
                                string msg = "Layer '" + layerName + "' does not exist.";
                                ActivityHub.Instance.UpdateStatus(msg, false, false);
                                acTrans.Abort();
                                return null;
                            }

                            // Open the Block table for write
                            BlockTable acBlkTbl;
                            acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId,
                                                         OpenMode.ForWrite) as BlockTable;

                            // Open the block table record for write
                            BlockTableRecord acBlkTblRec;
                            // Only model space is scanned, so entities in paper-space layouts or
                            // inside block definitions are not returned, although IsLayerEmpty
                            // counts them as uses.
                            acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                            OpenMode.ForWrite) as BlockTableRecord;

                            // Iterate through the block table records
                            foreach (ObjectId acObjId in acBlkTblRec)
                            {
                                // open the entity for read
                                Entity ent = acTrans.GetObject(acObjId, OpenMode.ForRead) as Entity;
                                if (ent == null)
                                {
                                    continue;
                                }

                                // check if the entity is in the layer
                                if (ent.Layer != layerName)
                                {
                                    continue;
                                }

                                // Entities for which EntityHelper.EntityToEntityInfo returns null
                                // are left out of the result.
                                EntityInfo entityInfo = EntityHelper.EntityToEntityInfo(ent);
                                if (entityInfo is null)
                                {
                                    continue;
                                }

                                // The type filter compares exact runtime types. Example: passing
                                // typeof(Line) returns only lines, and passing an abstract base
                                // such as typeof(Curve) matches nothing.
                                if (entityType != null)
                                {
                                    //validate the type is the same
                                    Type type = ent.GetType();
                                    if (type != entityType)
                                    {
                                        continue;
                                    }
                                }

                                entities.Add(entityInfo);
                            }

                            // Abort the transaction
                            acTrans.Abort();
                        }
                        catch (System.Exception ex)
                        {
                            acTrans.Abort();
                            string fnResult = "Acad Tools: " + FunctionName;
                            string errorMsg = fnResult + ": " + ex.Message;
                            ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
                        }
                    }
                }

                // Returned after the transaction is disposed; it may be partial if the inner
                // handler caught an error.
                return entities;
            }
            catch (System.Exception ex)
            {
                string fnResult = "Acad Tools: " + FunctionName;
                string errorMsg = fnResult + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
            }

            return null;
        }

        /// <summary>
        /// Erases every model-space entity whose layer name exactly equals layerName, in one locked
        /// transaction, and leaves paper space and block definitions alone. Any exception rolls
        /// back the whole transaction, so either all matching entities are erased or none are.
        /// </summary>
        internal static void DeleteObjectsInLayer(string layerName)
        {
            string msg = "Deleting objects in layer: " + layerName + ".";
            ActivityHub.Instance.UpdateStatus(msg, false, false);

            string FunctionName = string.Empty;
            try { FunctionName = System.Reflection.MethodBase.GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                // Get the current document and database
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                Editor acDocEditor = acDoc.Editor;

                using (DocumentLock acLckDoc = acDoc.LockDocument())
                {
                    // Start a transaction
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Open the Layer table for write
                            LayerTable acLyrTbl;
                            acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId,
                                                         OpenMode.ForWrite) as LayerTable;

                            // A missing layer ends the call with a status message and nothing
                            // erased.
                            if (!acLyrTbl.Has(layerName))
                            {
                                msg = "Layer '" + layerName + "' does not exist.";
                                ActivityHub.Instance.UpdateStatus(msg, false, false);
                                acTrans.Abort();
                                return;
                            }

                            // Open the Block table for write
                            BlockTable acBlkTbl;
                            acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId,
                                                         OpenMode.ForWrite) as BlockTable;

                            // Open the block table record for write
                            BlockTableRecord acBlkTblRec;
                            acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace],
                                                            OpenMode.ForWrite) as BlockTableRecord;

                            // Iterate through the block table records
                            foreach (ObjectId acObjId in acBlkTblRec)
                            {
                                // open the entity for read
                                Entity ent = acTrans.GetObject(acObjId, OpenMode.ForRead) as Entity;
                                // Entities are opened for read and upgraded only once they match,
                                // so entities on other layers are never write-opened.
                                if (ent == null)
                                {
                                    continue;
                                }

                                // check if the entity is in the layer
                                if (ent.Layer != layerName)
                                {
                                    continue;
                                }

                                // erase the entity
                                ent.UpgradeOpen();
                                ent.Erase();
                            }

                            // Commit the transaction
                            acTrans.Commit();

                            // The success message is sent even when no entity matched.
                            msg = "Objects in layer deleted: " + layerName + ".";

                            ActivityHub.Instance.UpdateStatus(msg, false, false);
                        }
                        catch (System.Exception ex)
                        {
                            acTrans.Abort();
                            string fnResult = "Acad Tools: " + FunctionName;
                            string errorMsg = fnResult + ": " + ex.Message;
                            ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                string fnResult = "Acad Tools: " + FunctionName;
                string errorMsg = fnResult + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
            }
        }

        /// <summary>
        /// Moves every entity in the current space (model space or the active layout) from
        /// fromlayer to tolayer and attaches the same note to each moved entity, all in one locked
        /// transaction. A missing target layer ends the call before anything changes, and a failed
        /// note does not stop the move because SetNoteVal swallows its own errors.
        /// </summary>
        internal static void MoveEntityLayers(string fromlayer, string tolayer, string note)
        {
            string msg = "Moving objects from " + fromlayer + " to " + tolayer + ".";
            ActivityHub.Instance.UpdateStatus(msg, false, false);

            string FunctionName = string.Empty;
            try { FunctionName = System.Reflection.MethodBase.GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                Editor acDocEditor = acDoc.Editor;

                using (DocumentLock acLckDoc = acDoc.LockDocument())
                {
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            //open the current space for read
                            BlockTableRecord AcBlkTblRec;
                            // Only the current space is scanned; other layouts and block
                            // definitions are not touched.
                            AcBlkTblRec = acTrans.GetObject(acCurDb.CurrentSpaceId,
                                                            OpenMode.ForRead) as BlockTableRecord;

                            //open the Layer table for read
                            LayerTable AcLyrTbl;
                            AcLyrTbl = acTrans.GetObject(acCurDb.LayerTableId,
                                                         OpenMode.ForRead) as LayerTable;

                            //get the entity ids for parsing
                            List<ObjectId> entityids = new List<ObjectId>();
                            // The ids are copied into a list before any entity is opened for
                            // write, so the second loop walks the list and not the record itself.
                            foreach (ObjectId item in AcBlkTblRec)
                            {
                                entityids.Add(item);
                            }

                            //get the target layer
                            ObjectId? LayerId = GetLayerIdByName(tolayer);
                            // GetLayerIdByName takes its own lock and a nested transaction; null
                            // means the target layer is missing, and the abort leaves the drawing
                            // unchanged.
                            if (LayerId is null)
                            {
                                msg = "Layer '" + tolayer + "' does not exist.";
                                ActivityHub.Instance.UpdateStatus(msg, false, false);
                                acTrans.Abort();
                                return;
                            }

                            foreach (ObjectId item in entityids)
                            {
                                Entity entity = acTrans.GetObject(item, OpenMode.ForRead) as Entity;

                                if (entity == null)
                                {
                                    continue;
                                }

                                // The source match is an exact, case-sensitive comparison with the
                                // entity's layer name; entities on other layers are never opened
                                // for write.
                                if (entity.Layer != fromlayer)
                                {
                                    continue;
                                }

                                entity.UpgradeOpen();

                                // The second argument also moves the entity's sub-entities to the
                                // target layer.
                                entity.SetLayerId(LayerId.Value, true);
                                // The note is written in the same transaction, so it is committed
                                // or rolled back together with the layer change.
                                LayerHelper.SetNoteVal(entity, acTrans, note);
                            }

                            // A single commit applies every move and note at once.
                            acTrans.Commit();

                            msg = "Objects moved to: " + tolayer + ".";

                            ActivityHub.Instance.UpdateStatus(msg, false, false);
                        }
                        catch (System.Exception ex)
                        {
                            acTrans.Abort();
                            string fnResult = "Acad Tools: " + FunctionName;
                            string errorMsg = fnResult + ": " + ex.Message;
                            ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                string fnResult = "Acad Tools: " + FunctionName;
                string errorMsg = fnResult + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
            }
        }

        /// <summary>
        /// Stores the note text in an object kept under NoteKey in the entity's extension
        /// dictionary, creating the dictionary and the object when needed. All work happens in the
        /// caller's transaction tr, whose commit decides whether it lasts. Every error is
        /// swallowed, so a failure sets no note and reports nothing.
        /// </summary>
        internal static void SetNoteVal(Entity ent, Transaction tr, string note)
        {
            try
            {
                // An extension dictionary can only be created while the entity is open for write,
                // so an entity still open for read is upgraded first.
                if (ent.ExtensionDictionary.IsNull)
                {
                    if (!ent.IsWriteEnabled) ent.UpgradeOpen();
                    ent.CreateExtensionDictionary();
                }

                DBDictionary xd = (DBDictionary)tr.GetObject(ent.ExtensionDictionary, OpenMode.ForWrite);
                DBObject noteObj = null;

                // An existing entry is reused whatever its type, and only its text property is
                // overwritten.
                if (xd.Contains(NoteKey))
                {
                    noteObj = tr.GetObject(xd.GetAt(NoteKey), OpenMode.ForWrite);
                }
                else
                {
                    // The class is resolved from its assembly-qualified name. Type.GetType returns
                    // null when it cannot be found, and the method then stops, leaving any newly
                    // created extension dictionary empty.
                    var type = Type.GetType("Autodesk.Aec.DatabaseServices.TextNote, AecBaseMgd");

                    if (type is null)
                    {
                        return;
                    }

                    // Requires a public parameterless constructor; if the created object is not a
                    // DBObject, the cast throws and the catch swallows the exception.
                    noteObj = (DBObject)Activator.CreateInstance(type);

                    if (noteObj is null)
                    {
                        return;
                    }

                    // The new object is stored under the key and registered with the transaction
                    // before a text property is searched for, so it remains in the dictionary even
                    // when no property is found.
                    xd.SetAt(NoteKey, noteObj);
                    tr.AddNewlyCreatedDBObject(noteObj, true);
                }

                Type noteType = noteObj.GetType();

                string[] names = { "Text", "Note", "Contents" };
                // The names are tried in the listed order. Example: if the note type has writable
                // public properties Note and Contents but no writable Text, Note is chosen.
                var prop = names
                    .Select(name => noteType.GetProperty(name, BindingFlags.Public | BindingFlags.Instance))
                    .FirstOrDefault(p => p != null && p.CanWrite);

                if (prop is null)
                {
                    return;
                }

                // SetValue throws if the chosen property does not accept a string, and the catch
                // swallows that too.
                prop.SetValue(noteObj, note);
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Returns the id of the named layer, or null when the layer is missing or the lookup
        /// fails, so callers can tell a miss from a found id. It takes its own lock and
        /// transaction, which is nested when the caller already has one open, and it never writes.
        /// </summary>
        internal static ObjectId? GetLayerIdByName(string layerName)
        {
            string FunctionName = string.Empty;
            try { FunctionName = System.Reflection.MethodBase.GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                // Get the current document and database
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                Editor acDocEditor = acDoc.Editor;

                using (DocumentLock acLckDoc = acDoc.LockDocument())
                {
                    // Start a transaction
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Open the Layer table for write
                            LayerTable acLyrTbl;
                            acLyrTbl = acTrans.GetObject(acCurDb.LayerTableId,
                                                         OpenMode.ForWrite) as LayerTable;

                            // Returning here or below disposes the transaction uncommitted, which
                            // also discards the write open of the table.
                            if (!acLyrTbl.Has(layerName))
                            {
                                return null;
                            }

                            // Open the layer
                            ObjectId LayerId = acLyrTbl[layerName];

                            return LayerId;
                        }
                        catch (System.Exception ex)
                        {
                            string fnResult = "Acad Tools: " + FunctionName;
                            string errorMsg = fnResult + ": " + ex.Message;
                            ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
                        }

                        // Reached only after a reported exception, and the method then returns
                        // null.
                        acTrans.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                string fnResult = "Acad Tools: " + FunctionName;
                string errorMsg = fnResult + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
            }

            return null;
        }

        /// <summary>
        /// Sets every entity of a named block definition to newLayerId and recurses into the
        /// definitions of nested block references, all inside the caller's transaction trans. The
        /// changes last only if the caller commits trans.
        /// </summary>
        internal static void TraverseAndChangeLayer(Transaction trans, ObjectId blockTableRecordId, ObjectId newLayerId)
        {
            // Function to traverse and change layer for all entities in a block table record
            string FunctionName = string.Empty;
            try { FunctionName = System.Reflection.MethodBase.GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                BlockTableRecord btr = trans.GetObject(blockTableRecordId, OpenMode.ForRead) as BlockTableRecord;
                if (btr != null)
                {
                    // Check if it's not anonymous and not a layout (like Model Space or Paper Space)
                    if (!btr.IsAnonymous && !btr.IsLayout)
                    {
                        foreach (ObjectId id in btr)
                        {
                            // Each entity is opened for write; an entity that cannot be
                            // write-opened throws, which ends this record's loop at that entity.
                            Entity entity = trans.GetObject(id, OpenMode.ForWrite) as Entity;
                            if (entity != null)
                            {
                                // The reference itself is moved before its definition is visited,
                                // so a nested reference and its contents end up on the same layer.
                                entity.LayerId = newLayerId;

                                // Check for nested block references
                                BlockReference blockRef = entity as BlockReference;
                                if (blockRef != null)
                                {
                                    // Example: definition A holding a reference to definition B
                                    // first changes A's entities, then B's. An anonymous B is
                                    // skipped by the check above and keeps its layers, and a
                                    // definition referenced twice is visited twice.
                                    TraverseAndChangeLayer(trans, blockRef.BlockTableRecord, newLayerId);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Each recursive call has its own handler, so a failure inside a nested definition
                // is reported and the parent carries on with its next entity; changes made before
                // the failure remain in trans.
                string funcResult = "Acad Tools: " + FunctionName;
                string errorMsg = funcResult + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
            }
        }

        /// <summary>
        /// Explodes the model-space entities on the named layer, adds only the resulting Line
        /// pieces to model space on that same layer and erases the originals, all in one locked
        /// transaction. Every entity must have exactly the given runtime type, or the whole call is
        /// rolled back. Problems found by its own checks are returned as messages in the
        /// ProcessingResult.
        /// </summary>
        internal static ProcessingResult ExplodeObjectsByLayerName(string boundarylayername, Type type)
        {
            ProcessingResult processingResult = new ProcessingResult();

            string FunctionName = string.Empty;
            try { FunctionName = System.Reflection.MethodBase.GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                // The layer id is looked up first because the new lines are put on it; null ends
                // the call with an error message before any lock is taken.
                ObjectId? layerid = LayerHelper.GetLayerIdByName(boundarylayername);
                if (layerid is null)
                {
                    processingResult.ErrorMessages.Add("Error exploding objects in " + boundarylayername + ".");
                    return processingResult;
                }

                // Get the current document and database
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                Editor acDocEditor = acDoc.Editor;

                using (DocumentLock acLckDoc = acDoc.LockDocument())
                {
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // GetLayerEntities runs its own lock and nested transaction, scans
                            // model space only and applies no type filter, so the type check
                            // happens below.
                            List<EntityInfo> objectEntities = LayerHelper.GetLayerEntities(boundarylayername);
                            if (objectEntities is null)
                            {
                                processingResult.ErrorMessages.Add("Error exploding objects in " + boundarylayername + ".");
                                return processingResult;
                            }

                            // An empty layer counts as an error and uses the same message as a
                            // failure.
                            if (!(objectEntities.Count > 0))
                            {
                                processingResult.ErrorMessages.Add("Error exploding objects in " + boundarylayername + ".");
                                return processingResult;
                            }

                            foreach (EntityInfo objectEntity in objectEntities)
                            {
                                // Each entity is reopened for write in this transaction, using the
                                // ids the nested call returned.
                                DBObject dbObject = acTrans.GetObject(objectEntity.objectId, OpenMode.ForWrite);

                                Type resulttype = dbObject.GetType();
                                // One entity of a different exact type ends the call before the
                                // commit, so explosions made for earlier entities in this call are
                                // rolled back with the uncommitted transaction.
                                if (resulttype != type)
                                {
                                    processingResult.ErrorMessages.Add("Error exploding objects in " + boundarylayername + ".");
                                    return processingResult;
                                }

                                // Create a DBObjectCollection to store the exploded objects
                                DBObjectCollection explodedObjects = new DBObjectCollection();

                                // Explode the entity
                                Entity entity = dbObject as Entity;
                                // Explode fills the collection with new objects that are not in
                                // the database and leaves the source in place. Example: a polyline
                                // with two straight segments and one arc segment yields two Line
                                // objects and one Arc object, and only the two lines are added
                                // below.
                                entity.Explode(explodedObjects);

                                if (explodedObjects is null)
                                {
                                    processingResult.ErrorMessages.Add("Error exploding objects in " + boundarylayername + ".");
                                    return processingResult;
                                }

                                // Add the exploded objects to the database
                                foreach (DBObject explodedObject in explodedObjects)
                                {
                                    // Pieces of any other type are never added to the database.
                                    if (explodedObject is Line)
                                    {
                                        Line line = explodedObject as Line;
                                        BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;
                                        BlockTableRecord acBlkTblRec = acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                                        acBlkTblRec.AppendEntity(line);
                                        // The layer is set after AppendEntity, so each line lands
                                        // on the layer being exploded; the second argument also
                                        // covers sub-entities.
                                        line.SetLayerId(layerid.Value, true);
                                        acTrans.AddNewlyCreatedDBObject(line, true);
                                    }
                                }

                                // The source entity is erased only after its lines have been
                                // added, within the same transaction.
                                entity.Erase();
                            }

                            acTrans.Commit();
                        }
                        catch (System.Exception ex)
                        {
                            // An exception here rolls everything back and is reported through the
                            // status hub; it is not added to the result's ErrorMessages.
                            acTrans.Abort();
                            string fnResult = "Acad Tools: " + FunctionName;
                            string errorMsg = fnResult + ": " + ex.Message;
                            ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures outside the transaction, such as a missing active document, become an
                // error message in the result.
                string errresult = "Error exploding objects in " + boundarylayername + ". " + ex.Message;
                processingResult.ErrorMessages.Add(errresult);
            }

            return processingResult;
        }

        /// <summary>
        /// Makes the layer with this id the current layer of the active drawing. Invalid, erased
        /// and locked layers are rejected by throwing inside the transaction, and the handler turns
        /// that into a rollback and a status message.
        /// </summary>
        internal static void ActivateLayer(ObjectId objectId)
        {
            string FunctionName = string.Empty;

            try { FunctionName = System.Reflection.MethodBase.GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;
                using (DocumentLock acLckDoc = acDoc.LockDocument())
                {
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // The id is checked before it is opened, so a stale or erased id
                            // produces a clear message instead of a GetObject failure.
                            if (!objectId.IsValid || objectId.IsErased)
                            {
                                throw new System.InvalidOperationException("Invalid or erased layer ObjectId.");
                            }

                            // The direct cast throws if the id belongs to an object that is not a
                            // layer record, and the same handler reports it.
                            LayerTableRecord oLayerTableRecord = (LayerTableRecord)acTrans.GetObject(objectId, OpenMode.ForWrite);

                            if (oLayerTableRecord is null)
                            {
                                throw new System.InvalidOperationException("The specified layer does not exist.");
                            }

                            // Locked layers are refused here by this method's own rule.
                            if (oLayerTableRecord.IsLocked)
                            {
                                throw new System.InvalidOperationException("The layer '" + oLayerTableRecord.Name + "' is locked and cannot be set as the current layer.");
                            }

                            // The new current layer is committed on the next line.
                            acCurDb.Clayer = objectId;

                            acTrans.Commit();

                            // The calling thread is blocked for 200 ms after the commit, while the
                            // document lock is still held.
                            System.Threading.Thread.Sleep(200);
                        }
                        catch (System.Exception ex)
                        {
                            acTrans.Abort();
                            string fnResult = "Acad Tools: " + FunctionName;
                            string errorMsg = fnResult + ": " + ex.Message;
                            ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                string msg = "Error activating layer: " + ex.Message;
                ActivityHub.Instance.UpdateStatus(msg, false, false);
            }
        }

        /// <summary>
        /// Turns the layer with this id off when hide is true and back on when it is false. It
        /// applies the same validation as ActivateLayer, so invalid, erased and locked layers are
        /// rejected and left unchanged.
        /// </summary>
        internal static void ShowHideLayer(ObjectId objectId, bool hide)
        {
            string FunctionName = string.Empty;

            try { FunctionName = System.Reflection.MethodBase.GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                // Get the current document and database
                Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                Database acCurDb = acDoc.Database;

                using (DocumentLock acLckDoc = acDoc.LockDocument())
                {
                    // Start a transaction
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            if (!objectId.IsValid || objectId.IsErased)
                            {
                                throw new System.InvalidOperationException("Invalid or erased layer ObjectId.");
                            }

                            LayerTableRecord oLayerTableRecord = (LayerTableRecord)acTrans.GetObject(objectId, OpenMode.ForWrite);
                            if (oLayerTableRecord is null)
                            {
                                throw new System.InvalidOperationException("The specified layer does not exist.");
                            }

                            if (oLayerTableRecord.IsLocked)
                            {
                                throw new System.InvalidOperationException("The layer '" + oLayerTableRecord.Name + "' is locked and cannot be set as the current layer.");
                            }

                            // IsOff affects display only; the layer is not frozen, and its
                            // entities remain in the drawing.
                            oLayerTableRecord.IsOff = hide;

                            acTrans.Commit();

                            // The same 200 ms pause as in ActivateLayer, taken before the
                            // transaction and the lock are released.
                            Thread.Sleep(200);
                        }
                        catch (System.Exception ex)
                        {
                            acTrans.Abort();
                            string fnResult = "Acad Tools: " + FunctionName;
                            string errorMsg = fnResult + ": " + ex.Message;
                            ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                string msg = "Error changing layer visibility: " + ex.Message;
                ActivityHub.Instance.UpdateStatus(msg, false, false);
            }
        }
    }
}
