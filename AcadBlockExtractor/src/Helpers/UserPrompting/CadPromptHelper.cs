/*
 * Shows the caller's prompt in an AutoCAD alert dialog, then asks the user to pick objects in the
 * editor using that same text as the selection prompt. It returns the editor's selection result,
 * and on an exception it reports through ActivityHub and returns null.
 */
using AcadBlockExtractor.BusinessLogic;
using Autodesk.AutoCAD.EditorInput;
using System;
using System.Reflection;

namespace AcadBlockExtractor.Helpers.UserPrompting
{
    internal class CadPromptHelper
    {
        /// <summary>
        /// Returns the entities chosen by the user.
        /// </summary>
        /// <param name="prompt"></param>
        /// <returns></returns>
        public PromptSelectionResult UserSelectObjects(string prompt)
        {
            PromptSelectionResult psr = null;

            string mthName = "";
            try
            {
                mthName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception)
            {
            }

            try
            {
                // Now configure prompt message.
                PromptSelectionOptions pso = new PromptSelectionOptions();
                pso.MessageForAdding = prompt;
                pso.MessageForRemoval = "";

                // Show the prompt to the user.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog(prompt);

                // Select objects by prompt.
                psr = Active.Editor.GetSelection(pso);

                // The caller must still check the result's Status, because a cancelled or empty
                // pick also returns a result object.
                return psr;
            }
            catch (Exception ex)
            {
                var formattedString = $"Acad Tools: {mthName}";
                var errmsg = $"{formattedString}: {ex.Message}";
                ActivityHub.Instance.UpdateStatus(errmsg, true, false);
            }

            // This line is reached only through the catch, so psr is still null here. Callers must
            // check for null.
            return psr;
        }
    }
}
