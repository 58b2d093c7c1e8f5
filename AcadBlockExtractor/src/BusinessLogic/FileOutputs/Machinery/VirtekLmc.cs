/*
 * Builds a ViretkLib markup document from an array of build parts and hands it to VirtekParser,
 * which writes it into the output folder. Parts are grouped by StrucName, giving one STRUCTUREDATA
 * entry per distinct name. Each part also becomes a MEMBERDATA entry whose MEMBERID ties it back
 * to its structure. Only parts marked IsCutable get attachment, label and scribe-marking sections.
 * Input checks, library errors and exceptions all end up in the returned ProcessingResult, and
 * PostProcessPath is set to the output folder only on success.
 */
using AcadBlockExtractor.Models;
using AcadBlockExtractor.Models.MyObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using ViretkLib;
using ViretkLib.Models;
using System.Threading.Tasks;

namespace AcadBlockExtractor.BusinessLogic.FileOutputs.Machinery
{
    internal class VirtekLmc
    {
        /// <summary>
        /// Returns early with a message when the array is null or empty. Otherwise the header,
        /// structures and members are filled in that order before the awaited file call. A
        /// non-empty appversion is appended, after a space, to the sending program name.
        /// </summary>
        public async Task<ProcessingResult> OutputVtk(BuildPart[] buildParts, string filename, string outputfolder, string appversion)
        {
            var pr = new ProcessingResult();
            try
            {
                if (buildParts == null)
                {
                    pr.ErrorMessages.Add("Build parts array supplied is NULL.");
                    return pr;
                }
                if (buildParts.Length == 0)
                {
                    pr.ErrorMessages.Add("Build parts array supplied is empty.");
                    return pr;
                }

                var root = new VIRTEKBUILDINGMATERIALMARKUPLANGUAGEFILE();
                root.HEADERDATA.SENDINGPROGRAM = "WelraTix";
                if(!string.IsNullOrEmpty(appversion))
                {
                    root.HEADERDATA.SENDINGPROGRAM = root.HEADERDATA.SENDINGPROGRAM + " " + appversion;
                }
                // Both header fields come from a single DateTime.Now reading, so they agree. DATE
                // uses the current culture's default format, and TIME uses the TimeOfDay form,
                // such as 14:05:09.1234567.
                var date = DateTime.Now;
                root.HEADERDATA.DATE = date.ToString();
                root.HEADERDATA.TIME = date.TimeOfDay.ToString();

                // get list of sturcture identifiers
                var strucIds = buildParts.Select(g => g.StrucName).Distinct().OrderBy(o => o).ToArray();
                for (var s = 0; s < strucIds.Length;s++)
                {
                    var strucId = strucIds[s];
                    var v_strucdata = new STRUCTUREDATA();
                    v_strucdata.STRUCTUREID = strucId;
                    root.STRUCTUREDATA.Add(v_strucdata);
                    
                    // Cutable parts come first, because OrderByDescending on a bool puts true
                    // before false. Ties are then ordered by PartId. MEMBERQTY is the number of
                    // parts in this structure.
                    var parts = buildParts.Where(w=>w.StrucName==strucId).OrderByDescending(o=>o.IsCutable).ThenBy(t=>t.PartId).ToArray();
                    v_strucdata.MEMBERQTY = (double)parts.Length;
                    for (var i = 0; i < parts.Length; i++)
                    {
                        var part = parts[i];

                        // set memid in structure with the new identifier
                        var memid = string.Format("{0}-{1},{2}", strucId, part.UidNumber, (part.PartId));
                        v_strucdata.MEMBERS.MEMBERID.Add(memid);

                        // add members
                        var v_memdata = new MEMBERDATA();
                        v_memdata.MEMBERID = memid;
                        v_memdata.TYPE = part.PartType;
                        v_memdata.NAME = part.PartType;
                        v_memdata.DESCRIPTION = part.Material;
                        root.MEMBERDATAS.Add(v_memdata);

                        // Nominal sizes fill HEIGHT and WIDTH, and the measured sizes fill the
                        // ACTUAL fields. Thickness maps to height and Width to width.
                        v_memdata.HEIGHT.Value = part.NominalThickness;
                        v_memdata.WIDTH.Value = part.NominalWidth;
                        v_memdata.ACTUALHEIGHT.Value = part.Thickness;
                        v_memdata.ACTUALWIDTH.Value = part.Width;
                        v_memdata.LENGTH.Value = part.Length;

                        v_memdata.CUTMEMBER = part.IsCutable ? "YES" : "NO";

                        // add attachments
                        if (part.IsCutable)
                        {
                            // Primary and secondary attachments are pooled before filtering, so
                            // both feed the single SIDE1 attachment list, sorted by distance from
                            // the centre.
                            var atts = new List<AttachmentInfo>();
                            atts.AddRange(part.AttachedInfos_Primary);
                            atts.AddRange(part.AttachedInfos_Secondary);

                            // no with only one line set on part itself, or where pin points are set
                            atts = atts.Where(w => 
                                w.IsEndToSide || 
                                w.IsSideToSide || 
                                w.IsPinPoint).Where(w => buildParts.Any(l => l.MyGuid == w.AttPartGuid)).OrderBy(o => o.DistToCenter).ToList();

                            // Attachments whose part is not among the build parts are left out
                            // above, so the count matches the entries written below.
                            v_memdata.SIDE1NUMATTACH = (double)atts.Count;
                            if (atts.Count > 0)
                            {
                                v_memdata.SIDE1ATTACH = new SIDE1ATTACH();
                                foreach (var attachmentInfo in atts)
                                {
                                    // SingleOrDefault throws if two build parts share a MyGuid,
                                    // and the outer catch then turns that into an error message.
                                    // After the filter above, every remaining attachment has a
                                    // matching part.
                                    var attPart = buildParts.SingleOrDefault(l => l.MyGuid == attachmentInfo.AttPartGuid);
                                    if (attPart == null) continue;

                                    var att = new ATTACHMENT();
                                    // The id combines this part's structure id with the attached
                                    // part's UidNumber and the PartId recorded on the attachment.
                                    // It therefore equals the attached member's own id only when
                                    // both parts share a structure and the PartIds agree.
                                    att.MEMBERID = string.Format("{0}-{1},{2}", v_strucdata.STRUCTUREID, attPart.UidNumber, attachmentInfo.PartId);
                                    att.DISTANCE.Value = attachmentInfo.DistToCenter;

                                    v_memdata.SIDE1ATTACH.ATTACHMENT.Add(att);
                                }
                            }

                            // add side1 labels
                            atts = new List<AttachmentInfo>();
                            atts.AddRange(part.AttachedInfos_FixedLabels);
                            // Fixed labels are written without filtering. SIDE1NUMLABELS is set
                            // even when it is zero, but SIDE1LABELS is created only when there is
                            // at least one label.
                            v_memdata.SIDE1NUMLABELS = (double)atts.Count;
                            if (atts.Count > 0)
                            {
                                var v_labels = new SIDE1LABELS();
                                v_memdata.SIDE1LABELS = v_labels;
                                foreach (var att in atts)
                                {
                                    var v_label = new LABEL();
                                    v_label.DISTANCE.Value = att.DistToCenter;
                                    v_label.LABELTEXT = att.Text;
                                    v_memdata.SIDE1LABELS.LABEL.Add(v_label);
                                }
                            }
                            atts = new List<AttachmentInfo>();
                            atts.AddRange(part.ScribeMarks_Primary);
                            v_memdata.SIDE1NUMMARKINGS = (double)atts.Count;
                            if (atts.Count > 0)
                            {
                                var v_markings = new SIDE1MARKINGS();
                                v_memdata.SIDE1MARKINGS = v_markings;
                                foreach (var attachmentInfo in atts)
                                {
                                    var marking = new MARKING();
                                    // Each primary scribe mark becomes a SCRIBE_LINE marking
                                    // placed at its DistToCenter.
                                    marking.MARKINGID = "SCRIBE_LINE";
                                    marking.DISTANCE.Value = attachmentInfo.DistToCenter;
                                    v_memdata.SIDE1MARKINGS.MARKING.Add(marking);
                                }
                            }
                        }
                    }
                }
                // A backslash is appended so the parser receives a folder path that ends in a
                // separator. CreateDirectory also creates any missing parent folders.
                var outfold = outputfolder + "\\";
                if (!System.IO.Directory.Exists(outfold))
                {
                    System.IO.Directory.CreateDirectory(outfold);
                }

                var parser = new VirtekParser();
                var result = await parser.OutputVtkLmc(root, filename, outfold);
                if(result == null)
                {
                    pr.ErrorMessages.Add("Null output from file output library.");
                    return pr;
                }
                // When the library reports errors, the first one is added and the method returns
                // from inside the loop without setting PostProcessPath.
                if(result.HasErrors)
                {
                    foreach(var error in result.Errors)
                    {
                        pr.ErrorMessages.Add(error);
                        return pr;
                    }
                }
                // Reached only when the library returned a non-null result without errors.
                pr.PostProcessPath = outfold;
            }
            catch (Exception Ex)
            {
                pr.ErrorMessages.Add("Error creating Virtek XML file: "+Ex.Message);
            }
            return pr;
        }
    }
}
