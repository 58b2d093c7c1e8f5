using System.Linq;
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
    }
}
