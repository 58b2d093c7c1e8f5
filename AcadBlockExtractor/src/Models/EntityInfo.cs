/*
 * Records one entity taken from a block: its ids, type, layer, text content, and a start and end
 * point in 2D. From those two points it derives 3D copies at Z=0, the bounding extents, the larger
 * side of that bounding box, and a slope with its degree form computed by GeometryHelp. Slope
 * failures are reported through ActivityHub and give 0.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using GeometryHelper;

namespace AcadBlockExtractor.Models
{
    /// <summary>
    ///   <br>
    ///     Describes the properties of an Dbject where I need it.
    ///  </br>
    /// </summary>
    public class EntityInfo
    {
        public ObjectId objectId { get; set; }
        public ObjectId parentBlockId { get; set; }
        public Type objectType { get; set; }

        private Point2d startPoint { get; set; }
        public Point2d StartPoint
        {
            get { return startPoint; }
            set { this.startPoint = new Point2d(value.X, value.Y); }
        }
        private Point2d endPoint { get; set; }
        public Point2d EndPoint
        {
            get { return endPoint; }
            set { this.endPoint = new Point2d(value.X, value.Y); }
        }

        public Point3d EndPoint3d
        {
            // Z is always 0; the stored points carry no elevation.
            get { return new Point3d(endPoint.X, endPoint.Y, 0); }
        }
        public Point3d StartPoint3d
        {
            get { return new Point3d(startPoint.X, startPoint.Y, 0); }
        }
        public int RoundDigits = 0;


        /// <summary>
        ///    <br>
        ///     The name of the layer that this text object is on.
        ///     </br>
        /// </summary>
        public string LayerName { get; set; }
        public ObjectId LayerId { get; set; }
        public bool LayerByMText { get; set; }

        public string MyMTextText { get; set; }
        public string MyDbText { get; set; }

        public List<Point2d> AllPoints
        {
            get
            {
                // Built fresh on each read, with start first and then end. The four extents below
                // each call this, so each always sees exactly two points, and Min and Max cannot
                // fail on an empty list.
                List<Point2d> rv = new List<Point2d>() { StartPoint, EndPoint };
                return rv;
            }
        }
        public double LeftMost
        {
            get
            {
                var rv = AllPoints.Min(m => m.X);
                return rv;
            }
        }
        public double RightMost
        {
            get
            {
                var rv = AllPoints.Max(m => m.X);
                return rv;
            }
        }
        public double TopMost
        {
            get
            {
                var rv = AllPoints.Max(m => m.Y);
                return rv;
            }
        }
        public double BotMost
        {
            get
            {
                var rv = AllPoints.Min(m => m.Y);
                return rv;
            }
        }

        public double OverallLength
        {
            get
            {
                try
                {
                    // Takes the larger of bounding width and height, not the straight distance:
                    // from (0,0) to (3,4) the width is 3 and the height 4, so this returns 4
                    // rather than 5.
                    var w = Math.Abs(LeftMost - RightMost);
                    var h = Math.Abs(TopMost - BotMost);
                    double[] m = { w, h };
                    var rv = m.Max();
                    return rv;
                }
                catch (System.Exception) { return 0; }
            }
        }

        private GeometryHelp geometryHelp = new GeometryHelp();

        public double Slope
        {
            get
            {
                double rv = 0;
                string methodName = "";
                try
                {
                    // In a getter this gives get_Slope, which is used to prefix the error message.
                    methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                }
                catch (System.Exception)
                {

                }

                try
                {
                    // The endpoints are copied into GeometryHelper PlotPoints, start then end, for
                    // GetSlope, which also receives 4 as its last argument.
                    var start = new GeometryHelper.Models.PlotPoint() { X = this.StartPoint.X, Y = this.StartPoint.Y };
                    var end = new GeometryHelper.Models.PlotPoint() { X = this.EndPoint.X, Y = this.EndPoint.Y };
                    rv = geometryHelp.GetSlope(start, end, 4);
                    return rv;
                }
                catch (System.Exception ex)
                {
                    string msg = "Acad Tools: " + methodName + ": " + ex.Message;
                    // A failure reports "Acad Tools: get_Slope: <message>" through ActivityHub,
                    // and the getter returns 0.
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
                    // Slope handles its own errors and returns 0 on failure, so that 0 is what
                    // gets converted here.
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
