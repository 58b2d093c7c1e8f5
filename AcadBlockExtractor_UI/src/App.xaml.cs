/*
 * Bootstraps the WPF side of the add-in. The constructor builds a dependency-injection container
 * holding the windows, pages and view models, and publishes it through the static ServiceProvider.
 * Pages read ServiceProvider in their own constructors to get their data context, so App has to be
 * constructed before any page is created. OnStartup then points WPF resource lookup at this
 * assembly, syncs the theme manager and switches the application to a light theme built at
 * runtime.
 */
using System;
using System.Windows;
using AcadBlockExtractor_UI.BusinessLogic;
using AcadBlockExtractor_UI.UI;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.About;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.AlignToGrid;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.DataExtraction;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.Epm;
using AcadBlockExtractor_UI.UI.MVVM.ViewModels.Actions.RloPrep;
using AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.About;
using AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.AlignToGrid;
using AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.DataExtraction;
using AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.RloPrep;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.About;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.AlignToGrid;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.DataExtraction;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.RloPrep;
using AcadBlockExtractor_UI.UI.Navigation;
using ControlzEx.Theming;
using Microsoft.Extensions.DependencyInjection;
using AcadBlockExtractor_UI.UI.MVVM.Views.Pages.Actions.ElevPointMapping;
using AcadBlockExtractor_UI.UI.MVVM.Views.Windows.Actions.ElevPointMapping;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace AcadBlockExtractor_UI
{
    public partial class App : Application
    {
        /// <summary>
        /// Static so page constructors can reach it without a reference to App. It stays null until
        /// the App constructor has run, and resolving from it before then throws.
        /// </summary>
        public static ServiceProvider ServiceProvider { get; private set; }

        public App()
        {
            var services = new ServiceCollection();

            // Every registration must be made before BuildServiceProvider, because the built
            // provider does not see later additions to the collection.
            ConfigureServices(services);

            ServiceProvider = services.BuildServiceProvider();
        }

        private void ConfigureServices(IServiceCollection services)
        {
            // A singleton gives one shared instance per provider, so each window, page and view
            // model keeps its state for the whole lifetime of the app.
            services.AddSingleton<CommandRunner>();

            services.AddSingleton<Window_Extract>();
            services.AddSingleton<Window_AlignToGrid>();
            services.AddSingleton<Window_RloPrep>();
            services.AddSingleton<Window_Epm>();

            services.AddSingleton<Window_ProcessStat>();
            // Registered as a ready-made instance, so this window is constructed here, inside the
            // App constructor, rather than on first request like the others.
            services.AddSingleton(new Window_About());

            services.AddSingleton<Page_DataExtract_Output>();
            services.AddSingleton<Page_DataExtract_Settings>();

            services.AddSingleton<Page_AlignToGrid>();
            services.AddSingleton<Page_AlignToGrid_Settings>();

            services.AddSingleton<Page_RloPrep>();
            services.AddSingleton<Page_RloPrep_Settings>();

            services.AddSingleton<Page_About>();
            services.AddSingleton<Page_Disclaimer>();

            services.AddSingleton<Vm_RloPrep_Page>();
            services.AddSingleton<Vm_RloPrep_Setup>();
            services.AddSingleton<Vm_RloPrep_ShellNav>();

            services.AddSingleton<Vm_DataExtraction_Page>();
            services.AddSingleton<Vm_DataExtraction_Setup>();
            services.AddSingleton<Vm_DataExtraction_ShellNav>();

            services.AddSingleton<Vm_Epm_Page>();
            services.AddSingleton<Vm_Epm_Setup>();
            services.AddSingleton<Vm_Epm_ShellNav>();

            services.AddSingleton<Vm_AlignToGrid_Page>();
            services.AddSingleton<Vm_AlignToGrid_Setup>();
            services.AddSingleton<Vm_AlignToGrid_ShellNav>();

            services.AddSingleton<Vm_About>();
            services.AddSingleton<Vm_About_ShellNav>();

            services.AddSingleton<Vm_Page_About>();

            // Transient, so each request builds a fresh NavigationService instead of sharing one.
            services.AddTransient<System.Windows.Navigation.NavigationService>();
        }
        
        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                // Set before base.OnStartup so WPF resolves this add-in's XAML and pack resources
                // from this assembly rather than from whatever the hosting process would supply.
                ResourceAssembly = typeof(App).Assembly;
                base.OnStartup(e);

                // SyncTheme applies a theme under this sync mode first; the custom theme switched
                // in below then replaces it.
                ThemeManager.Current.ThemeSyncMode = ThemeSyncMode.SyncWithHighContrast;
                ThemeManager.Current.SyncTheme();

                // Create custom theme and add it to available themes.
                var accentColor = System.Windows.Media.Color.FromRgb(220, 170, 60);
                
                // Built at runtime on the light base scheme with the accent colour above. It has
                // to be added to the manager before ChangeTheme can find it by name.
                var customTheme = new Theme(
                    name: "CustomLightRed",
                    displayName: "CustomLightRed",
                    baseColorScheme: "Light", // This controls the base coloring
                    colorScheme: "Steel", // Custom accent scheme
                    primaryAccentColor: accentColor,
                    showcaseBrush: new System.Windows.Media.SolidColorBrush(accentColor),
                    isRuntimeGenerated: true,
                    isHighContrast: false);                

                ThemeManager.Current.AddTheme(customTheme);
                ThemeManager.Current.ChangeTheme(this, "CustomLightRed");
            }
            catch (Exception ex)
            {
                // Startup failures are shown in an AutoCAD alert instead of being rethrown, so the
                // app keeps running with whatever theme state was reached.
                Autodesk.AutoCAD.ApplicationServices.Core.Application.ShowAlertDialog($"Error: App OnStartup: {ex.Message}");
            }
        }
    }    
}
