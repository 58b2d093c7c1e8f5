/*
 * Gathers the outcome of one operation: a title, lists of error and informational messages, an
 * output path and an untyped payload. Success depends only on ErrorMessages. SuccessText,
 * ErrorMessageText and MessageText are recomputed from the lists on every read, so adding a
 * message changes them at once. RloLayoutSettingsService.SaveAppSettings adds to ErrorMessages
 * when its write fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AcadBlockExtractor.Models
{
    /// <summary>
    ///   <br>
    ///   Reports on the success and failure of an operation.
    /// </br>
    /// </summary>
    public class ProcessingResult
    {
        public string Title { get; set; }
        /// <summary>
        /// Returns true if there are no Error Messages.
        /// </summary>
        public bool Success
        {
            get
            {
                // Any entry counts as a failure, even an empty string: ErrorMessages holding only
                // "" makes Success false and SuccessText "Failed.".
                if (ErrorMessages == null)
                {
                    return true;
                }
                else if (ErrorMessages.Count <= 0)
                {
                    return true;
                }
                else
                {
                    var rv = ErrorMessages.Any() == false;
                    return rv;
                }
            }
        }

        public string SuccessText
        {
            get
            {
                var rv = this.Success ? "Success!" : "Failed.";
                return rv;
            }
        }
        /// <summary>
        /// Messages are joined with "\n" only, so three errors become one string with two line
        /// breaks.
        /// </summary>
        public string ErrorMessageText
        {
            get
            {
                string methodName = "";
                try
                {
                    methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                }
                catch (System.Exception)
                {

                }
                try
                {
                    if (ErrorMessages == null) { return string.Empty; }
                    if (ErrorMessages.Count <= 0) { return string.Empty; }
                    if (ErrorMessages.Any())
                    {
                        // string.Join writes null entries as empty text, so the list "a", null,
                        // "b" becomes "a\n\nb".
                        var data = string.Join("\n", ErrorMessages);
                        return data;
                    }
                }
                catch (System.Exception ex)
                {
                    string msg = "Acad Tools: " + methodName + ": " + ex.Message;
                    AcadBlockExtractor.BusinessLogic.ActivityHub.Instance.UpdateStatus(msg, true, false);
                }

                // Reached after a logged exception, returning the same empty text as having no
                // messages.
                return string.Empty;
            }
        }
        /// <summary>
        /// Same joining as ErrorMessageText, applied to the informational Messages list.
        /// </summary>
        public string MessageText
        {
            get
            {
                string methodName = "";
                try
                {
                    methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
                }
                catch (System.Exception)
                {

                }
                try
                {
                    if (Messages == null) { return string.Empty; }
                    if (Messages.Count <= 0) { return string.Empty; }
                    if (Messages.Any())
                    {
                        var data = string.Join("\n", Messages);
                        return data;
                    }
                }
                catch (System.Exception ex)
                {
                    string msg = "Acad Tools: " + methodName + ": " + ex.Message;
                    AcadBlockExtractor.BusinessLogic.ActivityHub.Instance.UpdateStatus(msg, true, false);
                }

                // As in ErrorMessageText, an exception and an empty list both end with an empty
                // string.
                return string.Empty;
            }
        }
        /// <summary>
        /// Both lists are get-only and created with the object, so callers add to them rather than
        /// replace them.
        /// </summary>
        public List<string> ErrorMessages { get; } = new List<string>();
        public List<string> Messages { get; } = new List<string>();
        public string PostProcessPath { get; set; }
        /// <summary>
        /// Typed as object, so a reader must cast Content back to whatever type the producer
        /// stored.
        /// </summary>
        public object Content { get; set; }
    }
}
