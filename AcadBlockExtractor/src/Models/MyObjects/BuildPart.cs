/*
 * Models one cut part taken from a drawing block: its material, type, attachments and the outline
 * points held in BlockInfo. Geometry is worked out on each read: Sides rebuilds the outline as
 * closed edges, and PrimarySide, PrimaryEnd and their opposite sides are picked from those edges
 * by whether they pass through MyZeroOrigin and by slope. Width falls back to the material text
 * and Thickness to the primary end's length. Length and the attachment lists feed OpenMarkSpace,
 * which gives the free stretches between marks along the part. Getters catch their own errors and
 * return 0, null or an empty array.
 */
using AcadBlockExtractor.BusinessLogic;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Drawing;
using StringHelper;

namespace AcadBlockExtractor.Models.MyObjects
{
    internal class BuildPart
    {
        private GeometryHelper.GeometryHelp geometryHelp = new GeometryHelper.GeometryHelp();
        private StringHelper.StringHelp stringHelp = new StringHelper.StringHelp();
        public string MyGuid { get; set; } = Guid.NewGuid().ToString();
        public int UidNumber { get; set; } = 0;
        public string StrucName { get; set; } = "1";
        /// <summary>
        /// Reference point the sides are tested against: sides passing through it within 0.000001
        /// supply PrimarySide (the longest) and PrimaryEnd (the shortest).
        /// </summary>
        public PlotPoint_Cm MyZeroOrigin { get; set; } = new PlotPoint_Cm(0, 0, 0);
        public int Seq { get; set; }
        public string Material { get; set; }
        public string PartType { get; set; }
        public string PartId { get; set; }
        double width { get; set; }

        /// <summary>
        /// Returns the stored width once it is positive; otherwise it reads GetWidth and keeps that
        /// value, so a fallback of 1 also sticks after the first read. Setting 0 or less makes the
        /// next read recompute.
        /// </summary>
        public double Width
        {
            get
            {
                if (width <= 0)
                {
                    width = this.GetWidth;
                }
                return width;
            }
            set
            {
                width = value;
            }
        }
        double thickness { get; set; }

        /// <summary>
        /// Works like Width but falls back to GeometricThick; when that gives 0 nothing is cached
        /// and every read tries again.
        /// </summary>
        public double Thickness
        {
            get
            {
                if (thickness <= 0)
                {
                    thickness = this.GeometricThick;
                }
                return thickness;
            }
            set
            {
                thickness = value;
            }
        }
        public double Length
        {
            get
            {
                double r = 0;
                try
                {
                    r = this.GeometricLength;
                }
                catch (Exception e)
                {

                }
                return r;
            }

        }

        public string Instructions { get; set; }
        public bool IsCutable { get; set; }
        public double RotationVectorAngle { get; set; }
        internal List<BuildPart> AttachedParts { get; } = new List<BuildPart>();
        internal BlockInfo BlockInfo { get; set; }

        internal List<AttachmentInfo> AttachedInfos_Primary { get; } = new List<AttachmentInfo>();
        internal List<AttachmentInfo> AttachedInfos_Secondary { get; } = new List<AttachmentInfo>();
        internal List<AttachmentInfo> AttachedInfos_Ends { get; } = new List<AttachmentInfo>();
        internal List<AttachmentInfo> AttachedInfos_FixedLabels { get; } = new List<AttachmentInfo>();
        internal List<AttachmentInfo> ScribeMarks_Primary { get; } = new List<AttachmentInfo>();
        internal List<AttachmentInfo> ScribeMarks_Secondary { get; } = new List<AttachmentInfo>();




        /// <summary>
        /// Parses the material text through StringHelp; gives 1 when Material is null or empty, or
        /// when the parse throws.
        /// </summary>
        public double GetWidth
        {
            get
            {
                double r = 1;
                try
                {
                    if (!string.IsNullOrEmpty(this.Material))
                    {
                        r = this.stringHelp.ThickWidthFromMaterialDescription(this.Material).Value;
                    }
                }
                catch (Exception e)
                {
                }
                return r;
            }
        }
        /// <summary>
        /// Length of PrimaryEnd; when no side touches MyZeroOrigin the end is null, the access
        /// throws, and the catch returns 0.
        /// </summary>
        internal double GeometricThick
        {
            get
            {
                double r;
                try
                {
                    r = this.PrimaryEnd.Length;
                }
                catch (Exception e)
                {
                    r = 0;
                }
                return r;
            }
        }
        internal double GeometricLength
        {
            get
            {
                double r;
                try
                {
                    // With no sides FirstOrDefault yields null and reading Length throws, which
                    // the catch turns into 0.
                    r = this.Sides.OrderByDescending(o => o.Length).FirstOrDefault().Length;
                }
                catch (Exception e)
                {
                    r = 0;
                }
                return r;
            }
        }


        /// <summary>
        /// Thickness rounded up to a whole unit, e.g. 1.5 gives 2 and 2.0 stays 2.
        /// </summary>
        internal double NominalThickness
        {
            get
            {
                double r = 0;
                try
                {
                    r = Math.Ceiling(this.Thickness);
                }
                catch (Exception) { }
                return r;
            }
        }
        internal double NominalWidth
        {
            get
            {
                double r = 0;
                try
                {
                    r = Math.Ceiling(this.Width);
                }
                catch (Exception) { }
                return r;
            }
        }
        /// <summary>
        /// Joins the boundary points into a closed polygon by ordering them by angle around their
        /// average point and linking each to the next, the last back to the first. Example:
        /// (0,0),(2,0),(2,2),(0,2) have centre (1,1) and angles -135°, -45°, 45°, 135°, giving four
        /// edges ending with (0,2)-(0,0). Z is dropped, and every read builds new segment objects.
        /// </summary>
        internal LineSeg2d[] Sides
        {
            get
            {
                List<LineSeg2d> results = new List<LineSeg2d> { };
                try
                {
                    // Fewer than three points give no area, so no sides; a missing BlockInfo
                    // throws here and also ends in an empty array.
                    if (this.BlockInfo.BoundaryPoints.Count < 3)
                    {
                        return results.ToArray();
                    }
                    double centerX = this.BlockInfo.BoundaryPoints.Average(p => p.X);
                    double centerY = this.BlockInfo.BoundaryPoints.Average(p => p.Y);
                    PointF centroid = new PointF((float)centerX, (float)centerY);
                    List<PlotPoint_Cm> sortedPoints = this.BlockInfo.BoundaryPoints.OrderBy(p => Math.Atan2(p.Y - centroid.Y, p.X - centroid.X)).ToList();
                    for (int i = 0; i < sortedPoints.Count; i++)
                    {
                        PlotPoint_Cm point1 = sortedPoints[i];
                        PlotPoint_Cm point2 = sortedPoints[(i + 1) % sortedPoints.Count];
                        results.Add(new LineSeg2d(new PlotPoint_Cm(point1.X, point1.Y), new PlotPoint_Cm(point2.X, point2.Y)));
                    }
                }
                catch (Exception e) { };
                return results.ToArray();
            }
        }
        /// <summary>
        /// True when the outline has at most two distinct X,Y positions, i.e. it collapses to a
        /// point or a line; false when BlockInfo is missing.
        /// </summary>
        internal bool IsPinShape
        {
            get
            {
                try
                {
                    int r = this.BlockInfo.BoundaryPoints.GroupBy(g => new { g.X, g.Y }).Count();
                    return r <= 2;
                }
                catch (Exception e)
                {
                }
                return false;
            }
        }
        /// <summary>
        /// Longest side through MyZeroOrigin. Example: a rectangle spanning 0..10 by 0..2 with the
        /// origin at (0,0) has the bottom (10) and left (2) edges through it, so the bottom edge is
        /// chosen.
        /// </summary>
        internal LineSeg2d PrimarySide
        {
            get
            {
                try
                {
                    var r = this.Sides.Where(w => this.geometryHelp.PointOnLineSegment(new GeometryHelper.Models.PlotPoint() { X = w.EndPoints[0].X, Y = w.EndPoints[0].Y }, new GeometryHelper.Models.PlotPoint() { X = w.EndPoints[1].X, Y = w.EndPoints[1].Y }, new GeometryHelper.Models.PlotPoint() { X = this.MyZeroOrigin.X, Y = this.MyZeroOrigin.Y }, 0.000001, true)).OrderByDescending(o => o.Length).FirstOrDefault();
                    return r;
                }
                catch (Exception e)
                {
                }
                return null;
            }
        }
        /// <summary>
        /// The one side parallel to PrimarySide other than PrimarySide itself, the top edge in the
        /// rectangle example; null when none or several qualify, or when there is no PrimarySide.
        /// </summary>
        internal LineSeg2d SecondarySide
        {
            get
            {
                try
                {

                    // Slopes (in degrees) count as equal within 0.01, modulo 180, so a side
                    // parallel only within rounding is still picked up.
                    LineSeg2d[] results = this.Sides.Where(w => Math.Abs(Math.IEEERemainder(w.Slope - this.PrimarySide.Slope, 180)) < 0.01).ToArray();
                    // Sides builds fresh objects on each read, so PrimarySide is excluded by
                    // comparing its clean points in order within 0.001 rather than by reference.
                    results = results.Where(w => !w.AllPointsMatch(this.PrimarySide.CleanPoints, 0.001)).ToArray();
                    if (results.Length == 1)
                    {
                        LineSeg2d r = results.SingleOrDefault();
                        return r;
                    }
                }
                catch (Exception e)
                {
                }
                return null;
            }
        }
        /// <summary>
        /// Shortest side through MyZeroOrigin, the left edge in the rectangle example. IsAnEndSide
        /// is set only on the returned object, since Sides makes new segments on every read.
        /// </summary>
        internal LineSeg2d PrimaryEnd
        {
            get
            {
                try
                {
                    var r = this.Sides.Where(w => this.geometryHelp.PointOnLineSegment(new GeometryHelper.Models.PlotPoint() { X = w.EndPoints[0].X, Y = w.EndPoints[0].Y }, new GeometryHelper.Models.PlotPoint() { X = w.EndPoints[1].X, Y = w.EndPoints[1].Y }, new GeometryHelper.Models.PlotPoint() { X = this.MyZeroOrigin.X, Y = this.MyZeroOrigin.Y }, 0.000001, true)).OrderBy(o => o.Length).FirstOrDefault();
                    r.IsAnEndSide = true;
                    return r;
                }
                catch (Exception e)
                {
                }
                return null;
            }
        }
        /// <summary>
        /// The one side parallel to PrimaryEnd that shares no point with it within 0.001, so edges
        /// touching PrimaryEnd are excluded; null unless exactly one remains, e.g. the right edge
        /// of the rectangle.
        /// </summary>
        internal LineSeg2d SecondaryEnd
        {
            get
            {
                try
                {
                    LineSeg2d[] results = this.Sides.Where(w => Math.Abs(Math.IEEERemainder(w.Slope - this.PrimaryEnd.Slope, 180)) < 0.01).ToArray();
                    results = results.Where(w => !w.AnyPointsMatch(this.PrimaryEnd.CleanPoints, 0.001)).ToArray();
                    if (results.Count() == 1)
                    {
                        LineSeg2d r = results.SingleOrDefault();
                        r.IsAnEndSide = true;
                        return r;
                    }
                }
                catch (Exception e)
                {
                }
                return null;
            }
        }
        /// <summary>
        /// Primary, secondary and fixed-label attachments combined; end attachments and scribe
        /// marks are left out.
        /// </summary>
        internal AttachmentInfo[] AllAttInfos
        {
            get
            {
                try
                {
                    List<AttachmentInfo> col = new List<AttachmentInfo>();
                    col.AddRange(this.AttachedInfos_Primary);
                    col.AddRange(this.AttachedInfos_Secondary);
                    col.AddRange(this.AttachedInfos_FixedLabels);
                    return col.ToArray();
                }
                catch (Exception e)
                {

                }
                return Array.Empty<AttachmentInfo>();
            }
        }
        /// <summary>
        /// Free stretches along the part's length, given as segments on y = 0 running from the end
        /// of one mark to the start of the next.
        /// </summary>
        internal LineSeg2d[] OpenMarkSpace
        {
            get
            {
                try
                {
                    List<LineSeg2d> results = new List<LineSeg2d>();
                    double currentStart = 0;


                    // Only marks with a positive width take up space.
                    List<AttachmentInfo> wkCol = this.AllAttInfos.Where(w => w.AttachmentWidth > 0).ToList();
                    // Zero-width marks at 0 and at Length bound the walk, so the space before the
                    // first real mark and after the last one is measured too.
                    wkCol.Insert(0,new AttachmentInfo() { FixedDistToCenter = 0, FixedWidth = 0 });
                    wkCol.Add(new AttachmentInfo() { FixedDistToCenter = this.Length, FixedWidth = 0 });
                    wkCol = wkCol.OrderBy(o => o.DistToMark).ToList();
                    foreach (var a in wkCol)
                    {

                        // measure gap until the start of this mark
                        double markStart = a.DistToCenter;
                        markStart = markStart - (a.AttachmentWidth / 2);

                        // A mark starting before the current position overlaps the previous one;
                        // no gap is added and the position moves on to this mark's end if that is
                        // further along.
                        if (markStart < currentStart)
                        {
                            currentStart = Math.Max(currentStart, markStart + a.AttachmentWidth);
                            continue;
                        }

                        // Example: with currentStart at 0 and a mark whose DistToCenter is 30 and
                        // AttachmentWidth is 4, markStart is 28; this gives a gap from 0 to 28 and
                        // moves currentStart to 32.
                        double lenGap = markStart - currentStart;
                        if (lenGap > 0)
                        {
                            // this will create the first bit of space in the lumber
                            // between the start of the lumber and the first mark
                            results.Add(new LineSeg2d(new PlotPoint_Cm(currentStart, 0), new PlotPoint_Cm(markStart, 0)));
                        }

                        // assume our start is now after this mark
                        // only way this wouldnt be true is if the masrks overlapped
                        currentStart = markStart;
                        currentStart += a.AttachmentWidth;
                    }
                    return results.Distinct().ToArray();

                }
                catch (Exception e)
                {
                }
                return Array.Empty<LineSeg2d>();
            }
        }
    }
}
