/*
 * Round-trips EzxR export and import of EZX XML, on disk and in memory. Exports build parts with
 * Plate and write a file named after the given name with the extension .EZX. Imports group parts
 * into jobs, packages and structures. The import result lives in static state, so each test reads
 * it right after its own ImportEzx call.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using EzxLib;
using EzxLib.Models;
using Xunit;

namespace AcadBlockExtractor.Tests.Libraries
{
    // ImportEzx keeps its result in static state: its tests stay in this one class.
    public class EzxLibTests
    {
        /// <summary>
        /// A plate 96 long and 1.5 high in elevation at height y, and 3.5 deep in plan view, always
        /// in job J1, package P1 and structure W1.
        /// </summary>
        private static EzxPart Plate(double y) => new EzxPart
        {
            JobName = "J1", PackageName = "P1", StructureName = "W1", MaterialName = "SPF",
            ElevationPoints = new[] { (0, y), (96, y), (96, y + 1.5), (0, y + 1.5) }.Select(p => new EzxPoint2d { X = p.Item1, Y = p.Item2 }).ToList(),
            PlanviewPoints = new[] { (0, 0), (96, 0), (96, 3.5), (0, 3.5) }.Select(p => new EzxPoint2d { X = p.Item1, Y = p.Item2 }).ToList(),
        };

        [Fact]
        public void OutputEzx_WritesAFileThatImportEzxReadsBack()
        {
            // A fresh GUID folder keeps runs apart; OutputEzx creates it and each test deletes it.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var export = new EzxR().OutputEzx(new[] { Plate(90), Plate(0) }, dir, "wall");
            var path = Path.Combine(dir, "wall.EZX");
            Assert.True(export.Success);
            // EzxData holds the same document as the file, checked here by its root element.
            Assert.StartsWith("<BellaTroData", Encoding.ASCII.GetString(export.EzxData));

            var res = new EzxR().ImportEzx(new[] { path });
            Directory.Delete(dir, true);

            Assert.True(res.ImportSuccess);
            var structure = Assert.Single(Assert.Single(Assert.Single(res.EzxJobs).EzxPackages).EzxStructures);
            // The plates span heights 0 to 91.5 (90 + 1.5), so the structure is 96 long, 91.5 high
            // and 3.5 deep.
            Assert.Equal(("W1", 96.0, 91.5, 3.5), (structure.Name, structure.Length, structure.Height, structure.Depth));
            // The parts were passed top first, yet they come back with the lowest first.
            Assert.Equal(new[] { 0.0, 90.0 }, structure.Parts.Select(p => p.ElevationPoints.Min(e => e.Y)));
            // Thickness comes from the 1.5 elevation height, width from the 3.5 plan depth, and
            // length from 96.
            Assert.All(structure.Parts, p => Assert.Equal(Tuple.Create(1.5, 3.5, 96.0), p.ThicknessWidthLength));
        }

        [Fact]
        public void OutputEzx_KeepsNonAsciiNamesInTheFileAndTheData()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var part = Plate(0);
            part.StructureName = "Mur-\u00c9t\u00e9";
            var export = new EzxR().OutputEzx(new[] { part }, dir, "wall");
            var saved = XDocument.Load(Path.Combine(dir, "wall.EZX"));
            var res = new EzxR().ImportEzx(new[] { Path.Combine(dir, "wall.EZX") });
            Directory.Delete(dir, true);

            Assert.Equal(part.StructureName, saved.Descendants("StructureName").Single().Value);
            // EzxData decodes as UTF-8 to the same name.
            Assert.Equal(part.StructureName, XDocument.Parse(Encoding.UTF8.GetString(export.EzxData)).Descendants("StructureName").Single().Value);
            Assert.Equal(part.StructureName, Assert.Single(Assert.Single(Assert.Single(res.EzxJobs).EzxPackages).EzxStructures).Name);
        }

        [Fact]
        public void ImportEzx_GivesSketchUpPartsOfOneLengthOneIdFromA()
        {
            var half = Plate(10);
            // Halving every X makes a 48-long plate between the two 96-long ones.
            half.ElevationPoints.ForEach(p => p.X /= 2);
            half.PlanviewPoints.ForEach(p => p.X /= 2);
            // An empty folder and the fourth argument, an exporter name, give data used only from
            // memory below.
            var export = new EzxR().OutputEzx(new[] { Plate(20), half, Plate(0) }, "", "wall", "BellaTro Exporter for SketchUp");

            // With a stream, the path only names the job; nothing is read from disk.
            var res = new EzxR().ImportEzx(new[] { "wall.ezx" }, new MemoryStream(export.EzxData));
            var structure = Assert.Single(Assert.Single(Assert.Single(res.EzxJobs).EzxPackages).EzxStructures);
            // In height order 0, 10 and 20, the two 96-long plates share id A and the 48-long one
            // gets B.
            Assert.Equal(new[] { "A", "B", "A" }, structure.Parts.Select(p => p.Optionals.PartId));
        }

        [Theory]
        [InlineData("<BellaTroData xmlns=\"http://www.cabinetvision.com\"><EzxParameters /><ArrayOfEzxPart><EzxPart><StructureName>W</StructureName></EzxPart></ArrayOfEzxPart></BellaTroData>")]
        [InlineData("<ArrayOfEzxPart><EzxPart><StructureName>W</StructureName></EzxPart></ArrayOfEzxPart>")]
        public void ImportEzx_ReadsEitherRootAndNamesJobAfterFile(string xml)
        {
            // Neither XML sets JobName, so the job is named after the file name without its
            // extension.
            var res = new EzxR().ImportEzx(new[] { "Wall7.ezx" }, new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            var job = Assert.Single(res.EzxJobs);
            Assert.Equal("Wall7", job.JobName);
            Assert.Single(Assert.Single(Assert.Single(job.EzxPackages).EzxStructures).Parts);
        }

        [Fact]
        public void ImportEzx_MakesEachFilesJobsOnce_AndAFailedImportAfterItIsNoSuccess()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            var paths = new[] { "A", "B" }.Select(j => Path.Combine(dir, j + ".ezx")).ToArray();
            foreach (var path in paths)
                File.WriteAllText(path, $"<ArrayOfEzxPart><EzxPart><JobName>{Path.GetFileNameWithoutExtension(path)}</JobName><StructureName>W</StructureName></EzxPart></ArrayOfEzxPart>");

            var res = new EzxR().ImportEzx(paths);
            Assert.True(res.ImportSuccess);
            // FileName holds the name with its extension but without the folder.
            Assert.Equal(new[] { "A A.ezx", "B B.ezx" }, res.EzxJobs.Select(j => j.JobName + " " + j.FileName));

            // C.ezx was never written, so this import finds nothing.
            res = new EzxR().ImportEzx(new[] { Path.Combine(dir, "C.ezx") });
            Directory.Delete(dir, true);
            // The earlier successful import does not carry over into this result.
            Assert.False(res.ImportSuccess);
            Assert.Equal("No job data detected", res.ImportResponse);
        }

        [Fact]
        public void ImportEzx_ReportsNoJobsForAMissingFile()
        {
            // A GUID name makes sure the file does not exist; the import reports no jobs instead
            // of throwing.
            var res = new EzxR().ImportEzx(new[] { Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ezx") });
            Assert.Empty(res.EzxJobs);
            Assert.Equal("No job data detected", res.ImportResponse);
        }
    }
}
