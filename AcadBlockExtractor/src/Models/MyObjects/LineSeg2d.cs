/*
 * Represents a straight segment between two PlotPoint_Cm end points, used for part outlines and
 * free spaces. It works out length and slope in degrees through GeometryHelp. It offers two
 * tolerance-based point comparisons: an ordered match of all points and a test for any shared
 * point. Getters return 0 or false when something throws.
 */
using System;
using System.Linq;
using AcadBlockExtractor.BusinessLogic;

namespace AcadBlockExtractor.Models.MyObjects
{
    internal class LineSeg2d
    {
        GeometryHelper.GeometryHelp geometryHelp = new GeometryHelper.GeometryHelp();
        /// <summary>
        /// Holds the two objects passed to the constructor, not copies, so changing those points
        /// changes this segment.
        /// </summary>
        public PlotPoint_Cm[] EndPoints { get; } = new PlotPoint_Cm[2];
        public bool IsAnEndSide { get; set; }
        /// <summary>
        /// End points with exact X,Y duplicates merged and Z dropped, so a zero-length segment
        /// yields one point.
        /// </summary>
        public PlotPoint_Cm[] CleanPoints
        {
            get
            {
                PlotPoint_Cm[] r = this.EndPoints.GroupBy(g => new { g.X, g.Y }).Select(s => new PlotPoint_Cm(s.Key.X, s.Key.Y)).ToArray();
                return r;
            }
        }
        /// <summary>
        /// Points are compared position by position, so (0,0)-(5,0) does not match (5,0)-(0,0). A
        /// different number of clean points never matches, and the default epsilon of 0 requires
        /// exact equality.
        /// </summary>
        public bool AllPointsMatch(PlotPoint_Cm[] plotPoint2Ds, double epsilon = 0)
        {
            try
            {
                var primaryPoints = this.CleanPoints;
                var secondaryPoints = plotPoint2Ds;

                if (primaryPoints.Length != secondaryPoints.Length)
                {
                    return false;
                }

                for (int i = 0; i < primaryPoints.Length; i++)
                {
                    if (Math.Abs(primaryPoints[i].X - secondaryPoints[i].X) > epsilon ||
                        Math.Abs(primaryPoints[i].Y - secondaryPoints[i].Y) > epsilon)
                    {
                        // one of them are not matching
                        return false;
                    }
                }
                return true;
            }
            catch (Exception e)
            {

            }
            return false;
        }
        /// <summary>
        /// True as soon as any clean point lies within epsilon of any given point in both X and Y,
        /// so two segments sharing a corner match; a null array throws, which the catch turns into
        /// false.
        /// </summary>
        public bool AnyPointsMatch(PlotPoint_Cm[] plotPoint2Ds, double epsilon = 0.000001)
        {
            try
            {
                PlotPoint_Cm[] primaryPoints = this.CleanPoints;
                PlotPoint_Cm[] secondaryPoints = plotPoint2Ds;

                foreach (var primaryPoint in primaryPoints)
                {
                    foreach (var secondaryPoint in secondaryPoints)
                    {
                        if (Math.Abs(primaryPoint.X - secondaryPoint.X) <= epsilon &&
                            Math.Abs(primaryPoint.Y - secondaryPoint.Y) <= epsilon)
                        {
                            return true; // A match is found if the points are within the epsilon range
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
            return false; // No match found within the epsilon range
        }
        public double Length
        {
            get
            {
                try
                {
                    var r = this.geometryHelp.GetDistance(new GeometryHelper.Models.PlotPoint() { X = this.EndPoints[0].X, Y = this.EndPoints[0].Y }, new GeometryHelper.Models.PlotPoint() { X = this.EndPoints[1].X, Y = this.EndPoints[1].Y });
                    return r;
                }
                catch (Exception e)
                {

                }
                return 0;
            }
        }
        /// <summary>
        /// Slope from the helper, converted to degrees; 0 on error.
        /// </summary>
        public double Slope
        {
            get
            {
                try
                {
                    var r = this.geometryHelp.GetSlope(new GeometryHelper.Models.PlotPoint() { X = this.EndPoints[0].X, Y = this.EndPoints[0].Y}, new GeometryHelper.Models.PlotPoint() { X = this.EndPoints[1].X, Y = this.EndPoints[1].Y}, 4);
                    r = this.geometryHelp.Slope2Degrees(r);
                    return r;
                }
                catch (Exception e)
                {

                }
                return 0;
            }
        }

        public LineSeg2d(PlotPoint_Cm plotPointA, PlotPoint_Cm plotPointB)
        {
            this.EndPoints[0] = plotPointA;
            this.EndPoints[1] = plotPointB;
        }
    }
}
