/*
 * Tests VirtekParser writing a markup file and reading it back with XmlSerializer. The output is
 * named after the given file with an .xml extension in the given folder. Any failure comes back as
 * a single error, not an exception.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using ViretkLib;
using ViretkLib.Models;
using Xunit;

namespace AcadBlockExtractor.Tests.Libraries
{
    public class VirtekParserTests
    {
        [Fact]
        public async Task OutputVtkLmc_WritesXmlNamedAfterTheFileThatReadsBack()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var root = new VIRTEKBUILDINGMATERIALMARKUPLANGUAGEFILE();
            root.HEADERDATA.JOBNAME = "Job7";
            root.STRUCTUREDATA.Add(new STRUCTUREDATA { STRUCTUREID = "W1", MEMBERQTY = 1 });
            // The structure lists its member by id, matching the MEMBERID of the member added
            // below.
            root.STRUCTUREDATA[0].MEMBERS.MEMBERID.Add("M1");
            var member = new MEMBERDATA { MEMBERID = "M1", NAME = "Stud" };
            member.LENGTH.Value = 92.625;
            root.MEMBERDATAS.Add(member);

            // "job7.dat" gives the output name job7.xml; the folder does not exist yet.
            var result = await new VirtekParser().OutputVtkLmc(root, "job7.dat", dir);

            Assert.False(result.HasErrors);
            VIRTEKBUILDINGMATERIALMARKUPLANGUAGEFILE back;
            using (var fs = File.OpenRead(Path.Combine(dir, "job7.xml")))
                back = (VIRTEKBUILDINGMATERIALMARKUPLANGUAGEFILE)new XmlSerializer(root.GetType()).Deserialize(fs);
            Directory.Delete(dir, true);
            Assert.Equal("Job7", back.HEADERDATA.JOBNAME);
            Assert.Equal("M1", Assert.Single(Assert.Single(back.STRUCTUREDATA).MEMBERS.MEMBERID));
            Assert.Equal(92.625, Assert.Single(back.MEMBERDATAS).LENGTH.Value);
            // UNITS was never set, so IMPERIAL comes back as its default.
            Assert.Equal("IMPERIAL", back.MEMBERDATAS[0].LENGTH.UNITS);
        }

        [Fact]
        public async Task OutputVtkLmc_ReportsAFailureAsOneError()
        {
            // GetTempFileName creates a real file, so a folder of that name cannot be used.
            var file = Path.GetTempFileName(); // a file where the folder should be
            var result = await new VirtekParser().OutputVtkLmc(new VIRTEKBUILDINGMATERIALMARKUPLANGUAGEFILE(), "job", file);
            File.Delete(file);
            // The failure comes back as exactly one error whose text starts with "Error.".
            Assert.StartsWith("Error.", Assert.Single(result.Errors));
        }
    }
}
