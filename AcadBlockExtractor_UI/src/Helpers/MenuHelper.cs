/*
 * Builds a custom AutoCAD ribbon tab and sends clicks on its buttons to tool windows. The tab has
 * an "Accelerators" panel of four tool buttons and an "About" panel. AddCustomMenu runs the build
 * on the ribbon's UI thread. AddRibbonTab creates the tab and hands it to the two panel builders;
 * each builder fills a list of items through NewRibbonButton and then wraps that list in a panel
 * with AddRibbon. Each button gets a CustomButtonHandler, which chooses a window from the button's
 * CommandParameter. Errors in each method are shown in an alert rather than passed to the caller.
 */
using AcadBlockExtractor.Models.Setup.ExtractionOutput;
using AcadBlockExtractor.Models.Setup.RloLayout;
using AcadBlockExtractor_UI.BusinessLogic;
using AcadBlockExtractor_UI.UI.Helpers;
using AcadBlockExtractor_UI.UI.MVVM.Utilities;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.About;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.AlignToGrid;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.DataExtraction;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.ElevPointMapping;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.RloPrep;
using Autodesk.Windows;
using MahApps.Metro.IconPacks;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Color = System.Windows.Media.Color;

namespace AcadBlockExtractor_UI.Helpers
{
    internal class MenuHelper
    {

        /// <summary>
        /// Shared tint for all five icons rendered in this class.
        /// </summary>
        private static readonly Color accentColor = Color.FromRgb(220, 170, 60);

        /// <summary>
        /// Used in two ways: it renders icon glyphs into bitmaps, and it converts those bitmaps
        /// into ribbon image sources.
        /// </summary>
        private readonly IconHelper iconHelper = new IconHelper();
        private readonly LocalizedStrings localizedStrings = new LocalizedStrings();

        public MenuHelper()
        {
            try
            {
            }

            catch (System.Exception ex)
            {
                AcadApp.ShowAlertDialog("Error: " + ex.Message);
            }
        }

        public async Task AddCustomMenu()
        {
            try
            {
                // Ensure the Ribbon is initialized
                if (ComponentManager.Ribbon is not null)
                {
                    RibbonControl ribbonControl = ComponentManager.Ribbon;

                    string ttl = "WelraTix";
                    string id = "cm_ex";

                    // Check if we are on the UI thread
                    if (ribbonControl.Dispatcher.CheckAccess())
                    {
                        await AddRibbonTab(ribbonControl, ttl, id);
                    }

                    else
                    {
                        // Marshal to UI thread if on the background thread
                        ribbonControl.Dispatcher.Invoke(() =>
                        {
                            AddRibbonTab(ribbonControl, ttl, id).Wait();
                        });
                    }
                }

            }

            catch (System.Exception ex)
            {
                AcadApp.ShowAlertDialog("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// All work is done synchronously and a completed task is returned, so awaiting the result
        /// only waits for work already finished.
        /// </summary>
        private Task AddRibbonTab(RibbonControl ribbonControl, string title, string id)
        {
            try
            {
                // Create a new ribbon tab
                RibbonTab customTab = new RibbonTab
                {
                    Title = title,
                    Id = id
                };

                customTab.Title = title;
                customTab.Id = id;

                // Add the new tab to the ribbon after index 0
                if (ribbonControl.Tabs.Count > 1)
                {
                    ribbonControl.Tabs.Insert(1, customTab);
                }

                else
                {
                    ribbonControl.Tabs.Add(customTab);
                }

                // Panels appear in the order they are added, so Accelerators comes before About.
                AddActionsRibbon(customTab);
                AddAboutRibbon(customTab);

            }

            catch (System.Exception ex)
            {
                AcadApp.ShowAlertDialog("Error: " + ex.Message);
            }

            return Task.CompletedTask;
        }

        private void AddActionsRibbon(RibbonTab ribbonTab)
        {

            try
            {
                // Items keep their insertion order. The first NewRibbonButton call also puts a
                // title label at the front of this list.
                List<RibbonItem> ribbonItems = [];

                string rtTitle = "Accelerators";

                string cmdText;
                string ttText;

                Bitmap bitmapx;

                // ------------------------------------------------------------------------------------
                // CMX
                // ------------------------------------------------------------------------------------
                cmdText = "Block Extraction";
                ttText = "Performs specialized data extractions and machinery outputs from dynamic blocks.";

                // Each glyph is rendered at 500×500 and later scaled down to 32×32 in
                // NewRibbonButton.
                bitmapx = iconHelper.ConvertIconToSystemDrawingImage
                    (PackIconFontAwesomeKind.BarcodeSolid, accentColor, 500, 500);

                // The command string becomes the button's CommandParameter. CustomButtonHandler
                // lowercases it before matching, so "CMX" reaches case "cmx".
                NewRibbonButton(ribbonTab, ribbonItems, "CMX", rtTitle, cmdText, ttText, true, bitmapx);

                // ------------------------------------------------------------------------------------
                // ALIGN TO GRID
                // ------------------------------------------------------------------------------------
                ttText = "Aligns lines and objects with lines to a uniform grid for physical construction according to " +
                    "the grid precision set in settings.";

                bitmapx = iconHelper.ConvertIconToSystemDrawingImage
                    (PackIconFontAwesomeKind.DrawPolygonSolid, accentColor, 500, 500);

                NewRibbonButton(ribbonTab, ribbonItems, "ATG", rtTitle, "Align-To-Grid", ttText, true, bitmapx);

                // ------------------------------------------------------------------------------------
                // RLO
                // ------------------------------------------------------------------------------------
                ttText = "Prepares and optimizes data for devices that utilize robotic vehicles to print construction layouts onto foundations.";

                bitmapx = iconHelper.ConvertIconToSystemDrawingImage
                    (PackIconFontAwesomeKind.RobotSolid, accentColor, 500, 500);

                NewRibbonButton(ribbonTab, ribbonItems, "RLO", rtTitle, "Robotic Layout", ttText, true, bitmapx);

                // ------------------------------------------------------------------------------
                // EPM
                // ------------------------------------------------------------------------------
                ttText = "Generates a system of points to be used for elevation variance analysis.";

                bitmapx = iconHelper.ConvertIconToSystemDrawingImage
                    (PackIconFontAwesomeKind.MapPinSolid, accentColor, 500, 500);

                NewRibbonButton(ribbonTab, ribbonItems, "EPM", rtTitle, "Elevation Point Mapping", ttText, true, bitmapx);

                // The panel is built only after all four buttons are in the list, so its items
                // keep the order above.
                AddRibbon(ribbonTab, rtTitle, ribbonItems);
            }

            catch (System.Exception ex)
            {
                AcadApp.ShowAlertDialog("Error: " + ex.Message);
            }
        }

        private void AddAboutRibbon(RibbonTab ribbonTab)
        {

            try
            {
                List<RibbonItem> ribbonItems = [];

                string rtTitle = "About";
                // The tooltip text comes from the localized strings, while the button text is the
                // product name.
                string ttText = localizedStrings.Menu_AppInfo;

                Bitmap bitmapx = BitmapImageHelper.LoadResourceImageAsBitmap
                   ("pack://application:,,,/AcadBlockExtractor_UI;component/Assets/Images/welratix_logo.png");

                bitmapx = iconHelper.ConvertIconToSystemDrawingImage
                    (PackIconFontAwesomeKind.CircleInfoSolid, accentColor, 500, 500);

                // The key "app_info" makes the handler open the About window.
                NewRibbonButton(ribbonTab, ribbonItems, "app_info", rtTitle, AppHelper.ProductName, ttText, true, bitmapx);
                AddRibbon(ribbonTab, rtTitle, ribbonItems);
            }

            catch (System.Exception ex)
            {
                AcadApp.ShowAlertDialog("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Adds one large vertical button to ribbonItems. Its image is the bitmap converted to a
        /// 32×32 PNG source. The ribbonTab argument is not used here; the panel is built later from
        /// the list.
        /// </summary>
        private void NewRibbonButton(RibbonTab ribbonTab, List<RibbonItem> ribbonItems, string command, string ribbontext, string buttontext, string tooltiptext, bool showimage, Bitmap bitmap)
        {
            try
            {

                RibbonButton newRibbonButton = new()
                {
                    Size = RibbonItemSize.Large,
                    CommandHandler = new CustomButtonHandler(),
                    CommandParameter = command,

                    Orientation = System.Windows.Controls.Orientation.Vertical,
                    Text = buttontext,
                    ShowText = !string.IsNullOrEmpty(buttontext),
                    ToolTip = tooltiptext,
                    ShowImage = showimage,
                };

                int bw = 0;
                int bh = 0;

                newRibbonButton.ResizeStyle = RibbonItemResizeStyles.NoResize;
                // Width and height stay at 0 only when neither image nor text is shown. Every
                // caller here passes showimage true, so each button is 70×70.
                if (newRibbonButton.ShowImage || newRibbonButton.ShowText)
                {
                    bw = 70;
                    bh = 70;
                    newRibbonButton.ResizeStyle = RibbonItemResizeStyles.NoResize;
                }

                newRibbonButton.MinWidth = bw;
                newRibbonButton.Height = bh;

                // An empty list means this is the panel's first button, so a label is inserted
                // ahead of it. The label keeps the panel title as its text but hides it, and it
                // shows the first button's icon when conversion succeeds.
                if (ribbonItems.Count <= 0)
                {
                    RibbonLabel ribbonLabel = new()
                    {
                        Text = ribbontext,
                        ShowImage = false,
                        ShowText = false,
                        IsToolTipEnabled = true,
                    };

                    ribbonItems.Add(ribbonLabel);

                    if (bitmap != null)
                    {
                        ImageSource? imageSource = iconHelper.Image2ImageSource(bitmap, 32, 32, ImageFormat.Png);

                        if (imageSource != null)
                        {
                            ribbonLabel.LargeImage = imageSource;
                            ribbonLabel.ShowImage = true;
                        }
                    }
                }

                // These lines override the initializer values. Text is always shown, and the image
                // stays hidden until a converted source exists, so a failed conversion leaves a
                // text-only button.
                newRibbonButton.ShowText = true;
                newRibbonButton.IsToolTipEnabled = true;

                newRibbonButton.ShowImage = false;

                if (bitmap != null)
                {
                    ImageSource? imageSource = iconHelper.Image2ImageSource(bitmap, 32, 32, ImageFormat.Png);
                    if (imageSource != null)
                    {
                        newRibbonButton.Image = imageSource;
                        newRibbonButton.LargeImage = imageSource;
                        newRibbonButton.ShowImage = true;
                    }
                }

                ribbonItems.Add(newRibbonButton);
            }

            catch (System.Exception ex)
            {
                AcadApp.ShowAlertDialog("Error: " + ex.Message);
            }
        }

        /// <summary>
        /// Copies the items into a new panel source in list order, which puts the label leftmost,
        /// and then appends the panel to the tab.
        /// </summary>
        private void AddRibbon(RibbonTab ribbonTab, string title, List<RibbonItem> ribbonButtons)
        {
            try
            {
                // Create a new ribbon panel
                RibbonPanelSource newRibbonPanelSource = new()
                {
                    Title = title
                };

                RibbonPanel newRibbonPanel = new()
                {
                    Source = newRibbonPanelSource
                };

                foreach (var button in ribbonButtons)
                {
                    newRibbonPanelSource.Items.Add(button);
                }

                ribbonTab.Panels.Add(newRibbonPanel);
            }

            catch (System.Exception ex)
            {
                AcadApp.ShowAlertDialog("Error: " + ex.Message);
            }
        }

        // Custom Button Handler Class
        public class CustomButtonHandler : ICommand
        {
            private readonly ExtractionMethods extractionMethods = new();

            public event EventHandler? CanExecuteChanged;
            /// <summary>
            /// Buttons are always enabled.
            /// </summary>
            public bool CanExecute(object? parameter) { return true; }
            public void Execute(object? parameter)
            {
                try
                {
                    if (parameter != null)
                    {
                        Type parType = parameter.GetType();
                        // The clicked RibbonButton arrives as the parameter. The exact type
                        // comparison ignores any other parameter type, including subclasses of
                        // RibbonButton.
                        if (parType == typeof(RibbonButton))
                        {
                            var ri = (RibbonButton)parameter;
                            var commandKey = ri.CommandParameter.ToString();

                            // A null or empty key returns without doing anything.
                            if (string.IsNullOrEmpty(commandKey)) return;
                            commandKey = commandKey.ToLower();


                            bool userSetAccepted;

                            var userConfig = new RloLayoutSettingsService();

                            // Blocks the tool until the terms are accepted. Each pass reads the
                            // setting again and reopens the About window while it is still false.
                            while (true)
                            {
                                userSetAccepted = CheckUserAcceptedTerms();

                                if (userSetAccepted) break;
                                Window_About.ShowSingleton(true);
                            }

                            // When an update is reported, this click opens no tool window.
                            bool updateAvailable = UpdateChecker.CheckForUpdate(false);
                            if (updateAvailable) return;

                            // A key matching no case falls through without any action.
                            switch (commandKey)
                            {
                                case "cmx":
                                    Window_Extract.ShowSingleton(true);
                                    break;

                                case "atg":
                                    Window_AlignToGrid.ShowSingleton(true);
                                    break;

                                case "rlo":
                                    Window_RloPrep.ShowSingleton(true);
                                    break;

                                case "epm":
                                    Window_Epm.ShowSingleton(true);
                                    break;


                                case "app_info":
                                    Window_About.ShowSingleton(true);
                                    break;
                            }
                        }
                    }
                }

                catch (System.Exception ex)
                {
                    AcadApp.ShowAlertDialog("Error: " + ex.Message);
                }
            }

            /// <summary>
            /// Builds a new settings service on each call, so acceptance given in the About window
            /// is seen on the next loop pass. An exception shows an alert and counts as not
            /// accepted.
            /// </summary>
            internal bool CheckUserAcceptedTerms()
            {
                try
                {
                    var appSettings = new AppSettingsService();

                    bool accepted = appSettings.setup_App.AcceptedUseTerms;
                    if (accepted)
                    {
                        return true;
                    }
                }

                catch (System.Exception ex)
                {
                    AcadApp.ShowAlertDialog("Error: " + ex.Message);
                }

                return false;
            }
        }
    }
}
