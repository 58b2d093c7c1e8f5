/*
 * Reads AutoCAD block references in the active drawing and turns them into the program's block and
 * part records. The lookup helpers go from object ids to BlockReference objects, and from those to
 * definition names, attribute values, dynamic property values, and exploded text or extents.
 * GetBlockInfo combines these with the lines, polylines and texts of each block's definition into
 * a BlockInfo, passing the line data through TransformLineInfo with the reference's
 * BlockTransform. BlockToBuildPart builds on that record, adding part type, material, id,
 * instructions, depth, rotation and an origin corner chosen from the rotation. Some methods use
 * the caller's transaction, while GetBlockInfos and GetBlockEntityInfos lock the active document
 * and open their own. Every method catches exceptions inside its body and returns an empty, null
 * or partial result instead of throwing; most also post a status message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using static System.Reflection.MethodBase;
using Autodesk.AutoCAD.DatabaseServices;
using AcadBlockExtractor.BusinessLogic;
using Autodesk.AutoCAD.Geometry;
using AcadBlockExtractor.Models;
using AcadBlockExtractor.Models.MyObjects;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using static AcadBlockExtractor.Helpers.Drawing.DrawHelper;
using static AcadBlockExtractor.Helpers.Drawing.EntityHelper;
using System.Threading.Tasks;
using System.Xml.Linq;
using NumberHelper;
using StringHelper;
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using static NumberHelper.NumHelp;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Autodesk.AutoCAD.Internal;
using EzxLib;
using Acad = Autodesk.AutoCAD.ApplicationServices;
using System.Globalization;
using Models.MyObjects;
using Exception = System.Exception;

namespace AcadBlockExtractor.Helpers.Drawing
{
    /// <summary>
    /// Contains some helper methods related to the execution of Autodesk.AutoCAD-specific operations on blocks.
    /// </summary>
    internal class BlockHelper
    {
        private static readonly NumHelp numHelp = new NumHelp();
        private static readonly StringHelp stringHelp = new StringHelp();

        /// <summary>
        /// Builds a part id in two steps. First it takes the attribute whose tag matches
        /// PartIdAttTag_Holder, or, if there is no such attribute, the first visible single-line
        /// text of the exploded block. Then, if a dynamic property with the same name has a
        /// non-empty FriendlyValue, it appends ":" and that value. For example, attribute text
        /// "P12" plus a dynamic value "A" gives "P12:A". The block's BlockName is returned only
        /// when something in the try throws.
        /// </summary>
        internal string GetDbBlockPartId(CustomBlockInfo customBlockInfo, BlockReference blockReference, Transaction tr)
        {
            string currentMethodName = "";
            // The method name is used only as a prefix for error status messages. Getting it is
            // wrapped so that a failure there leaves an empty prefix instead of ending the method.
            try { currentMethodName = GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                string output = "";

                //we use the custom prop
                var foundAtt = GetAttributeReferenceByName(customBlockInfo.PartIdAttTag_Holder, blockReference, tr);
                // GetAttributeReferenceByName returns null for an empty tag name, so an unset
                // PartIdAttTag_Holder always leads to the exploded-text fallback.
                if (foundAtt != null)
                {
                    output = foundAtt.TextString;
                }

                //if none, then maybe it's a common block, we use the block text as part id
                else
                {
                    // This can be an empty string when the block contains no visible DBText.
                    output = GetBlockEntityText(blockReference);
                }

                //we check if it could be inside a dynamic prop
                if (!string.IsNullOrEmpty(customBlockInfo.PartIdAttTag_Holder))
                {
                    // The same configured name is checked both as an attribute tag and as a
                    // dynamic property name. The property only adds a suffix; it never replaces
                    // the value found above.
                    var dynProp = GetDynamicBlockPropVal(blockReference, customBlockInfo.PartIdAttTag_Holder);
                    if (!string.IsNullOrEmpty(dynProp.FriendlyValue))
                    {
                        output += ":";
                        output += dynProp.FriendlyValue;
                    }
                }

                return output;

            }

            //in case of error we return the blockname as part id
            catch (Exception e)
            {
                string baseMsg = "Acad Tools: " + currentMethodName;
                string updateMsg = baseMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(updateMsg, true, false);
            }
            // The successful path returns inside the try, so only an exception reaches this line.
            return blockReference.BlockName;
        }
        /// <summary>
        /// Returns the attribute reference whose tag equals the given name, comparing both sides in
        /// lower case. It returns null when the name is empty, the block has no attributes, nothing
        /// matches, or an exception occurs. Attributes are read through the caller's transaction,
        /// so the result is only usable while that transaction is open.
        /// </summary>
        internal AttributeReference GetAttributeReferenceByName(string name, BlockReference blockReference, Transaction tr)
        {
            string currentMethodName = "";
            try { currentMethodName = GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                // With a null or empty name, no attributes are opened at all.
                if (!string.IsNullOrEmpty(name))
                {
                    //we check if it has attributes
                    Autodesk.AutoCAD.DatabaseServices.AttributeCollection attCol = blockReference.AttributeCollection;
                    if (attCol != null)
                    {
                        if (attCol.Count > 0)
                        {
                            var outputs = new List<AttributeReference>();

                            //we find the one containing a match on the name
                            foreach (ObjectId attId in attCol)
                            {
                                // Attributes are opened for read; a caller that changes the one
                                // found upgrades it.
                                var attDbObj = tr.GetObject(attId, OpenMode.ForRead) as DBObject;
                                if (attDbObj == null)
                                {
                                    continue;
                                }
                                // A direct cast rather than "as". An object that is not an
                                // AttributeReference therefore throws here, and the catch below
                                // makes the whole lookup return null.
                                var att = (AttributeReference)attDbObj;
                                if (att == null)
                                {
                                    continue;
                                }
                                if (att.Tag == null)
                                {
                                    continue;
                                }
                                string tag = att.Tag;

                                // Only attributes with a real tag are collected, so the lower-case
                                // comparison below never sees a null tag.
                                if (string.IsNullOrEmpty(tag))
                                {
                                    continue;
                                }

                                outputs.Add(att);
                            }


                            // SingleOrDefault throws when two tags are equal after lower-casing,
                            // for example "ID" and "id". In that case the catch posts the error
                            // and the method returns null.
                            var found = outputs.SingleOrDefault(s => s.Tag.ToLower().Equals(name.ToLower()));

                            //Dispose of the ones that don't match
                            for (int i = outputs.Count-1; i >=0; i--)
                            {
                                if (found != null)
                                {
                                    if (outputs[i] == found)
                                    {
                                        continue;
                                    }
                                }
                                // Every collected attribute except the match is disposed. When
                                // nothing matched, all of them are disposed and the method falls
                                // through to return null.
                                outputs[i].Dispose();
                            }
                            
                            if (found != null)
                            {
                                return found;
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                string baseMsg = "Acad Tools: " + currentMethodName;
                string updateMsg = baseMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(updateMsg, true, false);
            }

            return null;
        }
        /// <summary>
        /// Filters an array of object ids down to the block references that pass
        /// GetBlockReferenceFromObjId's checks: optionally dynamic only, optionally matching a
        /// definition name, and opened for write when foredits is set. Results keep the order of
        /// the input ids. It posts start and success status messages around the loop.
        /// </summary>
        internal static List<BlockReference> GetBlockReferencesFromObjId(Database db, Transaction tr, ObjectId[] objectIds, bool mustbedynamic, bool foredits = false, string name = null)
        {
            string currentMethodName = "";
            try { currentMethodName = GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                string outputMessage;
                outputMessage = "Getting block references.";
                ActivityHub.Instance.UpdateStatus(outputMessage, false, false);

                var outputs = new List<BlockReference>();

                //all objects
                foreach (ObjectId objectId in objectIds)
                {
                    // Ids that are null, invalid, erased, not exact block references, or rejected
                    // by the filters come back as null and are skipped.
                    var foundBlockRef = GetBlockReferenceFromObjId(tr, objectId, mustbedynamic, foredits, name);
                    if (foundBlockRef == null)
                    {
                        continue;
                    }

                    outputs.Add(foundBlockRef);
                }

                outputMessage = "Getting block references successful.";
                ActivityHub.Instance.UpdateStatus(outputMessage, false, false);


                return outputs;
            }
            catch (Exception e)
            {
                string baseMsg = "Acad Tools: " + currentMethodName;
                string updateMsg = baseMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(updateMsg, true, false);
            }

            // On an exception, any references already collected are dropped and an empty list is
            // returned.
            return new List<BlockReference>();
        }
        /// <summary>
        /// Finds a dynamic property by name, ignoring case (GetBlockInfo stores names title-cased).
        /// The first match with a non-null value is returned; otherwise an empty BlockPropVal is returned.
        /// </summary>
        internal BlockPropVal GetDynamicBlockPropVal(BlockReference blockReference, string name)
        {
            string currentMethodName = "";
            try { currentMethodName = GetCurrentMethod().Name; } catch (Exception) { }


            // Declared outside the try, so an exception, an empty name, or a block without dynamic
            // properties all return this empty BlockPropVal.
            var output = new BlockPropVal();
            try
            {
                if (string.IsNullOrEmpty(name))
                {
                    return output;
                }

                var drpc = blockReference.DynamicBlockReferencePropertyCollection;

                if (drpc == null)
                {
                    return output;
                }

                if (drpc.Count <= 0)
                {
                    return output;
                }

                //we go through the properties
                foreach (DynamicBlockReferenceProperty dProp in drpc)
                {
                    if (string.IsNullOrEmpty(dProp.PropertyName))
                    {
                        continue;
                    }

                    // A property with the right name but a null value is passed over, and the loop
                    // keeps looking at later properties.
                    if (string.Equals(dProp.PropertyName, name, StringComparison.OrdinalIgnoreCase))
                    {
                        if (dProp.Value != null)
                        {
                            // PropName records the name the caller asked for, not the property's
                            // own spelling. A call with "width" that matches "WIDTH" stores
                            // "width".
                            output = new BlockPropVal
                            {
                                PropName = name,
                                PropObj = dProp.Value
                            };

                            return output;
                        }

                    }
                }
            }

            catch (Exception e)
            {
                string baseMsg = "Acad Tools: " + currentMethodName;
                string updateMsg = baseMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(updateMsg, true, false);
            }

            return output;


        }
        /// <summary>
        /// Opens one object through the caller's transaction and returns it as a BlockReference
        /// only if it passes every filter. The filters are: an exact BlockReference type, a dynamic
        /// block when mustbedynamic is set, and a definition name equal to name, ignoring case,
        /// when name is given. Any failed check or exception returns null.
        /// </summary>
        internal static BlockReference GetBlockReferenceFromObjId(Transaction tr, ObjectId objectId, bool mustbedynamic, bool forediting, string name = null)
        {
            DBObject tempDbObj = null;
            string currentMethodName = "";

            try { currentMethodName = GetCurrentMethod().Name; } catch (Exception) { }

            // A null, invalid or erased id falls through the empty branches to the final return
            // null, without opening anything.
            try
            {
                //validation 
                if (objectId.IsNull) { }
                else if (!objectId.IsValid) { }
                else if (objectId.IsErased) { }
                else
                {
                    //check whether this object is a block reference
                    tempDbObj = tr.GetObject(objectId, forediting ? OpenMode.ForWrite : OpenMode.ForRead);
                    // The open mode depends on forediting, so callers that will change the
                    // reference receive it already open for write.
                    if (tempDbObj != null)
                    {
                        var objType = tempDbObj.GetType();
                        // The comparison is exact, so a type derived from BlockReference is
                        // rejected here.
                        if (objType != typeof(BlockReference))
                            return null;

                        var blockRef = (BlockReference)tempDbObj;

                        if (mustbedynamic)
                        {
                            if (!blockRef.IsDynamicBlock)
                            {
                                return null;
                            }
                        }

                        // Without a name filter, any block reference that passes the checks above
                        // is returned.
                        if (string.IsNullOrEmpty(name))
                        {
                            return blockRef;
                        }

                        string blockName = GetBlockName(blockRef, tr);

                        if (!string.IsNullOrEmpty(blockName))
                        {
                            // The name compared is the one from GetBlockName, which is read
                            // through DynamicBlockTableRecord. A dynamic block instance is
                            // therefore matched by its base definition's name.
                            if (blockName.ToLower() == name.ToLower())
                            {
                                return blockRef;
                            }
                        }


                    }
                }
            }
            catch (Exception e)
            {
                string baseMsg = "Acad Tools: " + currentMethodName;
                string updateMsg = baseMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(updateMsg, true, false);
            }
            return null;
        }
        /// <summary>
        /// Returns the name of the block definition through DynamicBlockTableRecord. For a dynamic
        /// block this is the base definition, not the anonymous one the instance uses; for an
        /// ordinary block it is its own definition. Returns an empty string when the name is empty
        /// or the lookup throws.
        /// </summary>
        internal static string GetBlockName(BlockReference blockReference, Transaction tr)
        {
            string currentMethodName = "";

            try { currentMethodName = GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                //Get Reference to the Dynamic Block Definition 
                BlockTableRecord blockTableRecord = (BlockTableRecord)tr.GetObject(blockReference.DynamicBlockTableRecord, OpenMode.ForRead);



                // The cast above throws rather than yielding null when the object is not a
                // BlockTableRecord; that case ends in the catch and returns an empty string.
                if (blockTableRecord != null)
                {
                    if (blockTableRecord.Name != null)
                    {
                        if (!string.IsNullOrEmpty(blockTableRecord.Name))
                        {
                            return blockTableRecord.Name;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string baseMsg = "Acad Tools: " + currentMethodName;
                string updateMsg = baseMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(updateMsg, true, false);
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns the first visible single-line text among the exploded entities, or empty if
        /// there is none. Entities from Explode are disposed here after use.
        /// </summary>
        internal string GetBlockEntityText(BlockReference blockReference)
        {

            try
            {
                using (DBObjectCollection objs = new DBObjectCollection())
                {
                    blockReference.Explode(objs);

                    // OfType filters by "is", so types derived from DBText are included. The order
                    // of the exploded collection decides which text counts as first.
                    foreach (Entity e in objs.OfType<DBText>())
                    {
                        if (!e.Visible)
                        {
                            continue;
                        }

                        var text = (DBText)e;
                        var tag = text.TextString;

                        // All exploded objects are disposed before the early return, not just the
                        // text that was read; the string itself stays valid.
                        foreach (DBObject o in objs) o.Dispose();
                        return tag;
                    }
                    foreach (DBObject o in objs) o.Dispose();
                }
            }
            catch (Exception e)
            {
                string methodName = MethodBase.GetCurrentMethod().Name;
                string baseMsg = "Acad Tools: " + methodName;
                string updateMsg = baseMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(updateMsg, true, false);
            }


            return string.Empty;
        }
        /// <summary>
        /// Computes the union of the bounds of selected exploded entities. When blockname is given,
        /// only entities on layers whose name contains it are used; otherwise only exact Line and
        /// Polyline entities are used. Returns null when nothing qualifies or an exception occurs,
        /// so callers can keep their own extents.
        /// </summary>
        internal static Extents3d? GetGeometricExtents(BlockReference br, string blockname)
        {
            Extents3d? boundary = null;

            string currentMethodName = "";

            try { currentMethodName = GetCurrentMethod().Name; } catch (Exception) { }

            try
            {
                // A default Extents3d sits at the origin, so the first bounds replace it rather
                // than being added to it.
                var pts = new Extents3d();
                // Tracks whether pts holds real bounds yet. The first bounds must replace the
                // default value instead of being added to it.
                bool hasPts = false;

                using (DBObjectCollection objs = new DBObjectCollection())
                {
                    //explode the block reference to get the objects
                    br.Explode(objs);

                    //Go through the objects
                    foreach (Entity row in objs)
                    {


                        // In this branch any entity type counts, as long as it is visible, has
                        // bounds, and its layer matches.
                        if (!string.IsNullOrEmpty(blockname)) //when we want to filter lines by layername                    
                        {
                            if (!string.IsNullOrEmpty(row.Layer))
                            {
                                // Spaces are removed only from the block name, and matching
                                // ignores case. For example, "Wall Panel" becomes "WallPanel",
                                // which matches a layer named "A-wallpanel-outline" but not "Wall
                                // Panel".
                                var trimmedName = blockname.Replace(" ", "");
                                if (!string.IsNullOrEmpty(trimmedName))
                                {
                                    if (row.Layer.ToLower().Contains(trimmedName.ToLower()))
                                    {
                                        if (row.Visible)
                                        {
                                            if (row.Bounds != null)
                                            {
                                                // Example: bounds (0,0)-(10,0) followed by
                                                // (5,-2)-(5,8) give a union of (0,-2)-(10,8).
                                                if (hasPts) pts.AddExtents(row.Bounds.Value); else pts = row.Bounds.Value;
                                                hasPts = true;
                                            }
                                        }
                                    }
                                }
                            }

                        }

                        else //all lines
                        {
                            // Exact type checks, so entity types derived from Line or Polyline are
                            // not used in this branch.
                            if (row.GetType() == typeof(Polyline))
                            {
                                if (row.Visible)
                                {
                                    if (row.Bounds != null)
                                    {
                                        if (hasPts) pts.AddExtents(row.Bounds.Value); else pts = row.Bounds.Value;
                                        hasPts = true;
                                    }
                                }
                            }

                            if (row.GetType() == typeof(Line))
                            {
                                if (row.Visible)
                                {
                                    if (row.Bounds != null)
                                    {
                                        if (hasPts) pts.AddExtents(row.Bounds.Value); else pts = row.Bounds.Value;
                                        hasPts = true;
                                    }
                                }
                            }

                        }

                        // Each exploded entity is disposed after it is checked, whether or not it
                        // contributed to the extents.
                        row.Dispose();
                    }
                }

                if (hasPts)
                {
                    return pts;
                }
            }
            catch (Exception e)
            {
                string baseMsg = "Acad Tools: " + currentMethodName;
                string updateMsg = baseMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(updateMsg, true, false);
            }

            // Still null here, either because no entity qualified or because an exception was
            // caught.
            return boundary;
        }
        /// <summary>
        /// Calls AlignLineInfosToGrid for each block's line infos, passing frac through unchanged.
        /// An exception on one block stops the remaining blocks.
        /// </summary>
        internal static void AlignBlocksToGrid(List<BlockInfo> blockInfos, bool deleteOgLines, int frac)
        {
            string currentMethodName = "";

            try
            {
                currentMethodName = GetCurrentMethod().Name;
            }
            catch (Exception)
            {
                // ignored
            }

            try
            {
                foreach (var blockInfo in blockInfos)
                {
                    // ToArray hands over a new array built from the block's line list.
                    AlignLineInfosToGrid(blockInfo.LineInfos.ToArray(), frac);
                }
            }

            catch (Exception e)
            {
                string baseMsg = "Acad Tools: " + currentMethodName;
                string updateMsg = baseMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(updateMsg, true, false);
            }

        }
        /// <summary>
        /// Locks the active document and opens one transaction, then builds a BlockInfo for each
        /// entity, skipping those that yield null. The result keeps the input order. Blocks
        /// collected before an exception are still returned.
        /// </summary>
        internal static List<BlockInfo> GetBlockInfos(List<EntityInfo> entityInfos)
        {
            var outputs = new List<BlockInfo>();
            string currentMethodName = "";

            try { currentMethodName = GetCurrentMethod().Name; }
            catch (Exception) { }
            try
            {
                //get access to the document
                Document doc = Acad.Core.Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;


                // The lock is held for the whole loop. GetBlockEntityInfos, which GetBlockInfo
                // calls, takes the lock again and starts its own transaction inside this one.
                using (doc.LockDocument())
                {

                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            foreach (var entityInfo in entityInfos)
                            {

                                // GetBlockInfo catches its own exceptions and returns null, so a
                                // single bad entity is skipped instead of reaching the catch
                                // below.
                                var blockInfo = GetBlockInfo(trans, entityInfo);

                                if (blockInfo == null)
                                {
                                    continue;
                                }

                                outputs.Add(blockInfo);
                            }

                        }



                        catch (Exception err)
                        {
                            // The transaction is aborted, but outputs keeps the blocks already
                            // built, and they are returned after the status message. On the normal
                            // path the transaction is disposed without a commit.
                            trans.Abort();
                            string baseMsg = "Acad Tools: " + currentMethodName;
                            string updateMsg = baseMsg + ": " + err.Message;
                            ActivityHub.Instance.UpdateStatus(updateMsg, true, false);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string baseMsg = "Acad Tools: " + currentMethodName;
                string updateMsg = baseMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(updateMsg, true, false);
            }

            return outputs;
        }
        /// <summary>
        /// Builds one BlockInfo from an exact block reference: its identity and layer, the
        /// definition name, four boundary corners, title-cased dynamic property names, and line,
        /// polyline, MText and DBText data from its definition. Line data is passed through
        /// TransformLineInfo with the reference's BlockTransform. Any exception returns null.
        /// </summary>
        internal static BlockInfo GetBlockInfo(Transaction trans, EntityInfo entityInfo)
        {
            try
            {
                //first we get the db object
                DBObject dbobj = trans.GetObject(entityInfo.objectId, OpenMode.ForRead);

                if (dbobj == null)
                {
                    return null;
                }
                Type objType = dbobj.GetType();
                // Other entity types, including types derived from BlockReference, give null, and
                // GetBlockInfos skips them.
                if (objType != typeof(BlockReference))
                {
                    return null;
                }
                //Accept BlockReferences
                BlockReference blockRef = (BlockReference)dbobj;

                //populate a new myblock
                var output = new BlockInfo
                {
                    objectId = blockRef.ObjectId,
                    BlockName = blockRef.BlockName,
                    layerId = blockRef.LayerId,
                    layerName = blockRef.Layer,
                    objectType = objType
                };

                //we look for a name
                var foundBlockName = GetBlockName(blockRef,trans);

                // BlockName starts as the reference's own BlockName. It is replaced by the
                // definition name from GetBlockName when that is non-empty, so a dynamic block
                // reports its base definition's name.
                if (!string.IsNullOrEmpty(foundBlockName))
                {
                    output.BlockName = foundBlockName;
                }


                //we get geometric extents
                var gPts = new Extents3d?(blockRef.GeometricExtents);
                // The reference's full extents are the fallback. They are replaced by the filtered
                // extents of the exploded entities: those on layers containing the definition
                // name, or, when the name is empty, the lines and polylines.
                var blockBounds = GetGeometricExtents(blockRef, foundBlockName);
                if (blockBounds != null)
                {
                    gPts = blockBounds;
                }

                // Only X and Y are kept, and they are narrowed to float. The Z of the extents is
                // dropped.
                var gPts_min = gPts.Value.MinPoint;
                var gPts_max = gPts.Value.MaxPoint;
                var min_x = (float)gPts_min.X;
                var min_y = (float)gPts_min.Y;

                var max_x = (float)gPts_max.X;
                var max_y = (float)gPts_max.Y;

                var bottomLeft = new PlotPoint_Cm(min_x, min_y, 0);
                var topLeft = new PlotPoint_Cm(min_x, max_y, 0);

                var topRight = new PlotPoint_Cm(max_x, max_y, 0);
                var bottomRight = new PlotPoint_Cm(max_x, min_y, 0);

                // Corners are stored in the order bottom-left, top-left, bottom-right, top-right.
                // For min (0,0) and max (120,60) the list is (0,0), (0,60), (120,0), (120,60).
                var newCoords = new List<PlotPoint_Cm> { bottomLeft, topLeft, bottomRight, topRight };

                output.BoundaryPoints.Clear();
                output.BoundaryPoints.AddRange(newCoords);

                // Get the collection of dynamic block properties
                var dynBlockPropertyCollection = blockRef.DynamicBlockReferencePropertyCollection;

                //correct each prop name exploring
                if (dynBlockPropertyCollection != null)
                {
                    if (dynBlockPropertyCollection.Count > 0)
                    {
                        //explore properties
                        foreach (DynamicBlockReferenceProperty dynBlockProperty in dynBlockPropertyCollection)
                        {
                            if (string.IsNullOrEmpty(dynBlockProperty.PropertyName))
                            {
                                continue;
                            }

                            var propName = dynBlockProperty.PropertyName;
                            propName = propName.ToLower();
                            TextInfo textInfo = CultureInfo.CurrentCulture.TextInfo;
                            // ToTitleCase leaves all-uppercase words unchanged, so the name is
                            // lower-cased first: "PART ID" becomes "Part Id". The result depends
                            // on the current culture.
                            propName = textInfo.ToTitleCase(propName);

                            output.CustomAttributeNames.Add(propName);
                        }
                    }
                }

                var someInfos = new List<LineInfo>();

                var entityLines = new List<EntityInfo>();

                //in case of lines
                entityLines = GetBlockEntityInfos(blockRef.ObjectId, typeof(Line));

                // GetBlockEntityInfos reads the reference's BlockTableRecord, not
                // DynamicBlockTableRecord. For a dynamic block this is the definition behind the
                // instance's current state.
                if (entityLines != null)
                {
                    //in cas of lines
                    if (entityLines.Count > 0)
                    {
                        //for each line
                        foreach (var entityLine in entityLines)
                        {
                            //we get the dbobject
                            var dbobj2 = trans.GetObject(entityLine.objectId, OpenMode.ForRead);
                            // Each line is opened again in this transaction, because the
                            // transaction that listed it has already ended.
                            if (dbobj2 == null)
                            {
                                continue;
                            }
                            Type objType2 = dbobj2.GetType();
                            if (objType2 != typeof(Line))
                            {
                                continue;
                            }

                            //we get the line values and convert them into CM
                            var line = (Line)dbobj2;
                            var info = LineToLineInfo(line);

                            someInfos.Add(info);
                        }
                    }
                }


                //in case of polylines
                entityLines = GetBlockEntityInfos(blockRef.ObjectId, typeof(Polyline));

                if (entityLines != null)
                {
                    //in cas of polylines
                    if (entityLines.Count > 0)
                    {
                        //for each line
                        foreach (var entityLine in entityLines)
                        {
                            //we get the dbobject
                            var dbobj2 = trans.GetObject(entityLine.objectId, OpenMode.ForRead);
                            if (dbobj2 == null)
                            {
                                continue;
                            }
                            Type objType2 = dbobj2.GetType();
                            if (objType2 != typeof(Polyline))
                            {
                                continue;
                            }

                            //we get the line values and convert them into CM
                            var polyline = (Polyline)dbobj2;
                            // The polyline conversion receives the outer block's entityInfo, not
                            // the entry for the polyline itself. Null or empty results are
                            // skipped.
                            var lineInfos = PolyLineToLineInfos(polyline, entityInfo);
                            if (lineInfos == null)
                            {
                                continue;
                            }

                            if (lineInfos.Count <= 0)
                            {
                                continue;
                            }

                            someInfos.AddRange(lineInfos);
                        }
                    }
                }



                // Texts are stored as EntityInfo records directly, without being converted into
                // line infos.
                var mtextInfos = GetBlockEntityInfos(blockRef.ObjectId, typeof(MText));
                if (mtextInfos != null)
                {
                    //in cas of mtexts
                    if (mtextInfos.Count > 0)
                    {
                        output.MTextInfos.AddRange(mtextInfos);
                    }
                }

                // GetBlockEntityInfos compares types exactly, so attribute definitions, which
                // derive from DBText, are not included here.
                var textInfos = GetBlockEntityInfos(blockRef.ObjectId, typeof(DBText));
                if (textInfos != null)
                {
                    //in cas of texts
                    if (textInfos.Count > 0)
                    {
                        output.TextInfos.AddRange(textInfos);
                    }
                }

                //now we add all the line infos, moved from the definition to where the reference stands
                foreach (var lineInfo in someInfos)
                {
                    // Only the line data goes through the block transform here; the MText and text
                    // entries above are added without it.
                    TransformLineInfo(lineInfo, blockRef.BlockTransform);
                    output.LineInfos.Add(lineInfo);
                }

                //result
                return output;



            }
            catch (Exception)
            {
                // ignored
            }

            // Reached only after the swallowed exception. GetBlockInfos then skips this entity.
            return null;
        }
        /// <summary>
        /// GetEntityInfos collects the block references among the given ids. Then, for each one,
        /// the entities of the requested type in its definition are gathered into one flat list,
        /// each tagged with its parent block.
        /// </summary>
        internal static List<EntityInfo> GetBlockEntitiesInfos(Type entityType, ObjectId[] objectIds)
        {
            var outputs = new List<EntityInfo>();
            try
            {
                // The arguments true and typeof(BlockReference) are passed to GetEntityInfos, the
                // same helper this method's block filtering depends on.
                var blocks = GetEntityInfos(true,typeof(BlockReference),  objectIds);
                foreach (var block in blocks)
                {
                    var infos = GetBlockEntityInfos(block.objectId, entityType);
                    if (infos == null)
                    {
                        continue;
                    }

                    if (infos.Count==0)
                    {
                        continue;
                    }
                    outputs.AddRange(infos);
                }
              
            }
            catch (Exception e)
            {
                string methodName = MethodBase.GetCurrentMethod().Name;
                string baseMsg = "Acad Tools: " + methodName;
                string updateMsg = baseMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(updateMsg, true, false);
            }


            // After an exception, the entities gathered from earlier blocks are still returned.
            return outputs;
        }
        /// <summary>
        /// Opens its own transaction under a document lock and lists the entities stored in the
        /// reference's block definition. When entityType is given, the type must match exactly.
        /// Each EntityInfo records the reference as its parent. Returns an empty or partial list on
        /// error.
        /// </summary>
        internal static List<EntityInfo> GetBlockEntityInfos(ObjectId blockRefId, Type entityType)
        {
            var entities = new List<EntityInfo>();

            string currentMethodName = "";

            try { currentMethodName = GetCurrentMethod().Name; }
            catch (Exception) { }
            try
            {


                //get access to the document
                Document doc = Acad.Core.Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;

                // The lock is taken here even when a caller already holds one, so this method also
                // works when called on its own.
                using (doc.LockDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction()) // Start a transaction
                    {
                        BlockReference blockRef = tr.GetObject(blockRefId, OpenMode.ForRead) as BlockReference;

                        if (blockRef != null)
                        {
                            // The plain BlockTableRecord is used, so a dynamic instance's entities
                            // come from its own definition and not from the base dynamic one.
                            BlockTableRecord blockDef = tr.GetObject(blockRef.BlockTableRecord, OpenMode.ForRead) as BlockTableRecord;

                            if (blockDef != null)
                            {
                                foreach (ObjectId entId in blockDef)
                                {
                                    Entity ent = tr.GetObject(entId, OpenMode.ForRead) as Entity;
                                    if (ent != null)
                                    {
                                        //validating type
                                        var objType2 = ent.GetType();
                                        // A null entityType turns off type filtering, and every
                                        // entity in the definition is returned.
                                        if (entityType != null)
                                        {
                                            if (objType2 != entityType)
                                            {
                                                continue;
                                            }
                                        }

                                        EntityInfo entityInfo = EntityToEntityInfo(ent);
                                        // parentBlockId is set to the reference id, not the
                                        // definition id, so the entry can be traced back to the
                                        // inserted block.
                                        entityInfo.parentBlockId = blockRefId;

                                        entities.Add(entityInfo);
                                    }
                                }
                            }
                        }

                        // Commit the transaction
                        tr.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                string baseMsg = "Acad Tools: " + currentMethodName;
                string updateMsg = baseMsg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(updateMsg, true, false);
            }

            // Entries added before an exception are kept in the returned list.
            return entities;
        }
        /// <summary>
        /// Sets LayerByMText on every line whose layer name equals primaryKeyName, ignoring case,
        /// and whose OverallLength is at least minLength. With minLength 50, a length of 49.9 is
        /// not tagged and 50 is. The flag is only ever set to true; no line is reset to false.
        /// </summary>
        internal static void TagBlockInfosAsWallPrimary(BlockInfo[] blockInfos, string primaryKeyName, double minLength)
        {

            try
            {
                if (string.IsNullOrEmpty(primaryKeyName))
                {
                    return;
                }
                //we tag the lines on the primary layer
                foreach (var blockInfo in blockInfos)
                {
                    foreach (var lineInfo in blockInfo.LineInfos)
                    {
                        if (string.IsNullOrEmpty(lineInfo.LayerName))
                        {
                            continue;
                        }

                        if (lineInfo.LayerName.ToLower() == primaryKeyName.ToLower())
                        {
                            if (lineInfo.OverallLength >= minLength)
                            {
                                lineInfo.LayerByMText = true;
                            }

                        }
                    }
                }
            }

            catch (Exception exception)
            {
                string msg = "Error tagging lines as primary wall objects. " + exception.Message;
                // The error is posted with false as the second argument, unlike the other catches
                // in this class, which pass true.
                ActivityHub.Instance.UpdateStatus(msg, false, false);
            }
        }
        /// <summary>
        /// Fills a BuildPart from one block reference and returns it as an already completed Task,
        /// so all the work runs synchronously on the caller's thread. Fields are set in order:
        /// block info, part type, material, part id, instructions, width, rotation, origin and cut
        /// flag. An exception stops at the failing step and returns the part as filled so far.
        /// </summary>
        internal Task<BuildPart> BlockToBuildPart(Autodesk.AutoCAD.DatabaseServices.BlockReference blockReference, CustomBlockInfo customBlockInfo, Transaction tr)
        {
            var buildPart = new BuildPart();

            try
            {
                var entity = blockReference;
                var entityInfo = EntityToEntityInfo(entity);

                // GetBlockInfos locks the document and opens its own transaction, separate from
                // tr, to read the block data.
                var blockInfos = GetBlockInfos(new List<EntityInfo> { entityInfo });
                //Get bounding box and first block
                if (blockInfos != null)
                {
                    if (blockInfos.Any())
                    {
                        // Only the first result is used. If the list is empty, BlockInfo keeps
                        // whatever value BuildPart starts with, and the next use of it may throw.
                        buildPart.BlockInfo = blockInfos[0];
                    }
                }


                

                //get the part type
                buildPart.PartType = buildPart.BlockInfo.BlockName;

                //we check if we have props
                if (customBlockInfo.PropNamesArray.Any())
                {
                    //find object
                    var objectPropName = customBlockInfo.PropNamesArray.Where(w=>!string.IsNullOrEmpty(w)).Where(w => w.ToLower() == "object").FirstOrDefault();
                    // The "object" entry is found by case-insensitive lookup in PropNamesArray.
                    // The dynamic property then replaces the part type only when its TextValue is
                    // non-empty.
                    if (!string.IsNullOrEmpty(objectPropName))
                    {
                        var propResult = GetDynamicBlockPropVal(blockReference, objectPropName);
                        if (!string.IsNullOrEmpty(propResult.TextValue))
                        {
                            buildPart.PartType = propResult.TextValue;
                        }
                    }
                    //find material
                    buildPart.Material = customBlockInfo.PropNamesArray.Where(w => !string.IsNullOrEmpty(w)).Where(w => w.ToLower() == "material").FirstOrDefault();
                    // Material first holds the matching property name, "material" in any case, and
                    // is then overwritten by the property's text value or by the part type. If
                    // PropNamesArray is empty, Material is not set at all.
                    if (!string.IsNullOrEmpty(buildPart.Material))
                    {
                        var propResult = GetDynamicBlockPropVal(blockReference, buildPart.Material);
                        if (!string.IsNullOrEmpty(propResult.TextValue))
                        {
                            buildPart.Material = propResult.TextValue;
                        }
                        else
                        {
                            // A block without a material value falls back to the part type too.
                            buildPart.Material = buildPart.PartType;
                        }
                    }
                    else
                    {
                        // When no "material" entry is configured, the material defaults to the
                        // part type, the same fallback used for an empty value.
                        buildPart.Material = buildPart.PartType;
                    }
                }
                //find id
                buildPart.PartId = GetDbBlockPartId(customBlockInfo, blockReference, tr);
                //find instructions
                if (!string.IsNullOrEmpty(customBlockInfo.InstructionsPropName))
                {
                    // Instructions become "PropName: value". For example, a property "Notes" with
                    // the value "drill" gives "Notes: drill". An empty value leaves Instructions
                    // unset.
                    var blockPropVal = GetDynamicBlockPropVal(blockReference, customBlockInfo.InstructionsPropName);
                    if (!string.IsNullOrEmpty(blockPropVal.FriendlyValue))
                    {
                        buildPart.Instructions = customBlockInfo.InstructionsPropName;
                        buildPart.Instructions += ": " ;
                        buildPart.Instructions += blockPropVal.FriendlyValue;
                    }
                }
                //geometry
                if (!string.IsNullOrEmpty(customBlockInfo.DepthAttribute))
                {
                    // Width is assigned whenever DepthAttribute is set, even if no property
                    // matched, in which case it takes the NumericValue of an empty BlockPropVal.
                    var blockPropVal = GetDynamicBlockPropVal(blockReference, customBlockInfo.DepthAttribute);
                    buildPart.Width = blockPropVal.NumericValue;
                }

                // The block's X axis is mapped through BlockTransform, and Atan2 gives its
                // direction in degrees, from -180 to 180. A 90-degree insert gives (0,1) and 90. A
                // mirrored block with X scale -1 and no rotation gives (-1,0) and 180.
                Vector3d directionVector = Vector3d.XAxis.TransformBy(blockReference.BlockTransform);
                double angleRad = Math.Atan2(directionVector.Y, directionVector.X);
                double angleDegrees = angleRad * (180.0 / Math.PI);
                
                // Rounding happens before GetOriginFromRotation, so the angle ranges there see
                // values with two decimals.
                buildPart.RotationVectorAngle = Math.Round(angleDegrees, 2);

                //we decide what origin based on rotation
                /*          
                (-180)   270    270 
                    ___________
                    |         |
                180 |   0,0   |   0
                    | x    y  |
                    |_________|
                90      90     (-90)
                */
                var origin = GetOriginFromRotation(buildPart, customBlockInfo);

                //condition
                buildPart.MyZeroOrigin = origin;

                //techy
                buildPart.IsCutable = customBlockInfo.IsCutable;

            }
            catch (Exception)
            {
                // ignored
            }

            // The part is returned after an exception too, holding the fields set before the
            // failure.
            return Task.FromResult(buildPart);
        }
        /// <summary>
        /// Picks a corner of the block's boundary as the part origin from RotationVectorAngle and
        /// OriginInward. The checks run in order, and later ones overwrite earlier ones. Result,
        /// inward / outward: [0,90) gives (MinX,MinY) / (MaxX,MaxY); [90,180) gives (MaxX,MinY) /
        /// (MinX,MaxY); 180 and [-180,-90) give (MaxX,MaxY) / (MinX,MinY); [-90,0) gives
        /// (MinX,MaxY) / (MaxX,MinY). Example: 45 degrees with OriginInward set gives (MinX,MinY).
        /// </summary>
        private PlotPoint_Cm GetOriginFromRotation(BuildPart buildPart, CustomBlockInfo customBlockInfo)
        {
            // Default corner is (MaxX, MinY). The checks below overwrite it for every angle from
            // -180 to 180.
            var origin = new PlotPoint_Cm(buildPart.BlockInfo.Boundary_MaxX, buildPart.BlockInfo.Boundary_MinY, 0);
            try
            {


                //270 -> 0 

                if (buildPart.RotationVectorAngle >= 0)
                {
                    // For angles of 90 and above, this first assignment is always overwritten by
                    // the checks that follow.
                    if (customBlockInfo.OriginInward)
                    {
                        origin.Y = buildPart.BlockInfo.Boundary_MinY;
                        origin.X = buildPart.BlockInfo.Boundary_MinX;
                    }
                    else
                    {
                        origin.Y = buildPart.BlockInfo.Boundary_MaxY;
                        origin.X = buildPart.BlockInfo.Boundary_MaxX;
                    }
                }
                //-90 -> 90
                if (buildPart.RotationVectorAngle >= 90)
                {
                    // At exactly 180, this assignment is in turn overwritten by the next check.
                    if (customBlockInfo.OriginInward)
                    {
                        origin.Y = buildPart.BlockInfo.Boundary_MinY;
                        origin.X = buildPart.BlockInfo.Boundary_MaxX;
                    }
                    else
                    {
                        origin.Y = buildPart.BlockInfo.Boundary_MaxY;
                        origin.X = buildPart.BlockInfo.Boundary_MinX;
                    }
                }
                //-180 -> 180
                if (buildPart.RotationVectorAngle >= 180 || buildPart.RotationVectorAngle < -90)
                {
                    // Exactly -90 is not covered here because of the strict "less than"; it goes
                    // to the last check instead.
                    if (customBlockInfo.OriginInward)
                    {
                        origin.Y = buildPart.BlockInfo.Boundary_MaxY;
                        origin.X = buildPart.BlockInfo.Boundary_MaxX;
                    }
                    else
                    {
                        origin.Y = buildPart.BlockInfo.Boundary_MinY;
                        origin.X = buildPart.BlockInfo.Boundary_MinX;
                    }


                }
                //-90 -> 0
                if (buildPart.RotationVectorAngle < 0 && buildPart.RotationVectorAngle >= -90)
                {
                    // This range does not overlap any earlier check, so angles from -90 up to, but
                    // not including, 0 are set only here.
                    if (customBlockInfo.OriginInward)
                    {
                        origin.Y = buildPart.BlockInfo.Boundary_MaxY;
                        origin.X = buildPart.BlockInfo.Boundary_MinX;
                    }
                    else
                    {
                        origin.Y = buildPart.BlockInfo.Boundary_MinY;
                        origin.X = buildPart.BlockInfo.Boundary_MaxX;
                    }

                }
            }
            catch (Exception)
            {
                // ignored
            }

            // The X and Y of the origin always come from the BlockInfo boundary values, and Z
            // stays 0.
            return origin;
        }
    }
}
