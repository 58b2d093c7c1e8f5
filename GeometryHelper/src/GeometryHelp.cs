using System;
using System.Linq;
using System.Collections.Generic;
using NumberHelper;
using StringHelper;
using GeometryHelper.Models;

namespace GeometryHelper
{
    /// <summary>
    /// Instances keep no geometry between calls; the only instance fields are the two helper
    /// objects below, which the instance methods share.
    /// </summary>
    public class GeometryHelp
    {
        /// <summary>
        /// Used only by ComputeAngleFrom90Degrees, Points2CutAngle and DoPolygonsMatch for their
        /// tolerance and decimal-cutting steps.
        /// </summary>
        NumHelp numHelper = new NumberHelper.NumHelp();
        /// <summary>
        /// Used only by Get3dDimsFrom2dPoints, to read a reference pair from a description string.
        /// </summary>
        StringHelp stringHelper = new StringHelper.StringHelp();

        /// <summary>
        /// Turns an angle into its offset from a right angle: positive inputs lose 90 and zero or
        /// negative inputs gain 90. For example 30 gives -60, -30 gives 60, and 0 gives 90. Results
        /// that numHelper finds close to 90 or to -90, at a precision argument of 2, both come back
        /// as positive 90, so 180 and -180 each return 90. Infinite or NaN input returns 0.
        /// </summary>
        public double ComputeAngleFrom90Degrees(double angle)
        {
            try
            {
                if (double.IsInfinity(angle)) return 0;
                if (double.IsNaN(angle)) return 0;

                // Zero counts as not positive, so it takes the +90 branch.
                double outangle = (angle > 0) ? (angle - 90) : (angle + 90);

                if (numHelper.EqualWithinDecimalTolerance(outangle, 90, 2)) return 90;
                if (numHelper.EqualWithinDecimalTolerance(outangle, -90, 2)) return 90;

                return outangle;
            }
            catch (Exception ex) { }
            return 0;
        }

        /// <summary>
        /// Returns every side whose length, rounded to 2 decimals, equals the rounded maximum, so
        /// near-ties count as ties: lengths 10.004, 10.001 and 5 give the first two. An empty list
        /// returns null; a null list throws at the Count check and the catch returns the empty list
        /// made above.
        /// </summary>
        public List<PolygonSide> GetLongestSides(List<PolygonSide> sides, bool horizontalonly = false)
        {
            List<PolygonSide> outsides = new List<PolygonSide>();
            try
            {
                if (sides.Count == 0) return null;
                // With horizontalonly set, the search is narrowed to the sides GetSidesRightAngled
                // keeps, but only if that narrowed list is not empty; otherwise every side is
                // still searched.
                if (horizontalonly)
                {
                    List<PolygonSide > sidesforlongest = GetSidesRightAngled(sides);
                    if (sidesforlongest != null)
                    {
                        if (sidesforlongest.Count > 0) sides = sidesforlongest;
                    }
                }
                if (sides == null) return null;
                if (sides.Count <= 0) return null;

                double maxsidelen = sides.Max(m => m.SideLength);
                maxsidelen = Math.Round(maxsidelen, 2);
                outsides = sides.Where(w => Math.Round(w.SideLength, 2) == maxsidelen).ToList();
            }
            catch
            {
            }
            return outsides;
        }
        /// <summary>
        /// Among the equal-longest sides it picks the one whose PointA has the smallest Y. OrderBy
        /// is a stable sort, so sides with the same PointA.Y keep their list order and the first
        /// one wins.
        /// </summary>
        public PolygonSide GetLongestSide(List<PolygonSide> sides, bool horizontalonly = false)
        {
            try
            {

                List<PolygonSide> longestsides = GetLongestSides(sides, horizontalonly);
                if (longestsides == null) return null;
                if (longestsides.Count <= 0) return null;
                return longestsides
                  .OrderBy(w => w.PointA.Y)
                  .First();
            }
            catch (Exception ex) { }
            return null;
        }

        /// <summary>
        /// Straight-line distance by Pythagoras, for example (0,0) to (3,4) gives 5. A null point
        /// throws inside the try and returns 0.
        /// </summary>
        public double GetDistance(PlotPoint point1, PlotPoint point2)
        {
            try
            {
                double dx = point2.X - point1.X;
                double dy = point2.Y - point1.Y;
                double dxs = dx * dx;
                double dys = dy * dy;
                return Math.Abs(Math.Sqrt(dxs + dys));
            }
            catch
            {
            }
            return 0;
        }
        /// <summary>
        /// Gives the same distance as GetDistance, with the differences squared through Math.Pow;
        /// the sign of each difference does not matter once squared.
        /// </summary>
        public double GetDistanceEuclidean(PlotPoint point1, PlotPoint point2)
        {
            try
            {
                double x1 = point1.X, x2 = point2.X;
                double y1 = point1.Y, y2 = point2.Y;
                return Math.Sqrt((Math.Pow((x1 - x2), 2)) + Math.Pow((y1 - y2), 2));
            }
            catch
            {
            }
            return 0;
        }
        /// <summary>
        /// Builds one side per vertex, joining each point to the next and the last point back to
        /// the first, so n points give n sides. The PointA and PointB references are the caller's
        /// own point objects, while the midpoint is a new object. A list whose last point repeats
        /// the first yields one zero-length side. A null list throws and returns the empty list.
        /// </summary>
        public List<PolygonSide> GetPolygonSides(List<PlotPoint> Poly1, bool rightangledonly= false)
        {
            List<PolygonSide> sides = new List<PolygonSide>();
            try
            {
                for (int i = 0; i < Poly1.Count; i++)
                {
                    var datapoint = Poly1[i];
                    // Defaults to the first point so the final vertex closes the ring.
                    var nextpoint = Poly1[0];
                    if((i+1) < Poly1.Count) nextpoint = Poly1[i + 1];
                    PlotPoint centerpt = GetMidPoint(new PlotPoint() { X = datapoint.X, Y = datapoint.Y }, new PlotPoint() { X = (nextpoint).X, Y = (nextpoint).Y });
                    PolygonSide side = new PolygonSide()
                    {
                        PointA = datapoint,
                        PointB = nextpoint,
                        MidPoint = new PlotPoint() { X = centerpt.X, Y = centerpt.Y }
                    };
                    sides.Add(side);
                }
                // When rightangledonly is set, the list GetSidesRightAngled returns replaces the
                // full set whenever it is not null, even if it is empty; a null result from a
                // caught error falls back to all sides.
                if (rightangledonly)
                {
                    List<PolygonSide> rightsides = GetSidesRightAngled(sides);
                    if (rightsides != null)
                    {
                        if (sides.Count > 0) return rightsides;
                    }
                }
                return sides;
            }
            catch
            {
            }
            return sides;
        }
        /// <summary>
        /// Keeps, in input order, each side that ArePerpendicular finds at right angles to at least
        /// one other side; the break stops a side from being added twice. It compares every pair,
        /// so the work grows with the square of the side count. Any exception returns null rather
        /// than a partial list.
        /// </summary>
        private List<PolygonSide> GetSidesRightAngled(List<PolygonSide> sides)
        {
            try
            {
                List<PolygonSide> newsides = new List<PolygonSide>();
                foreach (PolygonSide side in sides)
                {
                    //Check if this side is perpendicular to any other side
                    foreach (PolygonSide otherSide in sides)
                    {
                        // Skips pairing a side with itself, which would otherwise be tested
                        // against its own slope.
                        if (side == otherSide) continue;
                        var perpendicular = ArePerpendicular(side, otherSide);
                        if (perpendicular.HasValue && perpendicular.Value)
                        {
                            newsides.Add(side);
                            break;
                        }
                    }
                }
                return newsides;
            }
            catch (Exception ex) { }
            return null;
        }

        /// <summary>
        /// Widens an item cut across at an angle: width divided by the cosine of the absolute
        /// angle. For 60 degrees and width 10, cos is 0.5 and the result is 20. Zero and anything
        /// at or below -90 return the width unchanged. Near +90 the result grows very large,
        /// because cosine of 90 degrees in doubles is a tiny nonzero value rather than 0.
        /// </summary>
        public double AngledWidth(double angle, double itemwidth)
        {
            try
            {
                if (angle == 0) return itemwidth;
                if (angle <= -90) return itemwidth;

                double radians = Math.Abs(angle * (Math.PI / 180));

                double xCosine = Math.Cos(radians);
                return itemwidth / xCosine;
            }
            catch
            {
            }
            return itemwidth;
        }

        /// <summary>
        /// Works out S/sin(90-|angle|) and then the other leg of that right triangle, which comes
        /// to S times the tangent of |angle|. With angle 45 and width 10: x is 45, sin is about
        /// 0.7071, sS is about 14.142, and sqrt(200 - 100) gives 10. Angle 0 (x 90) and angle ±90
        /// (x 0) return 0 before any division.
        /// </summary>
        public double ShortPointOffset(double angle, double boardwidth)
        {
            try
            {
                double S = boardwidth;
                double x = 90 - Math.Abs(angle);
                if (x == 90) return 0;
                if (x == 0) return 0;

                //convert Angle to Radians
                double angleR = (Math.PI / 180) * x;

                //calculate sine
                double sA = Math.Sin(angleR);
                if (sA == 0) return 0;
                // Past 90 degrees x is negative and so is the sine, but squaring below removes the
                // sign.
                double sS = S / sA;

                double sSp = (sS * sS);
                double sSn = (S * S);

                return Math.Sqrt(sSp - sSn);
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// The slope of the single side GetLongestSide picks; no sides, or any error, gives 0. A
        /// vertical longest side gives an infinite slope and two coincident endpoints give NaN,
        /// because GetSlope divides doubles without checking.
        /// </summary>
        public double GetPolygonSlope(List<PlotPoint> polygonpoints)
        {
            try
            {
                List<PolygonSide> sides = GetPolygonSides(polygonpoints);
                PolygonSide longsides = GetLongestSide(sides);
                if (longsides == null) return 0;
                return GetSlope(longsides.PointA, longsides.PointB);
            }
            catch
            {
            }
            return 0;
        }
        /// <summary>
        /// Two tests, either enough: the angles from Slope2Degrees differ by 90 once rounded to one
        /// decimal, or the slopes multiply to exactly -1. A level side (slope 0, angle 0) and a
        /// vertical one (infinite slope, angle 90) pass the first test, and slopes 1 and -1 (45 and
        /// -45 degrees) pass it as well. Returns null only when an exception is caught.
        /// </summary>
        private bool? ArePerpendicular(PolygonSide polygonSide1, PolygonSide polygonSide2)
        {
            try
            {
                double slope1 = GetSlope(polygonSide1.PointA, polygonSide1.PointB);
                double angle1 = Slope2Degrees(slope1);

                double slope2 = GetSlope(polygonSide2.PointA, polygonSide2.PointB);
                double angle2 = Slope2Degrees(slope2);

                if (Math.Round(Math.Abs(angle1 - angle2), 1) == 90) return true;
                if ((slope1 * slope2) == -1) return true;

                return false;
            }
            catch (Exception ex) { }
            return null;
        }

        /// <summary>
        /// Rounds the rise and the run to dectolerance decimals before dividing, so tiny runs count
        /// as vertical: with the default 4, a run of 0.00004 rounds to 0 and the slope is positive
        /// or negative infinity. Equal points give 0/0, which is NaN. Double division does not
        /// throw, so the catch only handles null points. Example: (0,0) to (2,1) gives 0.5.
        /// </summary>
        public double GetSlope(PlotPoint pointA, PlotPoint pointB, int dectolerance = 4)
        {
            try
            {
                double x1 = pointA.X;
                double x2 = pointB.X;
                double y1 = pointA.Y;
                double y2 = pointB.Y;
                double div = x2-x1;
                div = Math.Round(div, dectolerance);

                return (Math.Round(y2 - y1, dectolerance) / div);
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Levels the longest side in two rotations. The first turns by 90 minus that side's angle,
        /// which leaves it vertical; its slope then rounds to infinity, Slope2Degrees reads 90, and
        /// a second turn of 90 lays it level. Example: slope 1 means 45 degrees, a 45-degree turn
        /// stands the side upright, and 90 more lays it flat. Both turns use the bounding-box
        /// centre unless rotationPoint is given.
        /// </summary>
        public List<PlotPoint> LayPolygonFlat(List<PlotPoint> points, PlotPoint rotationPoint = null, bool setquadrantzero = true)
        {
            try
            {
                double pslope = GetPolygonSlope(points);

                // A polygon that is already level, or whose slope is NaN, is returned as the same
                // list with no rotation and without the ZeroQuadrant shift.
                if (double.IsNaN(pslope)) return points;
                if (pslope == 0) return points;

                double angletorotate = Slope2Degrees(pslope);
                // An already vertical side reads as 90 and is turned a full 90 in one step.
                if (angletorotate != 90) angletorotate = 90 - angletorotate;

                // RotatePolygon writes the new points into this list, so the caller's list is
                // rotated as well.
                points = RotatePolygon(points, angletorotate, rotationPoint);
                pslope = GetPolygonSlope(points);
                if (pslope != 0)
                {
                    angletorotate = Slope2Degrees(pslope);
                    points = RotatePolygon(points, angletorotate, rotationPoint);
                    pslope = GetPolygonSlope(points);
                }
                // ZeroQuadrant builds a new list moved so the smallest X and Y are 0; the caller's
                // list keeps the rotated but unshifted points.
                if (setquadrantzero) points = ZeroQuadrant(points);
                return points;
            }
            catch
            {
            }
            return new List<PlotPoint>();
        }

        /// <summary>
        /// Rotates every vertex by angle degrees about the centre of the bounding box, or about a
        /// copy of plotPoint when one is given. The result is stored back into the same list, which
        /// is also what it returns. If an exception is caught part way, points already rotated stay
        /// changed and a new empty list comes back.
        /// </summary>
        public List<PlotPoint> RotatePolygon(List<PlotPoint> polygon, double angle, PlotPoint plotPoint = null)
        {
            try
            {
                PlotPoint pointF = GetPolygonCenterPoint(polygon);
                if (plotPoint != null)
                {
                    pointF = new PlotPoint() { X = plotPoint.X, Y = plotPoint.Y };
                }
                for (int i = 0; i < polygon.Count; i++)
                {
                    polygon[i] = RotatePoint(polygon[i], pointF, angle);
                }
                return polygon;
            }
            catch
            {
            }
            return new List<PlotPoint>();
        }

        /// <summary>
        /// Applies the standard rotation matrix about center, turning counter-clockwise for a
        /// positive angle when Y points up. Example: (1,0) about (0,0) by 90 gives roughly (0,1);
        /// the X is a tiny value such as 6e-17, not exactly 0, because of floating-point cosine.
        /// </summary>
        public PlotPoint RotatePoint(PlotPoint point, PlotPoint center, double angle)
        {
            try
            {
                double angleRad = Degrees2Radians(angle);

                //rotate angle radians
                double cosRad = Math.Cos(angleRad);
                double sinRad = Math.Sin(angleRad);
                // Both lines read the original point.X and point.Y, so x and y are computed
                // independently of each other.
                double x = (cosRad * (point.X - center.X) - sinRad * ((point.Y) - center.Y) + center.X);
                double y = (sinRad * (point.X - center.X) + cosRad * ((point.Y) - center.Y) + center.Y);
                return new PlotPoint()
                {
                    X = x,
                    Y = y
                };
            }
            catch
            {
            }
            return new PlotPoint();
        }

        /// <summary>
        /// The hypotenuse of a right triangle with base distance and the angle at the base, which
        /// equals distance divided by |cos angle|. For distance 10 at 60 degrees: tan is about
        /// 1.732, 17.32 squared is 300, plus 100 gives 400, and the root is 20. Zero or negative
        /// distance returns null.
        /// </summary>
        public double? ComputeLinearDistanceOnAngle(double distance, double angle)
        {
            try
            {
                if (distance <= 0) return null;
                double angletan = Math.Tan(Degrees2Radians(angle));
                return Math.Sqrt((distance * angletan) * (distance * angletan) + (distance * distance));
            }
            catch
            {
            }
            return null;
        }

        public double Degrees2Radians(double degrees)
        {
            try
            {
                // Example: 180 degrees gives pi.
                return degrees * (Math.PI / 180);
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Measures the segment from point1 to point2 against a main angle fixed at 0, with the
        /// slope rounded to 3 decimals, then shifts the result by 90 as ComputeAngleFrom90Degrees
        /// does. Points (0,0),(1,1): slope 1, segment 45, cut -45, plus 90 gives 45. A level
        /// segment gives 90 and a vertical one gives 0. The value is then passed through
        /// numHelper's decimal cut and rounded to decimalcutoff places.
        /// </summary>
        public double Points2CutAngle(double mainslope, PlotPoint point1, PlotPoint point2, int decimalcutoff = 2)
        {
            try
            {

                double mainangle = 0;
                double slope = GetSlope(point1, point2, 3);

                double segmentAngle = Slope2Degrees(slope);

                double cutAngle = mainangle - segmentAngle;
                
                // Zero is not positive, so a cut of 0 becomes 90.
                cutAngle = (cutAngle > 0) ? (cutAngle - 90) : (cutAngle + 90);

                cutAngle = numHelper.CutMyDoubleByDecimalLength(cutAngle, decimalcutoff);
                cutAngle = Math.Round(cutAngle, decimalcutoff);
                return cutAngle;
            }
            catch
            {
            }
            return 0;
        }
        /// <summary>
        /// Returns the centre of the axis-aligned bounding box, not the area centroid: the triangle
        /// (0,0),(4,0),(0,2) gives (2,1). Null or empty input returns a new PlotPoint.
        /// </summary>
        public PlotPoint GetPolygonCenterPoint(List<PlotPoint> pointFs)
        {
            try
            {
                PlotPoint centerpt = new PlotPoint();
                if (pointFs == null) return centerpt;
                if (pointFs.Count == 0) return centerpt;
                double minX = pointFs.Min(m => m.X);
                double maxX = pointFs.Max(m => m.X);
                double minY = pointFs.Min(m => m.Y);
                double maxY = pointFs.Max(m => m.Y);
                double w = maxX - minX;
                double h = maxY - minY;
                centerpt = new PlotPoint() { X = (minX + (w / 2)), Y = (minY + (h / 2)) };

                return centerpt;
            }
            catch { }
            return new PlotPoint();
        }
        /// <summary>
        /// Rebuilds the four corners of the bounding box and passes them to GetPolygonCenterPoint,
        /// so the answer matches calling that method directly on the input. Unlike that method,
        /// null or empty input throws inside Min or Max here and the catch returns a new PlotPoint.
        /// </summary>
        public PlotPoint GetCenterPoint(List<PlotPoint> pointFs)
        {
            try
            {
                double minX = pointFs.Min(m => m.X);
                double maxX = pointFs.Max(m => m.X);
                double minY = pointFs.Min(m => m.Y);
                double maxY = pointFs.Max(m => m.Y);
                List<PlotPoint> points = new List<PlotPoint>() {
                    new PlotPoint(){X=minX, Y=minY }
                    , new PlotPoint(){X=minX, Y=maxY }
                    ,new PlotPoint(){X=maxX, Y=maxY }
                    ,new PlotPoint(){X=maxX, Y=minY } };
                return GetPolygonCenterPoint(points);
            }
            catch { }
            return new PlotPoint();
        }

        /// <summary>
        /// The pair is stored crossed over: X holds the change in Y and Y holds the change in X, as
        /// the inline markers show. From (1,1) to (4,3) the result is X = 2, Y = 3.
        /// </summary>
        public PlotPoint GetRiseAndRun(PlotPoint pointA, PlotPoint pointB)
        {
            try
            {
                double yabove = (pointB.Y - pointA.Y);
                double xadjacent = (pointB.X - pointA.X);
                return new PlotPoint()
                {
                    X = yabove //Y
                    ,
                    Y = xadjacent //X
                };
            }
            catch (Exception ex) { }
            return new PlotPoint();
        }

        /// <summary>
        /// Averages each coordinate, for example (0,0) and (4,2) give (2,1).
        /// </summary>
        public PlotPoint GetMidPoint(PlotPoint pointA, PlotPoint pointB)
        {
            try
            {
                double ap = pointA.X;
                ap += pointB.X;
                ap /= 2;

                double bp = pointA.Y;
                bp += pointB.Y;
                bp /= 2;

                return new PlotPoint()
                {
                    X = ap,
                    Y = bp
                };
            }
            catch (Exception ex) { }
            return new PlotPoint();
        }

        /// <summary>
        /// Converts a slope to degrees through the arctangent, which gives a value between -90 and
        /// 90, so slope 1 gives 45. Positive and negative infinity both give 90, so the sign of a
        /// vertical slope is lost, and NaN gives 0.
        /// </summary>
        public double Slope2Degrees(double slope)
        {
            try
            {
                if (double.IsInfinity(slope)) return 90;
                if (double.IsNaN(slope)) return 0;
                double radians = Math.Atan(slope);
                return RadianToDegree(radians);
            }
            catch
            {
            }
            return 0;
        }

        private double RadianToDegree(double rads)
        {
            return (180 / Math.PI) * (rads);
        }

        /// <summary>
        /// Moves the points by the same amount so the smallest X and the smallest Y become 0,
        /// keeping the shape: (3,5),(7,9) become (0,0),(4,4). It returns new point objects. An
        /// empty list makes Min throw and returns an empty list; a null list does the same.
        /// </summary>
        public List<PlotPoint> ZeroQuadrant(List<PlotPoint> points)
        {
            try
            {
                double minX = points.Min(m => m.X);
                double minY = points.Min(m => m.Y);
                return (from s in points
                        select new PlotPoint()
                        {
                            X = s.X - minX,
                            Y = s.Y - minY
                        }).ToList();
            }
            catch
            {
            }
            return new List<PlotPoint>();
        }
        /// <summary>
        /// Returns the bounding-box extents with X as the width (X range) and Y as the Y range; the
        /// inline markers are the only hint at other uses. Null or empty input returns a new
        /// PlotPoint.
        /// </summary>
        public PlotPoint GetPolygonOverallDimensions(List<PlotPoint> polygonpoints)
        {
            try
            {
                double minX = polygonpoints.Min(m => m.X);
                double maxX = polygonpoints.Max(m => m.X);

                double minY = polygonpoints.Min(m => m.Y);
                double maxY = polygonpoints.Max(m => m.Y);

                double width = maxX - minX;
                double length = maxY - minY;

                return new PlotPoint()
                {
                    X = width//Y
                    ,
                    Y = length //X
                };
            }
            catch
            {
            }
            return new PlotPoint();
        }

        /// <summary>
        /// Example: rise 3 and run 4 give 5.
        /// </summary>
        public double Hypotenuse(double rise, double run)
        {
            try
            {
                return Math.Sqrt((rise * rise) + (run * run));
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Pairs each point of the first list with the first still-unused point of the second list
        /// that matches it on both axes after rounding to 2 decimals. Each point of the second list
        /// can be used once, so duplicates must appear equally often in both. The order of the
        /// second list does not matter. Unequal counts, an unmatched point, or null input give
        /// false.
        /// </summary>
        public bool HasMatchingPoints(List<PlotPoint> pointFs_A, List<PlotPoint> pointFs_B)
        {
            try
            {
                if (pointFs_A.Count != pointFs_B.Count) return false;
                List<PlotPoint> matchedpts = new List<PlotPoint>();
                List<PlotPoint> availablepts = new List<PlotPoint>(pointFs_B);
                int tolerance = 2;
                foreach (var datapoint in pointFs_A)
                {
                    foreach (PlotPoint point2 in availablepts)
                    {
                        if (Math.Round(datapoint.X, tolerance) != Math.Round(point2.X, tolerance)) continue;
                        if (Math.Round(datapoint.Y, tolerance) != Math.Round(point2.Y, tolerance)) continue;
                        matchedpts.Add(point2);
                        // Removing from availablepts while the foreach walks it would make the
                        // next step throw, so the break right after the removal is required.
                        availablepts.Remove(point2);
                        break; //each loop should only have 1 match
                    }
                }
                if (pointFs_A.Count != matchedpts.Count) return false;

                for (int i = 0; i < pointFs_A.Count; i++)
                {
                    if (Math.Round(pointFs_A[i].X, tolerance) != Math.Round(matchedpts[i].X, tolerance)) return false;
                    if (Math.Round(pointFs_A[i].Y, tolerance) != Math.Round(matchedpts[i].Y, tolerance)) return false;
                }

                pointFs_B = matchedpts;

                return true;
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Mirrors across the X axis by negating Y, then ZeroQuadrant shifts the result so the old
        /// top edge sits at Y = 0. Example: (0,0),(2,3) become (0,0),(2,-3) and then (0,3),(2,0).
        /// An empty list returns null; a null list returns an empty list.
        /// </summary>
        public List<PlotPoint> FlipVertically(List<PlotPoint> original)
        {
            try
            {
                if (original.Count == 0) return null;
                PlotPoint[] plotPoints = new PlotPoint[original.Count];
                for (int i = 0; i < original.Count; i++)
                {
                    plotPoints[i] = new PlotPoint()
                    {
                        X = original[i].X,
                        Y = (-1) * original[i].Y
                    };
                }

                return ZeroQuadrant(plotPoints.ToList());
            }
            catch
            {
            }
            return new List<PlotPoint>();
        }
        /// <summary>
        /// Mirrors across the Y axis by negating X and shifts with ZeroQuadrant. Here an empty list
        /// reaches ZeroQuadrant, whose own catch returns an empty list, and a null list falls back
        /// to returning the null input.
        /// </summary>
        public List<PlotPoint> FlipHorizontally(List<PlotPoint> original)
        {
            try
            {
                PlotPoint[] plotPoints = new PlotPoint[original.Count];
                for (int i = 0; i < original.Count; i++)
                {
                    plotPoints[i] = new PlotPoint()
                    {
                        X = (-1) * original[i].X,
                        Y = original[i].Y
                    };
                }
                return ZeroQuadrant(plotPoints.ToList());
            }
            catch
            {
            }
            return original;
        }

        /// <summary>
        /// Like Points2CutAngle but measured against the angle of mainslope, with the slope at 4
        /// decimals and no final rounding. Main slope 0 and points (0,0),(1,1): 0 - 45 = -45, plus
        /// 90 gives 45. Main slope 1 and a level segment: 45 - 0 = 45, minus 90 gives -45.
        /// </summary>
        public double PointFs2CutAngle(double mainslope, PlotPoint point1, PlotPoint point2)
        {
            try
            {
                double mainangle = Slope2Degrees(mainslope);
                double slope = GetSlope(point1, point2);
                double segmentAngle = Slope2Degrees(slope);
                double cutAngle = mainangle - segmentAngle;

                cutAngle = cutAngle > 0 ? cutAngle - 90 : cutAngle + 90;
                return cutAngle;
            }
            catch
            {
            }
            return 0;
        }
        /// <summary>
        /// X range of the polygon after LayPolygonFlat, which also rotates the caller's list in
        /// place when it is not already level. An empty result or any error gives 0.
        /// </summary>
        public double GetPolygonHorizontalLengthFlat(List<PlotPoint> polygon)
        {
            try
            {
                List<PlotPoint> LaidPolygon = LayPolygonFlat(polygon);
                if (LaidPolygon == null) return 0;
                if (LaidPolygon.Count <= 0) return 0;
                double mxX = LaidPolygon.Max(m => m.X);

                double minX = LaidPolygon.Min(m => m.X);
                return mxX - minX;
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Slopes are taken from copies of the endpoints, so the sides are not touched. The
        /// tolerance is an absolute difference in slope: 0.5 and 0.51 differ by 0.01 and pass. A
        /// vertical side against a non-vertical one gives an infinite difference and fails, and a
        /// zero-length side gives NaN, which fails every comparison.
        /// </summary>
        public bool AreSidesParallel(PolygonSide polygonSide1, PolygonSide polygonSide2, double tolerance = 0.02)
        {
            try
            {
                // Calculate the slopes of both sides
                double slope1 = GetSlope(new PlotPoint() { X = polygonSide1.PointA.X, Y = polygonSide1.PointA.Y }, new PlotPoint() { X = polygonSide1.PointB.X, Y = polygonSide1.PointB.Y });
                double slope2 = GetSlope(new PlotPoint() { X = polygonSide2.PointA.X, Y = polygonSide2.PointA.Y }, new PlotPoint() { X = polygonSide2.PointB.X, Y = polygonSide2.PointB.Y });
                // Two vertical sides have infinite slopes, which cannot be subtracted
                if (double.IsInfinity(slope1) && double.IsInfinity(slope2)) return true;
                // Check if the slopes are approximately equal, indicating parallel sides
                return Math.Abs(slope1 - slope2) < tolerance;
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Y range after LayPolygonFlat, with the same in-place rotation of the caller's list. An
        /// empty result throws at Max and returns 0.
        /// </summary>
        public double GetPolygonVerticalHeightFlat(List<PlotPoint> polygon)
        {
            try
            {
                List<PlotPoint> LaidPolygon = LayPolygonFlat(polygon);
                double maxY = LaidPolygon.Max(m => m.Y);

                double minY = LaidPolygon.Min(m => m.Y);
                return maxY - minY;
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Optionally snaps coordinates smaller than epsilon to zero, then tests collinearity with
        /// the cross product and the range with the dot product. For pt1 (0,0) and pt2 (4,0): pt
        /// (2,0) gives cross 0, dot 8 and squared length 16, so true; pt (5,0) gives dot 20 &gt;
        /// 16, so false. Epsilon is an absolute bound on the cross product, so longer segments
        /// allow less sideways distance.
        /// </summary>
        public bool PointOnLineSegment(PlotPoint pt1, PlotPoint pt2, PlotPoint pt, double epsilon = 1e-06, bool normalizeNearZero = true)
        {
            try
            {
                if (normalizeNearZero)
                {
                    pt1 = NormalizeNearZero(pt1, epsilon);
                    pt2 = NormalizeNearZero(pt2, epsilon);
                    pt = NormalizeNearZero(pt, epsilon);
                }

                double dxc = pt.X - pt1.X;
                double dyc = pt.Y - pt1.Y;

                double dxl = pt2.X - pt1.X;
                double dyl = pt2.Y - pt1.Y;

                if (Math.Abs(dxl * dyc - dyl * dxc) > epsilon)
                    return false; // Not collinear

                double dot = dxl * dxc + dyl * dyc;
                // A negative dot product means pt lies behind pt1.
                if (dot < -epsilon) return false;

                double lenSq = dxl * dxl + dyl * dyl;
                // A dot product beyond the squared length means pt lies past pt2.
                if (dot > lenSq + epsilon) return false;
                return true;


            }
            catch (Exception ex) { }
            return false;
        }
        /// <summary>
        /// Returns a new point with each coordinate below threshold in absolute value set to 0, for
        /// example (1e-12, 5) becomes (0, 5). A null point throws inside the try, so null comes
        /// back.
        /// </summary>
        public static PlotPoint NormalizeNearZero(PlotPoint pt, double threshold = 1e-10)
        {
            try
            {
                double x = Math.Abs(pt.X) < threshold ? 0 : pt.X;
                double y = Math.Abs(pt.Y) < threshold ? 0 : pt.Y;
                return new PlotPoint() { X = x, Y = y };
            }
            catch (Exception ex) { }
            return null;
        }

        /// <summary>
        /// True only when both ends of the second line fall within tolerance of the infinite line
        /// through the first pair; the second line may lie anywhere along it, even beyond the first
        /// pair. If the first pair is one repeated point, every cross product is 0 and the result
        /// is true.
        /// </summary>
        public bool LinesAreColinear(PlotPoint line1PointA, PlotPoint line1PointB, PlotPoint line2PointA, PlotPoint line2PointB, double tolerance = 0.5)
        {
            try
            {
                if (!PointIsOnLine(line1PointA, line1PointB, line2PointA, tolerance)) return false;
                if (!PointIsOnLine(line1PointA, line1PointB, line2PointB, tolerance)) return false;

                return true;
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// The cross product equals the length of AB times the perpendicular distance of
        /// checkPoint, so the allowed distance shrinks as the line grows: tolerance 0.5 on a line
        /// of length 10 allows 0.05.
        /// </summary>
        public bool PointIsOnLine(PlotPoint linePointA, PlotPoint linePointB, PlotPoint checkPoint, double tolerance)
        {
            try
            {
                return Math.Abs((linePointB.X - linePointA.X) * (checkPoint.Y - linePointA.Y) -
                (linePointB.Y - linePointA.Y) * (checkPoint.X - linePointA.X)) < tolerance ? true : false;
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Keeps, in input order, the points PointOnLineSegment accepts. tolerance is passed as
        /// that method's epsilon, so it also sets the near-zero snapping size. A null list returns
        /// an empty list.
        /// </summary>
        public List<PlotPoint> GetPointsOnLineSegment(PlotPoint PointA, PlotPoint PointB, List<PlotPoint> points, double tolerance)
        {
            List<PlotPoint> pOnline = new List<PlotPoint>();
            try
            {
                foreach (var point in points)
                {
                    if (PointOnLineSegment(PointA, PointB, point, tolerance)) pOnline.Add(point);
                }
            }
            catch (Exception ex)
            {
            }
            return pOnline;
        }

        /// <summary>
        /// Compares the Y range with the X range: "H" when height is at most width, so a square
        /// gives "H", otherwise "V". An empty list returns an empty string.
        /// </summary>
        public string PolygonPoints2ElevationOrientation(List<PlotPoint> PolygonPoints)
        {
            try
            {
                if (PolygonPoints.Count == 0) return "";
                double minY = PolygonPoints.Min(m => m.Y);
                double maxY = PolygonPoints.Max(m => m.Y);
                double minX = PolygonPoints.Min(m => m.X);
                double maxX = PolygonPoints.Max(m => m.X);

                double height = (maxY - minY);
                double width = (maxX - minX);
                return (height <= width) ? "H" : "V";
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads the absolute values of the largest and smallest Y against StructureDepth, using
        /// exact equality. With depth 50: Y from -50 to 10 gives "DN", Y from -30 to 0 gives "UP",
        /// and Y from -50 to 0 matches both and gives an empty string. A null depth, an empty list,
        /// or no match also gives an empty string.
        /// </summary>
        public string PolygonPoints2PlanViewOrientation(List<PlotPoint> PolygonPoints, double? StructureDepth)
        {
            try
            {
                if (StructureDepth == null) return "";
                if (PolygonPoints.Count == 0) return "";

                double minY = PolygonPoints.Min(m => m.Y);
                double maxY = PolygonPoints.Max(m => m.Y);
                double minX = PolygonPoints.Min(m => m.X);
                double maxX = PolygonPoints.Max(m => m.X);
                double height = Math.Abs(maxY - minY);
                double width = Math.Abs(minX);
                double positiveheight = Math.Abs(maxY);
                double negativeheight = Math.Abs(minY);

                if (positiveheight == 0 && negativeheight == StructureDepth.Value) return "";
                if (negativeheight == StructureDepth)
                {
                    return "DN";
                }
                if (positiveheight == 0)
                {
                    return "UP";
                }
                return "";
            }
            catch
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Treats each point as a filled span from X to Y and rounds the ends to whole numbers. It
        /// adds (0,0) and (highboundary, highboundary) as end markers and clamps values into the
        /// boundaries. Each gap comes back as a point with X the gap start and Y the gap end.
        /// Worked example: boundaries 0 and 100 with spans (10,20) and (50,60) give gaps (0,10),
        /// (20,50) and (60,100). Null or empty input gives null.
        /// </summary>
        public List<PlotPoint> FindGapSegments(List<PlotPoint> filledSegments, double lowboundary, double highboundary)
        {
            try
            {
                if (filledSegments == null) return null;
                if (filledSegments.Count == 0) return null;
                // Sorting by X, with longer spans first among equal starts, lets the boundary loop
                // below visit spans in order.
                List<PlotPoint> validPts = (from s in filledSegments
                                            select new PlotPoint()
                                            {
                                                X = Math.Round(s.X),
                                                Y = Math.Round(s.Y)
                                            }).OrderBy(o => o.X).ThenByDescending(o => o.Y).ToList();
                List<PlotPoint> gaps = new List<PlotPoint>();
                // The (0,0) marker goes in whatever lowboundary is, so a gap can open at 0; the
                // clamping below moves it when 0 lies outside the range.
                validPts.Insert(0, new PlotPoint() { X = 0, Y = 0 });
                validPts.Add(new PlotPoint() { X = highboundary, Y = highboundary });
                for (int i = 0; i < validPts.Count; i++)
                {
                    var datapoint = validPts[i];
                    if (datapoint.X < lowboundary)
                    {
                        var newval = new PlotPoint() { X = lowboundary, Y = datapoint.Y };
                        validPts[i] = newval;
                    }
                    if (datapoint.X > highboundary)
                    {
                        var newval = new PlotPoint() { X = highboundary, Y = datapoint.Y };
                        validPts[i] = newval;
                    }
                    if (datapoint.Y > highboundary)
                    {
                        var newval = new PlotPoint() { X = datapoint.X, Y = highboundary };
                        validPts[i] = newval;
                    }
                    if (datapoint.Y < lowboundary)
                    {
                        var newval = new PlotPoint() { X = datapoint.X, Y = lowboundary };
                        validPts[i] = newval;
                    }
                }
                // Sorts again after clamping, this time by X then Y ascending, so spans that share
                // a start after clamping stay in order.
                validPts = (from o in validPts
                            orderby o.X, o.Y
                            select o).ToList();
                // Stops one short so the end marker at highboundary is never taken as a span end.
                // Overlap example with boundaries 0 and 100 and spans (10,30),(20,25): end 0 gives
                // gap (0,10), end 30 gives (30,100), and end 25 lies inside (10,30) and gives
                // none.
                for (int i = 0; i < validPts.Count - 1; i++)
                {
                    var datapoint = validPts[i];
                    // For each span end, the first other span in X order that starts at or after
                    // it closes the gap. A span that starts exactly where the previous one ends
                    // gives a difference of 0 and no gap; an end inside another span starts none.
                    double xo = datapoint.Y;
                    // Strict comparisons mean an end that only touches another span's edge is not
                    // skipped.
                    if (validPts.Any(v => v.X < xo && v.Y > xo)) continue;
                    // The list keeps the X order above, so the first match is the nearest span
                    // start; comparing references excludes the current span itself.
                    var gtPts = (from x in validPts
                                 where (x.X >= xo) && x != datapoint
                                 select x).ToList();

                    if (gtPts == null) continue;
                    if (gtPts.Count <= 0) continue;

                    var sgm = gtPts.FirstOrDefault();
                    if (sgm == null) continue;
                    double distfromxo = sgm.X;
                    double diff = distfromxo - xo;
                    var truesgm = new PlotPoint()
                    {
                        X = xo,
                        Y = xo + diff
                    };
                    // Checked only after the candidate is built: no positive width, or a gap
                    // outside the boundaries, adds nothing.
                    if (diff <= 0) continue;
                    if (truesgm.X < lowboundary) continue;
                    if (truesgm.Y > highboundary) continue;
                    gaps.Add(truesgm);
                }
                return gaps;
            }
            catch { }
            return new List<PlotPoint>();
        }

        /// <summary>
        /// Returns (smaller side, larger side, length). Length is the largest elevation extent,
        /// replaced by the plan X extent when that is at least as large. The two sides are the two
        /// smallest distinct values below the length, taken from the elevation extents and the
        /// smallest and largest plan extents other than a plan X that became the length. Example:
        /// elevation extents 2400 and 90 and plan extents 2400 and 40 give candidates 40, 40, 90,
        /// which become 40 and 90, so (40, 90, 2400). A null array gives (0, 0, 0).
        /// </summary>
        public Tuple<double, double, double> Get3dDimsFrom2dPoints(PlotPoint[] planviewpoints, PlotPoint[] elevationpoints, string description = "")
        {
            try
            {
                Tuple<double, double, double> dimsTuple = new Tuple<double, double, double>(0, 0, 0);
                if (planviewpoints == null) return dimsTuple;
                if (elevationpoints == null) return dimsTuple;
                List<double> elevDims = new List<double>();
                List<double> planViewDims = new List<double>();

                double minw = 0;
                double maxw = 0;

                double lengthmm = 0;

                double elevationslope = GetPolygonSlope(elevationpoints.ToList());

                // Only a sloped elevation is levelled. LayPolygonFlat receives a new list, so the
                // caller's array elements are not replaced.
                if (elevationslope != 0 && !double.IsInfinity(elevationslope) && !double.IsNaN(elevationslope))
                {
                    elevationpoints = LayPolygonFlat(elevationpoints.ToList()).ToArray();
                }

                if (elevationpoints.Length != 0)
                {
                    double maxX = elevationpoints.Max(m => m.X);
                    double minX = elevationpoints.Min(m => m.X);
                    double xExtent = maxX - minX;
                    elevDims.Add(xExtent);

                    double maxY = elevationpoints.Max(m => m.Y);
                    double minY = elevationpoints.Min(m => m.Y);
                    double yExtent = maxY - minY;
                    elevDims.Add(yExtent);
                }


                if (elevDims.Count > 0)
                {
                    minw = elevDims.Min();
                    maxw = elevDims.Max();

                    lengthmm = maxw;
                }


                double planMin = 0;
                double planMax = 0;

                if (planviewpoints.Length != 0)
                {
                    double planMaxX = planviewpoints.Max(m => m.X);
                    double planMinX = planviewpoints.Min(m => m.X);
                    double planXExtent = planMaxX - planMinX;
                    if (planXExtent >= lengthmm)
                    {
                        lengthmm = planXExtent;
                    }
                    else
                    {
                        planViewDims.Add(planXExtent);
                    }

                    double planMaxY = planviewpoints.Max(m => m.Y);
                    double planMinY = planviewpoints.Min(m => m.Y);
                    double planYExtent = planMaxY - planMinY;
                    planViewDims.Add(planYExtent);
                }
                if (planViewDims.Count > 0)
                {
                    planMin = planViewDims.Min();
                    planMax = planViewDims.Max();
                }

                planViewDims = planViewDims.Where(w => w < lengthmm).ToList();
                double[] alldims = new double[] { minw, maxw, planMin, planMax };
                // Values equal to the length drop out, so with fewer than two distinct values left
                // both sides take the same value, or 0 when none remain.
                alldims = alldims.OrderBy(o => o).Where(w => w < lengthmm).Distinct().Skip(0).Take(2).ToArray();


                double pvmin = 0;
                double prmax = 0;

                if (alldims.Length != 0)
                {
                    pvmin = alldims.Min();
                    prmax = alldims.Max();
                }

                // The description is turned into a reference pair by stringHelper; only when both
                // parts are positive does it override the sides. If the length equals the
                // reference Y while the larger side does not, the length and larger side swap:
                // (40, 90, 2400) with reference (40, 2400) becomes (40, 2400, 90). The second test
                // does the same after rounding each value up to a whole number. Otherwise a
                // differing reference Y becomes the larger side, and a differing reference X
                // becomes the smaller side.
                if (!string.IsNullOrEmpty(description))
                {
                    var thickwidthkeyval = stringHelper.ThickWidthFromMaterialDescription(description);
                    PlotPoint refwxl = new PlotPoint() { X = thickwidthkeyval.Key, Y = thickwidthkeyval.Value };
                    bool has2sides = refwxl.X > 0 && refwxl.Y > 0;
                    if (has2sides && refwxl.Y != prmax && lengthmm == refwxl.Y)
                    {
                        double pba = prmax;
                        double pab = lengthmm;

                        lengthmm = pba;
                        prmax = pab;
                    }
                    else if (has2sides && Math.Ceiling(refwxl.Y) != Math.Ceiling(prmax) && Math.Ceiling(lengthmm) == Math.Ceiling(refwxl.Y))
                    {
                        double pba = prmax;
                        double pab = lengthmm;

                        lengthmm = pba;
                        prmax = pab;
                    }
                    else if (has2sides && refwxl.Y != prmax) prmax = refwxl.Y;
                    if (has2sides && refwxl.X != pvmin) pvmin = refwxl.X;

                }
                dimsTuple = new Tuple<double, double, double>(pvmin, prmax, lengthmm);

                return dimsTuple;
            }
            catch
            {
            }
            return new Tuple<double, double, double>(0, 0, 0);
        }

        /// <summary>
        /// Returns only the length part (Item3) of Get3dDimsFrom2dPoints, with no description, so
        /// no reference pair applies.
        /// </summary>
        public double ComputeLengthFrom2dPoints(PlotPoint[] PlanViewPoints, PlotPoint[] ElevationPoints)
        {
            try
            { 
                Tuple<double, double, double> opdims = Get3dDimsFrom2dPoints(PlanViewPoints, ElevationPoints);
                if (opdims != null) return opdims.Item3;
            }
            catch
            {
            }
            return 0;
        }
        /// <summary>
        /// Gives the bounding extents of all polygons together, with X holding the Y range and Y
        /// holding the X range, the reverse of GetPolygonOverallDimensions. An empty outer array
        /// gives (0,0); a null inner array throws in SelectMany and returns a new PlotPoint.
        /// </summary>
        public PlotPoint GetOverallDimensionsOfPolygonGroup(PlotPoint[][] polygons)
        {
            try
            {
                if (polygons.Length == 0) return new PlotPoint() { X = 0, Y = 0 };
                //break down arrays
                PlotPoint[] jointpolygon = polygons.SelectMany(sm => sm).ToArray();
                if (jointpolygon == null) return new PlotPoint();
                if (jointpolygon.Length == 0) return new PlotPoint();
                double maxY = polygons.SelectMany(sm => sm).Max(m => m.Y);
                double minY = polygons.SelectMany(sm => sm).Min(m => m.Y);

                double yExtent = maxY - minY;

                double maxX = polygons.SelectMany(sm => sm).Max(m => m.X);
                double minX = polygons.SelectMany(sm => sm).Min(m => m.X);
                double xExtent = maxX - minX;

                return new PlotPoint() { X = yExtent, Y = xExtent };
            }
            catch
            {
            }
            return new PlotPoint();
        }
        /// <summary>
        /// Opposite side equals hypotenuse times the sine of the angle: 30 degrees and 10 give 5.
        /// </summary>
        public double GetSideLengthOppositeAngle(double angle, double hypotenuse)
        {
            try
            {
                double gp = Math.Sin(Degrees2Radians(angle));
                return hypotenuse * gp;
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Levels the polygon, finds the longest side again, and flips it vertically when that
        /// side's lower end is not at the polygon's lowest Y, with exact equality. After levelling
        /// the side is horizontal, so the flip brings it from the top to Y = 0. Fewer than three
        /// points are returned untouched. If LayPolygonFlat already rotated the list before an
        /// error, the input returned by the catch holds those rotated points.
        /// </summary>
        public List<PlotPoint> RotatePolygonByLongestSide(List<PlotPoint> plotPoints)
        {
            try
            {
                if (plotPoints.Count < 3) return plotPoints;
                List<PlotPoint> dataPoints = LayPolygonFlat(plotPoints);
                List<PolygonSide> sides = GetPolygonSides(dataPoints);
                PolygonSide longsides = GetLongestSide(sides.ToList());

                double intendedMinY = new double[] { longsides.PointA.Y, longsides.PointB.Y }.Min();
                double currentMinY = dataPoints.Min(m => m.Y);




                if (intendedMinY != currentMinY)
                {
                    dataPoints = FlipVertically(dataPoints);
                }
                return dataPoints;
            }
            catch (Exception ex) { }
            return plotPoints;
        }
        /// <summary>
        /// Levels the polygon, then looks at the sloped sides (Slope not 0) that lie fully left or
        /// fully right of the bounding-box centre, and takes the smallest absolute slope on each
        /// side. An infinite minimum counts as 0 unless both are infinite. The polygon is mirrored
        /// horizontally when the right minimum is smaller and left is set, or when the left minimum
        /// is smaller and left is not set. If either side has no such edge, or both minima are
        /// infinite, a copy of the levelled points is returned.
        /// </summary>
        public List<PlotPoint> RotatePolygonToGreatestAngle(List<PlotPoint> plotPoints, bool left = false)
        {
            try
            {
                List<PlotPoint> dataPoints = LayPolygonFlat(plotPoints);
                var centerPt = GetPolygonCenterPoint(dataPoints);
                PolygonSide[] centersides = GetPolygonSides(dataPoints).Where(w=>w.Slope != 0).ToArray();
                PolygonSide[] left_angles = centersides.Where(w => w.PointA.X < centerPt.X).Where(w=>w.PointB.X < centerPt.X).ToArray();
                PolygonSide[] right_angles = centersides.Where(w => w.PointA.X > centerPt.X).Where(w => w.PointB.X > centerPt.X).ToArray();
                List<PlotPoint> noflip = new List<PlotPoint>(dataPoints);
                if (left_angles == null) return noflip;
                if (left_angles.Length == 0) return noflip;
                double left_angles_min = left_angles.Min(m => Math.Abs(m.Slope));
                if (right_angles == null) return noflip;
                if (right_angles.Length == 0) return noflip;
                double right_angles_min = right_angles.Min(m => Math.Abs(m.Slope));
                if (double.IsInfinity(left_angles_min) && double.IsInfinity(right_angles_min)) return noflip;
                if (double.IsInfinity(left_angles_min)) left_angles_min = 0;
                if (double.IsInfinity(right_angles_min)) right_angles_min = 0;


                if (left)
                {
                    if (right_angles_min < left_angles_min)
                    {
                        dataPoints = FlipHorizontally(dataPoints);
                    }
                }
                else
                {
                    if (left_angles_min < right_angles_min)
                    {
                        dataPoints = FlipHorizontally(dataPoints);
                    }
                }
                return dataPoints;
            }
            catch (Exception ex) { }
            return plotPoints;
        }

        /// <summary>
        /// Levels a copy of the polygon, halves the length that ComputeLengthFrom2dPoints finds
        /// with the outline used as both views, and sorts the sides whose AngleOff90 is not 90 into
        /// two groups. Left holds sides whose Right is below the half-way mark, and right holds
        /// sides whose Left is at or past it; sides that cross the mark are in neither. Each group
        /// returns its AngleOff90 values, and an empty group becomes a single 0. Null or empty
        /// input returns an empty array.
        /// </summary>
        public double[][] GetAnglesFromPolygon(PlotPoint[] polygon)
        {
            try
            {
                if (polygon == null) return Array.Empty<double[]>();
                if (polygon.Length == 0) return Array.Empty<double[]>();
                List<PlotPoint> laidflat = LayPolygonFlat(polygon.ToList());
                double poly_len = ComputeLengthFrom2dPoints(laidflat.ToArray(), laidflat.ToArray());//get the full length of the panel
                double midlen = poly_len / 2;
                List<PolygonSide> spl = GetPolygonSides(laidflat).Where(w => w.AngleOff90 != 90).ToList();
                List<PolygonSide> left_angles = spl.Where(w => w.Right < midlen).ToList();
                List<PolygonSide> right_angles = spl.Where(w => w.Left >= midlen).ToList();
                double[] leftside = left_angles.Select(s => s.AngleOff90).ToArray();
                double[] rightside = right_angles.Select(s => s.AngleOff90).ToArray();
                if (leftside.Length == 0) leftside = new double[1];
                if (rightside.Length == 0) rightside = new double[1];
                return new double[][] { leftside, rightside };
            }
            catch (Exception ex) { }
            return Array.Empty<double[]>();
        }

        /// <summary>
        /// Checks that each point of the first array has some point of the second within
        /// numHelper's 0.1 tolerance after rounding to 2 decimals, with equal counts. Matches are
        /// not used up, unlike HasMatchingPoints, so two equal points in the first array can both
        /// match one point in the second. Order does not matter.
        /// </summary>
        public bool DoPolygonsMatch(PlotPoint[] polyplots1, PlotPoint[] polyplots2)
        {
            try
            {
                if (polyplots1 == null) return false;
                if (polyplots2 == null) return false;
                if (polyplots1.Length != polyplots2.Length) return false;
                foreach (var p1 in polyplots1)
                {
                    bool found = false;
                    foreach (var p2 in polyplots2)
                    {
                        double p1x = Math.Round(p1.X, 2);
                        double p2x = Math.Round(p2.X, 2);

                        double p1y = Math.Round(p1.Y, 2);
                        double p2y = Math.Round(p2.Y, 2);

                        bool xmatch = numHelper.AreEqualWithinTolerance(p1x, p2x, 0.1);
                        bool ymatch = numHelper.AreEqualWithinTolerance(p1y, p2y, 0.1);

                        if (xmatch && ymatch)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found) return false;
                }
                return true;

            }
            catch (Exception ex) { }
            return false;
        }

        /// <summary>
        /// Even-odd ray test: a horizontal ray from p toggles inside at each edge it crosses. For
        /// the square (0,0),(4,0),(4,4),(0,4) and p (2,2), only the edge at x = 4 lies to the right
        /// of p, so one crossing gives true. With includeBoundary set, points on an edge return
        /// true first; without it, boundary points give whatever the ray test gives. Null input or
        /// fewer than three vertices gives false.
        /// </summary>
        public static bool IsPointInPolygon(IReadOnlyList<PlotPoint> polygon, PlotPoint p, bool includeBoundary = true, double epsilon = 1e-09)
        {
            try
            {
                if (polygon == null) return false;
                if (p == null) return false;
                if (polygon.Count < 3) return false;
                if (includeBoundary && IsPointOnPolygonBoundary(polygon, p, epsilon)) return true;

                bool inside = false;
                int count = polygon.Count;
                // j trails i by one vertex and starts at the last one, so the closing edge from
                // the last vertex back to the first is included.
                for (int i = 0, j = count - 1; i < count; j = i++)
                {
                    double xi = polygon[i].X;
                    double yi = polygon[i].Y;
                    double xj = polygon[j].X;
                    double yj = polygon[j].Y;
                    // The straddle test comes first and && stops there, so the division runs only
                    // when yi and yj differ and never divides by zero.
                    bool crosses = (yi > p.Y) != (yj > p.Y)
                        && p.X < (xj - xi) * (p.Y - yi) / (yj - yi) + xi;
                    if (crosses) inside = !inside;
                }
                return inside;
            }
            catch (Exception ex) { }
            return false;
        }

        /// <summary>
        /// Tests every edge, including the closing one, with IsPointOnSegment; an exception ends
        /// the search with false.
        /// </summary>
        private static bool IsPointOnPolygonBoundary(IReadOnlyList<PlotPoint> polygon, PlotPoint p, double eps)
        {
            try
            {
                int count = polygon.Count;
                for (int i = 0, j = count - 1; i < count; j = i++)
                {
                    if (IsPointOnSegment(polygon[j], polygon[i], p, eps)) return true;
                }
            }
            catch (Exception ex) { }
            return false;
        }

        /// <summary>
        /// The same cross and dot product test as PointOnLineSegment, without snapping near-zero
        /// values, with eps as an absolute bound. Example: a (0,0), b (4,0), p (4,0) gives cross 0,
        /// dot 16 and squared length 16, so the end point counts as on the segment.
        /// </summary>
        private static bool IsPointOnSegment(PlotPoint a, PlotPoint b, PlotPoint p, double eps)
        {
            try
            {
                double cross = (p.Y - a.Y) * (b.X - a.X) - (p.X - a.X) * (b.Y - a.Y);
                if (Math.Abs(cross) > eps) return false; // Not collinear

                double dot = (p.X - a.X) * (b.X - a.X) + (p.Y - a.Y) * (b.Y - a.Y);
                if (dot < -eps) return false;

                double lenSq = (b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y);
                if (dot - lenSq > eps) return false;

                return true;
            }
            catch (Exception ex) { }
            return false;
        }
    }

}
