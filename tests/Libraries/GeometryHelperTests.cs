/*
 * Tests GeometryHelp point-in-polygon checks against an L shape and its boundary. It also covers
 * the parallel-side test, gaps between spans, and choosing which end of a polygon to rotate
 * toward. IsPointInPolygon is static; the other members are called on an instance.
 */
using System.Collections.Generic;
using System.Linq;
using GeometryHelper;
using GeometryHelper.Models;
using Xunit;

namespace AcadBlockExtractor.Tests.Libraries
{
    public class GeometryHelperTests
    {
        [Fact]
        public void PointOnLineSegment_KeepsEndpointsAndPointsWithinTolerance()
        {
            // Runs the library's own point-on-segment cases and reads each result by whether its
            // text ends in "True".
            var res = new GeometryHelper.UnitTests.Tests().TestPointOnLineSegment();
            // (0, 62) lies past the end; (1e-12, 0) is within the 1e-6 tolerance the method is given.
            Assert.Equal(new[] { true, true, true, false, true }, res.Select(r => r.EndsWith("True")).ToArray());
        }

        // An L shape: the square (1,1)-(4,4) is cut out of (0,0)-(4,4).
        private static readonly PlotPoint[] lShape =
            { new PlotPoint(0, 0), new PlotPoint(4, 0), new PlotPoint(4, 1), new PlotPoint(1, 1), new PlotPoint(1, 4), new PlotPoint(0, 4) };

        [Theory]
        [InlineData(0.5, 0.5, true, true)]
        [InlineData(3, 0.5, true, true)]
        [InlineData(2, 2, true, false)] // in the notch
        [InlineData(5, 0.5, true, false)]
        [InlineData(4, 0.5, true, true)] // on an edge
        [InlineData(1, 1, true, true)] // on the inner corner
        [InlineData(0.5, 3, false, true)]
        public void IsPointInPolygon_CountsEdgesAndBoundary(double x, double y, bool includeBoundary, bool expected)
        {
            // With includeBoundary true, points on an edge or a vertex count as inside.
            Assert.Equal(expected, GeometryHelp.IsPointInPolygon(lShape, new PlotPoint(x, y), includeBoundary));
        }

        [Fact]
        public void IsPointInPolygon_FalseForTooFewPointsOrNulls()
        {
            var p = new PlotPoint(0.5, 0.1);
            // Two points make no polygon, so the answer is false even though p lies on that edge.
            Assert.False(GeometryHelp.IsPointInPolygon(lShape.Take(2).ToList(), p));
            // A null polygon or a null point gives false instead of throwing.
            Assert.False(GeometryHelp.IsPointInPolygon(null, p));
            Assert.False(GeometryHelp.IsPointInPolygon(lShape, null));
        }

        /// <summary>
        /// Instance used by the side, gap and rotation tests.
        /// </summary>
        private readonly GeometryHelp help = new GeometryHelp();

        [Fact]
        public void AreSidesParallel_VerticalSidesAreParallel()
        {
            // GetPolygonSides numbers the sides in point order: 0 is the bottom, 1 the right, 3
            // the left.
            var sides = help.GetPolygonSides(new List<PlotPoint> { new PlotPoint(0, 0), new PlotPoint(10, 0), new PlotPoint(10, 5), new PlotPoint(0, 5) });
            Assert.True(help.AreSidesParallel(sides[1], sides[3])); // right and left sides, drawn in opposite directions
            // A horizontal side and a vertical side are not parallel.
            Assert.False(help.AreSidesParallel(sides[0], sides[1]));
        }

        [Fact]
        public void FindGapSegments_NoGapInsideALongerSpan()
        {
            // Spans 10..50 and 20..30 overlap, so only 0..10 and 50..100 stay uncovered within
            // 0..100.
            var gaps = help.FindGapSegments(new List<PlotPoint> { new PlotPoint(10, 50), new PlotPoint(20, 30) }, 0, 100);
            // Each gap comes back as a PlotPoint with X as its start and Y as its end.
            Assert.Equal("0,10 50,100", string.Join(" ", gaps.Select(g => g.X + "," + g.Y)));
        }

        [Fact]
        public void RotatePolygonToGreatestAngle_LeftFlagChoosesTheSide()
        {
            // A trapezoid with a slope 1 end on the left and a slope -2 end on the right.
            List<PlotPoint> trapezoid() => new List<PlotPoint> { new PlotPoint(0, 0), new PlotPoint(10, 0), new PlotPoint(9, 2), new PlotPoint(2, 2) };
            // With true, the points come back unchanged.
            Assert.Equal(new double[] { 0, 10, 9, 2 }, help.RotatePolygonToGreatestAngle(trapezoid(), true).Select(p => p.X));
            // With false, each X becomes 10 minus its old value, so the trapezoid is mirrored
            // across its width.
            Assert.Equal(new double[] { 10, 0, 1, 8 }, help.RotatePolygonToGreatestAngle(trapezoid(), false).Select(p => p.X));
        }
    }
}
