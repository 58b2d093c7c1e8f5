/*
 * Reads entities of the active drawing into EntityInfo summaries, and erases a drawing entity by
 * its stored id. GetEntityInfos locks the document, opens one read transaction and passes each id
 * through GetEntityInfo. GetEntityInfo filters by layer visibility and by exact runtime type, then
 * EntityToEntityInfo copies the id, type, layer and a few type-specific values. DeleteEntity takes
 * an EntityInfo built this way and erases its object in its own locked transaction, which it
 * commits. Failures are posted through ActivityHub status messages instead of being thrown, so
 * callers get partial lists, null or no change.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using GeometryHelper;
using System;
using System.Collections.Generic;

namespace AcadBlockExtractor.Helpers.Drawing
{
    internal class EntityHelper
    {
        private static readonly GeometryHelp geometryHelp = new GeometryHelp();

        /// <summary>
        /// Returns summaries for the ids that pass both filters, in input order; a null entityType
        /// turns the type filter off. The list is returned from inside the transaction without a
        /// commit, which does no harm because nothing is modified. If any step throws, the error is
        /// posted and the entries gathered so far are still returned.
        /// </summary>
        internal static List<Models.EntityInfo> GetEntityInfos(bool visiblelayersonly, Type entityType, ObjectId[] objectIds)
        {
            List<Models.EntityInfo> entitylist = new List<Models.EntityInfo>();

            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acDocEd = acDoc.Editor;

            string methodname = "";

            // The name only labels error messages, so a failure to read it leaves it empty and the
            // work goes on.
            try { methodname = System.Reflection.MethodInfo.GetCurrentMethod().Name; } catch (System.Exception) { }

            try
            {
                using (acDoc.LockDocument())
                {
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            LayerTable lt = acTrans.GetObject(acCurDb.LayerTableId, OpenMode.ForRead) as LayerTable;
                            List<ObjectId> selectobjectids = new List<ObjectId>();
                            // A null objectIds array throws here and is handled by the catch
                            // below, which gives an empty list.
                            foreach (ObjectId objid in objectIds)
                            {
                                selectobjectids.Add(objid);
                            }
                            foreach (ObjectId acObjId in selectobjectids)
                            {
                                Models.EntityInfo obj = GetEntityInfo(acTrans, acObjId, lt, entityType, visiblelayersonly);
                                if (obj != null)
                                    entitylist.Add(obj);
                            }
                            return entitylist;
                        }
                        catch (System.Exception ex)
                        {
                            // Errors inside the transaction are posted with the flag set to true,
                            // while errors from locking or starting the transaction are posted
                            // below with false.
                            string exmsg = "Acad Tools: " + methodname;
                            string str = exmsg + ": " + ex.Message;
                            BusinessLogic.ActivityHub.Instance.UpdateStatus(str, true);
                        }
                        // This line is reached only after an exception, since the success path
                        // returns above.
                        acTrans.Abort();
                    }
                }
            }
            catch (System.Exception ex)
            {
                string str = "Error: " + ex.Message;
                BusinessLogic.ActivityHub.Instance.UpdateStatus(str, false);
            }
            return entitylist;
        }

        /// <summary>
        /// Returns null for anything that is filtered out or fails. A null visibility result means
        /// the layer lookup failed, and it counts as hidden. The type check is an exact match, so
        /// asking for Curve will not return Line objects. An id that is not an Entity makes acEnt
        /// null; the visibility or type step then throws and the exception is swallowed, or, with
        /// both filters off, EntityToEntityInfo returns null.
        /// </summary>
        internal static Models.EntityInfo GetEntityInfo(Transaction trans, ObjectId objId, LayerTable layerTable, Type entityType, bool visiblelayersonly)
        {
            Entity acEnt;
            try
            {
                acEnt = trans.GetObject(objId, OpenMode.ForRead) as Entity;
                if (visiblelayersonly)
                {
                    bool? result = GeoSpaceHelper.IsEntityVisible(acEnt, layerTable);
                    if (!result.HasValue)
                        return null;
                    if (!result.Value)
                        return null;
                }
                if (entityType != null)
                {
                    Type t0 = acEnt.GetType();
                    if (t0 == null)
                        return null;
                    if (t0 != entityType)
                        return null;
                }
                return EntityToEntityInfo(acEnt);
            }
            catch (System.Exception) { }
            return null;
        }

        /// <summary>
        /// Erases the object named by entityInfo.objectId; str only labels the not-found message
        /// with the type and layer.
        /// </summary>
        internal static void DeleteEntity(Models.EntityInfo entityInfo)
        {
            string str = " Type: " + (entityInfo.objectType?.Name ?? "");
            str += " Layer: " + entityInfo.LayerName;

            Document acDoc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            Database acCurDb = acDoc.Database;
            Editor acDocEd = acDoc.Editor;

            string methodname = "";

            try { methodname = System.Reflection.MethodInfo.GetCurrentMethod().Name; } catch (System.Exception) { }

            try
            {
                using (acDoc.LockDocument())
                {
                    using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            DBObject acEnt = acTrans.GetObject(entityInfo.objectId, OpenMode.ForWrite);
                            // On this path the transaction is disposed without Commit, so the
                            // drawing is left unchanged.
                            if (acEnt == null)
                            {
                                string msg = "Entity not found." + str;
                                BusinessLogic.ActivityHub.Instance.UpdateStatus(msg, false);
                                return;
                            }
                            acEnt.Erase();
                            acTrans.Commit();
                        }
                        catch (System.Exception ex)
                        {
                            acTrans.Abort();
                            string exmsg = "Acad Tools: " + methodname;
                            string str2 = exmsg + ": " + ex.Message;
                            BusinessLogic.ActivityHub.Instance.UpdateStatus(str2, true);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                string str2 = "Error: " + ex.Message;
                BusinessLogic.ActivityHub.Instance.UpdateStatus(str2, false);
            }
        }

        /// <summary>
        /// Copies the common fields for any entity. Start and end points are filled only for
        /// Polyline and Line, and text only for DBText and MText, each by exact type. Points are
        /// made 2D by dropping Z, so a start point of (1, 2, 3) becomes (1, 2).
        /// </summary>
        internal static Models.EntityInfo EntityToEntityInfo(Entity entity)
        {
            string methodname = "";
            try { methodname = System.Reflection.MethodInfo.GetCurrentMethod().Name; } catch (System.Exception) { }
            try
            {
                if (entity == null)
                    return null;
                Type t0 = entity.GetType();
                Models.EntityInfo ret = new Models.EntityInfo()
                {
                    RoundDigits = 4,
                    objectId = entity.ObjectId,
                    objectType = t0,
                    LayerName = entity.Layer,
                    LayerId = entity.LayerId
                };

                if (t0 == typeof(Polyline))
                {
                    Polyline line = entity as Polyline;
                    ret.StartPoint = new Point2d(line.StartPoint.X, line.StartPoint.Y);
                    ret.EndPoint = new Point2d(line.EndPoint.X, line.EndPoint.Y);
                }
                else if (t0 == typeof(Line))
                {
                    Line line = entity as Line;
                    ret.StartPoint = new Point2d(line.StartPoint.X, line.StartPoint.Y);
                    ret.EndPoint = new Point2d(line.EndPoint.X, line.EndPoint.Y);
                }
                else if (t0 == typeof(DBText))
                {
                    DBText drawobj = entity as DBText;
                    ret.MyDbText = drawobj.TextString;
                }
                else if (t0 == typeof(MText))
                {
                    MText drawobj = entity as MText;
                    ret.MyMTextText = drawobj.Text;
                }
                return ret;
            }
            catch (System.Exception ex)
            {
                string exmsg = "Acad Tools: " + methodname;
                string msg = exmsg + ": " + ex.Message;
                BusinessLogic.ActivityHub.Instance.UpdateStatus(msg, true);
            }
            return null;
        }
    }
}
