/*
 * Resolves the folder and settings-file locations under the machine-wide common application data
 * folder, creating the two folders on demand. Each settings-file property reads SetupFolderPath,
 * which in turn reads ProgDataFolderPath, so reading any of them walks that chain and makes sure
 * both folders exist. Nothing is cached, so the existence checks and reflection lookups repeat on
 * every read. The settings files are only named here; no property creates, opens or checks them.
 * Failures never reach the caller as exceptions: each getter reports them through ActivityHub with
 * an "Acad Tools:" prefix and its own name, and then yields an empty string.
 */
using AcadBlockExtractor.BusinessLogic;
using System;
using System.IO;
using System.Reflection;

namespace AcadBlockExtractor.Helpers
{
    /// <summary>
    /// Application directory properties.
    /// </summary>
    internal class DirectoriesHelper
    {
        // Directories =================

        private const string PROGDATA_FOLDER_NAME = "WelraTix";
        /// <summary>
        /// Folder names are joined with a backslash: the program data folder, then this subfolder
        /// beneath it.
        /// </summary>
        private const string SETUP_FOLD_NAME = "Setup";

        // File Names ==================

        /// <summary>
        /// Filename for the application setup json file
        /// </summary>
        public const string FNAME_SETUP_APP = "app_settings.json";

        /// <summary>
        /// Filename for the RLO layout and formatting json file.
        /// </summary>
        public const string FNAME_SETUP_RLO = "rlo_settings.json";

        /// <summary>
        /// Filename for the extract, procure and map json file
        /// </summary>
        public const string FNAME_SETUP_EPM = "epm_settings.json";

        /// <summary>
        /// Filename for the data extract output json file
        /// </summary>
        public const string FNAME_SETUP_DEX_OUTPUT = "dex_settings.json";

        /// <summary>
        /// Filename for the data model cleanup json file
        /// </summary>
        public const string FNAME_SETUP_MODEL_CLEANUP = "model_cleanup.json";

        // File Paths ==================

        /// <summary>
        /// Returns main AutoCAD program data file path (C:\ProgramData\WelraTix)
        /// </summary>
        internal static string ProgDataFolderPath
        {
            get
            {
                // The name lookup sits in its own swallowed try so that a reflection failure can
                // never stop the path from being built; the name is only used in the error
                // message. For a property getter the reported name is the accessor, e.g.
                // "get_ProgDataFolderPath".
                string methodName = "";
                try
                {
                    methodName = MethodBase.GetCurrentMethod().Name;
                }
                catch (Exception)
                {     
                }

                try
                {
                    // The separator is appended by hand, so the result has no trailing backslash.
                    // For example, "C:\ProgramData" becomes "C:\ProgramData\WelraTix".
                    string progDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    progDataPath += @"\";
                    progDataPath += PROGDATA_FOLDER_NAME;

                    // Does ProgramData dir exist?
                    if (!Directory.Exists(progDataPath))
                    {
                        // No. Create it then.
                        Directory.CreateDirectory(progDataPath);
                    }

                    // By this point the folder exists, because it either already did or was just
                    // created.
                    return progDataPath;
                }
                catch (Exception ex)
                {
                    var formattedString = $"Acad Tools: {methodName}";
                    var errmsg = $"{formattedString}: {ex.Message}";
                    ActivityHub.Instance.UpdateStatus(errmsg, true, false);
                }

                // This is reached only after a caught exception. Callers must treat an empty
                // string as failure, since no exception is rethrown.
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns AutoCAD Tools Setup file path (C:\ProgramData\WelraTix\Setup)
        /// </summary>
        internal static string SetupFolderPath
        {
            get
            {
                string methodName = "";
                try
                {
                    methodName = MethodBase.GetCurrentMethod().Name;
                }
                catch (Exception)
                {
                }

                try
                {
                    // Reading ProgDataFolderPath first ensures the parent folder exists before
                    // this subfolder is made. Any failure there is reported by that getter itself,
                    // which returns an empty string rather than throwing.
                    string setupPath = ProgDataFolderPath;
                    setupPath += @"\";
                    setupPath += SETUP_FOLD_NAME;

                    // Does folder exist?
                    if (!Directory.Exists(setupPath))
                    {
                        // No. Create it then.
                        Directory.CreateDirectory(setupPath);
                    }

                    // This gives, for example, "C:\ProgramData\WelraTix\Setup", again without a
                    // trailing separator.
                    return setupPath;
                }
                catch (Exception ex)
                {
                    var formattedString = $"Acad Tools: {methodName}";
                    var errmsg = $"{formattedString}: {ex.Message}";
                    ActivityHub.Instance.UpdateStatus(errmsg, true, false);
                }

                // This empty result is reached only after a reported failure in this getter.
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns AutoCAD Tools default RLO settings json file path (C:\ProgramData\WelraTix\Setup\rlo_settings.json)
        /// </summary>
        internal static string Setup_RloLayout_FilePath
        {
            get
            {
                string methodName = "";
                try
                {
                    methodName = MethodBase.GetCurrentMethod().Name;
                }
                catch (Exception)
                {
                }

                try
                {
                    // SetupFolderPath catches its own exceptions, so this catch mainly guards the
                    // string concatenation that follows.
                    string setupFilePath = SetupFolderPath;
                    setupFilePath += @"\";
                    setupFilePath += FNAME_SETUP_RLO;

                    // The path is returned whether or not the file exists. Reading or creating the
                    // JSON file is left to the caller.
                    return setupFilePath;
                }
                catch (Exception ex)
                {
                    var formattedString = $"Acad Tools: {methodName}";
                    var errmsg = $"{formattedString}: {ex.Message}";
                    ActivityHub.Instance.UpdateStatus(errmsg, true, false);
                }

                return string.Empty;
            }
        }
        /// <summary>
        /// Returns AutoCAD Tools default AutoCAD attribute to RLO matrix json file path (C:\ProgramData\WelraTix\Setup\epm_settings.json)
        /// </summary>
        internal static string Setup_Epm_FilePath
        {
            get
            {
                string methodName = "";
                try
                {
                    methodName = MethodBase.GetCurrentMethod().Name;
                }
                catch (Exception)
                {
                }

                try
                {
                    string setupFilePath = SetupFolderPath;
                    setupFilePath += @"\";
                    setupFilePath += FNAME_SETUP_EPM;

                    // Like the other file getters, this only combines the folder with a fixed name
                    // and does no file I/O.
                    return setupFilePath;
                }
                catch (Exception ex)
                {
                    var formattedString = $"Acad Tools: {methodName}";
                    var errmsg = $"{formattedString}: {ex.Message}";
                    ActivityHub.Instance.UpdateStatus(errmsg, true, false);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns AutoCAD Tool default data extraction(DEX) json settings json file path (C:\ProgramData\WelraTix\Setup\dex_settings.json)
        /// </summary>
        internal static string Setup_DataExtractOutput_FilePath
        {
            get
            {
                string methodName = "";
                try
                {
                    methodName = MethodBase.GetCurrentMethod().Name;
                }
                catch (Exception)
                {
                }

                try
                {
                    string setupFilePath = SetupFolderPath;
                    setupFilePath += @"\";
                    setupFilePath += FNAME_SETUP_DEX_OUTPUT;

                    // An empty string is never returned here when SetupFolderPath fails, because
                    // its empty result is still concatenated with the separator and the file name.
                    return setupFilePath;
                }
                catch (Exception ex)
                {
                    var formattedString = $"Acad Tools: {methodName}";
                    var errmsg = $"{formattedString}: {ex.Message}";
                    ActivityHub.Instance.UpdateStatus(errmsg, true, false);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns AutoCAD Tools default application settings json file path (C:\ProgramData\WelraTix\Setup\app_settings.json)
        /// </summary>
        internal static string Setup_App_FilePath
        {
            get
            {
                string methodName = "";
                try
                {
                    methodName = MethodBase.GetCurrentMethod().Name;
                }
                catch (Exception)
                {
                }

                try
                {
                    string setupFilePath = SetupFolderPath;
                    setupFilePath += @"\";
                    setupFilePath += FNAME_SETUP_APP;

                    // Every read repeats the folder checks in SetupFolderPath and
                    // ProgDataFolderPath, so callers that use this often may want to keep the
                    // result.
                    return setupFilePath;
                }
                catch (Exception ex)
                {
                    var formattedString = $"Acad Tools: {methodName}";
                    var errmsg = $"{formattedString}: {ex.Message}";
                    ActivityHub.Instance.UpdateStatus(errmsg, true, false);
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Returns AutoCAD Tools default DWG model cleanup json settings file path (C:\ProgramData\WelraTix\Setup\model_cleanup.json)
        /// </summary>
        internal static string Setup_ModelCleanup_FilePath
        {
            get
            {
                try
                {
                    // Unlike the other getters, this one does no reflection lookup up front.
                    string setupFilePath = SetupFolderPath;
                    setupFilePath += @"\";
                    setupFilePath += FNAME_SETUP_MODEL_CLEANUP;

                    return setupFilePath;
                }
                catch (Exception ex)
                {
                    // Here the method name is looked up only inside the catch, and without its own
                    // try, so it runs only after a failure.
                    var formattedString = $"Acad Tools: {MethodBase.GetCurrentMethod().Name}";
                    var errmsg = $"{formattedString}: {ex.Message}";
                    ActivityHub.Instance.UpdateStatus(errmsg, true, false);
                }

                // An empty string signals that the failure was already reported through
                // ActivityHub.
                return string.Empty;
            }
        }
    }
}
