/*
 * Holds two geometry helpers: a layer-based visibility test used when filtering entities, and the
 * mean of a set of 2D points. Both post errors as status messages and return null instead of
 * throwing.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using System;
using System.Collections.Generic;

namespace AcadBlockExtractor.Helpers.Drawing
{
    internal class GeoSpaceHelper
    {
        /// <summary>
        /// Returns true only when the entity's layer exists, is on and is not frozen. A missing
        /// layer name or a null entity throws during the lookup, which yields null.
        /// ObjectId.GetObject needs an active top transaction, such as the one GetEntityInfos
        /// provides.
        /// </summary>
        public static bool? IsEntityVisible(Entity entity, LayerTable layerTable)
        {
            string methodname = "";
            try { methodname = System.Reflection.MethodInfo.GetCurrentMethod().Name; } catch (System.Exception) { }
            try
            {
                LayerTableRecord ltr = layerTable[entity.Layer].GetObject(OpenMode.ForRead) as LayerTableRecord;
                bool? result = ltr != null && !ltr.IsOff && !ltr.IsFrozen;
                return result;
            }
            catch (System.Exception ex)
            {
                string exmsg = "Acad Tools: " + methodname;
                string msg = exmsg + ": " + ex.Message;
                BusinessLogic.ActivityHub.Instance.UpdateStatus(msg, true);
            }
            return null;
        }
        /// <summary>
        /// Averages the coordinates, so (0,0), (2,0), (2,2) and (0,2) give (1,1). An empty list
        /// divides zero by zero and returns (NaN, NaN); a null list throws and returns null.
        /// </summary>
        public static Point2d? CalculateCentroid(List<Point2d> points)
        {
            string methodname = "";
            try { methodname = System.Reflection.MethodInfo.GetCurrentMethod().Name; } catch (System.Exception) { }
            try
            {

                double sumX = 0.0;
                double sumY = 0.0;

                foreach (Point2d point in points)
                {
                    sumX += point.X;
                    sumY += point.Y;
                }

                double centroidX = sumX / points.Count;
                double centroidY = sumY / points.Count;

                return new Point2d(centroidX, centroidY);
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
