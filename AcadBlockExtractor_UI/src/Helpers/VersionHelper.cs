using Autodesk.AutoCAD.ApplicationServices;
using System;
using System.Reflection;

namespace AcadBlockExtractor_UI.Helpers
{
    public class VersionHelper
    {
        #region Assy
        static string versionText = string.Empty;

        public static string VersionText
        {
            get
            {
                // A failed read leaves the cache empty, so the next access tries again.
                if (String.IsNullOrEmpty(versionText))
                {
                    VersionHelper.GetVersion();
                }

                return $"Version: {versionText}";
            }
        }

        public static string GetVersion()
        {
            try
            {
                var assy = Assembly.GetExecutingAssembly();
                var runningVersion = assy.GetName().Version;

                // The cache gets the fallback text when no version is found.
                versionText = runningVersion != default ?
                  runningVersion.ToString() : "Version not found";

                return runningVersion.ToString();
            }

            catch (System.Exception ex)
            {
                Application.ShowAlertDialog("Error: " + ex.Message);
            }

            return string.Empty;
        }
        #endregion
    }
}
