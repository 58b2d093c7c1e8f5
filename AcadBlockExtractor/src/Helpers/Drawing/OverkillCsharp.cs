using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.Models;
using Autodesk.AutoCAD.DatabaseServices;
using GeometryHelper;
using GeometryHelper.Models;

namespace AcadBlockExtractor.Helpers.Drawing
{
    /// <summary>
    /// Cleans up lines the way AutoCAD's OVERKILL does: point lines, duplicates and collinear
    /// lines covered by another line are erased. Failures are reported to the status feed.
    /// </summary>
    internal class OverkillCsharp
    {
        private static readonly GeometryHelp geometryHelp = new GeometryHelp();

        /// <summary>
        /// Erases every model-space line no longer than tol, in one committed transaction.
        /// </summary>
        internal static void KillPointLines(double tol)
        {
            try
            {
                Active.UsingTransaction(tr =>
                {
                    BlockTable acBlkTbl = (BlockTable)tr.GetObject(Active.Database.BlockTableId, OpenMode.ForRead);
                    BlockTableRecord acBlkTblRec = (BlockTableRecord)tr.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForRead);
                    foreach (ObjectId id in acBlkTblRec)
                    {
                        Line line = tr.GetObject(id, OpenMode.ForRead) as Line;
                        if (line == null || line.GetType() != typeof(Line))
                        {
                            continue;
                        }
                        if (line.StartPoint.DistanceTo(line.EndPoint) <= tol)
                        {
                            line.UpgradeOpen();
                            line.Erase();
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                ActivityHub.Instance.UpdateStatus("Acad Tools: " + MethodBase.GetCurrentMethod().Name + ": " + ex.Message, true);
            }
        }

        /// <summary>
        /// Among the lines of ids and preserveIds, erases each line whose two ends both lie on
        /// another kept line of its layer within tol: a duplicate, or a collinear piece that line covers.
        /// Preserved lines are kept first and are never erased; then the longer lines are kept
        /// before the shorter ones they cover. Null, erased and non-line ids are skipped.
        /// </summary>
        internal static void OverkillLines(ObjectId[] ids, ObjectId[] preserveIds, double tol)
        {
            try
            {
                var candidates = ids.Concat(preserveIds).Where(w => !w.IsNull && !w.IsErased).Distinct().ToArray();
                var lines = EntityHelper.GetEntityInfos(false, typeof(Line), candidates)
                    .OrderByDescending(o => preserveIds.Contains(o.objectId))
                    .ThenByDescending(o => o.OverallLength)
                    .ToList();

                var kept = new List<EntityInfo>();
                foreach (var line in lines)
                {
                    if (!preserveIds.Contains(line.objectId) && kept.Any(k => Covers(k, line, tol)))
                    {
                        EntityHelper.DeleteEntity(line);
                        continue;
                    }
                    kept.Add(line);
                }
            }
            catch (Exception ex)
            {
                ActivityHub.Instance.UpdateStatus("Acad Tools: " + MethodBase.GetCurrentMethod().Name + ": " + ex.Message, true);
            }
        }

        private static bool Covers(EntityInfo outer, EntityInfo inner, double tol)
        {
            // Like OVERKILL, only lines that share their layer are merged. A point line would hold
            // every point that its own cross product cannot tell apart.
            if (outer.LayerId != inner.LayerId || outer.OverallLength <= tol)
            {
                return false;
            }
            var a = new PlotPoint(outer.StartPoint.X, outer.StartPoint.Y);
            var b = new PlotPoint(outer.EndPoint.X, outer.EndPoint.Y);
            return geometryHelp.PointOnLineSegment(a, b, new PlotPoint(inner.StartPoint.X, inner.StartPoint.Y), tol)
                && geometryHelp.PointOnLineSegment(a, b, new PlotPoint(inner.EndPoint.X, inner.EndPoint.Y), tol);
        }
    }
}
