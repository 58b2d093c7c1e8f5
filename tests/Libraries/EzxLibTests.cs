using System;
using System.IO;
using System.Linq;
using System.Text;
using EzxLib;
using EzxLib.Models;
using Xunit;

namespace AcadBlockExtractor.Tests.Libraries
{
    // ImportEzx keeps its result in static state: its tests stay in this one class.
    public class EzxLibTests
    {
        private static EzxPart Plate(double y) => new EzxPart
        {
            JobName = "J1", PackageName = "P1", StructureName = "W1", MaterialName = "SPF",
            ElevationPoints = new[] { (0, y), (96, y), (96, y + 1.5), (0, y + 1.5) }.Select(p => new EzxPoint2d { X = p.Item1, Y = p.Item2 }).ToList(),
            PlanviewPoints = new[] { (0, 0), (96, 0), (96, 3.5), (0, 3.5) }.Select(p => new EzxPoint2d { X = p.Item1, Y = p.Item2 }).ToList(),
        };

        [Fact]
        public void OutputEzx_WritesAFileThatImportEzxReadsBack()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var export = new EzxR().OutputEzx(new[] { Plate(90), Plate(0) }, dir, "wall");
            var path = Path.Combine(dir, "wall.EZX");
            Assert.True(export.Success);
            Assert.StartsWith("<BellaTroData", Encoding.ASCII.GetString(export.EzxData));

            var res = new EzxR().ImportEzx(new[] { path });
            Directory.Delete(dir, true);

            Assert.True(res.ImportSuccess);
            var structure = Assert.Single(Assert.Single(Assert.Single(res.EzxJobs).EzxPackages).EzxStructures);
            Assert.Equal(("W1", 96.0, 91.5, 3.5), (structure.Name, structure.Length, structure.Height, structure.Depth));
            Assert.Equal(new[] { 0.0, 90.0 }, structure.Parts.Select(p => p.ElevationPoints.Min(e => e.Y)));
            Assert.All(structure.Parts, p => Assert.Equal(Tuple.Create(1.5, 3.5, 96.0), p.ThicknessWidthLength));
        }

        [Theory]
        [InlineData("<BellaTroData xmlns=\"http://www.cabinetvision.com\"><EzxParameters /><ArrayOfEzxPart><EzxPart><StructureName>W</StructureName></EzxPart></ArrayOfEzxPart></BellaTroData>")]
        [InlineData("<ArrayOfEzxPart><EzxPart><StructureName>W</StructureName></EzxPart></ArrayOfEzxPart>")]
        public void ImportEzx_ReadsEitherRootAndNamesJobAfterFile(string xml)
        {
            var res = new EzxR().ImportEzx(new[] { "Wall7.ezx" }, new MemoryStream(Encoding.UTF8.GetBytes(xml)));
            var job = Assert.Single(res.EzxJobs);
            Assert.Equal("Wall7", job.JobName);
            Assert.Single(Assert.Single(Assert.Single(job.EzxPackages).EzxStructures).Parts);
        }

        [Fact]
        public void ImportEzx_ReportsNoJobsForAMissingFile()
        {
            var res = new EzxR().ImportEzx(new[] { Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".ezx") });
            Assert.Empty(res.EzxJobs);
            Assert.Equal("No job data detected", res.ImportResponse);
        }
    }
}
