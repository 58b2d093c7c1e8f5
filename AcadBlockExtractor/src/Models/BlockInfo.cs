/*
 * Collects what was read from one block reference: its identity and layer, an origin point, the
 * line, MText and text entries and custom attribute names found inside it, and the points of its
 * boundary. Callers fill the get-only lists, which are never null. The read-only properties then
 * derive values on each read: the attribute names joined by commas, the boundary extents, and a
 * slope with its degree form from GeometryHelp. Extents fall back to 0 on any failure, while slope
 * failures are reported through ActivityHub and also yield 0.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GeometryHelper;
using GeometryHelper.Models;
using AcadBlockExtractor.Models.MyObjects;

namespace AcadBlockExtractor.Models
{
    /// <summary>
    ///   <br>
    /// 
    ///   Contains a description of a block, including its name and its attributes/properties that are safe to use for my purposes in future and past automations.
    /// 
    /// </br>
    /// </summary>
    public class BlockInfo
    {
        // =========== Ext Prop Meta ============
        public ObjectId objectId { get; set; }
        public Type objectType { get; set; }
        public string BlockName { get; set; }
        public ObjectId layerId { get; set; }
        public string layerName { get; set; }

        // ====== Spatial ==========
        public PlotPoint_Cm OriginPoint { get; set; }

        // ======== Text Objects ========
        public List<LineInfo> LineInfos { get; } = new List<LineInfo>();
        public List<EntityInfo> MTextInfos { get; } = new List<EntityInfo>();
        public List<EntityInfo> TextInfos { get; } = new List<EntityInfo>();
        public List<string> CustomAttributeNames { get; } = new List<string>();
        public string AttNamesCommaSeparated
        {
            get
            {
                string rv = "";
                try
                {
                    // For names Length and Width this gives "Length,Width"; an empty list gives an
                    // empty string.
                    rv = string.Join(",", CustomAttributeNames);
                }
                catch (System.Exception) { return rv; }
                return rv;
            }
        }

        // ========== Boundary ===========
        public List<PlotPoint_Cm> BoundaryPoints { get; } = new List<PlotPoint_Cm>();
        /// <summary>
        /// Min and Max throw on an empty sequence, so with no boundary points each of these four
        /// extents reads 0.
        /// </summary>
        public double Boundary_MinX
        {
            get
            {
                try
                {
                    var rv = BoundaryPoints.Min(s => s.X);
                    return rv;
                }
                catch (System.Exception) { return 0; }
            }
        }
        public double Boundary_MaxX
        {
            get
            {
                try
                {
                    var rv = BoundaryPoints.Max(s => s.X);
                    return rv;
                }
                catch (System.Exception) { return 0; }
            }
        }
        public double Boundary_MinY
        {
            get
            {
                try
                {
                    var rv = BoundaryPoints.Min(s => s.Y);
                    return rv;
                }
                catch (System.Exception) { return 0; }
            }
        }
        public double Boundary_MaxY
        {
            get
            {
                try
                {
                    var rv = BoundaryPoints.Max(s => s.Y);
                    return rv;
                }
                catch (System.Exception) { return 0; }
            }
        }

        // ========== Slopes ==============
        private GeometryHelp geometryHelp = new GeometryHelp();
        public double Slope
        {
            get
            {
                double rv = 0;
                string methodName = "";
                try
                {
                    // Inside a property getter this yields the accessor name, get_Slope, which
                    // prefixes any error message below.
                    methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                }
                catch (System.Exception)
                {

                }

                try
                {
                    // The centimetre points are copied into GeometryHelper PlotPoint objects,
                    // keeping only X and Y, because GetPolygonSlope takes a list of that type.
                    List<PlotPoint> pts = new List<PlotPoint>(BoundaryPoints.Select(s => new PlotPoint() { X = s.X, Y = s.Y }));
                    var ps = geometryHelp.GetPolygonSlope(pts);
                    return ps;
                }
                catch (System.Exception ex)
                {
                    string msg = "Acad Tools: " + methodName + ": " + ex.Message;
                    // On failure the message, for example "Acad Tools: get_Slope: <exception
                    // text>", goes to ActivityHub and the getter falls through to return 0.
                    AcadBlockExtractor.BusinessLogic.ActivityHub.Instance.UpdateStatus(msg, true, false);
                }
                return rv;
            }
        }

        public double SlopeDegrees
        {
            get
            {
                double rv = 0;
                string methodName = "";
                try
                {
                    methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                }
                catch (System.Exception)
                {

                }

                try
                {
                    // A failure inside Slope is reported there and yields 0, and that 0 is still
                    // converted here rather than skipped.
                    rv = geometryHelp.Slope2Degrees(Slope);
                }
                catch (System.Exception ex)
                {
                    string msg = "Acad Tools: " + methodName + ": " + ex.Message;
                    AcadBlockExtractor.BusinessLogic.ActivityHub.Instance.UpdateStatus(msg, true, false);
                }
                return rv;
            }
        }
    }
}
