/*
 * Drives the Align-To-Grid job on the AutoCADStandIn host. A small drawing of slightly off-grid
 * lines, an open polyline and a rotated block goes through the same helper calls the hub makes
 * after its licence check, and the model space is then read back. The main test snaps copies of
 * every line onto ATG- layers, deletes the originals, moves the copies back to the source layers,
 * and removes point lines and duplicates. Another test shows the hub's own entry point stopping at
 * the licence check. The rest pin the settings file's defaults, the snapping arithmetic, tracing a
 * locked polyline and the keep-originals mode; tests that read settings go through WithSettings,
 * which writes the shared settings file and restores it afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.Helpers;
using AcadBlockExtractor.Helpers.Drawing;
using AcadBlockExtractor.Models;
using AcadBlockExtractor.Models.MyObjects;
using AcadBlockExtractor.Models.Setup.ModelCleanup;
using AutoCADStandIn;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace AcadBlockExtractor.Tests.AcadBlockExtractor
{
    /// <summary>Align-To-Grid: ExtractorMethodHub.AlignToGrid's steps behind its licence block, on the AutoCAD stand-in.</summary>
    [Collection("Acad")]
    public class AtgJobTests
    {
        static Point3d P(double x, double y) => new Point3d(x, y, 0);

        /// <summary>
        /// Loose lines a little off the 1/32" grid (one repeated backwards), a point line, an open
        /// polyline and a block at (100,50) turned 90° holding a line; returns the selection.
        /// </summary>
        static ObjectId[] Drawing()
        {
            HostSetup.NewDocument();
            var outline = new Polyline();
            // Three vertices and no Closed flag give an open polyline with two segments, snapped
            // later to (20,0)–(30,0) and (30,0)–(30,10), and no closing segment back to the first
            // vertex.
            foreach (var v in new[] { new Point2d(20.004, 0.003), new Point2d(29.998, -0.002), new Point2d(30.001, 10.01) })
                outline.AddVertexAt(outline.NumberOfVertices, v, 0, 0, 0);
            // The line is in block coordinates. With the insert at (100,50) turned 90°, a point
            // (x,y) lands at (100 − y, 50 + x), so (0.003, 20.002)–(5.004, 19.999) sits near
            // (79.998, 50.003)–(80.001, 55.004). The job snaps that to the expected
            // (80,50)–(80,55) on layer Frame.
            HostSetup.DefineBlock("Frame", null, new Line(P(0.003, 20.002), P(5.004, 19.999)) { LayerId = HostSetup.AddLayer("Frame") });
            // The order is relied on: the tests index the block reference as ids[4], and Take(2)
            // keeps just the two wall lines.
            return new[]
            {
                HostSetup.Add(new Line(P(0.004, -0.003), P(10.003, 0.002)), "Walls"),
                HostSetup.Add(new Line(P(9.998, 0.001), P(0.002, 0)), "Walls"),
                HostSetup.Add(new Line(P(5.001, 5.001), P(5.001, 5.001)), "Walls"),
                HostSetup.Add(outline, "Outline"),
                HostSetup.Insert("Frame", P(100, 50), System.Math.PI / 2),
            };
        }

        /// <summary>
        /// Rereads model space on every call and keeps only Line entities, so polylines, circles
        /// and block references never show up in the asserts on it.
        /// </summary>
        static List<Line> Lines() => HostSetup.ModelSpaceIds().Select(HostSetup.Get<Entity>).OfType<Line>().ToList();

        static LayerTable Layers => HostSetup.Get<LayerTable>(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Database.LayerTableId);

        /// <summary>Writes the settings the test runs on, giving the file back as it was after.</summary>
        static void WithSettings(int frac, bool preserve, System.Action run)
        {
            // The tests write to the same settings path the add-in reads, so whatever a developer
            // had there must be put back.
            var path = DirectoriesHelper.Setup_ModelCleanup_FilePath;
            // Null records that no file existed, so the finally block deletes the test's file
            // instead of writing old text back.
            var before = File.Exists(path) ? File.ReadAllText(path) : null;
            try
            {
                var service = new ModelCleanupSettingsService();
                service.setupModelCleanup.FracPrecision = frac;
                service.setupModelCleanup.PreserveOgTraced = preserve;
                service.SaveAppSettings();
                run();
            }
            finally
            {
                if (before == null) File.Delete(path); else File.WriteAllText(path, before);
            }
        }

        [Fact]
        public void Job_AlignsLinesPolylineAndBlockLinesOntoTheGrid_OnTheirOwnLayers_WithoutDuplicatesOrPointLines()
        {
            // A precision of 32 makes the grid 1/32 = 0.03125, so 0.004 snaps to 0 and 10.003 to
            // 10. Preserve false is the mode that deletes the originals.
            WithSettings(32, false, () =>
            {
                // The selection ExtractionMethods.DoAlignToGrid takes from the user and hands on.
                var drawing = Drawing();
                // A circle on a locked layer, outside the selection: no step may need to open it for write.
                HostSetup.AddLayer("Locked", locked: true);
                HostSetup.Add(new Circle { Center = P(50, 50), Radius = 5 }, "Locked");
                HostSetup.Answer(new object[] { drawing });
                // The call receives the selection queued by Answer; the equality check shows it
                // passes the ids through unchanged and in order.
                var ids = new ExtractorMethodHub().UserSelectObjects("Select all of the objects to be aligned.").Value.GetObjectIds();
                Assert.Equal(drawing, ids);
                var settings = new ModelCleanupSettingsService().setupModelCleanup;
                Assert.False(settings.PreserveOgTraced);

                // AlignToGrid's steps after its licence block, in its order.
                var entityInfos = new List<EntityInfo>();
                // Only ids are searched, so the circle on the locked layer is never collected.
                // Line entries come from inside blocks as well as loose ones.
                entityInfos.AddRange(BlockHelper.GetBlockEntitiesInfos(typeof(Line), ids));
                entityInfos.AddRange(EntityHelper.GetEntityInfos(true, typeof(Line), ids));
                entityInfos.AddRange(EntityHelper.GetEntityInfos(true, typeof(Polyline), ids));
                entityInfos.AddRange(BlockHelper.GetBlockEntitiesInfos(typeof(Polyline), ids));
                // Each line, and each polyline segment, becomes one LineInfo that keeps the id of
                // the entity it came from.
                var lineInfos = DrawHelper.EntityInfosToLineInfos(entityInfos.ToArray());
                DrawHelper.AlignLineInfosToGrid(lineInfos, settings.FracPrecision);
                // With no layer id and a prefix, each copy goes to "ATG-" plus its source layer
                // name; the moves below look for exactly those names.
                DrawHelper.DrawLinesFromLineInfos(lineInfos, layerId: null, layerPrefix: "ATG-");
                // derivedFromId points back to the selected entity, or the entity inside the
                // block, that each copy came from. Matching it against entityInfos' objectId picks
                // out the originals to delete.
                var lineIds = lineInfos.Select(s => s.derivedFromId).Distinct().ToArray();
                var copiedover = entityInfos.Where(w => lineIds.Contains(w.objectId)).ToArray();
                var layerNames = copiedover.Select(s => s.LayerName).Distinct().ToArray();
                foreach (var copiedent in copiedover)
                    EntityHelper.DeleteEntity(copiedent);
                foreach (var layerName in layerNames)
                {
                    // Each copy returns to its source layer carrying the note before the ATG-
                    // layer is deleted. The asserts below find every line on Frame, Outline or
                    // Walls and no ATG- layer left.
                    LayerHelper.MoveEntityLayers("ATG-" + layerName, layerName, "Aligned by ATG");
                    LayerHelper.DeleteLayerByName("ATG-" + layerName, true);
                }
                // The point line's copy snaps to zero length at (5,5) and is removed here. The
                // tolerance only has to exceed floating noise, since snapped ends coincide
                // exactly.
                OverkillCsharp.KillPointLines(0.000001);
                // Both wall copies snap to (0,0)–(10,0), one of them reversed, and overkill leaves
                // one. The second argument lists the newly drawn lines, read from objectId after
                // drawing.
                OverkillCsharp.OverkillLines(ids, lineInfos.Select(s => s.objectId).Distinct().ToArray(), tol: 0.000001);

                // The four loose originals were deleted as copied. The block reference survives
                // because only the line inside its definition was copied.
                Assert.Equal(new[] { true, true, true, true, false }, ids.Select(i => i.IsErased));
                var lines = Lines();
                // Sorting by layer and then start X makes the comparison independent of drawing
                // order.
                var drawn = lines.Select(l => (l.Layer, l.StartPoint.X, l.StartPoint.Y, l.EndPoint.X, l.EndPoint.Y)).OrderBy(o => o.Layer).ThenBy(o => o.Item2);
                Assert.Equal(new[]
                {
                    ("Frame", 80.0, 50.0, 80.0, 55.0),
                    ("Outline", 20.0, 0.0, 30.0, 0.0),
                    ("Outline", 30.0, 0.0, 30.0, 10.0),
                    ("Walls", 0.0, 0.0, 10.0, 0.0),
                }, drawn);
                // Each moved line got the extension dictionary that holds its note.
                Assert.All(lines, l => Assert.False(l.ExtensionDictionary.IsNull));
                // The block definition ends up empty because its line was deleted once copied; the
                // reference itself is kept.
                Assert.Empty(HostSetup.Get<BlockTableRecord>(HostSetup.Get<BlockReference>(ids[4]).BlockTableRecord).Cast<ObjectId>());
                Assert.DoesNotContain(Layers.Cast<ObjectId>(), l => HostSetup.Get<LayerTableRecord>(l).Name.StartsWith("ATG-"));
            });
        }

        [Fact]
        public void AlignToGrid_RefusesWithTheLicenceFailure_AndLeavesTheDrawingAsItWas()
        {
            var ids = Drawing();
            var before = Lines().Select(l => (l.StartPoint, l.EndPoint)).ToList();

            // GetAwaiter().GetResult() waits synchronously and rethrows a failure directly rather
            // than as an AggregateException.
            var result = new ExtractorMethodHub().AlignToGrid(ids).GetAwaiter().GetResult();

            Assert.StartsWith("License failure: ", Assert.Single(result.ErrorMessages));
            Assert.False(result.Success);
            // Same ids, same ends and the same layer count of four: any entity or layer the job
            // made would break one of these.
            Assert.Equal(ids, HostSetup.ModelSpaceIds());
            Assert.Equal(before, Lines().Select(l => (l.StartPoint, l.EndPoint)));
            Assert.Equal(4, Layers.Cast<ObjectId>().Count());
        }

        [Fact]
        public void Settings_FileCreatedWithItsDefaults_WhenMissing_AndReadBack()
        {
            WithSettings(8, false, () =>
            {
                // Reads back what WithSettings just saved, proving the values round-trip through
                // the file.
                var read = new ModelCleanupSettingsService().setupModelCleanup;
                Assert.Equal((8, false), (read.FracPrecision, read.PreserveOgTraced));
                File.Delete(DirectoriesHelper.Setup_ModelCleanup_FilePath);
                // With the file gone, a new service writes the defaults 32 and true, and the next
                // line checks the exact JSON it produced.
                var created = new ModelCleanupSettingsService().setupModelCleanup;
                Assert.Equal((32, true), (created.FracPrecision, created.PreserveOgTraced));
                Assert.Equal("{\"FracPrecision\":32,\"PreserveOgTraced\":true}", File.ReadAllText(DirectoriesHelper.Setup_ModelCleanup_FilePath));
            });
        }

        [Fact]
        public void Grid_BothEndsOfEachLineSnapToTheNearestFraction()
        {
            var lines = new[]
            {
                new LineInfo { StartPoint = new Point2d(24.1613, -3.02), EndPoint = new Point2d(0.07, 7.97) },
                new LineInfo { StartPoint = new Point2d(1.01, 1.02), EndPoint = new Point2d(0.99, 1.04) },
            };
            // At 16 the step is 0.0625. For example, 24.1613 × 16 = 386.58, which rounds to 387,
            // giving 24.1875. Likewise 1.04 × 16 = 16.64 rounds to 17, giving 1.0625, while 0.99 ×
            // 16 = 15.84 rounds to 16, giving 1.0.
            DrawHelper.AlignLineInfosToGrid(lines, 16);
            Assert.Equal(new[] { new Point2d(24.1875, -3.0), new Point2d(0.0625, 8.0), new Point2d(1.0, 1.0), new Point2d(1.0, 1.0625) },
                lines.SelectMany(l => new[] { l.StartPoint, l.EndPoint }));
        }

        [Fact]
        public void TraceOverLine_OpenPolylineOnALockedLayer_GivesItsSegmentsOnly()
        {
            HostSetup.NewDocument();
            var outline = new Polyline();
            foreach (var v in new[] { new Point2d(0, 0), new Point2d(10, 0), new Point2d(10, 10) })
                outline.AddVertexAt(outline.NumberOfVertices, v, 0, 0, 0);
            HostSetup.AddLayer("Locked", locked: true);
            var id = HostSetup.Add(outline, "Locked");

            // The polyline stays on its locked layer and only the new lines are written, onto
            // Traced.
            DrawHelper.TraceOverLine(id, false, HostSetup.AddLayer("Traced"));

            // Ordered by end Y, the two segments are the whole result; no closing segment from
            // (10,10) back to (0,0) appears.
            Assert.Equal(new[] { (P(0, 0), P(10, 0)), (P(10, 0), P(10, 10)) },
                Lines().Select(l => (l.StartPoint, l.EndPoint)).OrderBy(o => o.Item2.Y));
            Assert.All(Lines(), l => Assert.Equal("Traced", l.Layer));
        }

        [Fact]
        public void PreserveOgTraced_KeepsTheOriginals_CopiesStayOnGrayAtgLayers_OnceEach()
        {
            // The walls and one original on the grid already, which its aligned copy must not overkill.
            var ids = Drawing().Take(2).Append(HostSetup.Add(new Line(P(0, 30), P(10, 30)), "OnGrid")).ToArray();
            // Only loose lines are collected, and no originals are deleted or moved, as in the
            // keep-originals mode.
            var lineInfos = DrawHelper.EntityInfosToLineInfos(EntityHelper.GetEntityInfos(true, typeof(Line), ids).ToArray());
            DrawHelper.AlignLineInfosToGrid(lineInfos, 32);
            DrawHelper.DrawLinesFromLineInfos(lineInfos, layerId: null, layerPrefix: "ATG-");
            OverkillCsharp.KillPointLines(0.000001);
            // The OnGrid copy snaps onto its unchanged original, yet the assert below finds every
            // original still present.
            OverkillCsharp.OverkillLines(ids, lineInfos.Select(s => s.objectId).Distinct().ToArray(), tol: 0.000001);

            Assert.DoesNotContain(ids, i => i.IsErased);
            // Single proves the two wall copies were reduced to one, still on the ATG- layer.
            var copy = Assert.Single(Lines(), l => l.Layer == "ATG-Walls");
            Assert.Equal((P(0, 0), P(10, 0)), (copy.StartPoint, copy.EndPoint));
            // Only the layer colour's red component is checked, for 128.
            Assert.Equal(128, HostSetup.Get<LayerTableRecord>(copy.LayerId).Color.Red);
        }
    }
}
