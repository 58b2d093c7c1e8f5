using System;
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace AcadBlockExtractor_UI.Helpers
{
    /// <summary>
    /// Shows WinForms message boxes over the AutoCAD main window.
    /// </summary>
    internal class WindowHelper
    {
        /// <summary>
        /// Grab the handle to the AutoCAD main window
        /// </summary>

        public DialogResult ShowCenteredMessageBox(string title = "", string message = "", MessageBoxButtons messageBoxButtons = MessageBoxButtons.OK)
        {
            DialogResult res = DialogResult.None;

            try
            {
                // The main window handle is captured before the Form is created so the Load
                // handler can use it.
                var mainWindowHandle = Application.MainWindow.Handle;

                // Create a new Form (dialog) with no border and taskbar; it is disposed when the
                // message box has closed.
                using Form ownerForm = new Form
                {
                    StartPosition = FormStartPosition.Manual,
                    TopMost = true,
                    ShowInTaskbar = false,
                    FormBorderStyle = FormBorderStyle.None 
                };

                ownerForm.Load += (s, e) =>
                {
                    // Control.FromHandle returns a managed control only for managed windows. The
                    // cast expects the AutoCAD main window to resolve to a Form.
                    ownerForm.Owner = (Form)System.Windows.Forms.Control.FromHandle(mainWindowHandle);
                };
               
                // Show the message box
                res = MessageBox.Show(ownerForm, message, title, messageBoxButtons, MessageBoxIcon.Information);
            }

            catch (System.Exception ex)
            {
                Application.ShowAlertDialog("Error: " + ex.Message);
            }

            return res;
        }
    }
}
