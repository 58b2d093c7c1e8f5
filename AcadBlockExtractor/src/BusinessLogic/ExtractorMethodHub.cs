/*
 * Gathers the drawing actions that sit outside the main block extraction: grid alignment of lines,
 * elevation point mapping, clockwise numbering, block tables, EZX and VTK LMC export, and robotic
 * layout preparation. Each public action first checks a static SubscriptionStatus for its product.
 * If that status is not yet valid, it calls LicenseCheck, which signs the machine's hardware
 * signature with HMAC-SHA256 and queries a remote validation endpoint over HTTP. The verdict is
 * cached in the shared static status, so later calls in the same process skip the request. Once
 * past the check, each action hands its work to helper classes and reports the outcome through a
 * ProcessingResult's ErrorMessages and Content. The RLO preparation runs its private steps in a
 * fixed order: relayer wall lines, redraw block lines as loose geometry, copy labels, then delete
 * blocks and empty layers.
 */
using AcadBlockExtractor.BusinessLogic.FileOutputs.Machinery;
using AcadBlockExtractor.Helpers;
using AcadBlockExtractor.Helpers.Drawing;
using AcadBlockExtractor.Helpers.UserPrompting;
using AcadBlockExtractor.Models;
using AcadBlockExtractor.Models.MyObjects;
using AcadBlockExtractor.Models.Setup.ElevPointMapping;
using AcadBlockExtractor.Models.Setup.ExtractionOutput;
using AcadBlockExtractor.Models.Setup.ModelCleanup;
using AcadBlockExtractor.Models.Setup.RloLayout;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using DeviceHelper;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

using BlockHelper = AcadBlockExtractor.Helpers.Drawing.BlockHelper;
using LayerHelper = AcadBlockExtractor.Helpers.Drawing.LayerHelper;
using DrawHelper = AcadBlockExtractor.Helpers.Drawing.DrawHelper;
using EntityHelper = AcadBlockExtractor.Helpers.Drawing.EntityHelper;

namespace AcadBlockExtractor.BusinessLogic
{
    /// <summary>
    ///
    /// Hub for AcadBlockExtractor's methods that are not involved in the main block extraction process. 
    /// i.e. Adding tables to the drawing, Outputing EZX files,
    /// </summary>
    public class ExtractorMethodHub
    {
        private readonly DateTime dtLicExp = new DateTime(2025, 9, 1);

        /// <summary>
        /// Does the numbering for NumberClockwise; its result replaces the hub's own
        /// ProcessingResult.
        /// </summary>
        private readonly LabelsHelper labelsHelper = new LabelsHelper();
        /// <summary>
        /// Builds the drawing tables for AddTables2Drawing from the enabled custom block infos.
        /// </summary>
        private readonly TablesHelper tablesHelper = new TablesHelper();

        /// <summary>
        /// Backs UserSelectObjects, which passes the user's editor selection straight through.
        /// </summary>
        private readonly CadPromptHelper cadPromptHelper = new CadPromptHelper();

        /// <summary>
        /// Used by AddTables2Drawing to turn extracted block names into persisted custom block
        /// infos, whose Enabled flag decides which blocks are tabled.
        /// </summary>
        private readonly ExtractionOutputSettingsService extractionOutputSettingsService = new ExtractionOutputSettingsService();


        /// <summary>
        /// Key for the HMAC in ComputeHmac; the endpoint receives the hex digest of the hardware id
        /// in the x-hwid-signature header, never the key itself.
        /// </summary>
        private const string SharedSecret = "YOUR_SHARED_SECRET";
        /// <summary>
        /// Queried with hwid and product_id query parameters; the JSON body is deserialized into a
        /// SubscriptionStatus.
        /// </summary>
        private const string ValidationUrl = "https://licensing.example/.netlify/functions/validate-stripe-ssid-to-hwid";
        /// <summary>
        /// These statuses are static, so one cached verdict per product is shared by every hub
        /// instance for the life of the process; once valid is true, no further network check is
        /// made for that product.
        /// </summary>
        private static readonly SubscriptionStatus subscriptionStatus_ATG = new SubscriptionStatus();
        private static readonly SubscriptionStatus subscriptionStatus_RLO = new SubscriptionStatus();
        private static readonly SubscriptionStatus subscriptionStatus_DEX = new SubscriptionStatus();
        private static readonly SubscriptionStatus subscriptionStatus_EPM = new SubscriptionStatus();


        /// <summary>
        /// Values sent as the product_id query parameter; ActionIdToProductId maps each
        /// ActionProducts code to one of them.
        /// </summary>
        private const string ProdId_ATG = "prod_ATG_PLACEHOLDER";
        private const string ProdId_RLO = "prod_RLO_PLACEHOLDER";
        private const string ProdId_DEX = "prod_DEX_PLACEHOLDER";
        private const string ProdId_EPM = "prod_EPM_PLACEHOLDER";

        /// <summary>
        /// Integer codes that callers pass to LicenseCheck; each code maps to one product id and
        /// one cached status.
        /// </summary>
        public static class ActionProducts
        {
            public const int DEX = 1;
            public const int ATG = 2;
            public const int RLO = 3;
            public const int EPM = 4;
        }


        /// <summary>
        /// Returns the product id for an action code, or an empty string for any code other than 1
        /// to 4. For example, 3 (RLO) yields ProdId_RLO.
        /// </summary>
        public string ActionIdToProductId(int actionId)
        {
            try
            {
                switch (actionId)
                {
                    case ActionProducts.ATG: return ProdId_ATG;
                    case ActionProducts.RLO: return ProdId_RLO;
                    case ActionProducts.EPM: return ProdId_EPM;
                    case ActionProducts.DEX: return ProdId_DEX;
                }
            }
            catch (Exception)
            {
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the cached static status for an action code. Unknown codes yield null, which
        /// LicenseCheck reports as an internal error without contacting the server.
        /// </summary>
        private SubscriptionStatus ActionIdToSubscriptionStatus(int actionId)
        {
            try
            {
                switch (actionId)
                {
                    case ActionProducts.ATG: return subscriptionStatus_ATG;
                    case ActionProducts.RLO: return subscriptionStatus_RLO;
                    case ActionProducts.EPM: return subscriptionStatus_EPM;
                    case ActionProducts.DEX: return subscriptionStatus_DEX;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// True if license is valid
        /// False if license is not valid.  string.Empty if valid, message if not
        /// </summary>
        /// <returns></returns>
        public async Task<KeyValuePair<bool, string>> LicenseCheck(int prodactionid)
        {
            var result = new KeyValuePair<bool, string>(false, "License check failed. Please contact support.");
            try
            {
               SubscriptionStatus sessStatus = ActionIdToSubscriptionStatus(prodactionid);
                // A null status means the code has no product, so the method stops here before any
                // request is built.
                if (sessStatus == null)
                {
                    return new KeyValuePair<bool, string>(false, "Internal error regarding action product.");
                }
                // A cached valid status returns success at once, so the network is contacted only
                // while the product is still unlicensed.
                if (sessStatus.valid)
                {
                    return new KeyValuePair<bool, string>(true, "Valid license.");
                }
                // The server verdict is copied into the shared static status. An invalid verdict
                // is stored too, but it is queried again on the next call, because only the valid
                // flag short-circuits the check.
                SubscriptionStatus sss = await CheckSubscriptionStatus(ActionIdToProductId(prodactionid));
                sessStatus.valid = sss.valid;
                sessStatus.message = sss.message;
                result = new KeyValuePair<bool, string>(sessStatus.valid, sessStatus.message);
            }
            catch (Exception ex)
            {
                // Exceptions become a failed verdict carrying the exception text, so callers
                // always get a pair and never an exception.
                result = new KeyValuePair<bool, string>(false, "An error occured regarting your license. " + ex.Message);
            }
            return result;
        }

        private async Task<SubscriptionStatus> CheckSubscriptionStatus(string productId)
        {
            var result = new SubscriptionStatus();
            try
            {
                // The signature is the lowercase hex HMAC-SHA256 of the hardware id and is sent
                // alongside the raw id.
                string Hwid = DeviceHelp.GetDeviceHardwareSignature();
                string signature = ComputeHmac(Hwid, SharedSecret);

                // Only the hardware id is URL-escaped; the product id is appended exactly as
                // given.
                string url = ValidationUrl
                                    + "?hwid="
                                    + Uri.EscapeDataString(Hwid);
                url = url + "&product_id=" + productId;

                // A new HttpClient is created and disposed for each check, and the signature
                // header is added to its default headers before the GET.
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("x-hwid-signature", signature);
                    using (HttpResponseMessage response = await client.GetAsync(url))
                    {

                        // The body is read whatever the HTTP status code is, so any response that
                        // deserializes becomes the result and its valid and message fields decide
                        // the outcome.
                        string content = await response.Content.ReadAsStringAsync();
                        // An empty body leaves the freshly constructed result as it is, with no
                        // message set.
                        if (!string.IsNullOrEmpty(content))
                        {
                            SubscriptionStatus subscriptionStatus = JsonConvert.DeserializeObject<SubscriptionStatus>(content);
                            if (subscriptionStatus != null)
                            {
                                result = subscriptionStatus;

                            }
                            else
                            {
                                result.message = "Subscription status could not be determined.";
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Network and JSON failures are turned into a message on the default result, and
                // its valid flag is left untouched.
                var err = "Error: " + e.Message;
                result.message = err;
            }

            return result;
        }

        /// <summary>
        /// Returns the 32-byte HMAC-SHA256 digest as 64 lowercase hex characters: BitConverter
        /// yields text such as "A1-0F-...", and removing the dashes and lowercasing gives
        /// "a10f...". Any failure returns an empty string.
        /// </summary>
        private string ComputeHmac(string message, string key)
        {
            try
            {
                var encoding = Encoding.UTF8;
                using (var hmac = new HMACSHA256(encoding.GetBytes(key)))
                {
                    byte[] hash = hmac.ComputeHash(encoding.GetBytes(message));
                    return BitConverter.ToString(hash)
                                       .Replace("-", "")
                                       .ToLower();
                }
            }
            catch (Exception)
            {

            }
            return string.Empty;
        }

        /// <summary>
        /// Snaps lines and polylines, both standalone and nested in the selected blocks, to a grid
        /// set by the cleanup settings' precision. It then redraws them on ATG-prefixed layers,
        /// optionally replaces the originals, and removes point lines and overlapping duplicates.
        /// </summary>
        public async Task<ProcessingResult> AlignToGrid(ObjectId[] objectIds)
        {
            ProcessingResult alignToGridResult = new ProcessingResult();

            try
            {
                // License Check
                if (subscriptionStatus_ATG.valid == false)
                {
                    // This runs only while the cached ATG status is not valid; the verdict and
                    // message are written back so later calls skip the request.
                    var liccheck = await LicenseCheck(ActionProducts.ATG);
                    subscriptionStatus_ATG.valid = liccheck.Key;
                    subscriptionStatus_ATG.message = liccheck.Value;

                    if (subscriptionStatus_ATG.valid == false)
                    {
                        var msg = "License failure: " + liccheck.Value;
                        alignToGridResult.ErrorMessages.Add(msg);
                        return alignToGridResult;
                    }
                }

                // 1) Gather geometry
                List<EntityInfo> entityInfos = new List<EntityInfo>();
                // Line and Polyline geometry from inside blocks and from standalone entities in
                // the selection are merged into one list.
                var blockLines = BlockHelper.GetBlockEntitiesInfos(typeof(Line), objectIds);
                var entityLines = EntityHelper.GetEntityInfos(true, typeof(Line), objectIds);
                var entityPaths = EntityHelper.GetEntityInfos(true, typeof(Polyline), objectIds);
                var blockPaths = BlockHelper.GetBlockEntitiesInfos(typeof(Polyline), objectIds);


                entityInfos.AddRange(blockLines);
                entityInfos.AddRange(entityLines);
                entityInfos.AddRange(entityPaths);
                entityInfos.AddRange(blockPaths);


                // An empty gather only sets a message and carries on; the lineInfos check below is
                // the one that returns early.
                if (entityInfos == null || entityInfos.Count == 0)
                {
                    alignToGridResult.Content = "No blocks found to align to grid.";
                }

                // Each resulting LineInfo records derivedFromId, the entity it came from, which
                // later decides which originals are deleted.
                var lineInfos = DrawHelper.EntityInfosToLineInfos(entityInfos.ToArray());

                if (lineInfos == null || lineInfos.Length == 0)
                {
                    alignToGridResult.Content = "No lines found to align to grid.";
                    return alignToGridResult;
                }

                ModelCleanupSettingsService alignToGridSettingsService = new ModelCleanupSettingsService();
                // FracPrecision sets the snapping precision. The aligned coordinates are read back
                // from this same lineInfos array when the lines are drawn.
                var frac = alignToGridSettingsService.setupModelCleanup.FracPrecision;

                DrawHelper.AlignLineInfosToGrid(lineInfos, frac);

                #region Delete original lines, draw aligned lines, delete empty layers
                // Draw aligned lines on the specified layer
                var atgprefix = "ATG-";
                // With no layer id and a prefix, each line goes to "ATG-" plus its source layer
                // name; for example, a line from WALLS is drawn on ATG-WALLS. The loop below
                // depends on this naming.
                DrawHelper.DrawLinesFromLineInfos(lineInfos, layerId: null, layerPrefix: atgprefix);


                // When PreserveOgTraced is set, the originals and the ATG- layers are both kept in
                // the drawing.
                if (!alignToGridSettingsService.setupModelCleanup.PreserveOgTraced)
                {
                    // Delete the given objets
                    var lineIds = lineInfos.Select(s => s.derivedFromId).Distinct().ToArray();

                    // Only entities that produced at least one aligned line are deleted; selected
                    // entities that yielded no LineInfo stay in the drawing.
                    var copiedover = entityInfos.Where(w => lineIds.Contains(w.objectId)).ToArray();


                    // Source layer names are captured before the entities are deleted, because
                    // they are needed to find the matching ATG- layers.
                    var layerNames = copiedover.Select(s => s.LayerName).Distinct().ToArray();

                    var msg = "Deleting original geometry objects and replacing with newly aligned objects.";
                    ActivityHub.Instance.UpdateStatus(msg, uppercase: true, endbreak: false);

                    foreach (var copiedent in copiedover)
                    {
                        EntityHelper.DeleteEntity(copiedent);
                    }


                    msg = "Deleting empty layers.";
                    ActivityHub.Instance.UpdateStatus(msg, uppercase: true, endbreak: false);

                    // For each source layer X, the aligned copies on ATG-X are moved to X and
                    // ATG-X is removed. The net effect is that the originals are replaced on their
                    // own layers.
                    foreach (var layerName in layerNames)
                    {
                        var atgLayerName = atgprefix + layerName;
                        LayerHelper.MoveEntityLayers(atgLayerName, layerName, "Aligned by ATG");
                        LayerHelper.DeleteLayerByName(atgLayerName, true);

                    }
                }

                #endregion

                #region KillPointLines - point lines are ruining arcs

                // Removes lines shorter than 1e-6. Snapping can create these when both endpoints
                // round to the same grid point, and the region note says they disrupt arcs.
                OverkillCsharp.KillPointLines(0.000001);

                #endregion

                #region Overkill lines
                // The ids of the newly drawn aligned lines are passed as the set to preserve while
                // overlapping lines in the selection are merged within 1e-6.
                var objectIds_Preserve = lineInfos.Select(s => s.objectId).Distinct().ToArray();
                OverkillCsharp.OverkillLines(objectIds, objectIds_Preserve, tol: 0.000001);

                #endregion

                // The reported count is the number of gathered entities, including both lines and
                // polylines.
                alignToGridResult.Content = $"{entityInfos.Count} blocks aligned to grid.";
            }
            catch (Exception ex)
            {
                // Any exception in the steps above becomes one error message, and work already
                // drawn or deleted is not undone.
                alignToGridResult.ErrorMessages.Add("Error aligning to grid: " + ex.Message);
            }
            return alignToGridResult;
        }

        #region Elevation Point Mapping

        /// <summary>
        /// Perform the GridPointPlacer inside the boundary layer and export the placed points
        /// </summary>
        /// <param name="objectIds">the selected objects</param>
        /// <param name="EpmName">the name used for the exported file</param>
        /// <returns></returns>
        public async Task<ProcessingResult> ElevationPointMapping(ObjectId[] objectIds, string EpmName)
        {

            // Gated by the EPM product. Places marker points on a grid inside the boundary layer,
            // labels them, and exports them to CSV under EpmName.
            var processingResult = new ProcessingResult();
            try
            {
                if (subscriptionStatus_EPM.valid == false)
                {
                    var liccheck = await LicenseCheck(ActionProducts.EPM);
                    subscriptionStatus_EPM.valid = liccheck.Key;
                    subscriptionStatus_EPM.message = liccheck.Value;

                    if (subscriptionStatus_EPM.valid == false)
                    {
                        var msg = "License failure: " + liccheck.Value;
                        processingResult.ErrorMessages.Add(msg);
                        return processingResult;
                    }
                }

                var blockLines = BlockHelper.GetBlockEntitiesInfos(typeof(Line), objectIds);

                EpmSettingsService epmSettingsService = new EpmSettingsService();
                // Grid spacing, point id prefix, boundary layer and marker layer all come from the
                // saved EPM settings.
                var gridspac = epmSettingsService.setupEpm.GridSpac;
                var pointidprefix = epmSettingsService.setupEpm.PointIdPrefix;
                var boundarylayername = epmSettingsService.setupEpm.BoundaryLayerName;
                var epmLayername = epmSettingsService.setupEpm.LayerName;
                // An empty configured layer name falls back to EPM-MarkerPoints.
                if (string.IsNullOrEmpty(epmLayername))
                {
                    epmLayername = "EPM-MarkerPoints";
                }

                // The marker layer and its "_Labels" companion are deleted first, so a rerun
                // replaces the earlier points instead of stacking them. For example,
                // EPM-MarkerPoints pairs with EPM-MarkerPoints_Labels.
                LayerHelper.DeleteLayerByName(epmLayername, true);


                var labellayername = epmLayername + "_Labels";
                LayerHelper.DeleteLayerByName(labellayername, true);

                // The marker layer is recreated with the configured color; a null layer aborts
                // before any points are placed.
                var layerInfo = LayerHelper.CreateNewLayer(epmLayername, epmSettingsService.setupEpm.LayerColor);

                if (layerInfo == null)
                {
                    processingResult.ErrorMessages.Add("Error creating " + epmLayername + " layer.");
                    return processingResult;
                }

                // Points are plotted on a gridspac grid inside the boundary layer's shapes, using
                // perfectly horizontal rows, dash point mode and labels 3.0 units high on the
                // labels layer.
                var processingResult_GPP =
                    GridPointPlacer.PlotGridPointsInsideBoundaryLayer(
                        boundarylayername,
                        layerInfo.LayerName,
                        gridspac: gridspac,
                        perfectHorizontalLines: true,
                        true,
                        pointidprefix,
                        1,
                        labelLayerName: labellayername,
                        labelTextHeight: 3.0,
                        labelOffset: null,
                        dashPointMode: true);
                       

                // The placer's result is checked in order: not null, has content, reports success,
                // and holds exactly the expected type. Each failure returns with its own message.
                if (processingResult_GPP == null)
                {
                    processingResult.ErrorMessages.Add("Error placing grid points. No result returned from point placer.");
                    return processingResult;
                }

                if (processingResult_GPP.Content == null)
                {
                    processingResult.ErrorMessages.Add("Error placing grid points. No content returned from point placer.");
                    return processingResult;
                }

                if (processingResult_GPP.Success == false)
                {
                    processingResult.ErrorMessages.AddRange(processingResult_GPP.ErrorMessages);
                    return processingResult;
                }
                var cType = processingResult_GPP.Content.GetType();
                // The type check is exact, so a subclass or any other collection type of points is
                // rejected here.
                if (cType != typeof(List<PlotPoint_Cm>))
                {
                    processingResult.ErrorMessages.Add("Error placing grid points. Unexpected result type returned from point placer.");
                    return processingResult;
                }

                var plotPoint2Ds = processingResult_GPP.Content as List<PlotPoint_Cm>;
                if (plotPoint2Ds == null || plotPoint2Ds.Any() == false)
                {
                    processingResult.ErrorMessages.Add("Error placing grid points. No points were created.");
                    return processingResult;
                }
                if (plotPoint2Ds.Count > 0 == false)
                {
                    processingResult.ErrorMessages.Add("Error placing grid points. No points were created.");
                    return processingResult;
                }
                // Writes the points to a CSV named from EpmName; the returned folder path is
                // stored as PostProcessPath for the caller.
                global::BusinessLogic.FileOutputs.EDI.EpmCsvExporter epmCsvExporter = new global::BusinessLogic.FileOutputs.EDI.EpmCsvExporter();

                var outputfolderpath = epmCsvExporter.Export(plotPoint2Ds, EpmName);
                processingResult.PostProcessPath = outputfolderpath;

                processingResult.Content = $"{plotPoint2Ds.Count} elevation point map points created.";
            }
            catch (Exception ex)
            {
                processingResult.ErrorMessages.Add("Error mapping elevation points: " + ex.Message);
            }
            return processingResult;
        }
        #endregion

        #region Number Clockwise

        /// <summary>
        /// Gated by the DEX product. The numbering, starting from the optional start object, is
        /// done by LabelsHelper, whose ProcessingResult replaces the local one entirely.
        /// </summary>
        public async Task<ProcessingResult> NumberClockwise(Database db, ObjectId? startObject, ObjectId[] objectIds)
        {
            ProcessingResult processingResult = new ProcessingResult();

            try
            {
                if (subscriptionStatus_DEX.valid == false)
                {
                    var liccheck = await LicenseCheck(ActionProducts.DEX);
                    subscriptionStatus_DEX.valid = liccheck.Key;

                    if (subscriptionStatus_DEX.valid == false)
                    {
                        var msg = "License failure: " + liccheck.Value;
                        processingResult.ErrorMessages.Add(msg);
                        return processingResult;
                    }
                }

               // On success, any content and messages come only from LabelsHelper.
               processingResult = labelsHelper.NumberClockwise(db, startObject, objectIds);
            }
            catch (Exception ex)
            {
                processingResult.ErrorMessages.Add("Error adding tables to drawing: " + ex.Message);
            }
            return processingResult;
        }
        #endregion

        #region Add Tables
        /// <summary>
        /// Gated by the DEX product. Reads the block references in the selection, passes their
        /// block infos through the extraction output settings, and builds tables only for enabled
        /// entries.
        /// </summary>
        public async Task<ProcessingResult> AddTables2Drawing(ObjectId[] objectIds, Database db, string title, string fileoutpath)
        {
            ProcessingResult processingResult = new ProcessingResult();

            try
            {
                if (subscriptionStatus_DEX.valid == false)
                {
                    var liccheck = await LicenseCheck(ActionProducts.DEX);
                    subscriptionStatus_DEX.valid = liccheck.Key;

                    if (subscriptionStatus_DEX.valid == false)
                    {
                        var msg = "License failure: " + liccheck.Value;
                        processingResult.ErrorMessages.Add(msg);
                        return processingResult;
                    }
                }

                var entitiesBlockReferences = EntityHelper.GetEntityInfos(true, typeof(BlockReference), objectIds);
                List<BlockInfo> blockInfos = BlockHelper.GetBlockInfos(entitiesBlockReferences);

                // The returned custom block infos are filtered to Enabled ones, so disabled block
                // types are left out of the tables.
                var cbis = await extractionOutputSettingsService.PersistBlockNamesToCustomBlockInfos(blockInfos.ToArray());
                var customBlockInfos = cbis.Where(w => w.Enabled).ToArray();


                processingResult = tablesHelper.AddTables2Drawing(customBlockInfos, objectIds, db, title, fileoutpath);
            }
            catch (Exception ex)
            {
                processingResult.ErrorMessages.Add("Error adding tables to drawing: " + ex.Message);
            }
            return processingResult;
        }
        #endregion

        #region EZX Export

        /// <summary>
        /// Gated by the DEX product. All the export work is done by EzxExporter, whose result is
        /// returned as it stands.
        /// </summary>
        public async Task<ProcessingResult> OutputEzxFile(Database db, ObjectId[] objectIds, string outputfolderpath, string filename, bool UsePartIdForStrucName, string strucLayerName)
        {
            ProcessingResult processingResult = new ProcessingResult();
            try
            {
                if (subscriptionStatus_DEX.valid == false)
                {
                    var liccheck = await LicenseCheck(ActionProducts.DEX);
                    subscriptionStatus_DEX.valid = liccheck.Key;

                    if (subscriptionStatus_DEX.valid == false)
                    {
                        var msg = "License failure: " + liccheck.Value;
                        processingResult.ErrorMessages.Add(msg);
                        return processingResult;
                    }
                }

                EzxExporter ezxExporter = new EzxExporter();

                processingResult = await ezxExporter.OutputEzxFileAsync(db, objectIds, outputfolderpath, filename, UsePartIdForStrucName, strucLayerName);


            }
            catch (Exception ex)
            {
                // Exception text is appended directly after "Error" with no separator.
                processingResult.ErrorMessages.Add("Error" + ex.Message);
            }

            return processingResult;
        }

        #endregion
        #region VTK LMC 

        /// <summary>
        /// Gated by the DEX product. Builds BuildPart objects from the selection and structure
        /// layer, then writes a VTK LMC file through VirtekLmc.
        /// </summary>
        public async Task<ProcessingResult> OutputVtkLmcFile(Database db, ObjectId[] objectIds, string outputfolderpath, string filename, string strucLayerName, string appversion)
        {
            ProcessingResult processingResult = new ProcessingResult();
            try
            {
                if (subscriptionStatus_DEX.valid == false)
                {
                    var liccheck = await LicenseCheck(ActionProducts.DEX);
                    subscriptionStatus_DEX.valid = liccheck.Key;

                    if (subscriptionStatus_DEX.valid == false)
                    {
                        var msg = "License failure: " + liccheck.Value;
                        processingResult.ErrorMessages.Add(msg);
                        return processingResult;
                    }
                }

                var buildPartHelper = new Helpers.Dex.BuildPartHelper();
                var pr = await buildPartHelper.GetBuildPartsAsync(db, objectIds, strucLayerName);

                // Build-part errors are copied across and the export is skipped.
                if (pr.Success == false)
                {
                    processingResult.ErrorMessages.AddRange(pr.ErrorMessages);
                    return processingResult;

                }
                // The content must be exactly BuildPart[] before it is cast; any other type aborts
                // with a generic message.
                if (pr.Content.GetType() != typeof(BuildPart[]))
                {
                    processingResult.ErrorMessages.Add("Failed to get build parts.");
                    return processingResult;
                }

                processingResult = pr;
                var buildParts = (BuildPart[])processingResult.Content;

                VirtekLmc virtekLmc = new VirtekLmc();
                // The exporter's result replaces the build-part result, so the caller sees only
                // the outcome of the file write.
                processingResult = await virtekLmc.OutputVtk(buildParts, filename, outputfolderpath, appversion);


            }
            catch (Exception ex)
            {
                processingResult.ErrorMessages.Add("Error" + ex.Message);
            }

            return processingResult;
        }

        #endregion


        #region Do RLO Prep

        /// <summary>
        /// Gated by the RLO product. Turns the selected blocks into loose geometry for robotic
        /// layout: relayers wall lines, draws each block's lines, copies its MText as labels, then
        /// deletes the blocks and empty layers. The order matters, because lines and text are read
        /// from the blocks before they are deleted.
        /// </summary>
        public async Task<ProcessingResult> DoFullRloPrep(ObjectId[] objectIds)
        {
            ProcessingResult processingResult = new ProcessingResult();

            try
            {
                if (subscriptionStatus_RLO.valid == false)
                {
                    var liccheck = await LicenseCheck(ActionProducts.RLO);
                    subscriptionStatus_RLO.valid = liccheck.Key;

                    if (subscriptionStatus_RLO.valid == false)
                    {
                        var msg = "License failure: " + liccheck.Value;
                        processingResult.ErrorMessages.Add(msg);
                        return processingResult;
                    }
                }

                var msg1 = "Performing robotic layout optimization.";
                ActivityHub.Instance.UpdateStatus(msg1, true, false);
                RloLayoutSettingsService rloSettingsService = new RloLayoutSettingsService();

                var entitiesBlockReferences = EntityHelper.GetEntityInfos(true, typeof(BlockReference), objectIds);

                // With no block references in the selection, this returns null rather than a
                // ProcessingResult, so callers receive no messages in that case.
                if (entitiesBlockReferences == null)
                {
                    return null;
                }

                if(entitiesBlockReferences.Count == 0)
                {
                    return null;
                }

                List<BlockInfo> rawBlockInfos = BlockHelper.GetBlockInfos(entitiesBlockReferences);


                // LayerByWall changes the layer of each block's LineInfos in place; the drawing
                // step below reads those layers.
                var pr = await LayerByWall(
                  rawBlockInfos.ToArray(),
                  rloSettingsService.setupRloLayout.AutolayerPrefix,
                  rloSettingsService.setupRloLayout.WallPrimarySideKey,
                  rloSettingsService.setupRloLayout.WallsAutolayerName,
                  rloSettingsService.setupRloLayout.WallsAutolayerColor,
                  rloSettingsService.setupRloLayout.AutoLayerMinLength);

                // Wall-layering errors are recorded, but preparation continues with whatever
                // layers were assigned.
                if (pr.Success == false)
                {
                    processingResult.ErrorMessages.AddRange(pr.ErrorMessages);
                }
                // Blocks holding at least one MText-layered line are sorted first, because
                // descending order on a bool puts true before false.
                var blockInfos = rawBlockInfos.OrderByDescending(o => o.LineInfos.Where(w => w.LayerByMText).Any()==true).ToArray();

                // Returns one minimal EntityInfo per block, which is later used to delete that
                // block once its lines are drawn.
                var blockInfoRectangles = DrawLinesOverBlockInfos(blockInfos);

                msg1 = "Creating copies of existing block labels prior to block deletion.";
                ActivityHub.Instance.UpdateStatus(msg1, true, false);

                // MText inside the selected blocks is read before the blocks are deleted; each
                // piece becomes a standalone label on the labels layer at the configured text
                // height.
                List<EntityInfo> textInfos = BlockHelper.GetBlockEntitiesInfos(typeof(MText), objectIds);

                // Create a new layer just for the labels!
                var labelLayer = LayerHelper.CreateNewLayer(rloSettingsService.setupRloLayout.LabelsLayerName, "Charcoal");

                foreach (var textInfo in textInfos)
                {
                    LabelsHelper.CreateLabel(textInfo, labelLayer, rloSettingsService.setupRloLayout.TextHeight);
                }

                // Now delete blocks
                msg1 = "Deleting original blocks";
                ActivityHub.Instance.UpdateStatus(msg1, true, false);

                // Deleting the blocks comes after both the line drawing and the label copying, so
                // nothing still needed is removed first.
                foreach (var blockInfoRectangle in blockInfoRectangles)
                {
                    EntityHelper.DeleteEntity(blockInfoRectangle);
                }

                // This call takes no layer list, so it is not limited to the layers touched here.
                LayerHelper.DeleteAllEmptyLayers();




                msg1 = "Robotic data preperation and optimization completed!";
                ActivityHub.Instance.UpdateStatus(msg1, true, true);
            }
            catch (Exception ex)
            {
                processingResult.ErrorMessages.Add("Error: " + ex.Message);
            }
            return processingResult;
        }


        #region Layer By Primary Wall

        /// <summary>
        /// Will create the primary wall layer if not null
        /// </summary>
        private Task<ProcessingResult> LayerByWall(BlockInfo[] blockInfos, string layerPrefix, string primaryLineIdLayer, string layerName, string layerColor, double minBlockLen)
        {
            // Runs synchronously and wraps its result in Task.FromResult so it can be awaited like
            // the other steps. Lines are tagged first; then every line of a block goes to the
            // walls layer, and one longest primary line may move to a per-block layer.
            ProcessingResult result = new ProcessingResult();

            try
            {
                // First calcualte and set the block to layer if 
                // the block intersects a line in the primary line layer
                BlockHelper.TagBlockInfosAsWallPrimary(blockInfos, primaryLineIdLayer, minBlockLen);

                // Now create the wall layer into which some blocks can be grouped

                var wallLayerinfo = LayerHelper.CreateNewLayer(layerName, layerColor);


                // Blocks with no lines are skipped before any text or layer work is done.
                foreach (BlockInfo blockInfo in blockInfos)
                {
                    #region For each block determine if the block should be and in wall and if so add it to a layer

                    if (blockInfo.LineInfos.Any() == false)
                    {
                        continue;
                    }



                    // The per-block layer name is the prefix plus the block's first non-empty
                    // MText; for example, prefix "W-" and text "12" gives "W-12". Blocks with no
                    // text keep all their lines on the general walls layer.
                    var wallLayerName = string.Empty;
                    if (blockInfo.MTextInfos.Where(w => string.IsNullOrEmpty(w.MyMTextText) == false).Any() == true)
                    {
                        wallLayerName = layerPrefix;

                        wallLayerName += blockInfo.MTextInfos.Where(w => string.IsNullOrEmpty(w.MyMTextText) == false).FirstOrDefault().MyMTextText;
                    }

                    if (blockInfo.LineInfos == null)
                    {
                        continue;
                    }
                    if (blockInfo.LineInfos.Count > 0 == false)
                    {
                        continue;
                    }


                    // Every line is moved to the shared walls layer before a primary line is
                    // chosen, even when the block later turns out to have no primary line or no
                    // text.
                    foreach (LineInfo lineInfo in blockInfo.LineInfos)
                    {
                        lineInfo.LayerId = wallLayerinfo.LayerId;
                        lineInfo.LayerName = wallLayerinfo.LayerName;
                    }

                    var primaryLineInfos = blockInfo.LineInfos.Where(w => w.LayerByMText).ToArray();

                    if (primaryLineInfos == null)
                    {
                        continue;
                    }
                    if (primaryLineInfos.Length == 0)
                    {
                        continue;
                    }
                    if (string.IsNullOrEmpty(wallLayerName))
                    {
                        continue;
                    }
                   
                    // The per-block layer is used only when exactly one primary line matches the
                    // block's longest length. With lengths 10 (primary), 10 (primary) and 6, two
                    // lines match and nothing moves; if the longest line is not primary, nothing
                    // moves either.
                    var longestlen = blockInfo.LineInfos.Max(m => m.OverallLength);
                    var longestOfPrim = primaryLineInfos.Where(w => w.OverallLength == longestlen).ToArray();
                    if (longestOfPrim != null)
                    {
                        if (longestOfPrim.Length == 1)
                        {
                            var longestInfoLine = longestOfPrim[0];
                            // The per-block primary wall layer is created in Magenta; a null
                            // result leaves the line on the walls layer.
                            var primWallLayerInfo = LayerHelper.CreateNewLayer(wallLayerName, "Magenta");
                            if (primWallLayerInfo != null)
                            {
                                // This is picked with the same primary-and-longest test, so under
                                // the single-match rule it is the same LineInfo object as
                                // longestInfoLine; its MyMTextText is then overwritten with the
                                // new layer name.
                                var longestInfoMText = blockInfo.LineInfos.Where(w => w.LayerByMText).Where(w => w.OverallLength == longestlen).FirstOrDefault();
                                if (longestInfoMText != null)
                                {
                                    longestInfoLine.LayerId = primWallLayerInfo.LayerId;
                                    longestInfoLine.LayerName = primWallLayerInfo.LayerName;

                                    longestInfoMText.LayerId = longestInfoLine.LayerId;
                                    longestInfoMText.LayerName = longestInfoLine.LayerName;
                                    longestInfoMText.MyMTextText = longestInfoMText.LayerName;
                                }
                            }

                        }
                    }
                }
                    #endregion


                
            }
            catch (Exception ex)
            {
                // An exception stops processing the remaining blocks, but layers already assigned
                // to earlier blocks stay as set.
                result.ErrorMessages.Add("Error splitting primary walls into dedicated layers: " + ex.Message);
            }
            return Task.FromResult(result);
    
                
            
        }
        #endregion

        #region Draw lines over existing block
        /// <summary>
        /// For each block, draws its lines as standalone entities with no layer override, primary
        /// lines first, and returns a minimal EntityInfo per block for later deletion.
        /// </summary>
        private EntityInfo[] DrawLinesOverBlockInfos(BlockInfo[] blockInfos)
        {
            string methodName = "";
            try
            {
                // The method name is looked up once before the main try and again inside it;
                // either result feeds the error message below.
                methodName = MethodInfo.GetCurrentMethod().Name;
            }
            catch (Exception)
            {

            }

            try
            {
                methodName = MethodInfo.GetCurrentMethod().Name;

                List<EntityInfo> entityInfos = new List<EntityInfo>();

                var msg = $"Drawing new lines to uniform construction grid.";
                ActivityHub.Instance.UpdateStatus(msg, uppercase: true, endbreak: false);

                foreach (var blockInfo in blockInfos)
                {
                    // Lines with LayerByMText set are drawn before the others in each block.
                    var lineInfos = blockInfo.LineInfos.OrderByDescending(o => o.LayerByMText).ToArray();

                    DrawHelper.DrawLinesFromLineInfos(lineInfos, layerId: null, layerPrefix: null);


                    entityInfos.Add(new EntityInfo
                    {
                        objectId = blockInfo.objectId,
                        LayerName = blockInfo.layerName,
                        objectType = blockInfo.objectType
                    });
                }
                return entityInfos.ToArray();
            }
            catch (Exception ex)
            {
                // On error the status shows the method name and message, and an empty array is
                // returned. Lines drawn before the failure remain, but no blocks are deleted.
                var ErrMsg = "Acad Tools: " + methodName;
                var msg = ErrMsg + ": " + ex.Message;
                ActivityHub.Instance.UpdateStatus(msg, uppercase: true, endbreak: false);
            }
            return Array.Empty<EntityInfo>();
        }

        #endregion
        #endregion


        /// <summary>
        /// Passes the prompt to CadPromptHelper and returns the editor selection result unchanged.
        /// </summary>
        public PromptSelectionResult UserSelectObjects(string prompt)
        {
            return cadPromptHelper.UserSelectObjects(prompt);
        }
    }


}
