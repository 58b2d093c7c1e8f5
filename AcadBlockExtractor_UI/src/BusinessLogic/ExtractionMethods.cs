/*
 * Runs four paid drawing commands: dynamic-block data extraction, align-to-grid, RLO preparation
 * and elevation point mapping. Each command first asks ExtractorMethodHub for a license by its
 * action number (1 to 4) and offers a purchase prompt if the check fails. It then gathers input
 * through dialogs and AutoCAD selection prompts, hands the work to the hub, and reports the
 * returned ProcessingResult in message boxes, ActivityHub status lines, or by opening an output
 * folder. All commands share one hub, one WindowHelper and one Window_ProcessStat per instance,
 * and every command catches exceptions and shows them in an AutoCAD alert dialog.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using AcadBlockExtractor.BusinessLogic;
using AcadBlockExtractor.Models;
using AcadBlockExtractor_UI.Helpers;
using AcadBlockExtractor_UI.Helpers.Drawing;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.AlignToGrid;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.DataExtraction;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.ElevPointMapping;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.RloPrep;

namespace AcadBlockExtractor_UI.BusinessLogic
{
    /// <summary>
    /// Holds no per-run state of its own beyond the three shared helpers, so one instance can serve
    /// repeated commands; each run builds a fresh ProcessingResult.
    /// </summary>
    public class ExtractionMethods
    {
        /// <summary>
        /// Shared by every command for license checks, product lookup, object selection prompts and
        /// the drawing work itself.
        /// </summary>
        private readonly ExtractorMethodHub extractorMethodHub = new ExtractorMethodHub();
        private readonly WindowHelper windowHelper = new WindowHelper();
        /// <summary>
        /// One status window for the life of this object; commands show, hide and focus this same
        /// instance, so a later command reuses the window left by an earlier one.
        /// </summary>
        private readonly Window_ProcessStat window_ProcessStat = new Window_ProcessStat();

        /// <summary>
        /// Steps run in a fixed order: license check for action 1, output-path checks, clearing
        /// ActivityHub statuses, the extraction itself, then reporting. strucLayerName is not used
        /// here and is only passed through to the file output step.
        /// </summary>
        public async Task DoAcadDBlockDataExtraction(string outputFolderPath, string strucLayerName)
        {
            try
            {

                // Reset again before the success message is built; earlier branches return without
                // using it.
                string msg = string.Empty;

                //LICENSE CHECK ==========================================================

                var ispaidup = await extractorMethodHub.LicenseCheck(1);

                // A false Key means action 1 is not paid for, so no extraction work is started in
                // this run.
                if (!ispaidup.Key)
                {
                    var prodId = extractorMethodHub.ActionIdToProductId(1);
                    var useracc = await PromptToPurchase(prodId);

                    // Declining the prompt returns at once; after accepting, the extraction window
                    // is hidden and the method still returns without extracting.
                    if (!useracc)
                    {
                        return;
                    }
                    else
                    {
                        Window_Extract.Instance.Hide();
                        return;
                    }
                }
                //========================================================



                if (string.IsNullOrEmpty(outputFolderPath))
                {
                    // An empty path is caught before Directory.Exists, giving the same message as
                    // a path that does not exist.
                    windowHelper.ShowCenteredMessageBox("Attention!",
                                                        "Please check your file output destination path in block extraction settings.",
                                                         System.Windows.Forms.MessageBoxButtons.OK);
                    return;
                }

                // The folder must already exist; unlike the RLO command, this one does not create
                // the base output folder.
                if (!Directory.Exists(outputFolderPath))
                {
                    windowHelper.ShowCenteredMessageBox("Attention!",
                                                        "Please check your file output destination path in block extraction settings.",
                                                         System.Windows.Forms.MessageBoxButtons.OK);
                    return;
                }

                // Runs only after the license and path checks pass, so a run rejected earlier
                // leaves the previous statuses untouched.
                ActivityHub.Instance.ClearStatuses();

                // Opens the name dialog, takes the selections and writes the output; the returned
                // result carries both errors and the folder to open.
                ProcessingResult? processingResult = await ExtractDataFromAutoCadDynamicBlocks(outputFolderPath, strucLayerName);

                if (processingResult == null)
                {
                    windowHelper.ShowCenteredMessageBox("Attention!",
                                                        "Failed. Reason unknown.",
                                                        System.Windows.Forms.MessageBoxButtons.OK);
                    return;
                }

                // Cancelling the name dialog or a failed sub-step arrives here as error messages,
                // shown joined one per line, and stops the run before any folder is opened.
                if (processingResult.ErrorMessages.Count > 0)
                {
                    string errorMsg = string.Join("\n", processingResult.ErrorMessages);

                    windowHelper.ShowCenteredMessageBox("Attention!",
                                                        errorMsg,
                                                        System.Windows.Forms.MessageBoxButtons.OK);
                    return;
                }

                // A result with Success false and no errors ends the run without a message.
                if (processingResult.Success == false)
                {
                    return;
                }

                // With SuccessText "Done" and MessageText "3 blocks" the text reads "Done", two
                // blank lines, then "3 blocks".
                msg = string.Empty;
                msg += $"{processingResult.SuccessText}" + "\n";
                msg += "\n"; msg += "\n";
                msg += $"{processingResult.MessageText}" + "\n";

                windowHelper.ShowCenteredMessageBox(processingResult.Title,
                                                    msg,
                                                    System.Windows.Forms.MessageBoxButtons.OK);

                // Only set when the file output step ran; the folder must still exist when the
                // message box is closed.
                if (!string.IsNullOrEmpty(processingResult.PostProcessPath))
                {
                    if (Directory.Exists(processingResult.PostProcessPath))
                    {
                        // UseShellExecute lets the shell open the folder path in the file browser
                        // instead of trying to run it as a program.
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = processingResult.PostProcessPath,
                            UseShellExecute = true
                        });
                    }
                }

            }
            catch (System.Exception ex)
            {
                // Any exception from the steps above ends up here; the finally block still runs
                // afterwards.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Error: " + ex.Message);
                return;
            }
            finally
            {
                // Runs after every exit, including the early returns for license and path checks,
                // and has its own catch so that a failure showing the window cannot escape the
                // command.
                try
                {
                    // The status window only appears when ActivityHub has recorded some activity.
                    if (ActivityHub.Instance.ActivityCount > 0)
                    {
                        window_ProcessStat.Show();
                        window_ProcessStat.BringIntoView();
                        window_ProcessStat.Focus();
                    }
                }
                catch (System.Exception ex)
                {
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Error: " + ex.Message);
                }
            }
        }

        /// <summary>
        /// Starts the checkout for the product id that the hub maps from an action number.
        /// </summary>
        private readonly Services.StripeCheckout.StripePurchaser _stripePurchaser = new Services.StripeCheckout.StripePurchaser();

        /// <summary>
        /// Returns true only when the user picks Yes and StartCheckoutAsync completes without
        /// throwing; No or any exception gives false. Callers use the result only to decide whether
        /// to hide their own window before returning.
        /// </summary>
        private async Task<bool> PromptToPurchase(string prodId)
        {
            try
            {
                string msg = "This feature is only available to paid subscribers. Please purchase a subscription to continue.\n\nPlease select 'Yes' to purchase a subscription or no to exit.";
                // Uses the WPF MessageBox with Yes/No buttons rather than the centered WinForms
                // helper used elsewhere in this class.
                var promptresult = MessageBox.Show(msg, "Subscription Required", MessageBoxButton.YesNo, MessageBoxImage.Warning);

                // Any answer other than Yes, including closing the box, counts as a refusal.
                if (!(promptresult == MessageBoxResult.Yes))
                {
                    return false;
                }
                else
                {
                    //Do Purchase
                    await _stripePurchaser.StartCheckoutAsync(prodId);

                    return true;
                }
            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Error: " + ex.Message);
            }

            // Reached only when the prompt or the checkout call threw.
            return false;
        }

        /// <summary>
        /// Method for aligning blocks to grid in the drawing.
        /// </summary>
        public async Task DoAlignToGrid()
        {
            // Same pattern as the extraction command, but for action 2, with no output folder and
            // results reported through ActivityHub instead of a closing message box.
            try
            {

                //LICENSE CHECK ==========================================================

                var ispaidup = await extractorMethodHub.LicenseCheck(2);

                if (!ispaidup.Key)
                {
                    var prodId = extractorMethodHub.ActionIdToProductId(2);
                    var useracc = await PromptToPurchase(prodId);

                    if (!useracc)
                    {
                        return;
                    }
                    else
                    {
                        // Closes the align-to-grid window after the purchase prompt is accepted;
                        // alignment is not run in this call.
                        Window_AlignToGrid.Instance.Hide();
                        return;
                    }
                }
                //========================================================



                ProcessingResult? processingResult = new ProcessingResult() { Title = "Align-To-Grid" };

                var instruct = "Select all of the objects to be aligned.\n\nThen, press <ENTER>.";
                // A cancelled or failed selection yields an empty array, which is still passed on
                // to AlignToGrid.
                var objectIds = GetObjectIdsViaUserSelection(instruct);

                // The status window was already shown inside the selection helper if the selection
                // succeeded; here it is only brought forward.
                window_ProcessStat.BringIntoView();
                window_ProcessStat.Focus();

                processingResult = await extractorMethodHub.AlignToGrid(objectIds);


                // A null result gets its own message, since there are no error messages to join.
                if (processingResult == null)
                {
                    var err = "Failed. Reason unknown.";
                    windowHelper.ShowCenteredMessageBox("Attention!",
                                                        err,
                                                        System.Windows.Forms.MessageBoxButtons.OK);

                    processingResult = new ProcessingResult();
                    processingResult.ErrorMessages.Add(err);
                    return;
                }

                // Errors are shown in a message box and the drawing is not regenerated.
                if (processingResult.ErrorMessages.Count > 0)
                {
                    string errorMsg = string.Join("\n", processingResult.ErrorMessages);
                    windowHelper.ShowCenteredMessageBox("Attention!",
                                                        errorMsg,
                                                        System.Windows.Forms.MessageBoxButtons.OK);
                    processingResult.ErrorMessages.Add(errorMsg);
                    return;
                }

                if (processingResult != null)
                {

                    // Regenerates so the moved objects are redrawn, while keeping the current
                    // view.
                    await this.RegenDrawing();

                    // SuccessText and MessageText are joined with no separator; a non-empty string
                    // Content is added after two spaces, for example "Aligned 5" + "\n" + "  2
                    // skipped".
                    var msg = processingResult.SuccessText;
                    msg += processingResult.MessageText + "\n";

                    if (processingResult.Content.GetType() == typeof(string))
                    {
                        var cr = (string)processingResult.Content;

                        if (!string.IsNullOrEmpty(cr))
                            msg += "  " + cr;
                    }

                    // The summary line is posted first and "DONE!" second, with different flag
                    // values on the two calls.
                    ActivityHub.Instance.UpdateStatus(msg, false, false);
                    ActivityHub.Instance.UpdateStatus("DONE!", true, false);
                    return;
                }

            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Error: " + ex.Message);
                return;
            }
        }

        /// <summary>
        /// Unlike the other commands, this one returns its ProcessingResult to the caller. An empty
        /// result comes back when the license check fails, the folder is missing or the user
        /// declines to purchase.
        /// </summary>
        public async Task<ProcessingResult> DoRloPrep()
        {
            var outcome = new ProcessingResult();

            try
            {
                //LICENSE CHECK ==========================================================

                var ispaidup = await extractorMethodHub.LicenseCheck(3);

                // The license check uses action 3; both purchase outcomes return the still-empty
                // result.
                if (!ispaidup.Key)
                {
                    var prodId = extractorMethodHub.ActionIdToProductId(3);
                    var useracc = await PromptToPurchase(prodId);

                    if (!useracc)
                    {
                        return outcome;
                    }
                    else
                    {
                        // Hides the RLO window after the purchase prompt is accepted.
                        Window_RloPrep.Instance.Hide();
                        return outcome;
                    }
                }
                //========================================================


                // The saved settings are read at each run, as the hub does for its own.
                var outputdir = new AcadBlockExtractor.Models.Setup.RloLayout.RloLayoutSettingsService().setupRloLayout.OutputFolderDirectory;

                // The "RLO" subfolder is made by plain string concatenation, so an empty
                // OutputFolderDirectory, which would give "\RLO" at the current drive's root, stops
                // the run.
                if (string.IsNullOrEmpty(outputdir))
                {
                    windowHelper.ShowCenteredMessageBox("Attention!",
                                                        "Please check your file output destination path in RLO settings.",
                                                         System.Windows.Forms.MessageBoxButtons.OK);
                    return outcome;
                }

                // With OutputFolderDirectory "D:\Out" the folder becomes "D:\Out\RLO".
                var outfolder = outputdir + "\\RLO";

                if (!Directory.Exists(outfolder))
                {
                    // Created on demand; Directory.CreateDirectory also makes any missing parent
                    // folders.
                    Directory.CreateDirectory(outfolder);
                }

                // Called before the selection prompt, with the RLO folder and the " (RLO)" suffix.
                FileHelper.CopyAndReopenDocument(outfolder, " (RLO)");

                var instruct = "Select all of the dynamic blocks to be processed.\n\nThen, press <ENTER>.";
                // An empty array from a cancelled selection is still handed to DoFullRloPrep.
                var objectIds = GetObjectIdsViaUserSelection(instruct);

                window_ProcessStat.Show();
                window_ProcessStat.BringIntoView();
                window_ProcessStat.Focus();

                // Task.Run moves the RLO work onto a thread-pool thread, and the command waits for
                // it to finish.
                outcome = await Task.Run(() => extractorMethodHub.DoFullRloPrep(objectIds));


                // Checked before the null test below; a null outcome from DoFullRloPrep passes on
                // to the "Failed. Reason unknown." message.
                if (outcome?.ErrorMessages.Count > 0)
                {
                    string errorMsg = string.Join("\n", outcome.ErrorMessages);

                    // RLO errors go to the status window, not a message box, and the result
                    // holding them is returned to the caller.
                    ActivityHub.Instance.UpdateStatus(errorMsg, true, false);
                    return outcome;
                }

                // An empty result is made here so the caller still gets an object carrying the
                // error text.
                if (outcome == null)
                {
                    var err = "Failed. Reason unknown.";
                    windowHelper.ShowCenteredMessageBox("Attention!", err, System.Windows.Forms.MessageBoxButtons.OK);

                    outcome = new ProcessingResult();
                    outcome.ErrorMessages.Add(err);
                    return outcome;
                }

                if (outcome.ErrorMessages.Count > 0)
                {
                    string errorMsg = string.Join("\n", outcome.ErrorMessages);
                    windowHelper.ShowCenteredMessageBox("Attention!", errorMsg, System.Windows.Forms.MessageBoxButtons.OK);

                    outcome.ErrorMessages.Add(errorMsg);
                    return outcome;
                }

                // The drawing is regenerated only after an error-free run.
                await this.RegenDrawing();

                // The layout matches the extraction message: SuccessText, two blank lines, then
                // MessageText.
                var msg = outcome.SuccessText;
                msg += "\n";
                msg += "\n";
                msg += $"{outcome.MessageText}" + "\n";

                window_ProcessStat.BringIntoView();
                window_ProcessStat.Focus();
                // Posts the summary and then "DONE!", as the align-to-grid command does.
                ActivityHub.Instance.UpdateStatus(msg, false, false);
                ActivityHub.Instance.UpdateStatus("DONE!", true, false);
            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Error: " + ex.Message);
            }

            // After an exception this is whatever outcome held at that point, either the initial
            // empty result or the one DoFullRloPrep returned.
            return outcome;
        }

        /// <summary>
        /// Runs action 4 in this order: license check, object selection, a name dialog that
        /// defaults to the drawing name, the mapping in the hub, then opening the output folder.
        /// Problems are recorded in the local outcome and shown through MessageBox calls; nothing
        /// is returned to the caller.
        /// </summary>
        public async Task DoElevationPointMapping()
        {
            var outcome = new ProcessingResult() { Title = "Elevation Point Mapping" };

            try
            {
                //LICENSE CHECK ==========================================================

                var ispaidup = await extractorMethodHub.LicenseCheck(4);

                if (!ispaidup.Key)
                {
                    var prodId = extractorMethodHub.ActionIdToProductId(4);
                    // The product id is looked up by the same action number as the license check.
                    var useracc = await PromptToPurchase(prodId);

                    if (!useracc)
                    {
                        return;
                    }
                    else
                    {
                        // This hides the elevation point mapping window.
                        Window_Epm.Instance.Hide();
                        return;
                    }
                }
                //========================================================

                var instruct = "Select all of the objects to be targeted for point mapping.\n\nThen, press <ENTER>.";
                // Selection comes before the name dialog here, whereas the extraction command asks
                // for the name first.
                var objectIds = GetObjectIdsViaUserSelection(instruct);

                string jobname = "EPMJob";

                var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;

                // Checked only after the selection prompt has already run.
                if (doc == null)
                {
                    outcome.ErrorMessages.Add("No active document found.");
                    return;
                }

                // For a drawing named "Site Plan.dwg" the default job name is "Site Plan".
                string filename = Path.GetFileNameWithoutExtension(doc.Name);
                jobname = filename;

                // The lock is held while the modal dialog is open and is released before the
                // mapping runs.
                using (doc.LockDocument())
                {
                    Database db = doc.Database;

                    var dialog = new EpmDialog(jobname);
                    // The status window is hidden so it does not cover the dialog, and is made
                    // visible again once the dialog closes.
                    window_ProcessStat.Visibility = System.Windows.Visibility.Hidden;

                    // ShowDialog returns true only when the dialog is accepted; false or null
                    // takes the cancel branch.
                    bool? result = dialog.ShowDialog();
                    jobname = Path.GetFileNameWithoutExtension(doc.Name);

                    string epmname = jobname;

                    if (result == true)
                    {
                        epmname = dialog.EpmName;

                        // An accepted dialog with an empty name stops the command.
                        if (string.IsNullOrEmpty(epmname))
                        {
                            MessageBox.Show("Please give your point mapping a valid name.");
                            outcome.ErrorMessages.Add("Invalid EPM name provided.");
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("EPM Operation cancelled.");
                        outcome.ErrorMessages.Add("EPM Operation cancelled by user.");
                        return;
                    }

                    // The name from the dialog is the job name passed to ElevationPointMapping.
                    jobname = epmname;

                }

                window_ProcessStat.Visibility = System.Windows.Visibility.Visible;
                window_ProcessStat.BringIntoView();
                window_ProcessStat.Focus();

                // The selected ids and the chosen name go to the hub, whose result replaces the
                // local outcome.
                outcome = await extractorMethodHub.ElevationPointMapping(objectIds, jobname);

                // Hidden once the mapping finishes, before the output folder is opened.
                window_ProcessStat.Visibility = System.Windows.Visibility.Hidden;

                // The folder is opened only when the hub names one and it exists on disk.
                if (!string.IsNullOrEmpty(outcome.PostProcessPath))
                {
                    if (Directory.Exists(outcome.PostProcessPath))
                    {
                        Process.Start(new ProcessStartInfo
                        {
                            FileName = outcome.PostProcessPath,
                            UseShellExecute = true
                        });
                    }
                }
            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Error: " + ex.Message);
            }
        }




        /// <summary>
        /// Holds the document lock for the whole flow: name dialog, optional start-point pick and
        /// clockwise numbering, block selection, adding tables to the drawing, then file output.
        /// Each failed step returns its own result at once, so later steps do not run. On success
        /// the returned result carries the per-step messages and the job folder for the caller to
        /// open.
        /// </summary>
        private async Task<ProcessingResult> ExtractDataFromAutoCadDynamicBlocks(string folderoutpath, string strucLayerName)
        {
            // The title gains " & File Outputs" when the file output step runs.
            var outcome = new ProcessingResult() { Title = "Extraction" };

            try
            {


                var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                // Stays null unless the dialog asks for Tag Ids to be regenerated; numbering only
                // runs when it is set.
                ObjectId? objectId_start = null;

                using (doc.LockDocument())
                {
                    Database db = doc.Database;

                    // For "Plant.dwg" the dialog opens with "Plant" as the default DEX name.
                    string jobname = Path.GetFileNameWithoutExtension(doc.Name);

                    var dialog = new DexDialog(jobname);


                    bool? result = dialog.ShowDialog();

                    string dexname = jobname;

                    // Only an accepted dialog continues; any other result counts as a cancel.
                    if (result == true)
                    {
                        dexname = dialog.DexName;

                        if (string.IsNullOrEmpty(dexname))
                        {
                            MessageBox.Show("Please provide a valid name for the DEX Job.");

                            outcome.ErrorMessages.Add("Invalid DEX name provided.");
                            return outcome;
                        }
                    }
                    else
                    {
                        MessageBox.Show("DEX Operation cancelled.");
                        outcome.ErrorMessages.Add("DEX Operation cancelled by user.");
                        return outcome;
                    }


                    // When set, the user picks a start item before the main selection, and each
                    // way the pick can fail ends the run with its own message.
                    if (dialog.RegenerateIds)
                    {
                        //prompt user for item indicating drawing start/home point
                        var instruct1 = "Select a start item for generating new Tag Id's.\n\nThen, press <ENTER>";
                        var result_start = extractorMethodHub.UserSelectObjects(instruct1);

                        if (result_start == null)
                        {
                            outcome.ErrorMessages.Add("No selections were made.");
                            return outcome;
                        }

                        // Escape or any other non-OK status counts as a cancel.
                        if (result_start.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                        {
                            outcome.ErrorMessages.Add("Escaped. Canceled by user.");
                            return outcome;
                        }

                        if (result_start.Value == null)
                        {
                            outcome.ErrorMessages.Add("No selections were made.");
                            return outcome;
                        }

                        if (result_start.Value.Count <= 0)
                        {
                            outcome.ErrorMessages.Add("No selections were made.");
                            return outcome;
                        }

                        var objectIds_Start = result_start.Value.GetObjectIds();

                        if (objectIds_Start.Length == 0)
                        {
                            outcome.ErrorMessages.Add("No selections were made.");
                            return outcome;
                        }

                        // Only the first picked object is used as the start item; any others are
                        // ignored.
                        objectId_start = objectIds_Start[0];
                    }


                    var instruct = "Select all of the dynamic blocks to be extracted.\n\nThen, press <ENTER>.";
                    // An empty array from a cancelled selection still flows into numbering and
                    // table creation.
                    var objectIds = GetObjectIdsViaUserSelection(instruct);

                    //if start was set, then do number clockwise
                    if (objectId_start != null)
                    {
                        // Numbers the selected blocks clockwise from the start item within the
                        // locked database.
                        var numberingResult = await extractorMethodHub.NumberClockwise(db, objectId_start, objectIds);

                        // A null numbering result is replaced by one carrying a generic error, and
                        // that result is returned in place of outcome.
                        if (numberingResult == null)
                        {
                            var err = "Failed. Reason unknown.";

                            numberingResult = new ProcessingResult();
                            numberingResult.ErrorMessages.Add(err);
                            return numberingResult;
                        }

                        // The caller joins and shows the returned messages.
                        if (numberingResult.ErrorMessages.Count > 0)
                        {
                            return numberingResult;
                        }
                        // Each finished step adds one line to Messages.
                        outcome.Messages.Add("Action: Generate Tag Id's:  " + numberingResult.SuccessText);
                    }



                    // For example, with folderoutpath "C:\Jobs" and dexname "A1", the output goes
                    // to "C:\Jobs\DEX\A1". The folder is made before AddTables2Drawing, which
                    // writes the spreadsheets into it.
                    string folderName = @"DEX\" + dexname;
                    string dirfullpath = folderoutpath + "\\" + folderName;
                    // CreateDirectory also creates the "DEX" parent folder when it is missing.
                    if (!System.IO.Directory.Exists(dirfullpath))
                    {
                        System.IO.Directory.CreateDirectory(dirfullpath);
                    }

                    //ADD Structured Data Tables To Drawing Dynamic Blocks Objects
                    var processingResult = await extractorMethodHub.AddTables2Drawing(objectIds, db, dexname, dirfullpath);


                    // Same handling as for numbering: a null result gets a generic error, and any
                    // errors end the run with the sub-step's result.
                    if (processingResult == null)
                    {
                        var err = "Failed. Reason unknown.";

                        processingResult = new ProcessingResult();
                        processingResult.ErrorMessages.Add(err);
                        return processingResult;
                    }

                    if (processingResult.ErrorMessages.Count > 0)
                    {
                        return processingResult;
                    }
                    outcome.Messages.Add("Add Tables To Drawing:  " + processingResult.SuccessText);

                    // Writes the output file to the job folder after the tables have been added.
                    if (!string.IsNullOrEmpty(folderoutpath))
                    {
                        //Load Structured Data Tables From Drawing Dynamic Blocks Objects & Output File
                        processingResult = await extractorMethodHub.OutputVtkLmcFile(db, objectIds, dirfullpath, dexname, strucLayerName, VersionHelper.VersionText);

                        if (processingResult == null)
                        {
                            var err = "Failed. Reason unknown.";

                            processingResult = new ProcessingResult();
                            processingResult.ErrorMessages.Add(err);
                            return processingResult;
                        }

                        if (processingResult.ErrorMessages.Count > 0)
                        {
                            return processingResult;
                        }
                        outcome.Messages.Add("Extract & Export:  " + processingResult.SuccessText);
                        // The title now reads "Extraction & File Outputs".
                        outcome.Title += " & File Outputs";

                        // Points the caller at the job folder, so that folder is opened after the
                        // success message.
                        processingResult.PostProcessPath = dirfullpath;
                    }


                    // Copies the folder to open into the result returned to the caller.
                    outcome.PostProcessPath = processingResult.PostProcessPath;
                }

            }
            catch (System.Exception ex)
            {
                // The exception is shown here and outcome is returned as it stood, so the caller
                // carries on with its checks on that result.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(" Extraction Error: " + ex.Message);
            }

            // Reached on success and after an exception; every other early return hands back its
            // own result.
            return outcome;
        }


        /// <summary>
        /// Works synchronously and returns a completed Task so that callers can await it like the
        /// other steps.
        /// </summary>
        public Task RegenDrawing()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            try
            {
                // Lock the document to prevent other operations from interfering
                using (doc.LockDocument())
                {
                    // The current view is cloned before Regen and set back afterwards, so zoom and
                    // pan stay as they were.
                    var vcurrview = ed.GetCurrentView();
                    var vnewview = (ViewTableRecord)vcurrview.Clone();

                    ed.Regen();
                    ed.SetCurrentView(vnewview);
                }
            }
            catch (System.Exception ex)
            {
                // A failure here is only reported; callers go on to post their status messages.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog("Error during regeneration: " + ex.Message);
            }

            return Task.CompletedTask;
        }


        /// <summary>
        /// Returns an empty array when the prompt result is null, when its status is not OK (for
        /// example after Escape), or when anything throws, so callers cannot tell a cancel from an
        /// empty selection.
        /// </summary>
        private ObjectId[] GetObjectIdsViaUserSelection(string instruct)
        {
            try
            {
                // Ask the user to select objects
                var selection = extractorMethodHub.UserSelectObjects(instruct);

                if (selection == null)
                {
                    return Array.Empty<ObjectId>();
                }

                if (selection.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK)
                {
                    return Array.Empty<ObjectId>();
                }

                // The status window is shown only after a successful selection, so it does not
                // cover the drawing during the prompt.
                window_ProcessStat.Show();
                window_ProcessStat.BringIntoView();
                window_ProcessStat.Focus();

                // Returns the ids in the order the selection set provides them.
                return selection.Value.GetObjectIds();
            }
            catch (System.Exception)
            {
                return Array.Empty<ObjectId>();
            }
        }

    }
}
