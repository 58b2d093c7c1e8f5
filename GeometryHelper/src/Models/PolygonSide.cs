/*
 * Describes one segment between PointA and PointB and works out its length, bounding edges, slope
 * and angles again on every read instead of caching them. Slope and angle values come from a
 * per-instance GeometryHelp, and AngleOff90 and AngleOff90Text build on Slope. Every derived
 * getter catches any exception, such as one from a null endpoint, and returns 0 or an empty string
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeometryHelper.Models
{
    public class PolygonSide
    {
        public PlotPoint PointA { get; set; }
        public PlotPoint PointB { get; set; }
        /// <summary>
        /// Builds a new list on each read, so adding to it does not change the side; a null
        /// endpoint is added as a null entry.
        /// </summary>
        public List<PlotPoint> MyPoints
        {
            get
            {
                List<PlotPoint> retVal = new List<PlotPoint>();
                try
                {
                    retVal.Add(this.PointA);
                    retVal.Add(this.PointB);
                }
                catch (Exception ex) { }
                return retVal;
            }
        }
        /// <summary>
        /// Stored as given; nothing in this class computes it from PointA and PointB.
        /// </summary>
        public PlotPoint MidPoint { get; set; }
        public double SideLength
        {
            get
            {
                try
                {
                    // Euclidean distance; for A(0,0) and B(3,4) this is sqrt(16 + 9) = 5.
                    return Math.Sqrt(Math.Pow(PointB.Y - PointA.Y, 2) + Math.Pow(PointB.X - PointA.X, 2));
                }
                catch (Exception ex) { }
                return 0;
            }
        }
        public double Slope
        {
            get
            {
                try
                {
                    // The 4 is passed straight to GetSlope; a null endpoint or an exception thrown
                    // there yields 0.
                    return this.geometryHelp.GetSlope(PointA, PointB, 4);
                }
                catch (Exception ex) { }
                return 0;
            }
        }
        public double Angle
        {
            get
            {
                try
                {
                    return this.geometryHelp.Slope2Degrees(this.Slope);
                }
                catch (Exception ex) { }
                return 0;
            }
        }
        public double AngleOff90
        {
            get
            {
                try
                {
                    double angle0 = this.geometryHelp.Slope2Degrees(this.Slope);
                    // Turns Slope into degrees first, then hands that angle to
                    // ComputeAngleFrom90Degrees.
                    return this.geometryHelp.ComputeAngleFrom90Degrees(angle0);
                }
                catch (Exception ex) { }
                return 0;
            }
        }
        public string AngleOff90Text
        {
            get
            {
                try
                {
                    double ang = this.AngleOff90;
                    // Formats with one decimal place plus a degree sign; under a culture with a
                    // dot separator, 12.34 becomes "12.3°".
                    return ang.ToString("N1") + "°";
                }
                catch (Exception ex) { }
                return String.Empty;
            }
        }
        public double Left
        {
            get
            {
                try
                {
                    return new double[] { this.PointA.X, this.PointB.X }.Min();
                }
                catch (Exception ex) { }
                return 0;
            }
        }
        public double Right
        {
            get
            {
                try
                {
                    return new double[] { this.PointA.X, this.PointB.X }.Max();
                }
                catch (Exception ex) { }
                return 0;
            }
        }
        public double Top
        {
            get
            {
                try
                {
                    // Top takes the larger Y and Bot the smaller, so Y grows upward in these
                    // bounds.
                    return new double[] { this.PointA.Y, this.PointB.Y }.Max();
                }
                catch (Exception ex) { }
                return 0;
            }
        }
        public double Bot
        {
            get
            {
                try
                {
                    return new double[] { this.PointA.Y, this.PointB.Y }.Min();
                }
                catch (Exception ex) { }
                return 0;
            }
        }
        /// <summary>
        /// Each side creates its own GeometryHelp instance.
        /// </summary>
        GeometryHelp geometryHelp = new GeometryHelp();
    }
}
