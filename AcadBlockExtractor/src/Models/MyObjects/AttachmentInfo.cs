/*
 * Derives placement geometry for one attachment from its intersection points and an origin point,
 * using one GeometryHelp for every distance and midpoint. StartPoint and EndPoint are the
 * intersection points nearest to and farthest from AttOrigin. MidPoint, DistToMark, DistToCenter
 * and AttachmentWidth build on those and are recomputed on every read, so changing
 * IntersectionPoints or AttOrigin changes all of them. AttCenter uses the seq order of the points
 * rather than their distance from the origin. The computed getters catch all exceptions and yield
 * null or 0.0 instead of throwing.
 */
using AcadBlockExtractor.BusinessLogic;
using EzxLib;
using GeometryHelper;
using GeometryHelper.Models;
using NumberHelper;
using System;
using System.Linq;

namespace AcadBlockExtractor.Models.MyObjects
{
    internal class AttachmentInfo
    {

        GeometryHelp geometryHelp = new GeometryHelp();

        public string MyGuid { get; internal set; } = System.Guid.NewGuid().ToString();
        public string AttPartGuid { get; internal set; }
        public PlotPoint_Cm[] IntersectionPoints { get; set; }

        /// <summary>
        /// The midpoint between the first and last intersection points, ordered by sequence.
        /// </summary>
        public PlotPoint_Cm AttCenter
        {
            get
            {
                try
                {
                    if (this.IntersectionPoints == null) return null;
                    if (this.IntersectionPoints.Length == 0) return null;

                    // Ordering by seq twice picks the lowest and the highest seq; with a single
                    // point both are the same element.
                    var p1 = IntersectionPoints.OrderBy(o => o.seq).FirstOrDefault();
                    var p2 = IntersectionPoints.OrderBy(o => o.seq).LastOrDefault();

                    if (p1 == null) return null;
                    if (p2 == null) return null;

                    var pp1 = new PlotPoint() { X = p1.X, Y = p1.Y };
                    var pp2 = new PlotPoint() { X = p2.X, Y = p2.Y };


                    var mid = geometryHelp.GetMidPoint(pp1, pp2);

                    if (mid == null) return null;

                    // Z is set to 0; only X and Y of the points take part.
                    var pc = new PlotPoint_Cm(mid.X, mid.Y, 0);

                    return pc;


                }
                catch (Exception)
                {
                }
                return null;
            }
        }
        public LineSeg2d AttSide { get; set; }

        public string PartId { get; set; }

        public string ConnectionId { get; set; }
        /// <summary>
        /// An int code defaulting to 0, not an instance of the AttachmentDirection class.
        /// </summary>
        public int AttachmentDirection { get; set; } = 0;
        public string Text { get; set; }
        /// <summary>
        /// Read through the flags below: 1 end-to-side, 2 end-to-end, 3 side-to-end, 4 pin point, 5
        /// side-to-side; any other value, including the default 0, leaves every flag false.
        /// </summary>
        public int ConnectionType { get; set; }

        public bool IsEndToSide
        {
            get
            {
                var res = this.ConnectionType == 1;
                return res;
            }
        }
        public bool IsEndToEnd
        {
            get
            {

                var res = this.ConnectionType == 2;
                return res;
            }
        }

        public bool IsSideToEnd
        {
            get
            {

                var res = this.ConnectionType == 3;
                return res;
            }
        }
        public bool IsPinPoint
        {
            get
            {

                var res = this.ConnectionType == 4;
                return res;
            }
        }
        public bool IsSideToSide
        {
            get
            {

                var res = this.ConnectionType == 5;
                return res;
            }
        }

        /// <summary>
        /// True whenever FixedDistToCenter holds a value, independent of ConnectionType.
        /// </summary>
        public bool IsFixedLabel
        {
            get
            {
                var res = FixedDistToCenter != null;
                return res;
            }

        }

        public PlotPoint_Cm AttOrigin { get; set; }
        /// <summary>
        /// When set, DistToMark and DistToCenter both return this value instead of measuring.
        /// </summary>
        internal double? FixedDistToCenter { get; set; } = null;
        /// <summary>
        /// Distance from AttOrigin to StartPoint, the nearest intersection point; a null AttOrigin
        /// or StartPoint throws inside the try and becomes 0.0.
        /// </summary>
        public double DistToMark
        {
            get
            {
                try
                {
                    double dist = 0.0;

                    if (FixedDistToCenter != null)
                    {
                        dist = FixedDistToCenter.Value;
                    }
                    else
                    {
                        var p1 = new GeometryHelper.Models.PlotPoint() { X = AttOrigin.X, Y = AttOrigin.Y };
                        var p2 = new GeometryHelper.Models.PlotPoint() { X = StartPoint.X, Y = StartPoint.Y };
                        dist = geometryHelp.GetDistance(p1, p2);
                    }

                    return dist;

                }
                catch (Exception)
                {
                }
                return 0.0;
            }
        }
        /// <summary>
        /// Measured to MidPoint rather than StartPoint; the same fixed override and 0.0 fallback
        /// apply.
        /// </summary>
        public double DistToCenter
        {
            get
            {
                try
                {

                    if (FixedDistToCenter != null) return FixedDistToCenter.Value;

                    var p1 = new GeometryHelper.Models.PlotPoint() { X = AttOrigin.X, Y = AttOrigin.Y };
                    var p2 = new GeometryHelper.Models.PlotPoint() { X = MidPoint.X, Y = MidPoint.Y };

                    var dist = geometryHelp.GetDistance(p1, p2);

                    return dist;
                }
                catch (Exception)
                {
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Midpoint of StartPoint and EndPoint; if either is null, the exception is caught and null
        /// is returned.
        /// </summary>
        public PlotPoint_Cm MidPoint
        {
            get
            {
                try
                {

                    var p1 = new GeometryHelper.Models.PlotPoint() { X = StartPoint.X, Y = StartPoint.Y };
                    var p2 = new GeometryHelper.Models.PlotPoint() { X = EndPoint.X, Y = EndPoint.Y };

                    var mid = geometryHelp.GetMidPoint(p1, p2);

                    if (mid == null) return null;

                    var pp = new PlotPoint_Cm(mid.X, mid.Y, 0);

                    return pp;

                }
                catch (Exception)
                {
                }
                return null;
            }
        }
        /// <summary>
        /// Nearest intersection point to AttOrigin; OrderBy is stable, so among equal distances the
        /// earliest in the array wins, and an empty array gives null.
        /// </summary>
        public PlotPoint_Cm StartPoint
        {
            get
            {

                try
                {
                    if (this.IntersectionPoints == null) return null;
                    if (this.AttOrigin == null) return null;



                    var startPoint = this.IntersectionPoints.OrderBy(o => geometryHelp.GetDistance(new GeometryHelper.Models.PlotPoint() { X = AttOrigin.X, Y = AttOrigin.Y }, new GeometryHelper.Models.PlotPoint() { X = o.X, Y = o.Y })).FirstOrDefault();

                    return startPoint;

                }
                catch (Exception)
                {
                }
                return null;
            }
        }
        /// <summary>
        /// Farthest intersection point from AttOrigin. A null IntersectionPoints makes
        /// OrderByDescending throw and a null AttOrigin makes the key lambda throw, and the catch
        /// returns null for both. With one point, StartPoint and EndPoint are the same element.
        /// </summary>
        public PlotPoint_Cm EndPoint
        {
            get
            {
                try
                {

                    var endPoint = this.IntersectionPoints.OrderByDescending(o => geometryHelp.GetDistance(new GeometryHelper.Models.PlotPoint() { X = AttOrigin.X, Y = AttOrigin.Y }, new GeometryHelper.Models.PlotPoint() { X = o.X, Y = o.Y })).FirstOrDefault();

                    return endPoint;

                }
                catch (Exception)
                {
                }
                return null;


            }
        }

        /// <summary>
        /// When set, replaces the 1.125 floor in AttachmentWidth; it can lower that floor as well
        /// as raise it.
        /// </summary>
        internal double? FixedWidth { get; set; } = null;
        /// <summary>
        /// Returns the largest of three values: the floor (1.125, or FixedWidth), the
        /// StartPoint-to-EndPoint distance, and Text length times 0.75. For Text "ABCDEF" with no
        /// points and no FixedWidth: 6 × 0.75 = 4.5, which beats 1.125, so the width is 4.5.
        /// </summary>
        public double AttachmentWidth
        {
            get
            {
                try
                {
                    var textLineSpac = 1.125;
                    var charWidth = 0.75;

                    var distance = textLineSpac;

                    if (FixedWidth != null)
                    {
                        distance = FixedWidth.Value;
                    }

                    if ((StartPoint != null) && (EndPoint != null))
                    {
                        var p1 = new GeometryHelper.Models.PlotPoint(StartPoint.X, StartPoint.Y);
                        var p2 = new GeometryHelper.Models.PlotPoint(EndPoint.X, EndPoint.Y);
                        var dist = geometryHelp.GetDistance(p1, p2);

                        if (dist > distance) distance = dist;
                    }

                    if (!string.IsNullOrEmpty(Text))
                    {

                        double textTotal = Text.Length * charWidth;


                        if (textTotal > distance) distance = textTotal;
                    }

                    return distance;


                }
                catch (Exception)
                {
                }
                return 0.0;
            }

        }

    }
}
