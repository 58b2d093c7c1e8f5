/*
 * Draws lines and circles into model space of the active AutoCAD document, and turns existing Line
 * and lightweight Polyline entities into LineInfo segments that can be snapped, merged and
 * redrawn. EntityInfosToLineInfos reads entities in a read-only transaction. It explodes polylines
 * through PolyLineToLineInfos and moves block contents by their reference's transform.
 * AlignLineInfosToGrid can then snap the endpoints, and DrawLinesFromLineInfos draws each segment
 * through DrawLine. TraceOverLine reads one entity, can erase it, merges collinear touching pieces
 * with CombineCollinearLines and redraws the result on a given layer. Methods that write lock the
 * document and run their own transaction, and most failures become ActivityHub status messages
 * rather than thrown exceptions.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using GeometryHelper.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.Models;
using AcadBlockExtractor.Models.MyObjects;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadBlockExtractor.Helpers.Drawing
{
    /// <summary>
    /// Stateless static helpers. The only state is the two helper instances below, and no method
    /// keeps data between calls.
    /// </summary>
    internal class DrawHelper
    {
        /// <summary>
        /// Shared geometry helper used for the collinearity, point-on-segment and rotation tests.
        /// </summary>
        private static readonly GeometryHelper.GeometryHelp geometryHelp = new GeometryHelper.GeometryHelp();
        /// <summary>
        /// Shared number helper used only to round endpoint coordinates when snapping line infos.
        /// </summary>
        private static readonly NumberHelper.NumHelp numHelp = new NumberHelper.NumHelp();

        /// <summary>
        /// Appends one Line at Z = 0 to model space in its own locked transaction. On success it
        /// writes the new id and runtime type back into lineInfo and returns the id. Any failure is
        /// reported and gives null.
        /// </summary>
        internal static ObjectId? DrawLine(Point2d startPoint, Point2d endPoint, LineInfo lineInfo)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            try
            {
                using (DocumentLock docLock = doc.LockDocument())
                {
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            Point3d spoint3d = new Point3d(startPoint.X, startPoint.Y, 0);
                            Point3d epoint3d = new Point3d(endPoint.X, endPoint.Y, 0);

                            using (Line line = new Line(spoint3d, epoint3d))
                            {
                                // The entity's layer comes from lineInfo.LayerId, so callers must
                                // set that field before calling.
                                line.SetLayerId(lineInfo.LayerId, true);

                                // Model space is found through the block table and opened for
                                // write so the new entity can be appended to it.
                                var bt = trans.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;
                                var curRef = trans.GetObject(bt[BlockTableRecord.ModelSpace], OpenMode.ForWrite) as BlockTableRecord;
                                curRef.AppendEntity(line);
                                // Registering the new entity with the transaction is what makes
                                // Commit store it in the drawing.
                                trans.AddNewlyCreatedDBObject(line, true);
                                trans.Commit();

                                // The id is read while the entity wrapper is still open. Storing
                                // it in lineInfo lets callers link the info to the drawn entity.
                                lineInfo.objectId = line.ObjectId;
                                lineInfo.objectType = line.GetType();
                                return line.ObjectId;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Aborting rolls back a partly appended entity. Execution then falls
                            // through to return null.
                            trans.Abort();

                            string methName = "Acad Tools: " + MethodBase.GetCurrentMethod().Name;
                            string errMsg = methName + ": " + ex.Message;
                            ActivityHub.Instance.UpdateStatus(errMsg);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Catches failures outside the transaction, such as locking the document or
                // starting the transaction.
                string errMsg = "Error drawing line. " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errMsg, false, false);
            }
            return null;
        }
        /// <summary>
        /// Same pattern as DrawLine for a circle centred at Z = 0 with the given radius and layer.
        /// Only the id comes back, since no info object is updated.
        /// </summary>
        internal static ObjectId? DrawCircle(Point2d centerPoint, double radius, ObjectId layerId)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            try
            {
                using (DocumentLock docLock = doc.LockDocument())
                {
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            using (Circle circle = new Circle())
                            {
                                circle.Radius = radius;
                                circle.Center = new Point3d(centerPoint.X, centerPoint.Y, 0);
                                circle.SetLayerId(layerId, true);

                                var bt = trans.GetObject(db.BlockTableId, OpenMode.ForWrite) as BlockTable;
                                var curRef = trans.GetObject(bt[BlockTableRecord.ModelSpace],
                                    OpenMode.ForWrite) as BlockTableRecord;
                                curRef.AppendEntity(circle);
                                trans.AddNewlyCreatedDBObject(circle, true);
                                trans.Commit();
                                return circle.ObjectId;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure inside the transaction rolls back the circle, and the
                            // method returns null.
                            trans.Abort();

                            string methName = "Acad Tools: " + MethodBase.GetCurrentMethod().Name;
                            string errMsg = methName + ": " + ex.Message;
                            ActivityHub.Instance.UpdateStatus(errMsg);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                string errMsg = "Error drawing line. " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errMsg, false, false);
            }
            return null;
        }
        /// <summary>
        /// Snaps every endpoint of each info in place. A null or empty array does nothing. An
        /// exception thrown by one info stops the loop, so later infos stay unsnapped.
        /// </summary>
        internal static void AlignLineInfosToGrid(LineInfo[] lineInfos, int frac)
        {
            try
            {
                if (lineInfos == null)
                {
                    return;
                }

                if (lineInfos.Length == 0)
                {
                    return;
                }

                foreach (LineInfo lineInfo in lineInfos)
                {
                    AlignLineInfoToGrid(lineInfo, frac);
                }
            }
            catch (System.Exception ex)
            {
                string methName = MethodBase.GetCurrentMethod().Name;
                string errorMsg = "Acad Tools: " + methName;
                string errMsg = errorMsg + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errMsg);
            }
        }
        /// <summary>
        /// Rounds each of the four coordinates separately through Round2NearestFracInch with the
        /// same frac. A new Point2d replaces each end because the point is a value that cannot be
        /// changed in place.
        /// </summary>
        private static void AlignLineInfoToGrid(LineInfo lineInfo, int frac)
        {
            try
            {
                double px = numHelp.Round2NearestFracInch(lineInfo.StartPoint.X, frac);
                double py = numHelp.Round2NearestFracInch(lineInfo.StartPoint.Y, frac);
                lineInfo.StartPoint = new Point2d(px, py);

                // If rounding fails here, the start has already been replaced while the end keeps
                // its old value.
                px = numHelp.Round2NearestFracInch(lineInfo.EndPoint.X, frac);
                py = numHelp.Round2NearestFracInch(lineInfo.EndPoint.Y, frac);
                lineInfo.EndPoint = new Point2d(px, py);
            }
            catch (System.Exception ex)
            {
                string methName = MethodBase.GetCurrentMethod().Name;
                string errorMsg = "Acad Tools: " + methName;
                string errMsg = errorMsg + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errMsg);
            }
        }
        /// <summary>
        /// Reads one Line or lightweight Polyline, can erase it, merges its collinear touching
        /// pieces and draws the result on saveTolayerId. Any other entity type matches neither
        /// branch. The transaction then ends without a commit, the list stays empty and nothing is
        /// drawn.
        /// </summary>
        internal static void TraceOverLine(ObjectId objectId, bool deleteLine, ObjectId saveTolayerId)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            try
            {
                string methName = MethodBase.GetCurrentMethod().Name;

                List<LineInfo> lineInfos = new List<LineInfo>();
                using (DocumentLock docLock = doc.LockDocument())
                {
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Opened for write only when deleteLine is set, because the source
                            // entity is then erased.
                            DBObject obj = trans.GetObject(objectId, deleteLine ? OpenMode.ForWrite : OpenMode.ForRead);
                            // Returning here leaves the using blocks, which dispose the
                            // transaction and release the lock.
                            if (obj == null)
                            {
                                return;
                            }

                            Type obtype = obj.GetType();
                            if (obtype == null)
                            {
                                return;
                            }

                            // The type match is exact, so only the lightweight Polyline class is
                            // taken. Polyline2d and Polyline3d are different classes and fall
                            // through.
                            if (obtype == typeof(Polyline))
                            {
                                Polyline polyLine = (Polyline)obj;
                                int vertexCount = polyLine.NumberOfVertices;
                                // The bound gives n - 1 segments for an open polyline and n for a
                                // closed one. For example, 4 closed vertices give i = 0..3 and
                                // segments 0-1, 1-2, 2-3 and 3-0. Each segment is the straight
                                // chord between vertices, so arc bulges are not followed.
                                for (int i = 0; i < vertexCount - (polyLine.Closed ? 0 : 1); i++)
                                {
                                    Point2d vertex = polyLine.GetPoint2dAt(i);
                                    // The modulo wraps the last vertex back to vertex 0, so a
                                    // closed polyline also yields its closing segment from the
                                    // last vertex to the first; an open one does not.
                                    Point2d nextVertex = polyLine.GetPoint2dAt((i + 1) % vertexCount);
                                    // Each segment carries the target layer from the start, though
                                    // merging later rebuilds the infos.
                                    LineInfo lineInfo = new LineInfo
                                    {
                                        LayerId = saveTolayerId,
                                        StartPoint = vertex,
                                        EndPoint = nextVertex
                                    };
                                    lineInfos.Add(lineInfo);
                                }
                                if (deleteLine)
                                {
                                    polyLine.Erase();
                                }
                                // The commit makes the erase permanent. When nothing was erased,
                                // it simply ends the transaction.
                                trans.Commit();
                            }

                            // This is a separate if, not an else. Only one branch can match, since
                            // the type is compared exactly.
                            if (obtype == typeof(Line))
                            {
                                Line line = (Line)obj;
                                LineInfo lineInfo = new LineInfo();
                                lineInfo.LayerId = saveTolayerId;
                                lineInfo.StartPoint = new Point2d(
                                    line.StartPoint.X,
                                    line.StartPoint.Y
                                    );
                                lineInfo.EndPoint = new Point2d(
                                    line.EndPoint.X,
                                    line.EndPoint.Y
                                    );
                                // The 3D points are reduced to X and Y, so any elevation of the
                                // source line is dropped.
                                lineInfos.Add(lineInfo);
                                if (deleteLine)
                                {
                                    line.Erase();
                                }
                                trans.Commit();
                            }
                        }
                        catch (Exception ex)
                        {
                            // On failure, nothing is erased, but the segments gathered so far are
                            // still merged and drawn below.
                            trans.Abort();
                            string errorMsg = "Acad Tools: " + methName;
                            string errMsg = errorMsg + ": " + ex.Message;
                            ActivityHub.Instance.UpdateStatus(errMsg);
                        }
                    }
                }
                // Merging and drawing happen after the transaction has closed, and DrawLine opens
                // a fresh one for each segment.
                var consolidatedLineInfos = CombineCollinearLines(lineInfos);

                // CombineCollinearLines sets only the endpoints of the infos it builds, so the
                // target layer is passed here explicitly.
                DrawLinesFromLineInfos(consolidatedLineInfos.ToArray(), saveTolayerId);
            }
            catch (System.Exception ex)
            {
                string errMsg = "Error drawing tracing polyline. " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errMsg, false, false);
            }
        }
        /// <summary>
        /// Draws infos grouped by LayerName. A given layerId places every group on that one layer.
        /// Otherwise each group gets the layer that LayerHelper.CreateNewLayer returns for
        /// layerPrefix + name with "gray". For example, prefix "X_" and name "Walls" give
        /// "X_Walls", and a null prefix leaves the name as it is.
        /// </summary>
        internal static void DrawLinesFromLineInfos(LineInfo[] lineInfos, ObjectId? layerId = null, string layerPrefix = null)
        {
            string methName = "";
            try
            {
                methName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception)
            {

            }
            try
            {
                List<LineInfo> doneLines = new List<LineInfo>();
                // The ToArray snapshots the names before drawing rewrites LayerName on each info,
                // so those rewrites do not disturb the grouping. A null array throws here and is
                // reported by the outer catch.
                var layerNames = lineInfos.Select(e => e.LayerName).Distinct().ToArray();
                foreach (string layername in layerNames)
                {
                    ObjectId? lineLayerId = null;
                    if (layerId != null)
                    {
                        lineLayerId = layerId;
                    }
                    else 
                    {
                        string newLayer = layerPrefix + layername;
                        // If layer creation fails for one name, only that group is skipped. The
                        // other groups are still drawn.
                        var newLayerInfo = LayerHelper.CreateNewLayer(newLayer, "gray");
                        if (newLayerInfo == null)
                        {
                            ActivityHub.Instance.UpdateStatus("Error attempting to create new layer.");
                            continue;
                        }
                        lineLayerId = newLayerInfo.objectId;
                    }

                    if (!lineLayerId.HasValue)
                    {
                        ActivityHub.Instance.UpdateStatus("Error assigning layer to draw lines.");
                        continue;
                    }

                    // This is also materialised up front, so infos renamed during drawing stay in
                    // the group they started in.
                    var lines = lineInfos.Where(e => e.LayerName == layername).ToArray();
                    foreach (var lineInfo in lines)
                    {
                        // A line whose endpoints exactly match, in either direction, one already
                        // drawn on the same layer is skipped as a duplicate; points are
                        // compared with ==, so near-equal floating-point ends are not treated as
                        // the same.
                        var found = doneLines.Exists(e =>  e.LayerId == lineLayerId.Value &&
                        ((e.StartPoint == lineInfo.StartPoint
                        && e.EndPoint == lineInfo.EndPoint)
                        || (e.EndPoint == lineInfo.StartPoint
                        && e.StartPoint == lineInfo.EndPoint)));
                        // A duplicate is not drawn. It keeps its own LayerId and is still recorded
                        // in doneLines.
                        if (found)
                        {
                            doneLines.Add(lineInfo);
                            continue;
                        }

                        // Entries in doneLines have this target layer written in before they are
                        // drawn. So the duplicate test compares against the layer each earlier
                        // line actually went to.
                        lineInfo.LayerId = lineLayerId.HasValue ? lineLayerId.Value : lineInfo.LayerId;

                        var objId = DrawLine(lineInfo.StartPoint, lineInfo.EndPoint, lineInfo);
                        // A failed draw is not recorded, so a later identical info is still
                        // attempted.
                        if (objId == null)
                        {
                            continue;
                        }

                        // LayerName is replaced with the name read back for the target layer, so
                        // callers see the layer a line really ended up on.
                        var ln = LayerHelper.GetLayerName(lineInfo.LayerId);
                        lineInfo.LayerName = ln;
                        doneLines.Add(lineInfo);
                    }
                }

            }
            catch (System.Exception ex)
            {
                string errMsg = "Acad Tools: " + methName;
                string errMsg2 = errMsg + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errMsg2);
            }
        }
        /// <summary>
        /// Greedily merges segments. It takes the first remaining segment, gathers every remaining
        /// one that is collinear with it and touches it within 0.5, and replaces the group with one
        /// segment. Only the seed is compared, so a piece that touches a gathered piece but not the
        /// seed waits for a later group. An empty list gives an empty result.
        /// </summary>
        internal static List<LineInfo> CombineCollinearLines(List<LineInfo> lineInfos)
        {
            List<LineInfo> inLines = new List<LineInfo>();
            List<LineInfo> result = new List<LineInfo>();
            // AddRange runs before the try, so a null list throws to the caller instead of being
            // reported.
            inLines.AddRange(lineInfos);

            string methName = "";
            try
            {
                methName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception)
            {

            }

            try
            {
                while (inLines.Count > 0)
                {
                    // The seed is removed before the scan, so it is never compared with itself.
                    LineInfo l1 = inLines[0];
                    inLines.RemoveAt(0);
                    var collinear = new List<LineInfo> { l1 };

                    // Walking backwards lets RemoveAt run without shifting the indexes still to be
                    // visited.
                    for (int i = inLines.Count - 1; i >= 0; i--)
                    {
                        if (AreCollinearAndTouching(l1, inLines[i], 0.5))
                        {
                            collinear.Add(inLines[i]);
                            inLines.RemoveAt(i);
                        }
                    }

                    // Assuming all collinear and touching lines should merge into one
                    var minPoint = collinear.SelectMany(l => new[] { l.StartPoint3d, l.EndPoint3d })
                                          .OrderBy(p => p.X).ThenBy(p => p.Y).ThenBy(p => p.Z)
                                          .First();
                    // Points are ordered by X, then Y, then Z. For (0,0)-(5,0) and (5,0)-(10,0),
                    // min is (0,0) and max is (10,0). For a vertical group with points (3,8) and
                    // (3,2), X ties and Y decides, so (3,2) is the min.
                    var maxPoint = collinear.SelectMany(l => new[] { l.StartPoint3d, l.EndPoint3d })
                                          .OrderByDescending(p => p.X).ThenByDescending(p => p.Y).ThenByDescending(p => p.Z)
                                          .First();

                    // The merged info holds only the two endpoints, with no layer or object ids.
                    result.Add(new LineInfo
                    {
                        StartPoint = new Point2d(minPoint.X, minPoint.Y),
                        EndPoint = new Point2d(maxPoint.X, maxPoint.Y)
                    });
                }
            }
            catch (System.Exception ex)
            {


                string errMsg = "Acad Tools: " + methName;
                string errMsg2 = errMsg + ": " + ex.Message;
                // A failure mid-loop returns the groups merged so far, and the lines not yet
                // handled are dropped.
                ActivityHub.Instance.UpdateStatus(errMsg2);
            }

            return result;
        }
        /// <summary>
        /// A two-stage test. The segments must first pass the collinearity test with the given
        /// tolerance. Then an end must meet within tolerance, or failing that, one segment must
        /// touch the other. The default is 0.01, but CombineCollinearLines passes 0.5.
        /// </summary>
        private static bool AreCollinearAndTouching(LineInfo line1, LineInfo line2, double tolerance = 0.01)
        {
            string methName = "";
            try
            {
                methName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception)
            {

            }
            try
            {
                // Check for collinearity
                PlotPoint p11 = new PlotPoint() { X = line1.StartPoint.X, Y = line1.StartPoint.Y };
                PlotPoint p12 = new PlotPoint() { X = line1.EndPoint.X, Y = line1.EndPoint.Y };

                PlotPoint p21 = new PlotPoint() { X = line2.StartPoint.X, Y = line2.StartPoint.Y };
                PlotPoint p22 = new PlotPoint() { X = line2.EndPoint.X, Y = line2.EndPoint.Y };

                bool areCoLinear = geometryHelp.LinesAreColinear(p11, p12, p21, p22, tolerance);
                if (!areCoLinear)
                {
                    return false;
                }

                // Check if line to be appended is:
                // a) Ahead the other line
                // b) After the other line
                // c) Joins the other line
                bool endsMeet = ArePointsClose(line1.StartPoint3d, line2.EndPoint3d, tolerance) ||
                    ArePointsClose(line1.EndPoint3d, line2.StartPoint3d, tolerance) ||
                    ArePointsClose(line1.StartPoint3d, line2.EndPoint3d, tolerance) ||
                    ArePointsClose(line1.EndPoint3d, line2.StartPoint3d, tolerance);
                if (!endsMeet)
                {
                    bool areTouched = AreLineSegmentsTouching(line1, line2, tolerance);
                    if (!areTouched)
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                string errMsg = "Acad Tools: " + methName;
                string errMsg2 = errMsg + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errMsg2);
            }
            return false;
        }
        /// <summary>
        /// Tests each point in line1.AllPoints against segment two, then each point in
        /// line2.AllPoints against segment one. It returns true on the first hit, with the same
        /// tolerance for both directions.
        /// </summary>
        private static bool AreLineSegmentsTouching(LineInfo line1, LineInfo line2, double tolerance)
        {
            string methName = "";
            try
            {
                methName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception)
            {

            }

            try
            {
                PlotPoint p11 = new PlotPoint() { X = line1.StartPoint.X, Y = line1.StartPoint.Y };
                PlotPoint p12 = new PlotPoint() { X = line1.EndPoint.X, Y = line1.EndPoint.Y };

                PlotPoint p21 = new PlotPoint() { X = line2.StartPoint.X, Y = line2.StartPoint.Y };
                PlotPoint p22 = new PlotPoint() { X = line2.EndPoint.X, Y = line2.EndPoint.Y };

                foreach (Point2d p in line1.AllPoints)
                {
                    PlotPoint pp = new PlotPoint() { X = p.X, Y = p.Y };
                    bool res = geometryHelp.PointOnLineSegment(p21, p22, pp, tolerance, true);
                    if (res)
                    {
                        return true;
                    }
                }

                foreach (Point2d p in line2.AllPoints)
                {
                    PlotPoint pp = new PlotPoint() { X = p.X, Y = p.Y };
                    bool res = geometryHelp.PointOnLineSegment(p11, p12, pp, tolerance, true);
                    if (res)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (System.Exception ex)
            {
                string errMsg = "Acad Tools: " + methName;
                string errMsg2 = errMsg + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errMsg2);
            }
            return false;
        }
        /// <summary>
        /// True when the 3D distance is at most tolerance, inclusive. For example, (0,0,0) and
        /// (0.3,0.4,0) are 0.5 apart and count as close at 0.5.
        /// </summary>
        private static bool ArePointsClose(Point3d p1, Point3d p2, double tolerance)
        {
            try
            {
                double dif = p1.DistanceTo(p2);
                if (dif < 0)
                {
                    dif *= -1;
                }
                return dif <= tolerance;
            }
            catch (Exception ex)
            {
                string methName = MethodBase.GetCurrentMethod().Name;
                string errorMsg = "Acad Tools: " + methName;
                string errMsg = errorMsg + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errMsg);
            }
            return false;
        }
        /// <summary>
        /// Converts Line and Polyline entity infos into LineInfo segments in world coordinates and
        /// skips every other type. A failure, including a null array, is reported, and the segments
        /// gathered so far are returned.
        /// </summary>
        internal static LineInfo[] EntityInfosToLineInfos(EntityInfo[] entityInfos)
        {
            List<LineInfo> lineInfos = new List<LineInfo>();

            string methName = "";
            try
            {
                methName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception)
            {

            }
            try
            {
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Database db = doc.Database;
                Editor ed = doc.Editor;
                using (DocumentLock docLock = doc.LockDocument())
                {
                    using (Transaction trans = db.TransactionManager.StartTransaction())
                    {
                        foreach (var entity in entityInfos)
                        {
                            bool valid = entity.objectType == typeof(Line)
                                || entity.objectType == typeof(Polyline);
                            if (!valid)
                            {
                                continue;
                            }

                            // Entities whose parent id resolves to a dynamic block reference are
                            // skipped, so only loose entities and those of plain blocks are converted.
                            Autodesk.AutoCAD.DatabaseServices.BlockReference parent
                                = BlockHelper.GetBlockReferenceFromObjId(trans, entity.parentBlockId, false, false);
                            if (parent != null && parent.IsDynamicBlock)
                            {
                                continue;
                            }
                            // A plain block's entities are read from its definition and moved to
                            // where the reference stands.
                            var blockTransform = parent?.BlockTransform ?? Matrix3d.Identity;

                            if (entity.objectType == typeof(Line))
                            {
                                using (Line line = (Line)trans.GetObject(entity.objectId, OpenMode.ForRead))
                                {
                                    if (line == null)
                                    {
                                        continue;
                                    }
                                    var lineI = LineToLineInfo(line);
                                    TransformLineInfo(lineI, blockTransform);
                                    // The source entity's id is kept. For polyline pieces,
                                    // PolyLineToLineInfos sets the polyline's id instead.
                                    lineI.derivedFromId = entity.objectId;
                                    lineInfos.Add(lineI);
                                }
                            }
                            else if (entity.objectType == typeof(Polyline))
                            {
                                using (Polyline polyline = (Polyline)trans.GetObject(entity.objectId, OpenMode.ForRead))
                                {
                                    if (polyline == null)
                                    {
                                        continue;
                                    }

                                    var plLines = PolyLineToLineInfos(polyline, entity);
                                    foreach (var pl in plLines)
                                    {
                                        TransformLineInfo(pl, blockTransform);
                                        lineInfos.Add(pl);
                                    }
                                }
                            }
                        }
                        // Nothing was changed, so the read-only transaction is aborted. The
                        // collected infos are plain data and stay valid afterwards.
                        trans.Abort();
                    }
                }

            }
            catch (System.Exception ex)
            {
                string errMsg = "Acad Tools: " + methName;
                string errMsg2 = errMsg + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errMsg2);
            }
            return lineInfos.ToArray();
        }
        /// <summary>
        /// If the info's Slope differs exactly from slope, both ends are rotated through
        /// RotatePolygon. The result is used only when two points come back. Then both ends are
        /// shifted by (spx, spy), so (1,2)-(3,4) with 10 and 5 becomes (11,7)-(13,9). Failures are
        /// swallowed without a status message.
        /// </summary>
        private static void OffsetToParentDynamicBlock(LineInfo lineInfo, double spx, double spy, double slope)
        {
            try
            {
                if (lineInfo.Slope != slope)
                {
                    List<GeometryHelper.Models.PlotPoint> pps = new List<GeometryHelper.Models.PlotPoint>();
                    pps.Add(new GeometryHelper.Models.PlotPoint() { X = lineInfo.StartPoint.X, Y = lineInfo.StartPoint.Y });
                    pps.Add(new GeometryHelper.Models.PlotPoint() { X = lineInfo.EndPoint.X, Y = lineInfo.EndPoint.Y });

                    var rotated = geometryHelp.RotatePolygon(pps, slope);
                    if (rotated.Count == 2)
                    {
                        lineInfo.StartPoint = new Point2d(rotated[0].X, rotated[0].Y);
                        lineInfo.EndPoint = new Point2d(rotated[1].X, rotated[1].Y);
                    }
                }

                lineInfo.StartPoint = new Point2d(lineInfo.StartPoint.X + spx, lineInfo.StartPoint.Y + spy);
                lineInfo.EndPoint = new Point2d(lineInfo.EndPoint.X + spx, lineInfo.EndPoint.Y + spy);
            }
            catch (System.Exception ex)
            {

            }
        }
        /// <summary>
        /// Explodes the polyline and keeps only the Line pieces. Other pieces, such as arcs from
        /// bulged segments, are skipped. Each kept piece is tagged with the polyline's id.
        /// </summary>
        internal static List<LineInfo> PolyLineToLineInfos(Autodesk.AutoCAD.DatabaseServices.Polyline polyline, EntityInfo entityInfo)
        {
            List<LineInfo> polyLines = new List<LineInfo>();
            string methName = "";
            try
            {
                methName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception)
            {

            }
            try
            {
                DBObjectCollection explodedObjects = new DBObjectCollection();
                // Explode creates new in-memory entities that are never added to the database, so
                // their ObjectId is null and derivedFromId carries the link to the source. They are
                // disposed once read.
                polyline.Explode(explodedObjects);
                if (explodedObjects != null)
                {
                    if (explodedObjects.Count > 0)
                    {
                        foreach (object ob in explodedObjects)
                        {
                            Type t = ob.GetType();
                            if (t != typeof(Line))
                            {
                                continue;
                            }

                            Line line = (Line)ob;
                            var lineInfo = LineToLineInfo(line);
                            lineInfo.derivedFromId = polyline.ObjectId;
                            polyLines.Add(lineInfo);
                        }
                        // All pieces are disposed here, including the skipped non-line ones.
                        foreach (DBObject ob in explodedObjects) ob.Dispose();
                    }
                }
            }
            catch (System.Exception ex)
            {
                string errMsg = "Acad Tools: " + methName;
                string errMsg2 = errMsg + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errMsg2);
            }
            return polyLines;
        }
        /// <summary>
        /// Moves both ends of a line info by the given transform, such as a block reference's
        /// BlockTransform for a line read from the block's definition.
        /// </summary>
        internal static void TransformLineInfo(LineInfo lineInfo, Matrix3d transform)
        {
            var start = lineInfo.StartPoint3d.TransformBy(transform);
            var end = lineInfo.EndPoint3d.TransformBy(transform);
            lineInfo.StartPoint = new Point2d(start.X, start.Y);
            lineInfo.EndPoint = new Point2d(end.X, end.Y);
        }
        /// <summary>
        /// Copies a Line's 2D endpoints, layer id, layer name and object id into a new info,
        /// dropping Z. A null line, or any failure while reading it, gives null.
        /// </summary>
        internal static LineInfo LineToLineInfo(Autodesk.AutoCAD.DatabaseServices.Line line)
        {
            string methName = "";
            try
            {
                methName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception)
            {

            }
            try
            {
                if (line == null)
                {
                    return null;
                }
                LineInfo result = new LineInfo();
                result.StartPoint = new Point2d(line.StartPoint.X, line.StartPoint.Y);
                result.EndPoint = new Point2d(line.EndPoint.X, line.EndPoint.Y);
                result.LayerId = line.LayerId;
                result.LayerName = line.Layer;
                result.objectId = line.ObjectId;
                return result;
            }
            catch (System.Exception ex)
            {
                string errMsg = "Acad Tools: " + methName;
                string errMsg2 = errMsg + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(errMsg2);
            }
            return null;
        }
    }
}
