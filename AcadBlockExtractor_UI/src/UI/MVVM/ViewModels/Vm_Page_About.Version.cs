/*
 * Holds the version text shown on the About page. The constructor calls GetVersion, which fills
 * VersionTitle from VersionHelper, and any error surfaces as an AutoCAD alert rather than escaping
 * the constructor.
 */
using System;
using System.Reflection;
using System.Windows;
using AcadBlockExtractor_UI.Helpers;
using CommunityToolkit.Mvvm.ComponentModel;

namespace AcadBlockExtractor_UI.UI.MVVM.ViewModels
{
    public partial class Vm_Page_About
    {
        public string VersionTitle
        {
            get => versionTitle;
            // SetProperty stores the value and raises PropertyChanged only when it differs, so
            // bound views update once the version is read.
            set => SetProperty(ref versionTitle, value);
        }

        private string versionTitle = "";

        public Vm_Page_About()
        {
            try
            {
                GetVersion();
            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }

        private void GetVersion()
        {
            string calledMethodName = "";
            try
            {
                calledMethodName = MethodBase.GetCurrentMethod()!.Name;
            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($"Error: {ex.Message}");
            }

            try
            {
                // If reading the version throws, VersionTitle keeps its initial empty text.
                VersionTitle = VersionHelper.GetVersion();
            }
            catch (System.Exception ex)
            {
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($"Error: {ex.Message}");
            }
        }
    }
}
