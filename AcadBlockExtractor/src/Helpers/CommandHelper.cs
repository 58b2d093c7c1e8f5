using AcadBlockExtractor.BusinessLogic;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using System.Reflection;
using Autodesk.AutoCAD.DatabaseServices;
using System;

namespace AcadBlockExtractor.Helpers
{
    /// <summary>
    /// Sends a command to the active drawing and, unless called from within a command, blocks
    /// until the editor is idle.
    /// </summary>
    internal class CommandHelper
    {
        // Method to run a command with polling
        public static void RunCommandWithPolling(string commandToRun)
        {
            string MethodName = "";
            try
            {
                MethodName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception e) { }
            try
            {
                // doc.Editor runs before the null check, so no active document throws here and is
                // reported through the catch, not skipped.
                Document doc = Application.DocumentManager.MdiActiveDocument;
                Editor ed = doc.Editor;

                if (doc != null)
                {
                    // Called from within a running command, the editor is busy with that command and
                    // the sent one runs only after it ends, so there is nothing to wait for here.
                    bool editorIdle = ed.IsQuiescent;
                    // Start the command
                    doc.SendStringToExecute(commandToRun, true, false, true);
                    // Polling to check the command status

                    if (editorIdle)
                        WaitForCommandCompletion(doc, ed);
                }
            }
            catch (Exception e)
            {
                string s = "Acad Tools: " + MethodName;
                string msg = s + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(msg, true);
            }
        }

        // Method to check if the command has completed
        static void WaitForCommandCompletion(Document document, Editor editor)
        {
            string MethodName = "";
            try
            {
                MethodName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception e) { }

            try
            {
                // There is no timeout; if the editor never becomes quiescent this loop never ends.
                while (true)
                {
                    // The document is locked for each 100 ms check and released between checks.
                    using (DocumentLock docLock = document.LockDocument())
                    {
                        // Sleep for a short time before checking again to avoid high CPU usage
                        System.Threading.Thread.Sleep(100);

                        // Check if the editor is not busy (command has completed)
                        if (editor.IsQuiescent)
                        {
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string s = "Acad Tools: " + MethodName;
                string msg = s + ": " + e.Message;
                ActivityHub.Instance.UpdateStatus(msg, true);
            }
        }
    }

    public static class Active
    {
        public static Document Document
            => Application.DocumentManager.MdiActiveDocument;

        public static Editor Editor
            => Document.Editor;

        public static Database Database
            => Document.Database;

        /// <summary>
        /// Commits only when the action finishes without throwing; otherwise the transaction is
        /// aborted and the error reported, not rethrown.
        /// </summary>
        public static void UsingTransaction(Action<Transaction> action)
        {
            using (var tx = Database.TransactionManager.StartTransaction())
            {
                string MethodName = "";
                try
                {
                    MethodName = MethodBase.GetCurrentMethod().Name;

                }
                catch (Exception e) { }
                try
                {
                    action(tx);
                    tx.Commit();
                }
                catch (Exception e)
                {
                    tx.Abort();
                    string s = "Acad Tools: " + MethodName;
                    string msg = s +": "+ e.Message;
                    ActivityHub.Instance.UpdateStatus(msg, true);
                }
            }
        }
    }
}
