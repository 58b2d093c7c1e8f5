/*
 * Prepares a perimeter boundary step in the active AutoCAD drawing. It creates a red layer with
 * the caller's name and makes it active, then sets the given objects as the editor's implied
 * selection inside a locked document and a transaction. Problems are reported as messages on the
 * returned ProcessingResult, and progress goes to the ActivityHub status.
 */
using AcadBlockExtractor.Helpers.Drawing;
using AcadBlockExtractor.Models;
using AcadBlockExtractor.Models.Setup;
using AcadBlockExtractor.Models.Setup.ModelCleanup;
using Autodesk.AutoCAD.DatabaseServices;
using System;
using System.Reflection;
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace AcadBlockExtractor.BusinessLogic.ModelManipulation
{
    internal class BoundaryUtility
    {      
        private static readonly StringHelper.StringHelp stringHelp = new StringHelper.StringHelp();
        /// <summary>
        /// The layer is created and activated before the selection step. A null layer info ends the
        /// method with a single error message naming the layer.
        /// </summary>
        internal static ProcessingResult CreateOuterPerimeterBoundary(ObjectId[] objectIds, string layerName)
        {

            var pr = new ProcessingResult();
            var currentMethodName = "";

            try
            {
                // The method name is looked up separately so the inner catch can prefix its
                // message with it. If the lookup fails, the name stays empty.
                currentMethodName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception)
            {

            }

            try
            {
                var msg = "Creating slab edge perimeter lines.";
                ActivityHub.Instance.UpdateStatus(msg, true);

                var li = LayerHelper.CreateNewLayer(layerName, "Red");

                if (li == null)
                {
                    pr.ErrorMessages.Add("Error creating " + layerName + " layer.");
                    return pr;

                }
                LayerHelper.ActivateLayer(li.LayerId);

                var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
                var db = doc.Database;
                // The lock covers both the editor calls and the transaction. The lock is released
                // and the transaction disposed as the using blocks close, including when an
                // exception is raised.
                using (var myLock = doc.LockDocument())
                {
                    using (Transaction tr = db.TransactionManager.StartTransaction())
                    {
                        try
                        {
                            // Select Created Lines as Implied Selection so the outer boundary calculation is accurate
                            doc.Editor.SetImpliedSelection(new ObjectId[] { });
                            doc.Editor.SetImpliedSelection(objectIds);

                            tr.Commit();
                        }
                        catch (Exception ex)
                        {
                            // An error here aborts the transaction and is recorded with the method
                            // name, but the method keeps going. The completion status below is
                            // therefore still posted, so callers should check ErrorMessages.
                            tr.Abort();

                            var msg2 = "Acad Tools: " + currentMethodName;
                            var msg3 = msg2 + ": " + ex.Message;
                            pr.ErrorMessages.Add(msg3);
                        }
                    };
                };
                msg = "Creating slab edge perimeter lines completed.";
                ActivityHub.Instance.UpdateStatus(msg);
            }
            catch (Exception ex)
            {
                pr.ErrorMessages.Add("Error creating boundary. " + ex.Message);
            }
            return pr;
        }
    }
}
