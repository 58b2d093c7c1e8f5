/*
 * Runs block data extraction against four studs and two plates on the AutoCADStandIn host. It
 * covers clockwise numbering of the LABEL attributes, the summary tables and spreadsheets, and the
 * LMC and EZX export files, each read back and checked value by value. xUnit makes a new instance
 * per test, so the constructor builds a fresh drawing and temporary folder, and Dispose restores
 * the extraction settings file and deletes the folder. Several tests reach the hub's own helpers
 * by reflection, so settings one step persists are what the next step reads. Smaller tests pin
 * part geometry, connection label placement, the status list, missing table properties and the
 * licence refusal of every entry point.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.BusinessLogic.FileOutputs.Machinery;
using AcadBlockExtractor.Helpers;
using AcadBlockExtractor.Helpers.Dex;
using AcadBlockExtractor.Helpers.Drawing;
using AcadBlockExtractor.Models;
using AcadBlockExtractor.Models.MyObjects;
using AcadBlockExtractor.Models.Setup.ExtractionOutput;
using AutoCADStandIn;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ClosedXML.Excel;
using EzxLib.Models;
using ViretkLib.Models;
using Xunit;

namespace AcadBlockExtractor.Tests.AcadBlockExtractor
{
    /// <summary>Block data extraction (DEX) behind the licence blocks, on a drawing of studs and plates.</summary>
    [Collection("Acad")]
    public class DexJobTests : IDisposable
    {
        /// <summary>
        /// The same path the add-in reads its extraction settings from, so each test must leave it
        /// as it found it.
        /// </summary>
        static readonly string SettingsFile = DirectoriesHelper.Setup_DataExtractOutput_FilePath;
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the file before the
        /// constructor deletes it. Null means no file existed, and Dispose then deletes rather than
        /// writes.
        /// </summary>
        readonly string saved = File.Exists(SettingsFile) ? File.ReadAllText(SettingsFile) : null;
        /// <summary>
        /// A new GUID per instance keeps each test's output in a folder of its own, which Dispose
        /// removes with its contents.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        readonly ExtractorMethodHub hub;
        readonly Dictionary<string, ObjectId> blocks;
        readonly ObjectId[] ids;

        public DexJobTests()
        {
            // Every test starts with no settings file, so the persist step builds the block list
            // from the drawing itself.
            File.Delete(SettingsFile);
            Directory.CreateDirectory(folder);
            hub = new ExtractorMethodHub();
            blocks = Drawing();
            ids = blocks.Values.ToArray();
        }

        public void Dispose()
        {
            if (saved == null) File.Delete(SettingsFile); else File.WriteAllText(SettingsFile, saved);
            Directory.Delete(folder, true);
        }

        static Point3d P(double x, double y) => new Point3d(x, y, 0);
        /// <summary>The hub's own long-lived helper of that type.</summary>
        T Hub<T>() => (T)hub.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Single(f => f.FieldType == typeof(T)).GetValue(hub);

        static Polyline Rect(double w, double h, string layer)
        {
            // The rectangle runs from the local origin to (w,h); AddLayer supplies the layer the
            // tests name.
            var p = new Polyline { Closed = true, LayerId = HostSetup.AddLayer(layer) };
            foreach (var c in new[] { P(0, 0), P(w, 0), P(w, h), P(0, h) }) p.AddVertexAt(p.NumberOfVertices, new Point2d(c.X, c.Y), 0, 0, 0);
            return p;
        }

        /// <summary>Studs N, E, S, W (W turned a quarter) and plates NE, SW around the origin, on three
        /// layers; the stud's "wall depth" and the plate's "length" are not in Title Case.</summary>
        static Dictionary<string, ObjectId> Drawing()
        {
            HostSetup.NewDocument("Job.dwg");
            // "?" is the default text each inserted label starts with; the licence test relies on
            // it staying unchanged.
            var label = new AttributeDefinition { Tag = "LABEL", Position = P(1, 0.5), TextString = "?" };
            HostSetup.DefineBlock("Stud", new Dictionary<string, object> { ["Length"] = 0.0, ["Material"] = "2x4", ["wall depth"] = 3.5 }, Rect(1, 1, "Stud-Outline"), label);
            // Plate gets its own copy of the attribute definition instead of sharing the Stud's
            // object.
            HostSetup.DefineBlock("Plate", new Dictionary<string, object> { ["length"] = 0.0, ["Material"] = "2x6" }, Rect(1, 1, "Plate-Outline"), (Entity)label.Clone());
            // Each stud carries its own length both as the Length property and as the width of its
            // outline rectangle.
            ObjectId Stud(double x, double y, double len, double turn = 0) => HostSetup.Insert("Stud", P(x, y), turn, new Dictionary<string, object> { ["Length"] = len },
                geometry: new Entity[] { Rect(len, 1.5, "Stud-Outline") }, layer: "Walls");
            ObjectId Plate(double x, double y, string layer) => HostSetup.Insert("Plate", P(x, y), properties: new Dictionary<string, object> { ["length"] = 48.0 },
                geometry: new Entity[] { Rect(48, 1.5, "Plate-Outline") }, layer: layer);
            // Dictionary order N, E, S, W, NE, SW is also the order of ids, which the EZX test's
            // expected list follows.
            return new Dictionary<string, ObjectId>
            {
                ["N"] = Stud(0, 100, 96), ["E"] = Stud(100, 0, 96), ["S"] = Stud(0, -100, 92.625), ["W"] = Stud(-100, 0, 92.625, Math.PI / 2),
                ["NE"] = Plate(50, 50, "Plates"), ["SW"] = Plate(-50, -50, "Framing"),
            };
        }

        /// <summary>
        /// Single throws unless the reference holds exactly one attribute.
        /// </summary>
        static string Label(ObjectId id) => HostSetup.Get<BlockReference>(id).AttributeCollection.Cast<ObjectId>().Select(HostSetup.Get<AttributeReference>).Single().TextString;
        /// <summary>
        /// Row 0 holds the title and becomes the key, so each value array starts at the header row;
        /// cells are read as text.
        /// </summary>
        static Dictionary<string, string[][]> Tables() => HostSetup.ModelSpaceIds().Select(HostSetup.Get<Entity>).OfType<Table>().ToDictionary(t => t.Cells[0, 0].TextString,
            t => Enumerable.Range(1, t.Rows.Count - 1).Select(r => Enumerable.Range(0, t.Columns.Count).Select(c => t.Cells[r, c].TextString).ToArray()).ToArray());

        /// <summary>
        /// Uses the hub's own settings service, so what it persists is what the hub's other helpers
        /// see.
        /// </summary>
        Task<CustomBlockInfo[]> Persist() => Hub<ExtractionOutputSettingsService>().PersistBlockNamesToCustomBlockInfos(
            BlockHelper.GetBlockInfos(EntityHelper.GetEntityInfos(true, typeof(BlockReference), ids)).ToArray());

        /// <summary>AddTables2Drawing's steps after its licence block, with the hub's own helpers.</summary>
        async Task<ProcessingResult> AddTables(string dir)
        {
            var cbis = await Persist();
            // Types disabled in the persisted settings are dropped here, before any table is
            // built.
            return Hub<TablesHelper>().AddTables2Drawing(cbis.Where(w => w.Enabled).ToArray(), ids, Active.Database, "Job", dir);
        }

        [Fact]
        public async Task Job_NumbersClockwise_TablesAndSpreadsheetsHoldTheBlocksValues_LmcFileMatchesTheDrawing()
        {
            // Calling the helper directly skips the licence check that the hub's NumberClockwise
            // fails on in EntryPoints_ReturnTheLicenceFailure.
            var numbered = Hub<LabelsHelper>().NumberClockwise(Active.Database, blocks["E"], ids);
            Assert.True(numbered.Success, numbered.ErrorMessageText);
            // The result matches a clockwise sweep around the origin, the blocks' mean position,
            // starting at E. That gives E (0°), S (−90°), W (180°), N (90°). For plates, SW at
            // −135° comes before NE at 45°, which lies 315° clockwise from the start.
            Assert.Equal(new[] { "S01", "S02", "S03", "S04", "P01", "P02" }, new[] { "E", "S", "W", "N", "SW", "NE" }.Select(k => Label(blocks[k])));

            var dir = Path.Combine(folder, "DEX", "Job");
            Directory.CreateDirectory(dir);
            Assert.True((await AddTables(dir)).Success);
            var tables = Tables();
            Assert.Equal(new[] { "Job (Stud)", "Job (Plate)" }, tables.Keys);
            // "wall depth" comes out as "Wall Depth". The stud lengths sum to 96 + 92.625 + 92.625
            // + 96 = 377.25, or 31.4375 feet, which the total shows as 32 Lf.
            Assert.Equal(new[] { "Id,Count,Length,Material,Wall Depth", "S01,1,96,2x4,3.5", "S02,1,92.625,2x4,3.5", "S03,1,92.625,2x4,3.5",
                "S04,1,96,2x4,3.5", "TOTAL-->,4,32 Lf.,," }, tables["Job (Stud)"].Select(r => string.Join(",", r)));
            // Two 48 plates make 96, or 8 feet. The empty last cell is Material, which has no
            // total.
            Assert.Equal(new[] { "Id,Count,Length,Material", "P01,1,48,2x6", "P02,1,48,2x6", "TOTAL-->,2,8 Lf.," }, tables["Job (Plate)"].Select(r => string.Join(",", r)));
            using (var book = new XLWorkbook(Path.Combine(dir, "Job (Plate).xlsx")))
            {
                // The sheet mirrors the table one row lower: row 1 is the title, and table row 3
                // (P02) is sheet row 4.
                var sheet = book.Worksheet("AcadTable");
                Assert.Equal(("Job (Plate)", "P02", "48", "8 Lf."), (sheet.Cell(1, 1).GetString(), sheet.Cell(4, 1).GetString(), sheet.Cell(4, 3).GetString(), sheet.Cell(5, 3).GetString()));
            }

            var parts = await new BuildPartHelper().GetBuildPartsAsync(Active.Database, ids, "Form Board");
            var written = await new VirtekLmc().OutputVtk((BuildPart[])parts.Content, "Job", dir, "1.2");
            Assert.True(written.Success, written.ErrorMessageText);
            VIRTEKBUILDINGMATERIALMARKUPLANGUAGEFILE lmc;
            using (var fs = File.OpenRead(Path.Combine(dir, "Job.xml")))
                lmc = (VIRTEKBUILDINGMATERIALMARKUPLANGUAGEFILE)new XmlSerializer(typeof(VIRTEKBUILDINGMATERIALMARKUPLANGUAGEFILE)).Deserialize(fs);
            // All six blocks land in one structure.
            Assert.Equal(6.0, Assert.Single(lmc.STRUCTUREDATA).MEMBERQTY);
            // Members are listed plates first, by id, with length × width × height; the 1.5 height
            // matches the outline rectangles.
            Assert.Equal(new[] { "1-1,P01 Plate 2x6 48x6x1.5", "1-2,P02 Plate 2x6 48x6x1.5", "1-3,S01 Stud 2x4 96x3.5x1.5", "1-4,S02 Stud 2x4 92.625x3.5x1.5",
                "1-5,S03 Stud 2x4 92.625x3.5x1.5", "1-6,S04 Stud 2x4 96x3.5x1.5" },
                lmc.MEMBERDATAS.Select(m => $"{m.MEMBERID} {m.TYPE} {m.DESCRIPTION} {m.LENGTH.Value}x{m.ACTUALWIDTH.Value}x{m.ACTUALHEIGHT.Value}"));
        }

        [Fact]
        public async Task EzxExporter_WritesTheEzxFileForTheSelection()
        {
            // Persisting first gives the export a settings file that already names both block
            // types.
            await Persist();
            var result = await new EzxExporter().OutputEzxFileAsync(Active.Database, ids, folder, "Job", false, "Form Board");

            Assert.True(result.Success, result.ErrorMessageText);
            BellaTroData ezx;
            using (var fs = File.OpenRead(Path.Combine(folder, "Job.ezx")))
                ezx = (BellaTroData)new XmlSerializer(typeof(BellaTroData)).Deserialize(fs);
            // X span is the part's length, except W: turned a quarter, its elevation spans only
            // its 1.5 thickness in X.
            Assert.Equal(new[] { "Stud 2x4 96 -3.5", "Stud 2x4 96 -3.5", "Stud 2x4 92.625 -3.5", "Stud 2x4 1.5 -3.5", "Plate 2x6 48 -6", "Plate 2x6 48 -6" },
                ezx.ArrayOfEzxPart.Select(p => $"{p.PartTypeName} {p.MaterialName} {p.ElevationPoints.Max(e => e.X) - p.ElevationPoints.Min(e => e.X)} {p.PlanviewPoints.Min(e => e.Y)}"));
            Assert.All(ezx.ArrayOfEzxPart, p => Assert.Equal(("Job", "1"), (p.JobName, p.StructureName)));
        }

        [Fact]
        public async Task EntryPoints_ReturnTheLicenceFailure_AndLeaveTheDrawingAndFolderAsTheyWere()
        {
            // Each call goes through the hub's entry point, so each meets its licence check.
            var results = new[]
            {
                await hub.NumberClockwise(Active.Database, blocks["E"], ids),
                await hub.AddTables2Drawing(ids, Active.Database, "Job", folder),
                await hub.OutputVtkLmcFile(Active.Database, ids, folder, "Job", "Form Board", "1.2"),
                await hub.OutputEzxFile(Active.Database, ids, folder, "Job", true, "Form Board"),
            };

            // Exactly one message per call, and it is the licence failure.
            Assert.All(results, r => Assert.StartsWith("License failure: ", Assert.Single(r.ErrorMessages)));
            Assert.All(ids, id => Assert.Equal("?", Label(id)));
            Assert.Empty(Tables());
            // Not even an empty subfolder may be created before the refusal.
            Assert.Empty(Directory.GetFileSystemEntries(folder));
        }

        [Fact]
        public async Task Settings_BlockNamesPersistedOnce_ChangesSavedElsewhereAreUsedAndKept_DisabledTypeLeftOut()
        {
            // The numbering step's and the tables step's long-lived services both meet the two types.
            Hub<LabelsHelper>().NumberClockwise(Active.Database, blocks["E"], ids);
            // By now two long-lived services have met both types; the assert below shows they were
            // listed only once.
            await Persist();
            var page = new ExtractionOutputSettingsService();
            Assert.Equal(new[] { "Stud", "Plate" }, page.setupExtractionOutput.CustomBlockInfos.Select(c => c.BlockName));

            // The settings page disables Plate; the next run leaves it out and keeps it disabled.
            page.setupExtractionOutput.CustomBlockInfos[1].Enabled = false;
            // Saved by a separate service instance, as a settings page would. The next run's
            // results show the hub's own service reads this change.
            page.SaveAppSettings();
            Hub<LabelsHelper>().NumberClockwise(Active.Database, blocks["E"], ids);
            Assert.True((await AddTables(folder)).Success);

            Assert.Equal(new[] { "Job (Stud)" }, Tables().Keys);
            // A fresh service reads Plate still disabled, so persisting the drawing's names again
            // did not re-enable it.
            Assert.Equal(new[] { true, false }, new ExtractionOutputSettingsService().setupExtractionOutput.CustomBlockInfos.Select(c => c.Enabled));
            var parts = (BuildPart[])(await new BuildPartHelper().GetBuildPartsAsync(Active.Database, ids, "Form Board")).Content;
            // The build parts leave the disabled plates out too, not just the tables.
            Assert.Equal(new[] { "S01", "S02", "S03", "S04" }, parts.Select(p => p.PartId).OrderBy(o => o));

            // A settings file holding null: a new service persists the names onto its defaults.
            File.WriteAllText(SettingsFile, "null");
            var blockInfos = BlockHelper.GetBlockInfos(EntityHelper.GetEntityInfos(true, typeof(BlockReference), ids)).ToArray();
            // With "null" on disk, the block names are still persisted, onto the default settings.
            Assert.Equal(new[] { "Stud", "Plate" }, (await new ExtractionOutputSettingsService().PersistBlockNamesToCustomBlockInfos(blockInfos)).Select(c => c.BlockName));
        }

        static BuildPart Part(string id, params (double X, double Y)[] outline)
        {
            // Only the boundary is filled in, which is all the geometry properties checked below
            // read.
            var part = new BuildPart { PartId = id, IsCutable = true, BlockInfo = new BlockInfo() };
            part.BlockInfo.BoundaryPoints.AddRange(outline.Select(p => new PlotPoint_Cm(p.X, p.Y)));
            return part;
        }

        [Fact]
        public void BuildPart_TurnedRectangleFindsItsOtherSideAndEnd_OverlappingMarksLeaveNoFalseGap()
        {
            // 10 x 2 turned 30°, its far corner 0.0001 off.
            var turned = Part("T", (0, 0), (8.6603, 5), (7.6602, 6.7321), (-1, 1.7321));
            // The corners are 10 × (cos 30°, sin 30°) and 2 × (−sin 30°, cos 30°), with 7.6602 in
            // place of 7.6603. The far long side still comes out as running from −1 to 7.6602 in
            // X.
            Assert.Equal(new[] { 7.6602, -1 }, turned.SecondarySide.EndPoints.Select(p => p.X).OrderByDescending(x => x));
            Assert.Equal(new[] { 8.6603, 7.6602 }, turned.SecondaryEnd.EndPoints.Select(p => p.X).OrderByDescending(x => x));

            // Marks 8 to 12 and 9 to 13 along a 50 long part.
            var part = Part("P", (0, 0), (50, 0), (50, 1.5), (0, 1.5));
            part.AttachedInfos_Primary.Add(new AttachmentInfo { FixedDistToCenter = 10, FixedWidth = 4 });
            part.AttachedInfos_Primary.Add(new AttachmentInfo { FixedDistToCenter = 11, FixedWidth = 4 });
            // Marks of width 4 centred at 10 and 11 cover 8–12 and 9–13. Merged they cover 8–13,
            // leaving open space 0–8 and 13–50, with no gap between 12 and 9.
            Assert.Equal(new[] { (0.0, 8.0), (13.0, 50.0) }, part.OpenMarkSpace.Select(s => (s.EndPoints[0].X, s.EndPoints[1].X)));
        }

        [Fact]
        public async Task ConnectionLabels_EachNudgedTowardTheMiddleOfItsOwnPart()
        {
            // A 96 long part meets a 48 long one at 60 along the first and 30 along the second.
            var parts = new[] { Part("A", (0, 0), (96, 0), (96, 1.5), (0, 1.5)), Part("B", (0, 0), (48, 0), (48, 1.5), (0, 1.5)) };
            // Both attachments share these intersection points, marking them as one joint.
            var joint = new[] { new PlotPoint_Cm(5, 5), new PlotPoint_Cm(5, 6.5) };
            parts[0].AttachedInfos_Primary.Add(new AttachmentInfo { FixedDistToCenter = 60, IntersectionPoints = joint });
            parts[1].AttachedInfos_Primary.Add(new AttachmentInfo { FixedDistToCenter = 30, IntersectionPoints = joint });

            // AddConnectionIds is private and reached by name. If it is renamed, GetMethod returns
            // null and this line throws; if it stops returning a Task, the cast fails.
            await (Task)typeof(BuildPartHelper).GetMethod("AddConnectionIds", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(new BuildPartHelper(), new object[] { parts });

            // Both past their part's middle, so both move back: by a third and a quarter of 1.125.
            Assert.Equal((60 - 0.375, 30 - 0.28125), (Assert.Single(parts[0].AttachedInfos_FixedLabels).DistToCenter, Assert.Single(parts[1].AttachedInfos_FixedLabels).DistToCenter));
        }

        [Fact]
        public void ActivityHub_BuiltOffAnyContext_ListsStatusesAtOnceAndInOrder()
        {
            // A long run's statuses, a clear and two more, reported from a thread with no context.
            string[] listed = null;
            // A new thread has no synchronization context, so any update the hub posted to one
            // would never arrive before Join returns.
            var reporter = new Thread(() =>
            {
                // The true argument allows a non-public constructor.
                var statuses = (ActivityHub)Activator.CreateInstance(typeof(ActivityHub), true);
                for (int i = 0; i < 1000; i++) statuses.UpdateStatus("step " + i);
                statuses.ClearStatuses();
                statuses.UpdateStatus("a");
                statuses.UpdateStatus("b", uppercase: true);
                listed = statuses.ActivityItems.Select(a => a.ActivityName).ToArray();
            });
            reporter.Start();
            reporter.Join();
            // The 1000 earlier steps were cleared. The newest status is listed first, and
            // uppercase applies only to "b".
            Assert.Equal(new[] { "B", "a" }, listed);
        }

        [Fact]
        public async Task BuildPart_HalfTurnEitherWay_SameOrigin_PartIdReadFromAttributeOnALockedLayer()
        {
            // Two studs turned +180° and -180°, their labels on the locked layer 0.
            var turned = new[] { Math.PI, -Math.PI }.Select((turn, i) => HostSetup.Insert("Stud", P(200 + 100 * i, 0), turn, new Dictionary<string, object> { ["Length"] = 48.0 },
                new Dictionary<string, string> { ["LABEL"] = "T" + i }, new Entity[] { Rect(48, 1.5, "Stud-Outline") }, "Walls")).ToArray();
            // The layer is locked after the labels are inserted, so reading the part id must not
            // need write access.
            HostSetup.Get<LayerTableRecord>(Active.Database.LayerZero).IsLocked = true;
            var stud = new CustomBlockInfo { BlockName = "Stud", BlockAlias = "Stud", PartIdAttTag_Holder = "LABEL" };

            var parts = new List<BuildPart>();
            // Every reference is opened for read inside one transaction that the using block
            // disposes.
            using (var tr = Active.Database.TransactionManager.StartTransaction())
                foreach (var id in turned)
                    parts.Add(await new BlockHelper().BlockToBuildPart((BlockReference)tr.GetObject(id, OpenMode.ForRead), stud, tr));

            Assert.Equal(new[] { "T0", "T1" }, parts.Select(p => p.PartId));
            // Inward, a half-turned stud's origin is its insertion point, the boundary's upper right corner.
            Assert.All(parts.Select((p, i) => (p, x: 200.0 + 100 * i)), o => Assert.Equal((o.x, 0.0), (Math.Round(o.p.MyZeroOrigin.X, 3), Math.Round(o.p.MyZeroOrigin.Y, 3))));
        }

        [Fact]
        public void Tables_MissingPropertyLeftBlankAndUntotalled_TypeWithoutPropertyNamesStillListed()
        {
            // Plate has a "length" property but no Height or Depth, and Height is asked to be
            // totalled as well.
            var plate = new CustomBlockInfo { BlockName = "Plate", BlockAlias = "Plate", PropNames = "Height,Depth,Length", PropsToTotal = "Length,Height", PartIdAttTag_Holder = "LABEL" };
            var stud = new CustomBlockInfo { BlockName = "Stud", BlockAlias = "Stud", PartIdAttTag_Holder = "LABEL" };

            // A fresh TablesHelper, not the hub's, and no numbering beforehand, so every label is
            // still "?".
            var result = new TablesHelper().AddTables2Drawing(new[] { plate, stud }, ids, Active.Database, "Job", folder);

            Assert.True(result.Success, result.ErrorMessageText);
            var tables = Tables();
            // Both plates share the label "?" and form one row with count 2. "Length" finds the
            // block's "length", while Height and Depth stay blank and Height gets no total.
            Assert.Equal(new[] { "Id,Count,Height,Depth,Length", "?,2,,,48", "TOTAL-->,2,,,8 Lf." }, tables["Job (Plate)"].Select(r => string.Join(",", r)));
            // With no property names, only Id and Count columns remain; the four studs share one
            // row.
            Assert.Equal(new[] { "Id,Count", "?,4" }, tables["Job (Stud)"].Select(r => string.Join(",", r)));
            Assert.True(File.Exists(Path.Combine(folder, "Job (Stud).xlsx")));
        }
    }
}
