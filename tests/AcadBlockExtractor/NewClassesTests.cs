/*
 * Runs several drawing and data helpers and checks what they leave behind: line overkill, grid
 * points inside a boundary layer, EPM CSV export, layer colours, dynamic block property values and
 * property copying. Most tests start a fresh document with HostSetup.NewDocument, build entities
 * through HostSetup, call the helper, then read the entities or files back. Being in the Acad
 * collection, these tests are not run in parallel with others in that collection. That matters
 * because they swap the active document and the saved settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AcadBlockExtractor.Helpers.Drawing;
using AcadBlockExtractor.Models.MyObjects;
using AcadBlockExtractor.Models.Setup.ElevPointMapping;
using AutoCADStandIn;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace AcadBlockExtractor.Tests.AcadBlockExtractor
{
    /// <summary>The rules of the classes 007 was missing, run through its own code on the AutoCAD stand-in.</summary>
    [Collection("Acad")]
    public class NewClassesTests
    {
        /// <summary>
        /// Puts every point on the z = 0 plane so the tests can give 2D coordinates.
        /// </summary>
        static Point3d P(double x, double y) => new Point3d(x, y, 0);

        [Fact]
        public void Overkill_KeepsPreservedLine_DropsItsDuplicateCoveredPieceAndPointLine()
        {
            HostSetup.NewDocument();
            var kept = HostSetup.Add(new Line(P(0, 0), P(10, 0)));
            // The same segment as kept, drawn the other way round; the final check expects it
            // erased, so duplicates are matched regardless of direction.
            var duplicate = HostSetup.Add(new Line(P(10, 0), P(0, 0)));
            // Lies wholly within kept's span from x=0 to x=10, so it counts as covered.
            var piece = HostSetup.Add(new Line(P(2, 0), P(5, 0)));
            // Start equals end: a zero-length line that KillPointLines erases.
            var point = HostSetup.Add(new Line(P(3, 3), P(3, 3)));
            // Parallel to kept but 5 units away, so it overlaps nothing.
            var apart = HostSetup.Add(new Line(P(0, 5), P(10, 5)));

            // The point line is erased first, so the OverkillLines call below has to step over an
            // erased id.
            OverkillCsharp.KillPointLines(0.000001);
            Assert.True(point.IsErased);

            // The erased point line and a null id are skipped.
            OverkillCsharp.OverkillLines(new[] { duplicate, piece, point, apart, ObjectId.Null }, new[] { kept }, 0.000001);
            // Kept is passed as the preserved set, so although duplicate matches it exactly, kept
            // survives and duplicate goes.
            Assert.Equal(new[] { false, true, true, false }, new[] { kept, duplicate, piece, apart }.Select(s => s.IsErased));
        }

        [Fact]
        public void GridPoints_OnlyInsideTheBoundary_NumberedFromThePrefix_WithMarkersAndLabels()
        {
            HostSetup.NewDocument();
            HostSetup.AddLayer("Points");
            // An L: the square from (10,10) to (20,20) is cut out of the 20 x 20 box.
            var outline = new Polyline { Closed = true };
            // The vertices run counter-clockwise round the L; bulge 0 and widths 0 make each
            // segment straight.
            foreach (var c in new[] { P(0, 0), P(20, 0), P(20, 10), P(10, 10), P(10, 20), P(0, 20) })
                outline.AddVertexAt(outline.NumberOfVertices, new Point2d(c.X, c.Y), 0, 0, 0);
            HostSetup.Add(outline, "Boundary");

            // Spacing 5 over the 0 to 20 extents gives x and y in {0,5,10,15,20}, 25 candidates;
            // numbering starts at 7 with prefix P, and labels of height 2 go on Labels.
            var result = GridPointPlacer.PlotGridPointsInsideBoundaryLayer("Boundary", "Points", gridspac: 5, perfectHorizontalLines: true, true,
                "P", 7, labelLayerName: "Labels", labelTextHeight: 2, labelOffset: null, dashPointMode: true);

            Assert.True(result.Success, result.ErrorMessageText);
            var points = Assert.IsType<List<PlotPoint_Cm>>(result.Content);
            // 25 grid points, less the 4 strictly inside the cut-out; those on its edges stay.
            Assert.Equal(21, points.Count);
            Assert.DoesNotContain(points, p => p.X > 10 && p.Y > 10);
            // Ids run P7 to P27 in the order the points are returned.
            Assert.Equal(Enumerable.Range(7, 21).Select(n => "P" + n), points.Select(p => p.PointId));
            // The first point returned is the top-left corner of the box.
            Assert.Equal((0.0, 20.0), (points[0].X, points[0].Y));

            var drawn = HostSetup.ModelSpaceIds().Select(HostSetup.Get<Entity>).ToList();
            // The closed six-vertex outline is expected as six separate Line entities on Boundary;
            // the exact type check leaves out subclasses of Line.
            Assert.Equal(6, drawn.Count(e => e.Layer == "Boundary" && e.GetType() == typeof(Line)));
            // One Line marker per point, drawn because dashPointMode is on.
            Assert.Equal(21, drawn.Count(e => e.Layer == "Points" && e is Line));
            // Label texts match the point ids in order, which also proves there is exactly one
            // label per point.
            Assert.Equal(points.Select(p => p.PointId), drawn.OfType<DBText>().Where(t => t.Layer == "Labels").Select(t => t.TextString));
        }

        [Fact]
        public void EpmCsv_OneRowPerPoint_InTheEpmFolder_NullWhenItCannotWrite()
        {
            var settings = new EpmSettingsService();
            // Kept so the finally block can put back the user's saved folder, since
            // SaveAppSettings writes the persisted settings.
            var before = settings.setupEpm.OutputFolderDirectory;
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                settings.setupEpm.OutputFolderDirectory = folder;
                // Saved before exporting because the exporter is a separate object that reads the
                // folder from the saved settings.
                settings.SaveAppSettings();
                var points = new List<PlotPoint_Cm> { new PlotPoint_Cm(1.5, 2) { PointId = "E1" }, new PlotPoint_Cm(-3, 4.25, 1) { PointId = "E2" } };

                var exporter = new global::BusinessLogic.FileOutputs.EDI.EpmCsvExporter();
                // Export returns the EPM subfolder of the output folder, joined with a backslash,
                // and writes Job.csv there.
                Assert.Equal(folder + "\\EPM", exporter.Export(points, "Job"));
                // Each row is id,x,y,z; the point made with two coordinates gets z 0, and 1.5 and
                // 4.25 are written without trailing zeros.
                Assert.Equal(new[] { "E1,1.5,2,0", "E2,-3,4.25,1" }, File.ReadAllLines(Path.Combine(folder, "EPM", "Job.csv")));

                // A plain file at this path means no EPM folder can be made under it, so Export
                // returns null rather than throwing.
                File.WriteAllText(Path.Combine(folder, "file"), "");
                settings.setupEpm.OutputFolderDirectory = Path.Combine(folder, "file");
                settings.SaveAppSettings();
                Assert.Null(exporter.Export(points, "Job"));
            }
            finally
            {
                settings.setupEpm.OutputFolderDirectory = before;
                settings.SaveAppSettings();
                // The recursive delete also removes the EPM subfolder and the blocking file.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void NewLayers_TakeTheNamedColourInAnyCase_AnExistingLayerKeepsItsOwn()
        {
            HostSetup.NewDocument();
            // Takes the text after the first hyphen as the colour name, creates the layer and
            // reads its RGB back from the layer record.
            var rgb = new Func<string, (byte, byte, byte)>(name =>
            {
                var id = LayerHelper.CreateNewLayer(name, name.Split('-')[1]).LayerId;
                var color = HostSetup.Get<LayerTableRecord>(id).Color;
                return (color.Red, color.Green, color.Blue);
            });
            Assert.Equal(((byte)255, (byte)0, (byte)0), rgb("A-red"));
            Assert.Equal(((byte)128, (byte)128, (byte)128), rgb("B-gray"));
            // Upper-case CHARCOAL still matches, giving (54,69,79).
            Assert.Equal(((byte)54, (byte)69, (byte)79), rgb("C-CHARCOAL"));
            Assert.Equal(((byte)255, (byte)192, (byte)203), rgb("D-Pink"));
            // A colour name it does not know, such as Mauve, gives white.
            Assert.Equal(((byte)255, (byte)255, (byte)255), rgb("E-Mauve"));

            // Asking again for an existing layer with another colour leaves the red it already
            // has, as the next lookup shows.
            LayerHelper.CreateNewLayer("A-red", "Blue");
            Assert.Equal(((byte)255, (byte)0, (byte)0), rgb("A-red"));
        }

        [Fact]
        public void DynamicPropertyValues_NumericOrText_AndEmptyWhenNotFound()
        {
            HostSetup.NewDocument();
            // Wall has one numeric and one text dynamic property, whose defaults the insert below
            // overrides.
            HostSetup.DefineBlock("Wall", new Dictionary<string, object> { ["Length"] = 0.0, ["Material"] = "" }, new Line(P(0, 0), P(10, 0)));
            // 35.99999999 shows the rounding on read: it comes back as 36, with friendly text
            // "36".
            var id = HostSetup.Insert("Wall", P(0, 0), properties: new Dictionary<string, object> { ["Length"] = 35.99999999, ["Material"] = "2x4" });
            var reference = HostSetup.Get<BlockReference>(id);
            var helper = new BlockHelper();

            var length = helper.GetDynamicBlockPropVal(reference, "Length");
            Assert.True(length.IsNumeric);
            Assert.Equal(36.0, length.NumericValue);
            Assert.Equal("36", length.FriendlyValue);

            var material = helper.GetDynamicBlockPropVal(reference, "Material");
            Assert.False(material.IsNumeric);
            Assert.Equal(("2x4", "2x4", 0.0), (material.TextValue, material.FriendlyValue, material.NumericValue));

            // A property the block lacks gives null PropObj, empty texts and zero rather than an
            // exception.
            var missing = helper.GetDynamicBlockPropVal(reference, "Depth");
            Assert.Equal((null, "", "", 0.0), (missing.PropObj, missing.TextValue, missing.FriendlyValue, missing.NumericValue));
        }

        [Fact]
        public void CopyProperties_CopiesInternalSetters()
        {
            var source = new AttachmentInfo { AttPartGuid = "part-1", FixedDistToCenter = 4.5, FixedWidth = 2, Text = "A", ConnectionType = 5 };
            var copy = new AttachmentInfo();

            ObjectHelper.ObjectCloner.CopyProperties(source, copy);

            // MyGuid is compared with the source's own value, so it is copied too, whatever that
            // value is.
            Assert.Equal((source.MyGuid, "part-1", 4.5, 2.0, "A", 5), (copy.MyGuid, copy.AttPartGuid, copy.FixedDistToCenter, copy.FixedWidth, copy.Text, copy.ConnectionType));
        }
    }
}
