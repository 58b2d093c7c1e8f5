using GeometryHelper;
using GeometryHelper.Models;

using NamespaceHelper;
using NumberHelper;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

using EzxLib.Models;
using static EzxLib.Models.Handlers;

namespace EzxLib
{
    /// <summary>
    /// Handles importing and exporting .ezx files.
    /// </summary>
    public class EzxR
    {
        /// <summary>
        /// Every import reader in this class decodes input as Latin-1.
        /// </summary>
        private const string ImportEncodingName = "ISO-8859-1";
        private GeometryHelp geometryHelp = new GeometryHelp();
        private NumHelp numHelp = new NumHelp();

        /// <summary>
        /// The fractional limit the resulting measurements will be rounded to.
        /// </summary>
        public int FractionalPrecision { get; set; } = 64;
        /// <summary>
        /// Import .EZX files.
        /// </summary>
        /// <param name="filepaths"></param>
        /// <returns></returns>
        public ImportResult ImportEzx(string[] filepaths, Stream stream = null)
        {
            try
            {
                // The previous result object is reused, so its success flag, jobs and cut runs from
                // the last import are cleared first.
                _importResult.ImportSuccess = false;
                _importResult.EzxJobs.Clear();
                if (_importResult.CutRuns != null && _importResult.CutRuns.CutRun != null && _importResult.CutRuns.CutRun.Any())
                {
                    _importResult.CutRuns.CutRun.Clear();
                }
                _importResult.CutRuns.CutRun.Clear();
                // This has to be cleared before any file is read, because every deserializer
                // appends to this shared list.
                _ezxParts.Clear();

                // Both null means there is nothing to read. A stream with a null filepaths array
                // still reaches the Length check below, which throws and is caught, so the method
                // returns null.
                if (filepaths == null && stream == null)
                {
                    return _importResult;
                }
                if (filepaths.Length == 0)
                {
                    return _importResult;
                }
                if (filepaths.Length == 0 && stream == null)
                {
                    return _importResult;
                }

                // A non-null stream is passed with every path, so each path reads the same stream
                // content and the path only supplies the job and file names.
                foreach (var filepath in filepaths)
                {
                    // ImportFile swallows its own exceptions, so a file that fails simply adds no
                    // jobs.
                    ImportFile(filepath, stream);
                }
                // After importing all files.
                if (_importResult.EzxJobs.Count == 0)
                {
                    // ImportSuccess stays false, as cleared above.
                    _importResult.ImportResponse = "No job data detected";
                    return _importResult;
                }

                _importResult.ImportSuccess = true;
                _importResult.ImportResponse = "Done.";
                return _importResult;
            }
            catch { }
            // Only reached when an exception escaped the body, so callers must handle null as well
            // as a result object.
            return null;
        }
        /// <summary>
        /// Import state is static, so it is shared by every EzxR instance, and each ImportEzx call
        /// clears and reuses the same ImportResult object that it returned before.
        /// </summary>
        private static ImportResult _importResult = new ImportResult();
        /// <summary>
        /// Parts of the file being imported. ImportFile clears it before each file, so every file
        /// is grouped into jobs on its own.
        /// </summary>
        private static List<EzxPart> _ezxParts = new List<EzxPart>();
        /// <summary>
        /// Carries out the actual data import.
        /// </summary>
        /// <param name="filepath"></param>
        private void ImportFile(string filepath, Stream stream = null)
        {
            try
            {
                // An empty path returns even when a stream is given, so stream imports still need
                // a non-empty name to be read.
                if (string.IsNullOrEmpty(filepath))
                {
                    return;
                }
                if (stream == null && string.IsNullOrEmpty(filepath))
                {
                    return;
                }

                // The name without extension becomes the job name for parts that have none, for
                // example "Wall7.ezx" gives "Wall7".
                var filename = Path.GetFileName(filepath);
                var jobNameFromFileName = Path.GetFileNameWithoutExtension(filepath);

                // Parts of an earlier file were turned into jobs already.
                _ezxParts.Clear();

                // The three formats are tried in order: BellaTroData root, then a bare EzxPart
                // array, then the EzxArray wrapper. The first one that yields parts wins.
                var bellaTroData = this.DeserializeBellaTro(stream, filepath, "BellaTroData");
                var success = bellaTroData != null;
                if (success)
                {
                    // Only the BellaTroData format carries parameters. With the other formats,
                    // parameters from an earlier file stay on the result.
                    _importResult.EzxParameters = bellaTroData.EzxParameters;
                }
                if (!success)
                {
                    success = this.DeserializeEzxParts(stream, filepath);
                    if (!success)
                    {
                        success = this.DeserializeLooseEzxParts(stream, filepath);
                        if (!success)
                        {
                            return;
                        }
                    }
                }
                // SPECIAL CASE
                this.EnsureJobName(_ezxParts.ToArray(), jobNameFromFileName);

                // Each .ezx file can contain multiple jobs.
                // So we'll loop through all the jobs found inside of a .ezx file.
                var jobNames = _ezxParts.Select(s => s.JobName).Distinct().OrderBy(o => o).ToArray();
                // Job names are sorted so jobs are added in a fixed order whatever order the parts
                // came in.
                for (var i = 0; i < jobNames.Length; i++)
                {
                    var jobname = jobNames[i];
                    var jobParts = _ezxParts.Where(w => w.JobName == jobname).ToArray();

                    // In some cases, parts can come from multiple packages. If we are flattening those, we can have duplicates.
                    var packageNames = jobParts.Select(s => s.PackageName).Distinct().OrderBy(o => o).ToArray();

                    var eJob = new EzxJob()
                    {
                        JobName = jobname,
                        FileExtension = ".ezx",
                        FileName = filename,
                        FilePath = filepath
                    };

                    _importResult.EzxJobs.Add(eJob);

                    foreach (var packagename in packageNames)
                    {
                        var packageParts = jobParts.Where(w => w.PackageName == packagename).ToArray();

                        var ezxPackage = new EzxPackage();
                        ezxPackage.Name = packagename;
                        eJob.EzxPackages.Add(ezxPackage);

                        // Structure names are taken from every imported part, not just this
                        // package's, so empty combinations happen and are skipped below.
                        var strucNames = _ezxParts.Select(s => s.StructureName).Distinct().OrderBy(o => o).ToArray();
                        foreach (var strucname in strucNames)
                        {
                            var parts = packageParts.Where(w => w.StructureName == strucname).ToArray();
                            if (parts.Length == 0)
                            {
                                continue;
                            }

                            // The flip modifies the shared part objects in place, so re-running a
                            // flagged file's parts through it would flip them again.
                            if (bellaTroData != null)
                            {
                                // In ezxR.17,hsbCAD had a bug flipping the Y Axis in planview,
                                // So flipping again if sourceApp is == "hsbCAD" to correct the issue.
                                if (
                                    bellaTroData.EzxParameters.IsFromHsbCad ||
                                    bellaTroData.EzxParameters.IsFromJavelin ||
                                    bellaTroData.EzxParameters.IsFromEzxSkpPlugin
                                    )
                                {
                                    this.FlipPlanviewY(parts);
                                }
                            }
                            // Get layer value
                            var layerVal = parts.Max(m => m.Optionals.PackageLayer);

                            // Parts are sorted bottom to top, then left to right, using each
                            // part's lowest elevation point. Parts with no points sort as 0.
                            parts = parts
                                .OrderBy(o => o.ElevationPoints.Count <= 0 ? 0 : o.ElevationPoints.Min(y => y.Y)) // min Y value
                                .ThenBy(t => t.ElevationPoints.Count <= 0 ? 0 : t.ElevationPoints.Min(x => x.X)) // min X value
                                .ToArray();

                            var elevationPolyGroup = parts.Select(s => s.ElevationPoints.Select(e => new PlotPoint() { X = e.X, Y = e.Y }).ToArray()).ToArray();
                            var overallElevationDims = this.geometryHelp.GetOverallDimensionsOfPolygonGroup(elevationPolyGroup);

                            // The overall X extent is stored as the height and the Y extent as the
                            // length, so this method treats elevation X as vertical.
                            var height = overallElevationDims.X;
                            // For example, with the default precision of 64, a height of 92.6
                            // would be rounded to the nearest 1/64 inch, 92 38/64.
                            height = this.numHelp.Round2NearestFracInch(height, FractionalPrecision);

                            var length = overallElevationDims.Y;
                            length = this.numHelp.Round2NearestFracInch(length, FractionalPrecision);

                            this.Add3dDims2Parts(parts);
                            // Part IDs are assigned after sorting, but the IDs themselves come
                            // from the material, type and length groups, not from position, so the
                            // lengths are worked out first.
                            if (bellaTroData != null && bellaTroData.EzxParameters.IsFromEzxSkpPlugin)
                            {
                                this.AddPartIds(parts);
                            }

                            // Y is negated so the planview extent uses the flipped orientation.
                            // Only the X extent is used, as the depth.
                            var planviewPolyGroup = parts.Select(s => s.PlanviewPoints.Select(e => new PlotPoint() { X = e.X, Y = -e.Y }).ToArray()).ToArray();
                            var overallPlanviewDims = this.geometryHelp.GetOverallDimensionsOfPolygonGroup(planviewPolyGroup);

                            var depth = overallPlanviewDims.X;
                            depth = this.numHelp.Round2NearestFracInch(depth, FractionalPrecision);

                            var structure = new EzxStructure()
                            {
                                Name = strucname,
                                Parts = parts,
                                LayerNumber = layerVal,
                                Length = length,
                                Height = height,
                                Depth = depth
                            };
                            ezxPackage.EzxStructures.Add(structure);
                        }// end of for each structureName
                    } // end of for each packageName
                }// end of for each jobName
                // A file with no cut runs leaves the earlier cut runs in place, so the last file
                // that has cut runs decides the result.
                if (bellaTroData != null)
                {
                    if (bellaTroData.CutRuns == null)
                    {
                        return;
                    }
                    if (bellaTroData.CutRuns.CutRun == null)
                    {
                        return;
                    }

                    if (!bellaTroData.CutRuns.CutRun.Any())
                    {
                        return;
                    }

                    _importResult.CutRuns = bellaTroData.CutRuns;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Add part ids (A,B,C, etc) on EzxParts with the same material & type & length.
        /// </summary>
        /// <param name="ezxParts"></param>
        private void AddPartIds(EzxPart[] ezxParts)
        {
            var numhelper = new NumHelp();
            try
            {
                var materials = ezxParts.Select(s => s.MaterialName).Distinct().ToArray();
                // The counter is bumped before it is used, so the first group gets
                // NumToLetters(0), "A".
                var partIdIndex = -1;
                foreach (var mat in materials)
                {
                    var partsinmat = ezxParts.Where(w => w.MaterialName == mat).ToArray();
                    if (partsinmat.Length == 0)
                    {
                        continue;
                    }

                    var typenames = partsinmat.Select(s => s.PartTypeName).Distinct().ToArray();
                    if (typenames.Length == 0)
                    {
                        continue;
                    }

                    foreach (var parttype in typenames)
                    {
                        var partsintype = partsinmat.Where(w => w.PartTypeName == parttype).ToArray();
                        if (partsintype.Length == 0)
                        {
                            continue;
                        }

                        var lenArray = partsintype.Select(s => s.Length).Distinct().ToArray();
                        if (lenArray.Length == 0)
                        {
                            continue;
                        }

                        foreach (var length in lenArray)
                        {
                            var partsinlen = partsintype.Where(w => w.Length == length).ToArray();
                            if (partsinlen.Length == 0)
                            {
                                continue;
                            }
                            // Each distinct material, type and length combination gets the next
                            // number. Parts that share all three share an ID.
                            partIdIndex++;
                            foreach (var partinlen in partsinlen)
                            {
                                var partId = numhelper.NumToLetters(partIdIndex);
                                // This throws on a part with null Optionals, and the outer catch
                                // then stops labelling every part that remains.
                                partinlen.Optionals.PartId = partId;
                            }
                        }// end of lengths
                    }// end of typenames
                }// end of materials
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Makes sure the elevation of the visible building is as expected.
        /// </summary>
        /// <param name="ezxParts"></param>
        private void FlipPlanviewY(EzxPart[] ezxParts)
        {
            try
            {
                // Min and Max throw when no planview points exist, and the catch then leaves the
                // parts unflipped.
                var minYVal = ezxParts.SelectMany(sm => sm.PlanviewPoints).Min(m => m.Y);
                var maxYVal = ezxParts.SelectMany(sm => sm.PlanviewPoints).Max(m => m.Y);

                // Points all above or all below 0 are taken as correct and left as they are.
                var minyAbv0 = minYVal > 0 && maxYVal > 0;
                var maxyBel0 = minYVal < 0 && maxYVal < 0;
                var correct = minyAbv0 || maxyBel0;
                foreach (var ezxPart in ezxParts)
                {
                    if (!correct)
                    {
                        foreach (var planviewPoint in ezxPart.PlanviewPoints)
                        {
                            // Adding |min| and then negating: with min -5 and a point at 10, the
                            // point becomes -(10+5) = -15.
                            planviewPoint.Y = planviewPoint.Y + Math.Abs(minYVal);
                            planviewPoint.Y = planviewPoint.Y * -1;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Ensure there is a jobname value. 
        /// SPECIAL CASE:
        /// In special cases where .ezx files were created from primitive CAD apps.
        /// </summary>
        /// <param name="ezxParts"></param>
        /// <param name="filenamewithoutext"></param>
        private void EnsureJobName(EzxPart[] ezxParts, string filenamewithoutext)
        {
            try
            {
                // Only null or empty job names are filled in. Names made only of spaces are kept.
                var parts = ezxParts.Where(w => string.IsNullOrEmpty(w.JobName)).ToArray();
                foreach (var part in parts)
                {
                    part.JobName = filenamewithoutext;
                }
            }
            catch { }
        }
        /// <summary>
        /// Utilize the elevation polys and the planview polys to gather
        /// length, height, depth details for a part.
        /// </summary>
        /// <param name="ezxParts"></param>
        private void Add3dDims2Parts(EzxPart[] ezxParts)
        {
            foreach (var part in ezxParts)
            {
                // The try is inside the loop, so a failure on one part skips only that part.
                try
                {
                    if (part.ElevationPoints.Count == 0)
                    {
                        continue;
                    }
                    if (part.PlanviewPoints.Count == 0)
                    {
                        continue;
                    }

                    var elevationPts = part.ElevationPoints.Select(s => new PlotPoint() { X = s.X, Y = s.Y }).ToArray();
                    var planviewPts = part.PlanviewPoints.Select(s => new PlotPoint() { X = s.X, Y = s.Y }).ToArray();

                    var dims = this.geometryHelp.Get3dDimsFrom2dPoints(planviewPts, elevationPts, part.MaterialName);

                    var thickness = dims.Item1;
                    var width = dims.Item2;
                    var length = dims.Item3;

                    part.ThicknessWidthLength = new Tuple<double, double, double>(thickness, width, length);
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Deserialize files with BellaTroData root element.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="filepath"></param>
        /// <param name="xmlrootname"></param>
        /// <returns></returns>
        private BellaTroData DeserializeBellaTro(Stream stream, string filepath, string xmlrootname)
        {
            // The stream is copied into a new MemoryStream, so closing it below leaves the
            // caller's stream open. A file path instead opens a FileStream that this method owns.
            var filestream = this.GetStream(filepath, stream);
            if (filestream == null)
            {
                return null;
            }

            filestream.Seek(0, SeekOrigin.Begin);
            try
            {
                using (var reader = new StreamReader(filestream, Encoding.GetEncoding(ImportEncodingName)))
                {
                    var rootAttr = new XmlRootAttribute(xmlrootname);
                    // The root name is passed in, so the same serializer code can match a given
                    // root element name.
                    var serializer = new XmlSerializer(typeof(BellaTroData), rootAttr);
                    // file contains the namespace of xmlns="http://www.cabinetvision.com, get's around it.
                    var ezxData = (BellaTroData)serializer.Deserialize(new NamespaceIgnorantXmlTextReader(reader) { XmlResolver = null });
                    // A file with no parts returns null, and the caller then falls back to the
                    // other formats.
                    if (ezxData == null)
                    {
                        return null;
                    }
                    if (ezxData.ArrayOfEzxPart == null)
                    {
                        return null;
                    }
                    if (ezxData.ArrayOfEzxPart.Length == 0)
                    {
                        return null;
                    }

                    // Parts are only added on success, so a failed parse leaves the shared list
                    // unchanged for the fallbacks.
                    _ezxParts.AddRange(ezxData.ArrayOfEzxPart);
                    return ezxData;
                }
            }
            catch { }
            finally
            {
                filestream.Close();
                filestream.Dispose();
            }

            return null;
        }
        /// <summary>
        /// Get the filestream.
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="stream"></param>
        /// <returns></returns>
        private Stream GetStream(string filepath, Stream stream = null)
        {
            try
            {
                Stream filestream = new MemoryStream();

                if (stream != null)
                {
                    // This needs a seekable stream. A stream that cannot seek throws, and
                    // GetStream then returns null.
                    stream.Seek(0, SeekOrigin.Begin);
                    stream.CopyTo(filestream);

                    return filestream;
                }

                // With no stream and no such file, null tells the caller to give up on this
                // format.
                if (!File.Exists(filepath))
                {
                    return null;
                }

                filestream = File.OpenRead(filepath);
                return filestream;
            }
            catch (Exception)
            {
            }
            return null;
        }
        /// <summary>
        /// Deserialize with an array of EzxParts that does not contain any other wrapper element.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private bool DeserializeEzxParts(Stream stream, string filepath)
        {
            var filestream = this.GetStream(filepath, stream);
            if (filestream == null)
            {
                return false;
            }

            filestream.Seek(0, SeekOrigin.Begin);
            try
            {
                using (var reader = new StreamReader(filestream, Encoding.GetEncoding(ImportEncodingName)))
                {
                    var meta = new XmlSerializer(typeof(EzxPart[]));
                    var settings = new XmlReaderSettings();
                    settings.CheckCharacters = false;
                    using (XmlReader r = XmlReader.Create(reader, settings))
                    {
                        var ezxData = (EzxPart[])meta.Deserialize(r);

                        r.Close();

                        if (ezxData == null) { return false; }
                        if (ezxData.Length == 0) { return false; }
                        _ezxParts.AddRange(ezxData);
                        return true;
                    }
                }
            }
            catch { }
            finally
            {
                filestream.Close();
                filestream.Dispose();
            }
            return false;
        }
        /// <summary>
        /// EzxPart's that don't have BellaTroData (can't seem to find such .ezx files).
        /// Which is required for C# deserialization. Loose EzxPart's can be handled with
        /// VB.NET that does not require BellaTroData att.
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private bool DeserializeLooseEzxParts(Stream stream, string filepath)
        {
            var filestream = this.GetStream(filepath, stream);
            if (filestream == null)
            {
                return false;
            }

            filestream.Seek(0, SeekOrigin.Begin);
            try
            {
                using (var reader = new StreamReader(filestream, Encoding.GetEncoding(ImportEncodingName)))
                {
                    // Cannot serialize or deserialize an array with a root attribute, EzxParts.
                    var serializer = new XmlSerializer(typeof(EzxArray));
                    using (var xmlReader = new XmlTextReader(reader) { XmlResolver = null })
                    {
                        var ezxData = (EzxArray)serializer.Deserialize(xmlReader);
                        if (ezxData == null)
                        {
                            return false;
                        }
                        // A null ezxParts1 throws here. The catch then turns that into a return
                        // value of false.
                        if (ezxData.ezxParts1.Length == 0)
                        {
                            return false;
                        }
                        xmlReader.Close();

                        _ezxParts.AddRange(ezxData.ezxParts1);
                        return true;
                    }
                }
            }
            catch { }
            finally
            {
                filestream.Close();
                filestream.Dispose();
            }

            return false;
        }
        /// <summary>
        /// Export .EZX file.
        /// </summary>
        /// <param name="ezxParts"></param>
        /// <param name="outputfolderpath">Output folder path.</param>
        /// <returns>Result details.</returns>
        public ExportResult OutputEzx(
            EzxPart[] ezxParts,
            string outputfolderpath,
            string filename,
            string sourceapplication = "Some Amazing CAD CAM Modeling Sofware",
            CutRuns cutRuns = null)
        {

            var exportRes = new ExportResult();
            try
            {
                // An empty folder means nothing is written, and only the XML text is returned in
                // EzxData.
                if (!string.IsNullOrEmpty(outputfolderpath) && !Directory.Exists(outputfolderpath))
                {
                    Directory.CreateDirectory(outputfolderpath);
                }
                if (string.IsNullOrEmpty(filename))
                {
                    filename = "EzxOutput";
                }
                // The extension check ignores case, and ".EZX" is added when it is missing. For
                // example, "wall" becomes "wall.EZX".
                var fileNameWithExtension = filename.ToLower().EndsWith(".ezx") ? filename : filename + ".EZX";
                var outputpath = "";
                if (!string.IsNullOrEmpty(outputfolderpath))
                {
                    // A Windows backslash separator is joined in by hand.
                    outputpath = outputfolderpath + "\\" + fileNameWithExtension;
                }

                using (var memoryStream = new MemoryStream())
                {
                    // The writer uses StreamWriter's default UTF-8 encoding, as the XML declaration
                    // it writes says, and OutputFullXmlFile reads it back with it.
                    StreamWriter writer = new StreamWriter(memoryStream);

                    var eData = new BellaTroData()
                    {
                        EzxParameters = new EzxParameters()
                        {
                            SourceApplication = sourceapplication,
                        },
                        ArrayOfEzxPart = ezxParts,
                        CutRuns = cutRuns,
                    };

                    var meta = new XmlSerializer(typeof(BellaTroData));
                    meta.Serialize(writer, eData);
                    // The flush is needed so the memory stream holds the whole document before it
                    // is re-read. Disposing the writer would close the stream.
                    writer.Flush();

                    // A null or empty result leaves Success false with no ResultStatus message.
                    var result = this.OutputFullXmlFile(memoryStream, outputpath);
                    if (!string.IsNullOrEmpty(result))
                    {
                        exportRes.Success = true;
                        // UTF-8, the file's encoding; ASCII content gives the same bytes as ASCII.
                        var bytes = Encoding.UTF8.GetBytes(result);
                        exportRes.EzxData = bytes;
                    }
                }
            }
            catch (Exception err)
            {
                exportRes.Success = false;
                exportRes.ResultStatus = err.Message;
                Console.WriteLine(err.Message);
            }
            return exportRes;
        }
        /// <summary>
        /// Assembly fully functioning file that can be opened.
        /// </summary>
        /// <param name="memoryStream"></param>
        /// <param name="filepath"></param>
        /// <returns></returns>
        private string OutputFullXmlFile(MemoryStream memoryStream, string filepath)
        {
            try
            {
                memoryStream.Seek(0, SeekOrigin.Begin);

                using (var reader = new StreamReader(memoryStream, Encoding.UTF8))
                {
                    // The document is reloaded so the saved file and the returned text both come
                    // from the same XDocument.
                    var doc = XDocument.Load(reader);
                    if (!string.IsNullOrEmpty(filepath))
                    {
                        doc.Save(filepath);
                    }

                    // The returned text leaves out the XML declaration that Save writes to the
                    // file.
                    return doc.ToString();
                }
            }
            catch { }
            return null;
        }
    }
}
