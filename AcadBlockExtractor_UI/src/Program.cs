/*
 * Entry point that AutoCAD calls when the add-in loads and unloads. Initialize attaches an
 * assembly resolver and then starts two independent background jobs. One job launches the WPF
 * application on its own STA thread; the other polls until the AutoCAD ribbon and application menu
 * exist, then adds the custom menu. Terminate detaches the resolver. Each method catches its own
 * exceptions and passes the message to ActivityHub.Instance.UpdateStatus instead of letting it
 * reach AutoCAD.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using AcadBlockExtractor_UI.Helpers;
using AcadBlockExtractor.BusinessLogic;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;

namespace AcadBlockExtractor_UI
{
    public class Program : IExtensionApplication
    {
        /// <summary>
        /// Used by the ribbon wait job, which calls AddCustomMenu on it once the ribbon is ready.
        /// </summary>
        private readonly MenuHelper menuHelper = new MenuHelper();

        public void Initialize()
        {
            // Stays empty if the reflection lookup fails, so the error message below can still be
            // built.
            var methodName = "";

            try
            {
                methodName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception) { }
           
            try
            {
                // This lets dependencies load from the add-in's own folder. It is attached before
                // the tasks start, as they load those dependencies.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(OnAssemblyResolve);

                // Neither task is awaited, so Initialize returns at once without blocking
                // AutoCAD's load. Failures inside the tasks do not reach this catch.
                Task.Run(() => StartWpfApp());

                Task.Run(() => WaitForRibbonInitialization());
            }
            catch (Exception e)
            {
                var sSource = $"Acad Tools: {methodName}";
                var sMsg = $"{sSource}: {e.Message}";
                ActivityHub.Instance.UpdateStatus(sMsg, true);
                return;
            }
        }

        public void Terminate()
        {
            // A new delegate for the same method on the same instance compares equal, so this
            // removes the handler that Initialize attached.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(OnAssemblyResolve);
        }

        /// <summary>
        /// The runtime calls this when its normal probing fails to find an assembly; returning null
        /// leaves the name unresolved.
        /// </summary>
        private Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var methodName = "";

            try
            {
                methodName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception) { }

            try
            {
                var assemblyPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                if (assemblyPath == null) 
                    return null;

                // Only the simple name is used: a request for "Foo, Version=..., Culture=neutral"
                // looks for Foo.dll beside this add-in's DLL.
                var assemblyName = new AssemblyName(args.Name).Name + ".dll";
                var assemblyFullPath = System.IO.Path.Combine(assemblyPath, assemblyName);

                var isAssemblyPath = System.IO.File.Exists(assemblyFullPath);

                if (isAssemblyPath) 
                    return Assembly.LoadFrom(assemblyFullPath);
            }
            catch (Exception e)
            {
                var sSource = $"Acad Tools: {methodName}";
                var sMsg = $"{sSource}: {e.Message}";
                ActivityHub.Instance.UpdateStatus(sMsg, true);
                
            }

            return null;
        }
     
        /// <summary>
        /// Runs on a thread-pool thread with no timeout. It checks once a second until both the
        /// ribbon and the application menu are non-null.
        /// </summary>
        private async Task WaitForRibbonInitialization()
        {
            var methodName = "";

            try
            {
                methodName = MethodBase.GetCurrentMethod().Name;
            }
            catch (Exception) { }

            try
            {
                while (true)
                {
                    var isRibbonLoaded = 
                        Autodesk.Windows.ComponentManager.Ribbon != null &&
                        Autodesk.Windows.ComponentManager.ApplicationMenu != null;

                    if (isRibbonLoaded) 
                        break;

                    await Task.Delay(1000);
                }

                // Reached only after both checks have passed.
                await menuHelper.AddCustomMenu();   
            }
            catch (Exception e)
            {
                var sSource = $"Acad Tools: {methodName}";
                var sMsg = $"{sSource}: {e.Message}";
                ActivityHub.Instance.UpdateStatus(sMsg, true);
                return;
            }
        }

        private void StartWpfApp()
        {
            // WPF needs an STA thread with its own dispatcher, and thread-pool threads are MTA, so
            // a dedicated thread is created even though this method itself runs inside Task.Run.
            var thread = new Thread(() =>
            {
                var methodName = "";

                try
                {
                    methodName = MethodBase.GetCurrentMethod().Name;
                }
                catch (Exception) { }

                try
                {
                    var app = new App();
                    app.InitializeComponent();
                    // Run blocks this thread inside the WPF message loop until the application
                    // shuts down.
                    app.Run();
                }
                catch (Exception e)
                {
                    var sSource = $"Acad Tools: {methodName}";
                    var sMsg = $"{sSource}: {e.Message}";
                    ActivityHub.Instance.UpdateStatus(sMsg, true);
                    return;
                }
            });
            
            // Set apartment state to STA (Single-Threaded Apartment) which WPF requires
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }
    }
}
