/*
 * Describes a straight 2D line taken from a drawing: its ObjectId, the id it was derived from, its
 * type, layer and any MText text, plus geometry derived from its two end points. The extent
 * properties take the minimum and maximum of those points, OverallLength takes the larger axis
 * extent, and MidPoint and Slope come from GeometryHelp. Slope and SlopeDegrees send failures to
 * ActivityHub and return 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GeometryHelper;
using Autodesk.AutoCAD.DatabaseServices;
using AcadBlockExtractor.BusinessLogic;
using Autodesk.AutoCAD.Geometry;
using GeometryHelper.Models;

namespace AcadBlockExtractor.Models.MyObjects
{
    public class LineInfo
    {
        GeometryHelper.GeometryHelp geometryHelp = new GeometryHelper.GeometryHelp();
        public ObjectId objectId { get; set; }
        public ObjectId derivedFromId { get; set; }
        public Type objectType { get; set; }
        private Point2d startPoint { get; set; }
        public Point2d StartPoint
        {
            get
            {
                return this.startPoint;
            }
            set
            {
                this.startPoint = new Point2d(value.X, value.Y);
            }
        }
        private Point2d endPoint { get; set; }
        public Point2d EndPoint
        {
            get
            {
                return this.endPoint;
            }
            set
            {
                this.endPoint = new Point2d(value.X, value.Y);
            }
        }
        /// <summary>
        /// Midpoint computed by GeometryHelp, or null when the helper returns null or throws.
        /// </summary>
        public Point2d? MidPoint
        {
            get
            {

                try
                {
                    var r = geometryHelp.GetMidPoint(new PlotPoint() { X = this.StartPoint.X, Y = this.StartPoint.Y }, new PlotPoint() { X = this.EndPoint.X, Y = this.EndPoint.Y });
                    if (r != null)
                    {
                        return new Point2d(r.X, r.Y);
                    }
                }
                catch (Exception e) { }
                return null;
            }
        }
        /// <summary>
        /// 3D forms of the end points, with Z fixed at 0.
        /// </summary>
        public Point3d EndPoint3d { get { return new Point3d(this.endPoint.X, this.endPoint.Y, 0); } }
        public Point3d StartPoint3d { get { return new Point3d(this.startPoint.X, this.startPoint.Y, 0); } }
        public string LayerName { get; set; }
        public ObjectId LayerId { get; set; }
        public bool LayerByMText { get; set; }
        public string MyMTextText { get; set; }
        /// <summary>
        /// Always the start and end points, in that order; the extent properties below take their
        /// minimum and maximum.
        /// </summary>
        public List<Point2d> AllPoints
        {
            get
            {
                List<Point2d> r = new List<Point2d>() { this.StartPoint, this.EndPoint };
                return r;
            }
        }
        public double LeftMost
        {
            get
            {
                double r = this.AllPoints.Min(m => m.X);
                return r;
            }
        }
        public double RightMost
        {
            get
            {
                double r = this.AllPoints.Max(m => m.X);
                return r;
            }
        }
        public double TopMost
        {
            get
            {
                double r = this.AllPoints.Max(m => m.Y);
                return r;
            }
        }
        public double BotMost
        {
            get
            {
                double r = this.AllPoints.Min(m => m.Y);
                return r;
            }
        }
        /// <summary>
        /// Larger of the X and Y extents rather than the straight-line distance: for (0,0)-(3,4)
        /// the extents are 3 and 4, so it returns 4, while the true length is 5.
        /// </summary>
        public double OverallLength
        {
            get
            {
                try
                {
                    // determine which is the longest within x-axis or within y-axis
                    // and use the higher value to represent the apex thickness
                    double xMagnitude = Math.Abs(this.LeftMost - this.RightMost);
                    double yMagnitude = Math.Abs(this.TopMost - this.BotMost);
                    double[] calculations = new double[] { xMagnitude, yMagnitude };
                    double r = calculations.Max();
                    return r;
                }
                catch (Exception) { }
                return 0;
            }
        }
        /// <summary>
        /// Slope from GeometryHelp, with 4 passed as its last argument. On error, a message
        /// prefixed with the getter's name goes to ActivityHub with true and 0 is returned, so 0
        /// can come from a level line or from a failure.
        /// </summary>
        public double Slope
        {
            get
            {
                double r = 0;
                string MethodName = "";
                try
                {
                    // Inside a property getter this yields the accessor name, get_Slope.
                    MethodName = MethodBase.GetCurrentMethod().Name;
                }
                catch (Exception e) { }

                try
                {
                    //https://web.archive.org/web/20140827081612/http://en.wikibooks.org/wiki/Trigonometry/Pythagorean_slope
                    PlotPoint plotPointA = new PlotPoint() { X = this.StartPoint.X, Y = this.StartPoint.Y };
                    PlotPoint plotPointB = new PlotPoint() { X = this.EndPoint.X, Y = this.EndPoint.Y };
                    r = geometryHelp.GetSlope(plotPointA, plotPointB, 4);
                    return r;
                }
                catch (Exception e)
                {
                    string s = "Acad Tools: " + MethodName;
                    string msg = s + ": " + e.Message;
                    ActivityHub.Instance.UpdateStatus(msg, true);
                }
                return r;
            }
        }
        /// <summary>
        /// Converts Slope through GeometryHelp; failures inside Slope are reported there and reach
        /// this getter as 0.
        /// </summary>
        public double SlopeDegrees
        {
            get
            {
                double r = 0;
                string MethodName = "";
                try
                {
                    MethodName = MethodBase.GetCurrentMethod().Name;
                }
                catch (Exception e) { }
                try
                {
                    r = geometryHelp.Slope2Degrees(this.Slope);
                }
                catch (Exception e)
                {
                    string s = "Acad Tools: " + MethodName;
                    string msg = s + ": " + e.Message;
                    ActivityHub.Instance.UpdateStatus(msg, true);
                }
                return r;
            }
        }
        public int RoundDigits = 0;

    }
}
