/*
 * Turns AutoCAD block references into an Ezx file: build parts are fetched for the given object
 * ids, each part is mapped to an EzxPart, and the parts are written in a single call to the EzxLib
 * writer. Failures at any stage are collected as messages on the returned ProcessingResult instead
 * of being thrown. A part that cannot be mapped is dropped with a status message, and the export
 * goes on with the remaining parts.
 */
using AcadBlockExtractor.Helpers.Drawing;
using AcadBlockExtractor.Models;
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EzxLib.Models;
using System.Linq;
using System.Threading.Tasks;
using AcadBlockExtractor.Models.Setup.ModelCleanup;

namespace AcadBlockExtractor.BusinessLogic.FileOutputs.Machinery
{
    internal class EzxExporter
    {
        private readonly BlockHelper blockHelper = new BlockHelper();
        /// <summary>
        /// Writes filename plus .ezx into outputfolderpath and creates the folder first if it does
        /// not exist. The method returns as soon as a stage adds an error, so an empty
        /// ErrorMessages list means the writer call finished without throwing.
        /// </summary>
        internal async Task<ProcessingResult> OutputEzxFileAsync(Database db, ObjectId[] objectIds, string outputfolderpath, string filename, bool UsePartIdForStrucName, string strucLayerName)
        {
            var pr = new ProcessingResult();

            try
            {
                var bph=new Helpers.Dex.BuildPartHelper();
                var bpPr = await bph.GetBuildPartsAsync(db, objectIds, strucLayerName);
                if(!bpPr.Success)
                {
                    pr.ErrorMessages.AddRange(bpPr.ErrorMessages);
                    return pr;
                }
                // The check requires exactly BuildPart[]. A null Content makes GetType throw, and
                // the outer catch reports that as an "Error: " message.
                if(bpPr.Content.GetType()!=typeof(Models.MyObjects.BuildPart[]))
                {
                    pr.ErrorMessages.Add("Failed to get build parts.");
                    return pr;
                }
                var bps = (Models.MyObjects.BuildPart[])bpPr.Content;
                var eps = new List<EzxPart>();
                foreach(var bp in bps)
                {
                    var ep = GetEzxPart(filename, bp, UsePartIdForStrucName);
                    // A null means the mapping failed and a status message has already been
                    // posted, so the part is skipped rather than ending the export.
                    if(ep==null) continue;
                    eps.Add(ep);
                }
                if(eps.Count==0)
                {
                    pr.ErrorMessages.Add("No exportable parts found.");
                    return pr;
                }
                var myEzxR = new EzxLib.EzxR();
                var fname = filename + ".ezx";
                // Directory.CreateDirectory also creates any missing parent folders along the
                // path.
                var outfold = outputfolderpath + "\\";
                if (!Directory.Exists(outfold))
                {
                    Directory.CreateDirectory(outfold);
                }
                myEzxR.OutputEzx(
                    eps.ToArray(),
                    outfold,
                    fname,
                    "AcadBlockExtractor",
                    null);
            }
            catch(Exception ex)
            {
                pr.ErrorMessages.Add("Error: " + ex.Message);
            }
            return pr;
        }

        /// <summary>
        /// Maps one build part to an EzxPart, named after its part id instead of its structure when
        /// usePartIdForStrucName is set; returns null and posts a status message on any failure.
        /// </summary>
        private EzxPart GetEzxPart(string filename, Models.MyObjects.BuildPart buildPart, bool usePartIdForStrucName)
        {
            var currentMethodName = "";
            try
            {
                currentMethodName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception)
            {

            }
            try
            {
                currentMethodName = MethodBase.GetCurrentMethod().Name;
                // A null BlockInfo throws here, and an empty BoundaryPoints list makes Min throw
                // below. Both cases land in the catch, so the part comes back as null.
                var ez = new EzxPart
                {
                    JobName = filename,
                    PackageName = "Package",
                    StructureName = usePartIdForStrucName ? buildPart.PartId : !string.IsNullOrEmpty(buildPart.StrucName) ? buildPart.StrucName : "",
                    PartTypeName = buildPart.PartType,
                    MaterialName = buildPart.Material,
                    ElevationPoints = buildPart.BlockInfo.BoundaryPoints.Select(s=>new EzxPoint2d { X=s.X, Y=s.Y }).ToList(),
                    Optionals=new OptionalTag { PartId=buildPart.PartId, Instructions=buildPart.Instructions },
                };
                // model plan view extents from elevation points
                var minx = ez.ElevationPoints.Min(x=>x.X);
                var maxx = ez.ElevationPoints.Max(x => x.X);
                // The plan view is a rectangle that spans the elevation's X range and extends
                // Width below Y=0. For X from 0 to 96 and Width 3.5, the corners run (0,0),
                // (0,-3.5), (96,-3.5), (96,0).
                ez.PlanviewPoints = new List<EzxPoint2d>
                {
                    new EzxPoint2d{ X=minx, Y=0.0},
                    new EzxPoint2d{ X=minx, Y=0.0-buildPart.Width},
                    new EzxPoint2d{ X=maxx, Y=0.0-buildPart.Width},
                    new EzxPoint2d{ X=maxx, Y=0.0},
                };

                return ez;
            }
            catch (Exception e)
            {
                var msg = "Acad Tools: " + currentMethodName;
                var msg2 = msg + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(msg2, true);
            }
            return null;
        }
    }
}
