/*
 * Turns block references in an AutoCAD drawing into BuildPart objects, then enriches them in a
 * fixed pipeline. GetBuildPartsAsync converts the references that match each enabled custom block
 * setting. It then numbers the parts in extraction order and finds which parts' boundary boxes
 * touch. From how their end and side segments meet, it derives attachment infos, labels and scribe
 * marks, and it pairs matching attachments across cuttable parts under shared letter IDs. Finally
 * it adds instruction labels, draws origin markers on their own layer and assigns UID numbers. The
 * steps change the shared BuildPart objects in place, so later steps read what earlier ones wrote,
 * and most steps swallow their exceptions.
 */
using AcadBlockExtractor.Helpers.Drawing;
using AcadBlockExtractor.Models;
using AcadBlockExtractor.Models.MyObjects;
using AcadBlockExtractor.Models.Setup.ExtractionOutput;
using Autodesk.AutoCAD.DatabaseServices;
using GeometryHelper;
using GeometryHelper.Models;
using NumberHelper;
using ObjectHelper;
using StringHelper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AcadBlockExtractor.Helpers.Dex
{
  /// <summary>
  /// Holds only the two helper objects created with the instance; each GetBuildPartsAsync call
  /// builds its own part list.
  /// </summary>
  class BuildPartHelper
  {
    #region "Settings"
    private GeometryHelp geometryHelp = new GeometryHelp();
    /// <summary>
    /// Source of the custom block settings; only entries with Enabled set decide which block names
    /// are extracted.
    /// </summary>
    readonly ExtractionOutputSettingsService extractionOutputSettingsService = new ExtractionOutputSettingsService();


    #endregion


    /// <summary>
    /// Content is the BuildPart array in extraction order: grouped by enabled setting in settings
    /// order, then by the order the block helper returns references. Any exception, including one
    /// rethrown by the sequencing or attachment steps, becomes a message in ErrorMessages; a
    /// failure before the assignment leaves Content unset.
    /// </summary>
    public async Task<ProcessingResult> GetBuildPartsAsync(Database db,ObjectId[] objectIds, string strucLayerName)
    {
      var result = new ProcessingResult();

      try
      {

        #region "Get Build Parts"
        List<BuildPart> buildParts = new List<BuildPart>();

        // Extraction runs inside a transaction from Active.UsingTransaction, and tr is passed down
        // so the block helper reads references through it.
        Active.UsingTransaction(async tr =>
          {
            var customBlockInfoEntries = extractionOutputSettingsService.setupExtractionOutput.CustomBlockInfos;

            var customBlockInfos = customBlockInfoEntries.Where(w=>w.Enabled).ToArray();
            foreach (var customBlockInfo in customBlockInfos)
            {
              // Finds the references among the given object ids that match this setting's block
              // name; a null or empty result skips the setting.
              List<BlockReference>? blockRefs =
                Drawing.BlockHelper.GetBlockReferencesFromObjId(
                  db, tr, objectIds, true, false, customBlockInfo.BlockName);

              if (blockRefs == null)
                continue;

              if (!blockRefs.Any())
                continue;

              Drawing.BlockHelper blockHelper = new Drawing.BlockHelper();

              foreach (var blockRef in blockRefs)
              {
                // A null conversion skips the reference, so it never reaches the later steps.
                var buildPart = await blockHelper.BlockToBuildPart(blockRef, customBlockInfo, tr);
                if (buildPart == null)
                  continue;

                buildParts.Add(buildPart);
              }

            }
          });
        #endregion

        result.Content = buildParts.ToArray();

        // The order matters. Seq numbers exist before attachments are computed, and each attached
        // part's Seq is passed along. Connection-ID labels are added inside GetAttachments, before
        // the instruction labels. UidNumber is assigned last over the finished set.
        await SequenceBuildParts((BuildPart[])result.Content);
        await GetAttachments((BuildPart[])result.Content);
        await AddFreeLabels((BuildPart[])result.Content);
        await AddOriginMarkers((BuildPart[])result.Content);
        await NumberMyParts((BuildPart[])result.Content);

      }
      catch (Exception ex)
      {
        result.ErrorMessages.Add("Error getting build parts: " + ex.Message);
      }

      return result;
    }

    /// <summary>
    /// Seq is the 1-based position in the array, so it follows extraction order; the third
    /// extracted part gets Seq 3.
    /// </summary>
    private Task SequenceBuildParts(BuildPart[] buildParts)
    {
      try
      {
        for (int i=0;i<buildParts.Length;i++)
        {
          var buildpart = buildParts[i];
          buildpart.Seq = i + 1;
        }
      }
      catch (Exception ex)
      {

        throw;
      }

      return Task.CompletedTask;
    }

    /// <summary>
    /// For each part, replaces AttachedParts with every other part whose boundary touches it, then
    /// rebuilds that part's attachment infos from those neighbours. Connection IDs are assigned
    /// only after the loop, because pairing needs the infos of all parts.
    /// </summary>
    private async Task GetAttachments(BuildPart[] buildParts)
    {
      try
      {
        foreach (var buildPart in buildParts)
        {
          var attParts = await GetPartsAttachedToMe(buildPart, buildParts);
          buildPart.AttachedParts.Clear();
          buildPart.AttachedParts.AddRange(attParts);

          await SetAttachmentInfosAsync(buildPart);
        }

        await AddConnectionIds(buildParts);
      }
      catch (Exception ex)
      {
        throw;
      }
    }

    /// <summary>
    /// Deletes and recreates the marker layer on each call, then draws a circle with 0.125 as its
    /// size argument at MyZeroOrigin of each cuttable part. Errors are swallowed, so a failure
    /// keeps whatever markers were already drawn.
    /// </summary>
    internal Task AddOriginMarkers(BuildPart[] buildParts)
    {
      try
      {

        string layerName = "WelraTix_Origin_Markers";
        LayerHelper.DeleteLayerByName(layerName, true);
        EntityInfo graphicsLayer = LayerHelper.CreateNewLayer(layerName, "Blue");

        var cuttableParts = buildParts.Where(w => w.IsCutable).ToArray();

        foreach (var cuttablePart in cuttableParts)
        {
          var cirpoint = new Autodesk.AutoCAD.Geometry.Point2d(cuttablePart.MyZeroOrigin.X, cuttablePart.MyZeroOrigin.Y  );
          DrawHelper.DrawCircle(cirpoint, 0.125, graphicsLayer.objectId);
        }
      }
      catch (Exception ex)
      {
      }

      return Task.CompletedTask;
    }

    /// <summary>
    /// Adds each part's Instructions text as a fixed label; parts with null or empty Instructions
    /// get nothing.
    /// </summary>
    internal async Task AddFreeLabels(BuildPart[] buildParts)
    {
      try
      {
        foreach (var buildPart in buildParts)
          await AddFreeLabelToPart(buildPart, buildPart.Instructions);
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Places the label from the part's longest open mark space: the smallest CleanPoints X plus
    /// half the label's AttachmentWidth. Example: spans of length 10 (min X 2) and 15 (min X 20)
    /// give 20 + width/2. The test is strictly greater, so ties keep the first span, and with no
    /// spans FixedDistToCenter stays 0. Any exception, such as Min on an empty CleanPoints, skips
    /// adding the label.
    /// </summary>
    internal Task AddFreeLabelToPart(BuildPart buildPart, string text)
    {
      try
      {
        if (string.IsNullOrEmpty(text))
          return Task.CompletedTask;

        #region "Add Free Label"

        var freeLabel = new AttachmentInfo()
        {
          FixedDistToCenter = 0,
          Text = text,
        };
        double longestMarkLen = 0;

        foreach (var os in buildPart.OpenMarkSpace)
        {
          if (os.Length > longestMarkLen)
          {
            double fixedDist = 3;
            var min = os.CleanPoints.Min(m => m.X);
            if (min != null)
              fixedDist = min;

            fixedDist = fixedDist + (freeLabel.AttachmentWidth / 2);
            freeLabel.FixedDistToCenter = fixedDist;

            longestMarkLen = os.Length;
          }
        }

        buildPart.AttachedInfos_FixedLabels.Add(freeLabel);

        #endregion
      }
      catch (Exception ex)
      {
      }

      return Task.CompletedTask;
    }

    /// <summary>
    /// Returns every other part that has a BlockInfo and whose boundary touches this one. Parts are
    /// compared by MyGuid so a part never matches itself. A null part or any exception yields an
    /// empty array.
    /// </summary>
    internal Task<BuildPart[]> GetPartsAttachedToMe(BuildPart buildPart, BuildPart[] buildParts)
    {
      var AttPartList = new List<BuildPart>();

      try
      {
        if (buildPart == null)
          return Task.FromResult(AttPartList.ToArray());

        var inscopePartList = buildParts
          .Where(w => w.BlockInfo != null)
          .Where(w => w.MyGuid != buildPart.MyGuid)
          .ToList();

        var contactingparts = inscopePartList
          .Where(w => AreTouching(buildPart, w))
          .ToArray();

        if (contactingparts.Any())
          return Task.FromResult(contactingparts.ToArray());

      }
      catch (Exception ex)
      {
      }


      return Task.FromResult(AttPartList.ToArray());
    }

    /// <summary>
    /// Tests boundary boxes for overlap with inclusive edges, so boxes that share only an edge or a
    /// corner count as touching. Example: A spans X 0–10 and B spans X 10–20; they touch on X
    /// because 10 &gt;= 10 and 0 &lt;= 20, and Y is checked the same way. The test is symmetric,
    /// and a null part or BlockInfo gives false.
    /// </summary>
    public bool AreTouching(BuildPart buildPartA, BuildPart buildPartB)
    {
      try
      {
        if (buildPartA == null || buildPartB == null)
          return false;

        if (buildPartA.BlockInfo == null || buildPartB.BlockInfo == null)
          return false;

        bool result =
          buildPartA.BlockInfo.Boundary_MaxX >= buildPartB.BlockInfo.Boundary_MinX &&
          buildPartA.BlockInfo.Boundary_MinX <= buildPartB.BlockInfo.Boundary_MaxX &&
          buildPartA.BlockInfo.Boundary_MaxY >= buildPartB.BlockInfo.Boundary_MinY &&
          buildPartA.BlockInfo.Boundary_MinY <= buildPartB.BlockInfo.Boundary_MaxY;

        return result;
      }
      catch (Exception ex)
      {
      }

      return false;
    }

    /// <summary>
    /// Rebuilds the part's primary and secondary attachment infos from its AttachedParts. Each
    /// attached part is checked three ways: this part's sides against its ends (type 1), its ends
    /// against this part's ends (type 2), and its sides against this part's ends (type 3). Each
    /// check runs once for the primary host and once for the secondary host.
    /// </summary>
    internal async Task SetAttachmentInfosAsync(BuildPart buildPart)
    {
      List<AttachmentInfo> attachmentInfos = new List<AttachmentInfo>();
      try
      {
        double tolerance = 0.0001;
        // Primary infos are measured from the zero origin. The secondary origin is the
        // SecondarySide endpoint that lies on the PrimaryEnd line within tolerance, trying
        // endpoint 0 first. If neither lies on it, secondaryOrigin stays null and the secondary
        // infos carry a null origin.
        PlotPoint_Cm primaryOrigin = buildPart.MyZeroOrigin;
        PlotPoint_Cm? secondaryOrigin = null;

        PlotPoint plotPointA = new PlotPoint { X = buildPart.PrimaryEnd.EndPoints[0].X, Y = buildPart.PrimaryEnd.EndPoints[0].Y };
        PlotPoint plotPointB = new PlotPoint { X = buildPart.PrimaryEnd.EndPoints[1].X, Y = buildPart.PrimaryEnd.EndPoints[1].Y };

        if (buildPart.SecondarySide != null)
        {
          PlotPoint plotPointC = new PlotPoint { X = buildPart.SecondarySide.EndPoints[0].X, Y = buildPart.SecondarySide.EndPoints[0].Y };

          bool pointIsOnLine = geometryHelp.PointIsOnLine(plotPointA, plotPointB, plotPointC, tolerance);
          if (pointIsOnLine)
            secondaryOrigin = buildPart.SecondarySide.EndPoints[0];
          else
          {
            plotPointC = new PlotPoint { X = buildPart.SecondarySide.EndPoints[1].X, Y = buildPart.SecondarySide.EndPoints[1].Y };
            pointIsOnLine = geometryHelp.PointIsOnLine(plotPointA, plotPointB, plotPointC, tolerance);
            if (pointIsOnLine)
              secondaryOrigin = buildPart.SecondarySide.EndPoints[1];
          }
        }

        #region "Attachment Stuff"

        // Only these two lists are cleared here; AttachedInfos_FixedLabels and ScribeMarks_Primary
        // keep their existing entries and are appended to.
        buildPart.AttachedInfos_Primary.Clear();
        buildPart.AttachedInfos_Secondary.Clear();

        foreach (var attPart in buildPart.AttachedParts)
        {

          #region "Primary to Primary"
          {
            int ConnectionType = 1;
            List<LineSeg2d> mateends = new List<LineSeg2d>();
            if (attPart.PrimaryEnd != null)
              mateends.Add(attPart.PrimaryEnd);

            if (attPart.SecondaryEnd != null)
              mateends.Add(attPart.SecondaryEnd);

            foreach (var mateend in mateends)
            {
              // The direction follows the attached part: Down for the primary host and Up for the
              // secondary when it is cuttable, otherwise None. With None, no label is made and
              // only an end-to-side info is stored. Scribe marks from both hosts go into
              // ScribeMarks_Primary.
              await AddPartAttachmentInfo(
                primaryOrigin, attPart.Seq, attPart.PartId, attPart.MyGuid,
                buildPart.PrimarySide, mateend, buildPart.AttachedInfos_Primary, buildPart.AttachedInfos_FixedLabels, buildPart.ScribeMarks_Primary,
                attPart.IsCutable? AttachmentDirections.Down : AttachmentDirections.None , ConnectionType, tolerance, attPart.IsPinShape);


              await AddPartAttachmentInfo(
                secondaryOrigin, attPart.Seq, attPart.PartId, attPart.MyGuid,
                buildPart.SecondarySide, mateend, buildPart.AttachedInfos_Secondary, buildPart.AttachedInfos_FixedLabels, buildPart.ScribeMarks_Primary,
                attPart.IsCutable ? AttachmentDirections.Up : AttachmentDirections.None, ConnectionType, tolerance, attPart.IsPinShape);
            }
          }
          #endregion

          #region "End to Primary"
          {
            int ConnectionType = 2;
            List<LineSeg2d> mateends = new List<LineSeg2d>();

            if (attPart.PrimaryEnd != null)
              mateends.Add(attPart.PrimaryEnd);

            if (attPart.SecondaryEnd != null)
              mateends.Add(attPart.SecondaryEnd);

            foreach (var mateend in mateends)
            {
              // The roles are swapped here: the attached part's end is the host segment and this
              // part's end is AttSide, so intercepts are looked for on the attached part's end.
              // Left goes with the primary end, Right with the secondary end.
              await AddPartAttachmentInfo(primaryOrigin, attPart.Seq, attPart.PartId, attPart.MyGuid, mateend, buildPart.PrimaryEnd, buildPart.AttachedInfos_Primary, buildPart.AttachedInfos_FixedLabels, buildPart.ScribeMarks_Primary, attPart.IsCutable ? AttachmentDirections.Left : AttachmentDirections.None, ConnectionType, tolerance, attPart.IsPinShape);

              await AddPartAttachmentInfo(secondaryOrigin, attPart.Seq, attPart.PartId, attPart.MyGuid, mateend, buildPart.SecondaryEnd, buildPart.AttachedInfos_Secondary, buildPart.AttachedInfos_FixedLabels, buildPart.ScribeMarks_Primary, attPart.IsCutable ? AttachmentDirections.Right : AttachmentDirections.None, ConnectionType, tolerance, attPart.IsPinShape);

            }
          }
          #endregion

          #region "Primary to End"
          {
            int ConnectionType = 3;
            List<LineSeg2d> matesides = new List<LineSeg2d>();

            if (attPart.PrimarySide != null)
              matesides.Add(attPart.PrimarySide);

            if (attPart.SecondarySide != null)
              matesides.Add(attPart.SecondarySide);

            foreach (var mateside in matesides)
            {
              // Same as the block above, but the attached part's sides are the host segments, for
              // connection type 3.
              await AddPartAttachmentInfo(primaryOrigin, attPart.Seq, attPart.PartId, attPart.MyGuid, mateside, buildPart.PrimaryEnd, buildPart.AttachedInfos_Primary, buildPart.AttachedInfos_FixedLabels, buildPart.ScribeMarks_Primary, attPart.IsCutable ? AttachmentDirections.Left : AttachmentDirections.None, ConnectionType, tolerance, attPart.IsPinShape);

              await AddPartAttachmentInfo(secondaryOrigin, attPart.Seq, attPart.PartId, attPart.MyGuid, mateside, buildPart.SecondaryEnd, buildPart.AttachedInfos_Secondary, buildPart.AttachedInfos_FixedLabels, buildPart.ScribeMarks_Primary, attPart.IsCutable ? AttachmentDirections.Right : AttachmentDirections.None, ConnectionType, tolerance, attPart.IsPinShape);

            }
          }
          #endregion
        }

        #endregion
      }

      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Decides whether AttSide meets HostSide as the target connection type and records the outcome
    /// in the given lists. A null segment, no intercepts or a type that resolves to 0 adds nothing,
    /// and any exception is swallowed.
    /// </summary>
    private Task AddPartAttachmentInfo(PlotPoint_Cm origin, int Seq, string PartId, string AttPartGuid,
      LineSeg2d HostSide, LineSeg2d AttSide, List<AttachmentInfo> AttsToAddTo, List<AttachmentInfo> LabelsToAddTo, List<AttachmentInfo> ScribeMarksToAddTo,
      AttachmentDirection attachmentDirection, int TargetConnType, double tolerance, bool IsAttPinShaped)
    {
      try
      {
        if (HostSide == null)
          return Task.CompletedTask;

        if (AttSide == null)
          return Task.CompletedTask;

        PlotPoint start = new PlotPoint { X = HostSide.EndPoints[0].X, Y = HostSide.EndPoints[0].Y };
        PlotPoint end = new PlotPoint { X = HostSide.EndPoints[1].X, Y = HostSide.EndPoints[1].Y };

        PlotPoint a = new PlotPoint { X = AttSide.EndPoints[0].X, Y = AttSide.EndPoints[0].Y };
        PlotPoint b = new PlotPoint { X = AttSide.EndPoints[1].X, Y = AttSide.EndPoints[1].Y };

        var bpoints = new[] { a, b };

        // The intercepts are the result of testing AttSide's two endpoints against the host
        // segment within tolerance; a null or empty result ends the check.
        var interceptPoints = geometryHelp.GetPointsOnLineSegment(start, end, bpoints.ToList(), tolerance);
        if (interceptPoints == null)
          return Task.CompletedTask;

        if (interceptPoints.Count <= 0)
          return Task.CompletedTask;

        // Slopes are compared exactly; a pin-shaped attached part counts as same-slope whatever
        // its geometry.
        bool sameSlope = HostSide.Slope == AttSide.Slope || IsAttPinShaped;

        PlotPoint_Cm[]? interceptPoints_Scribemark = null;

        int designatedConnType = 0;
        // Types 1 and 3 need more than one intercept point on a same-slope segment; the single |
        // acts as a plain boolean OR here.
        if (((TargetConnType == 1) | TargetConnType == 3) && sameSlope)
          if (interceptPoints.Count > 1)
            designatedConnType = TargetConnType;

        // Type 2 needs the same slope and both segments flagged as end sides.
        if ((TargetConnType == 2 && sameSlope && HostSide.IsAnEndSide && AttSide.IsAnEndSide))
          designatedConnType = TargetConnType;

        // A zero-length AttSide on a different slope becomes type 4 unless the attached part is
        // pin-shaped. The earlier rules all need the same slope, so this never overrides them.
        if (!IsAttPinShaped && sameSlope == false && AttSide.Length == 0)
          designatedConnType = 4;


        #region "Corner"

        // Corner rule for target type 5: exactly one AttSide endpoint must lie on the host and
        // exactly one host endpoint on AttSide. Those two found points become the scribe mark's
        // ends.
        if (sameSlope && designatedConnType == 0 && TargetConnType == 5)
        {
          if (interceptPoints.Count == 1)
          {
            List<PlotPoint> hostPoints = new List<PlotPoint>
            {
              new PlotPoint
              {
                  X = start.X,
                  Y = start.Y
              },
              new PlotPoint
              {
                  X = end.X,
                  Y = end.Y
              }
            };

            var hostPointsOnAtt = geometryHelp.GetPointsOnLineSegment(a, b, hostPoints, tolerance);
            if (hostPointsOnAtt.Count == 1)
            {
              List<PlotPoint_Cm> scribePoints = new List<PlotPoint_Cm>
              {
                new PlotPoint_Cm( interceptPoints[0].X, interceptPoints[0].Y, 0),
                new PlotPoint_Cm( hostPointsOnAtt[0].X, hostPointsOnAtt[0].Y, 0)
              };

              interceptPoints_Scribemark = scribePoints.ToArray();
              designatedConnType = 5;
            }
          }
        }

        #endregion

        if (designatedConnType == 0)
          return Task.CompletedTask;

        //resolve custom intersection points
        var first = interceptPoints.FirstOrDefault();
        var last = interceptPoints.LastOrDefault();
        var mp = geometryHelp.GetMidPoint(first, last);


        // IntersectionPoints start as both AttSide endpoints, whichever of them met the host.
        AttachmentInfo att = new AttachmentInfo
        {
          AttPartGuid = AttPartGuid,

          AttOrigin = origin,
          PartId = PartId,
          ConnectionType = designatedConnType,
          IntersectionPoints = new PlotPoint_Cm[] { AttSide.EndPoints[0], AttSide.EndPoints[1] },

        };

        // For corners, the info takes the two corner points. A separate scribe mark is placed at
        // the info's MidPoint, using that same point for both ends.
        if (att.ConnectionType == 5)
        {
          att.IntersectionPoints = interceptPoints_Scribemark;

          var scribeMark = new AttachmentInfo
          {
            AttPartGuid = AttPartGuid,

            AttOrigin = origin,
            PartId = PartId,
            ConnectionType = designatedConnType,
            IntersectionPoints = new PlotPoint_Cm[] { new PlotPoint_Cm(att.MidPoint.X, att.MidPoint.Y, 0), new PlotPoint_Cm(att.MidPoint.X, att.MidPoint.Y, 0) },


          };

          ScribeMarksToAddTo.Add(scribeMark);
        }

        // An info goes into the host's list only for an end-to-side connection to a non-cuttable
        // part; cuttable parts are recorded as the labels and scribe marks below instead.
        if (att.IsEndToSide)
        {
          if (attachmentDirection == AttachmentDirections.None)
            AttsToAddTo.Add(att);
        }

        if (attachmentDirection != AttachmentDirections.None)
        {
          var label = new AttachmentInfo();
          // The label is a property copy of the info, so it carries the same connection type,
          // origin and intersection points before its own placement fields are set.
          ObjectCloner.CopyProperties(att, label);


          if ((label.IsEndToSide || label.IsSideToEnd || label.IsSideToSide || label.IsEndToEnd))
          {
            // FixedWidth is set before gap is computed, so gap is a third of AttachmentWidth as
            // read after this assignment.
            label.FixedWidth = AttSide.Length;

            double gap =  label.AttachmentWidth / 3;


            if (label.IsEndToSide)
            {
              var AttEndL = new AttachmentInfo();
              ObjectCloner.CopyProperties(label, AttEndL);
              // End-to-side gets two scribe marks, one at each edge of the attachment:
              // DistToCenter minus half its width and plus half its width. A text label is added
              // only for Up or Down.
              AttEndL.FixedDistToCenter = AttEndL.DistToCenter - (AttEndL.AttachmentWidth / 2);
              ScribeMarksToAddTo.Add(AttEndL);

              var AttEndR = new AttachmentInfo();
              ObjectCloner.CopyProperties(label, AttEndR);
              AttEndR.FixedDistToCenter = AttEndR.DistToCenter + (AttEndR.AttachmentWidth / 2);
              ScribeMarksToAddTo.Add(AttEndR);

              if (attachmentDirection == AttachmentDirections.Up || attachmentDirection == AttachmentDirections.Down)
              {
                label.Text = attachmentDirection.Symbol;
                LabelsToAddTo.Add(label);
              }
            }
            else if (label.IsSideToEnd || label.IsEndToEnd)
            {
             
              // A Right label is pulled back from DistToCenter by one gap; a Left label is placed
              // at 0.125 plus one gap. Example with AttachmentWidth 3 (gap 1): Right with
              // DistToCenter 20 gives 19, and Left gives 1.125. Other directions keep the copied
              // text and position but are still added.
              if (attachmentDirection == AttachmentDirections.Right)
              {
                label.Text = attachmentDirection.Symbol;
                label.FixedDistToCenter = label.DistToCenter;
                label.FixedDistToCenter -= gap;
              }
              else if (attachmentDirection == AttachmentDirections.Left)
              {
                label.Text = attachmentDirection.Symbol;
                label.FixedDistToCenter = 0.125;
                label.FixedDistToCenter += gap;
              }

              LabelsToAddTo.Add(label);
            }
          }
        }

      }
      catch (Exception ex)
      {

      }

      return Task.CompletedTask;
    }



    /// <summary>
    /// Gives matching attachments on different cuttable parts a shared letter ID. IDs on every part
    /// are cleared first. Then cuttable parts are walked in PartId order, each one's infos in
    /// DistToMark order. An info without an ID is paired with every still-unlabelled info on
    /// another cuttable part whose AttCenter is exactly equal.
    /// </summary>
    private async Task AddConnectionIds(BuildPart[] buildParts)
    {
      try
      {
        await ClearAttachmentIds(buildParts);

        buildParts = buildParts.Where(w => w.IsCutable).ToArray();
        buildParts = buildParts
       .OrderByDescending(o => o.IsCutable)
       .ThenBy(o => o.PartId)
       .ToArray();


        int cidnum = 0;

        foreach (var buildPart in buildParts)
        {
          // DistToMark order decides which info on a part claims the next letter first.
          var attachmentInfos = buildPart.AllAttInfos.OrderBy(o => o.DistToMark).ToArray();
          NumHelp nh = new NumHelp();
          for (int i=0;i< attachmentInfos.Length;i++)
          {
            var attachmentInfo = attachmentInfos[i];
            if (!string.IsNullOrEmpty(attachmentInfo.ConnectionId))
              continue;

            // The counter advances only when a match is found, so unmatched infos never use up a
            // letter; one info that matches several others gives them all the same ID.
            string cid = nh.NumToLetters(cidnum);

            var otherParts = buildParts.Where(w => w.MyGuid != buildPart.MyGuid).ToArray();
            bool hit = false;
            foreach (var otherPart in otherParts)
            {
              var otherAtts = otherPart.AllAttInfos.OrderBy(o => o.DistToMark).ToArray();
              foreach (var otherAtt in otherAtts)
              {
                if (!string.IsNullOrEmpty(otherAtt.ConnectionId))
                  continue;

                var isconnection =
                  attachmentInfo.AttCenter.X == otherAtt.AttCenter.X &&
                  attachmentInfo.AttCenter.Y == otherAtt.AttCenter.Y;

                if (isconnection)
                {
                  hit = true;
                  attachmentInfo.ConnectionId = cid;
                  otherAtt.ConnectionId = attachmentInfo.ConnectionId;

                  // Each side gets a fixed label of connection type 110 with the ID as its text,
                  // shifted toward the middle of its part: a third of the width on this part, a
                  // quarter on the other. Example: width 6 on a part 40 long, with DistToCenter 5,
                  // gives 5 + 2 = 7; with DistToCenter 35 it gives 33.
                  double offset = 0;
                  bool leftofcenter = attachmentInfo.DistToCenter < buildPart.Length / 2;
                  if (leftofcenter)
                    offset = attachmentInfo.AttachmentWidth / 3;
                  else
                    offset = -(attachmentInfo.AttachmentWidth / 3);

                  var fixedLabel_Me = new AttachmentInfo
                  {
                    AttPartGuid = otherPart.MyGuid,

                    ConnectionId = attachmentInfo.ConnectionId,
                    Text = cid,
                    FixedDistToCenter = attachmentInfo.DistToCenter + offset,
                    FixedWidth = attachmentInfo.AttachmentWidth,
                    ConnectionType = 110,
                    IntersectionPoints = attachmentInfo.IntersectionPoints,
                  };


                  buildPart.AttachedInfos_FixedLabels.Add(fixedLabel_Me);


                  leftofcenter = otherAtt.DistToCenter < otherPart.Length / 2;
                  if (leftofcenter)
                    offset = otherAtt.AttachmentWidth / 4;
                  else
                    offset = -(otherAtt.AttachmentWidth / 4);

                  var fixedLabel_Other = new AttachmentInfo
                  {
                    AttPartGuid = otherPart.MyGuid,

                    ConnectionId = otherAtt.ConnectionId,
                    Text = cid,
                    FixedDistToCenter = otherAtt.DistToCenter + offset,
                    FixedWidth = otherAtt.AttachmentWidth,
                    ConnectionType = 110,
                    IntersectionPoints = otherAtt.IntersectionPoints,
                  };


                  otherPart.AttachedInfos_FixedLabels.Add(fixedLabel_Other);
                }
              }
            }

            if (hit)
              cidnum++;

            hit = false;
          }
        }
      }
      catch (Exception ex)
      {
      }
    }

    /// <summary>
    /// Assigns UidNumber 1..n with cuttable parts first, each group in PartId order. Only a sorted
    /// copy is reordered; the numbers land on the shared part objects while result.Content keeps
    /// its Seq order. Example: cuttable B, non-cuttable A and cuttable A get 2, 3 and 1.
    /// </summary>
    private Task NumberMyParts(BuildPart[] buildParts)
    {
      try
      {
        if (buildParts == null)
          return Task.CompletedTask;

        if (buildParts.Length == 0)
          return Task.CompletedTask;


        buildParts = buildParts
         .OrderByDescending(o => o.IsCutable)
         .ThenBy(o => o.PartId)
         .ToArray();


        for (int i = 0; i < buildParts.Length; i++)
        {
          var buildPart = buildParts[i];
          if (buildPart == null)
            continue;

          buildPart.UidNumber = i + 1;
        }
      }
      catch (Exception ex)
      {

      }

      return Task.CompletedTask;
    }

    /// <summary>
    /// Empties every non-empty ConnectionId so pairing starts with no IDs assigned; null or empty
    /// input does nothing.
    /// </summary>
    private Task ClearAttachmentIds(BuildPart[] buildParts)
    {
      try
      {
        if (buildParts == null)
          return Task.CompletedTask;

        if (buildParts.Length == 0)
          return Task.CompletedTask;

        foreach (var buildPart in buildParts)
          foreach (var att in buildPart.AllAttInfos.Where(w => !string.IsNullOrEmpty(w.ConnectionId)))
            att.ConnectionId = string.Empty;
      }
      catch (Exception ex)
      {

      }

      return Task.CompletedTask;
    }
  }
}
