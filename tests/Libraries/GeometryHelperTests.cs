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
            Assert.Equal(expected, GeometryHelp.IsPointInPolygon(lShape, new PlotPoint(x, y), includeBoundary));
        }

        [Fact]
        public void IsPointInPolygon_FalseForTooFewPointsOrNulls()
        {
            var p = new PlotPoint(0.5, 0.1);
            Assert.False(GeometryHelp.IsPointInPolygon(lShape.Take(2).ToList(), p));
            Assert.False(GeometryHelp.IsPointInPolygon(null, p));
            Assert.False(GeometryHelp.IsPointInPolygon(lShape, null));
        }
    }
}
