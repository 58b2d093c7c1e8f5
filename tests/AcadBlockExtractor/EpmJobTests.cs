using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.Helpers;
using AcadBlockExtractor.Helpers.Drawing;
using AcadBlockExtractor.Models;
using AcadBlockExtractor.Models.MyObjects;
using AcadBlockExtractor.Models.Setup.ElevPointMapping;
using AutoCADStandIn;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using GeometryHelper;
using GeometryHelper.Models;
using Xunit;

namespace AcadBlockExtractor.Tests.AcadBlockExtractor
{
    /// <summary>
    /// Elevation Point Mapping: the steps ExtractorMethodHub.ElevationPointMapping takes behind its
    /// licence block, on the AutoCAD stand-in, with the settings saved in epm_settings.json.
    /// </summary>
    [Collection("Acad")]
    public class EpmJobTests
    {
        /// <summary>
        /// Builds a point on the z = 0 plane, where every outline and marker in these tests lies.
        /// </summary>
        static Point3d P(double x, double y) => new Point3d(x, y, 0);

        /// <summary>
        /// Saves the job's settings, runs the hub's steps after its licence block in its order and
        /// gives the placer's result and the exporter's folder; the settings file is put back.
        /// </summary>
        static (ProcessingResult result, string csvFolder) RunEpmSteps(string outputFolder)
        {
            // Captures the existing settings file, or null when there is none, so the finally
            // block can put it back exactly.
            var path = DirectoriesHelper.Setup_Epm_FilePath;
            var before = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                var saved = new EpmSettingsService();
                saved.setupEpm = new EpmSettingsService.Setup_Epm
                {
                    GridSpac = 24, PointIdPrefix = "EP", BoundaryLayerName = "Boundary", LayerName = "Marks", LayerColor = "Red", OutputFolderDirectory = outputFolder,
                };
                saved.SaveAppSettings();

                // Reads the settings back through a fresh service, so the placer receives what
                // survived the round trip through the file rather than the in-memory object.
                var setup = new EpmSettingsService().setupEpm;
                // Removing both layers first is what erases the earlier run's markers and labels,
                // which the first test checks.
                LayerHelper.DeleteLayerByName(setup.LayerName, true);
                var labelLayerName = setup.LayerName + "_Labels";
                LayerHelper.DeleteLayerByName(labelLayerName, true);
                var layerInfo = LayerHelper.CreateNewLayer(setup.LayerName, setup.LayerColor);
                var result = GridPointPlacer.PlotGridPointsInsideBoundaryLayer(setup.BoundaryLayerName, layerInfo.LayerName, gridspac: setup.GridSpac,
                    perfectHorizontalLines: true, true, setup.PointIdPrefix, 1, labelLayerName: labelLayerName, labelTextHeight: 3.0, labelOffset: null, dashPointMode: true);
                // When the placer fails, || short-circuits before points is read, and no CSV is
                // written.
                var points = result.Content as List<PlotPoint_Cm>;
                if (!result.Success || points.Count == 0)
                    return (result, null);
                // Exports only a non-empty list; the returned folder is the EPM subfolder of the
                // configured output folder.
                return (result, new global::BusinessLogic.FileOutputs.EDI.EpmCsvExporter().Export(points, "Job"));
            }
            finally
            {
                // Deletes the file when none existed before; otherwise the earlier content is
                // written back.
                if (before == null) File.Delete(path); else File.WriteAllText(path, before);
            }
        }

        static void AddOutline(string layer, params Point3d[] corners)
        {
            // Each corner is appended at the current vertex count, in order, with zero bulge and
            // width, so the outline is a straight-edged closed polygon.
            var outline = new Polyline { Closed = true };
            foreach (var c in corners)
                outline.AddVertexAt(outline.NumberOfVertices, new Point2d(c.X, c.Y), 0, 0, 0);
            HostSetup.Add(outline, layer);
        }

        [Fact]
        public void Epm_PointsInsideTheBoundary_MarkersAndLabelsOnTheirLayers_OneCsvRowEach()
        {
            HostSetup.NewDocument();
            // A 100 x 60 L: the 50 x 30 upper right corner is cut out.
            var corners = new[] { P(0, 0), P(100, 0), P(100, 30), P(50, 30), P(50, 60), P(0, 60) };
            AddOutline("Boundary", corners);
            // Markers and a label of an earlier run.
            var oldMarker = HostSetup.Add(new Line(P(1, 1), P(2, 1)), "Marks");
            var oldLabel = HostSetup.Add(new DBText { TextString = "EP99" }, "Marks_Labels");
            // A title on a locked layer, which no step may need to open for write.
            HostSetup.AddLayer("Title", locked: true);
            HostSetup.Add(new DBText { TextString = "Job" }, "Title");
            // A unique temporary folder keeps CSV output from different runs apart. It is removed
            // in the finally block.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                var (result, csvFolder) = RunEpmSteps(folder);

                Assert.True(result.Success, result.ErrorMessageText);
                var points = (List<PlotPoint_Cm>)result.Content;
                // Grid x 0..96, y 0..48 at 24: all 10 of the lower two rows, 3 of the top row (x <= 50).
                Assert.Equal(13, points.Count);
                var polygon = corners.Select(c => new PlotPoint(c.X, c.Y)).ToList();
                // The trailing true is passed the same way the placer's points are expected to
                // pass, so corner and edge points count as inside.
                Assert.All(points, p => Assert.True(GeometryHelp.IsPointInPolygon(polygon, new PlotPoint(p.X, p.Y), true)));
                Assert.Equal(Enumerable.Range(1, 13).Select(n => "EP" + n), points.Select(p => p.PointId));

                Assert.True(oldMarker.IsErased && oldLabel.IsErased);
                var drawn = HostSetup.ModelSpaceIds().Select(HostSetup.Get<Entity>).ToList();
                var markers = drawn.Where(e => e.Layer == "Marks").Cast<Line>().ToList();
                // Markers are short horizontal lines centred on each point. The midpoint of a
                // marker's ends and its start Y give back the point's X and Y, in the same order
                // as the points.
                Assert.Equal(points.Select(p => (p.X, p.Y)), markers.Select(m => ((m.StartPoint.X + m.EndPoint.X) / 2, m.StartPoint.Y)));
                Assert.Equal(points.Select(p => p.PointId), drawn.Where(e => e.Layer == "Marks_Labels").Cast<DBText>().Select(t => t.TextString));
                // The layer was created with the colour name "Red", so its colour's red component
                // is 255.
                Assert.Equal(255, HostSetup.Get<LayerTableRecord>(LayerHelper.GetLayerIdByName("Marks").Value).Color.Red);

                Assert.Equal(folder + "\\EPM", csvFolder);
                var rows = File.ReadAllLines(Path.Combine(folder, "EPM", "Job.csv"));
                Assert.Equal(points.Select(p => $"{p.PointId},{p.X},{p.Y},0"), rows);
                // Numbering starts at the top row and runs left to right: EP1 is at (0, 48), the
                // top-left grid point inside the L.
                Assert.Equal("EP1,0,48,0", rows[0]);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ElevationPointMapping_ReturnsTheLicenceFailure_AndDrawsNothing()
        {
            HostSetup.NewDocument();
            AddOutline("Boundary", P(0, 0), P(100, 0), P(100, 60), P(0, 60));

            // Goes through the hub itself, which stops at its licence block here. .Result blocks
            // until the task finishes.
            var result = new ExtractorMethodHub().ElevationPointMapping(HostSetup.ModelSpaceIds(), "Job").Result;

            Assert.StartsWith("License failure: ", Assert.Single(result.ErrorMessages));
            Assert.Null(result.PostProcessPath);
            // Only the boundary outline remains in model space, so the failure stopped before
            // anything was drawn.
            Assert.Single(HostSetup.ModelSpaceIds());
        }

        [Fact]
        public void Epm_NoBoundaryOnTheLayer_OrOneTooSmallForAPoint_GivesNoPointsAndNoCsv()
        {
            HostSetup.NewDocument();
            HostSetup.AddLayer("Boundary");
            // The output folder is never used here, because the placer fails before export.
            var (empty, csvFolder) = RunEpmSteps(Path.GetTempPath());
            Assert.Equal("No closed boundary of lines found in layer Boundary.", Assert.Single(empty.ErrorMessages));
            Assert.Null(csvFolder);

            // A rectangle of lines 100 x 60 left open at one corner is no boundary either.
            HostSetup.Add(new Line(P(0, 0), P(100, 0)), "Boundary");
            HostSetup.Add(new Line(P(100, 0), P(100, 60)), "Boundary");
            HostSetup.Add(new Line(P(100, 60), P(0, 60)), "Boundary");
            Assert.Equal("No closed boundary of lines found in layer Boundary.", Assert.Single(RunEpmSteps(Path.GetTempPath()).result.ErrorMessages));

            // A triangle whose only grid point, its lower left corner, lies outside it: the hub
            // then reports "No points were created.".
            HostSetup.NewDocument();
            // The grid starts at the bounding box's lower-left corner (0, 0). The next grid point
            // would be 24 units away, beyond the 20 x 10 box, so (0, 0) is the only candidate, and
            // it lies outside the triangle.
            AddOutline("Boundary", P(10, 0), P(20, 10), P(0, 10));
            var (small, none) = RunEpmSteps(Path.GetTempPath());
            Assert.True(small.Success, small.ErrorMessageText);
            Assert.Empty((List<PlotPoint_Cm>)small.Content);
            // Success with an empty list still yields no CSV, because RunEpmSteps returns early
            // when the count is zero.
            Assert.Null(none);
        }
    }
}
