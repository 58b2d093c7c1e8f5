/*
 * Runs the steps of robotic layout preparation one at a time on a fresh document. Wall lines go
 * onto per-wall layers and block geometry is redrawn as plain lines. Block text is copied as
 * labels, then the blocks are erased and empty layers deleted. Private ExtractorMethodHub steps
 * are reached by reflection through Call, so the names and argument lists given here must match
 * those methods exactly. Layer names and the minimum length come from the saved
 * RloLayoutSettingsService values, so expected layers are built from them. Other tests cover
 * DoFullRloPrep refusing to run without a licence, a selection with no block references, and
 * copying the drawing to a new file that becomes active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.Helpers.Drawing;
using AcadBlockExtractor.Models;
using AcadBlockExtractor.Models.Setup.RloLayout;
using AcadBlockExtractor_UI.Helpers.Drawing;
using AutoCADStandIn;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Xunit;

namespace AcadBlockExtractor.Tests.AcadBlockExtractor
{
    /// <summary>Robotic layout preparation (RLO) on the AutoCAD stand-in: the steps behind DoFullRloPrep's licence block.</summary>
    [Collection("Acad")]
    public class RloJobTests
    {
        static Point3d P(double x, double y) => new Point3d(x, y, 0);
        /// <summary>
        /// Puts the line on the named layer, using the layer id AddLayer returns.
        /// </summary>
        static Line Ln(double x0, double y0, double x1, double y1, string layer) => new Line(P(x0, y0), P(x1, y1)) { LayerId = HostSetup.AddLayer(layer) };
        static MText Tx(string text, double x, double y) => new MText { Contents = text, Location = P(x, y) };
        /// <summary>
        /// Finds a private instance method by name and casts its result; GetMethod returns null for
        /// a missing name and throws on overloads, so either breaks every call.
        /// </summary>
        static T Call<T>(ExtractorMethodHub hub, string name, params object[] args) =>
            (T)typeof(ExtractorMethodHub).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(hub, args);

        [Fact]
        public async Task RloSteps_RedrawWallLinesOnWallLayers_CopyLabels_DeleteBlocksAndEmptyLayers()
        {
            var s = new RloLayoutSettingsService().setupRloLayout;
            // Twice the minimum length, and at least 2, so a full-length line is always longer
            // than the minimum and a half-length one is no longer than a full one.
            var len = Math.Max(s.AutoLayerMinLength, 1) * 2;
            HostSetup.NewDocument();
            // Wall 12: its longest line is on the primary-side layer. Wall 7, standing at (200,0)
            // turned 90°: its primary line is shorter than a stud line, so it gets no layer of its
            // own. "Note" holds no lines.
            HostSetup.DefineBlock("Wall12", null, Ln(0, 0, len, 0, s.WallPrimarySideKey), Ln(0, 4, len / 2, 4, "Studs"), Tx("12", 1, 2));
            HostSetup.DefineBlock("Wall7", null, Ln(0, 20, len / 2, 20, s.WallPrimarySideKey), Ln(0, 24, len, 24, "Studs"), Tx("7", 1, 22));
            HostSetup.DefineBlock("Note", null, Tx("9", 50, 50));
            // The names lie on layer 0, locked: their labels are read from them, never written.
            HostSetup.Get<LayerTableRecord>(HostSetup.AddLayer("0")).IsLocked = true;
            // Wall7 goes in at (200,0) turned a quarter turn; the other two sit at the origin. All
            // three go on layer Blocks, so that layer empties once they are erased.
            var blocks = new[] { "Wall12", "Wall7", "Note" }.Select(b => HostSetup.Insert(b, b == "Wall7" ? P(200, 0) : Point3d.Origin, b == "Wall7" ? Math.PI / 2 : 0, layer: "Blocks")).ToArray();
            // A line of the drawing on the primary-side layer crossing wall 12 is no block: it stays.
            var crossing = HostSetup.Add(new Line(P(len / 3, -5), P(len / 3, 5)), s.WallPrimarySideKey);
            var selection = blocks.Append(crossing).ToArray();

            var hub = new ExtractorMethodHub();
            // Only block references become infos, so the crossing line in the selection is left
            // out here.
            var infos = BlockHelper.GetBlockInfos(EntityHelper.GetEntityInfos(true, typeof(BlockReference), selection)).ToArray();
            var layered = await Call<Task<ProcessingResult>>(hub, "LayerByWall", infos, s.AutolayerPrefix, s.WallPrimarySideKey,
                s.WallsAutolayerName, s.WallsAutolayerColor, s.AutoLayerMinLength);
            Assert.True(layered.Success, layered.ErrorMessageText);
            // Returns the block infos it redrew; these are the ones deleted below.
            var drawnOver = Call<EntityInfo[]>(hub, "DrawLinesOverBlockInfos", new object[] { infos });
            var labelLayer = LayerHelper.CreateNewLayer(s.LabelsLayerName, "Charcoal");
            // Every MText inside the selected blocks becomes a label, including the one in Note.
            foreach (var text in BlockHelper.GetBlockEntitiesInfos(typeof(MText), selection))
                LabelsHelper.CreateLabel(text, labelLayer, s.TextHeight);
            foreach (var block in drawnOver)
                EntityHelper.DeleteEntity(block);
            // Run after the blocks are erased, so Blocks is empty by then.
            LayerHelper.DeleteAllEmptyLayers();

            Assert.All(blocks, b => Assert.True(b.IsErased));
            var drawn = HostSetup.ModelSpaceIds().Select(HostSetup.Get<Entity>).ToList();
            // Rounding to 6 places absorbs the floating error from the quarter-turn rotation.
            double R(double v) => Math.Round(v, 6);
            // Sorting by start x then y gives a fixed order. Wall7's stud line (0,24) turns to
            // (-24,0) and moves to (176,0), and its primary line from (0,20) lands at x=180.
            var lines = drawn.OfType<Line>().Where(l => l.ObjectId != crossing)
                .Select(l => (l.Layer, R(l.StartPoint.X), R(l.StartPoint.Y), R(l.EndPoint.X), R(l.EndPoint.Y))).OrderBy(o => o.Item2).ThenBy(o => o.Item3);
            // Each line stands where its block shows it.
            Assert.Equal(new[]
            {
                (s.AutolayerPrefix + "12", 0.0, 0.0, len, 0.0),
                (s.WallsAutolayerName, 0.0, 4.0, len / 2, 4.0),
                (s.WallsAutolayerName, 176.0, 0.0, 176.0, len),
                (s.WallsAutolayerName, 180.0, 0.0, 180.0, len / 2),
            }, lines);
            var labels = drawn.OfType<DBText>().Where(t => t.Layer == s.LabelsLayerName).ToList();
            // Labels come out in block order: Wall12, Wall7, then Note.
            Assert.Equal(new[] { "12", "7", "9" }, labels.Select(t => t.TextString));
            // The turned wall's name, 0.12 wide and 0.2 high at (1,22) in its block, is labelled from its centre.
            Assert.Equal((178.1, 1.06, R(Math.PI / 2)), (R(labels[1].Position.X), R(labels[1].Position.Y), R(labels[1].Rotation)));
            // Names of all layers left in the active drawing's layer table.
            var layers = HostSetup.Get<LayerTable>(Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Database.LayerTableId).Cast<ObjectId>()
                .Select(HostSetup.Get<LayerTableRecord>).Select(l => l.Name);
            // "Blocks" held only the blocks: gone. "Studs" is still used by the walls' block definitions: kept.
            Assert.Equal(new HashSet<string> { "0", s.AutolayerPrefix + "12", s.LabelsLayerName, s.WallPrimarySideKey, s.WallsAutolayerName, "Studs" }, new HashSet<string>(layers));
        }

        [Fact]
        public async Task DoFullRloPrep_ReturnsTheLicenceFailure_AndLeavesTheBlocks()
        {
            HostSetup.NewDocument();
            HostSetup.DefineBlock("Wall", null, Ln(0, 0, 100, 0, "0"), Tx("1", 1, 2));
            var block = HostSetup.Insert("Wall", Point3d.Origin);

            // Without a valid licence the call stops early with one error and changes nothing in
            // the drawing.
            var result = await new ExtractorMethodHub().DoFullRloPrep(new[] { block });

            Assert.StartsWith("License failure: ", Assert.Single(result.ErrorMessages));
            Assert.False(block.IsErased);
            // Only the inserted block remains in model space.
            Assert.Single(HostSetup.ModelSpaceIds());
        }

        [Fact]
        public void SelectionWithoutBlockReferences_GivesNoBlocksAndNoLabels()
        {
            HostSetup.NewDocument();
            var ids = new[] { HostSetup.Add(new Line(P(0, 0), P(100, 0))), HostSetup.Add(Tx("12", 1, 2)) };

            // DoFullRloPrep returns null on this empty list, before anything is drawn.
            Assert.Empty(EntityHelper.GetEntityInfos(true, typeof(BlockReference), ids));
            // The MText is loose in model space, not inside a block, so no labels come from it.
            Assert.Empty(BlockHelper.GetBlockEntitiesInfos(typeof(MText), ids));
        }

        [Fact]
        public void CopyAndReopenDocument_LeavesTheRloCopyActive()
        {
            // The RLO folder under this root does not exist yet; the copy has to create it.
            var root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var folder = Path.Combine(root, "RLO");
            var original = HostSetup.NewDocument("Plan.dwg");
            HostSetup.Add(new Line(P(0, 0), P(10, 0)), "Walls");
            try
            {
                // The suffix " (RLO)" goes between the drawing's name and its .dwg extension.
                FileHelper.CopyAndReopenDocument(folder, " (RLO)");

                var active = Autodesk.AutoCAD.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                Assert.NotSame(original, active);
                // Plan.dwg plus the suffix gives Plan (RLO).dwg inside the RLO folder.
                Assert.Equal(Path.Combine(folder, "Plan (RLO).dwg"), active.Name);
                Assert.True(File.Exists(active.Name));
                // The copy keeps the line and its layer, so the drawing's contents are carried
                // over.
                Assert.Equal("Walls", HostSetup.Get<Entity>(Assert.Single(HostSetup.ModelSpaceIds())).Layer);
                // No alert was raised along the way.
                Assert.Empty(HostSetup.Alerts);
            }
            finally { Directory.Delete(root, true); }
        }
    }
}
