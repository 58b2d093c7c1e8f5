/*
 * Runs a fixed set of points through GeometryHelp.PointOnLineSegment against the vertical segment
 * from (0, -1.25) to (0, 61.25) and returns one readable line per point; any exception yields null
 * instead.
 */
using GeometryHelper.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GeometryHelper.UnitTests
{
    public class Tests
    {
        public Tests()
        {
        }

        private GeometryHelp geometryHelp = new GeometryHelp();

        public string[] TestPointOnLineSegment()
        {
            try
            {
                var start = new PlotPoint(0, -1.25);
                var end = new PlotPoint(0, 61.25);

                // Covers both endpoints, an interior point, one point past the end on Y and one
                // shifted slightly on X.
                var points = new PlotPoint[]
                {
                    new PlotPoint(0, -1.25),
                    new PlotPoint(0, 0),
                    new PlotPoint(0, 61.25),
                    new PlotPoint(0, 62), //should not be on the lineSegment
                    new PlotPoint(0.000000000001, 0) //should not be on the lineSegment
                };

                var res = new List<string>();
                foreach (var p in points)
                {
                    // Every call uses the same start, end and 0.000001 value.
                    var onSegment = geometryHelp.PointOnLineSegment(start, end, p, 0.000001, true);
                    res.Add(string.Format("({0}, {1}) is on segment: {2}", p.X, p.Y, onSegment));
                }


                return res.ToArray();
            }
            catch (Exception)
            {

            }
            // Reached only when the try block throws, so callers get null rather than a partial
            // list.
            return null;
        }
    }
}
