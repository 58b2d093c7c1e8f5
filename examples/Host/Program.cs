// The host example: does AutoCAD's part for the add-in, on the AutoCAD stand-in. It makes a small
// drawing, loads AcadBlockExtractor_UI.dll by path, creates its IExtensionApplication and calls
// Initialize, then runs the commands named on its command line as if typed, answering the editor's
// prompts from standard input, one line each (a "Select" prompt takes an entity's number in the
// drawing's list, any other prompt the text as typed; an empty line or the end of input cancels),
// and prints the editor's messages and the alerts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using AutoCADStandIn;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Host
{
    static class Program
    {
        static int shownMessages, shownAlerts;

        static void Main(string[] commands)
        {
            var entities = MakeDrawing();
            Console.Write("Drawing1.dwg, model space:");
            foreach (var (e, i) in entities.Select((id, i) => (HostSetup.Get<Entity>(id), i)))
                Console.Write($"\n  {i}: {e.GetType().Name} on layer {e.Layer}");
            HostSetup.Answerer = prompt => Answer(prompt, entities);

            var addIn = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AcadBlockExtractor_UI.dll"));
            Type[] types;
            try { types = addIn.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }

            // As AutoCAD does on loading, the add-in's [CommandMethod] methods are listed by name.
            // Types and methods that name WPF types can't be read under Mono; they hold no commands.
            var commandMethods = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var t in types)
                try
                {
                    foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                        try { foreach (var a in m.GetCustomAttributes<CommandMethodAttribute>()) commandMethods[a.GlobalName] = m; }
                        catch (System.Exception) { }
                }
                catch (System.Exception) { }

            IExtensionApplication app = null;
            var appType = types.FirstOrDefault(t => typeof(IExtensionApplication).IsAssignableFrom(t));
            Run("Creating " + appType, () => app = (IExtensionApplication)Activator.CreateInstance(appType));
            if (app != null) Run(appType + ".Initialize", app.Initialize);

            foreach (var name in commands)
            {
                Console.Write($"\nCommand: {name}");
                if (!commandMethods.TryGetValue(name, out var method)) Console.Write($"\nUnknown command \"{name.ToUpperInvariant()}\".");
                else Run(name, () => (method.Invoke(null, null) as Task)?.Wait());
            }
            if (app != null) Run(appType + ".Terminate", app.Terminate);
            Console.WriteLine();
            // The add-in's WPF thread and ribbon polling would run as long as AutoCAD does.
            Environment.Exit(0);
        }

        /// <summary>
        /// A line with a note object (an MText) under AEC_TEXT_NOTE and a Notes Xrecord in its
        /// extension dictionary, a hyperlink and XData; and a circle with none of these.
        /// </summary>
        static ObjectId[] MakeDrawing()
        {
            HostSetup.NewDocument();
            var line = new Line(new Point3d(0, 0, 0), new Point3d(120, 0, 0));
            var lineId = HostSetup.Add(line, "Walls");
            line.CreateExtensionDictionary();
            var dictionary = HostSetup.Get<DBDictionary>(line.ExtensionDictionary);
            dictionary.SetAt("AEC_TEXT_NOTE", new MText { Contents = "Check the wall height" });
            dictionary.SetAt("Notes", new Xrecord { Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, "Bearing wall")) });
            line.Hyperlinks.Add(new HyperLink { Name = "https://example.com/walls/A", SubLocation = "", Description = "Wall A details" });
            line.XData = new ResultBuffer(new TypedValue((int)DxfCode.ExtendedDataRegAppName, "DOCS"), new TypedValue((int)DxfCode.ExtendedDataAsciiString, "Fire rating 1h"));
            var circleId = HostSetup.Add(new Circle { Center = new Point3d(60, 40, 0), Radius = 10 });
            return new[] { lineId, circleId };
        }

        /// <summary>Shows the prompt and takes the next input line as its answer.</summary>
        static object Answer(string prompt, ObjectId[] entities)
        {
            Flush();
            Console.Write(prompt);
            var line = Console.ReadLine();
            if (Console.IsInputRedirected) Console.Write(line);
            if (string.IsNullOrEmpty(line)) return null;
            if (!prompt.Contains("Select")) return line;
            return int.TryParse(line, out var i) && i >= 0 && i < entities.Length ? (object)entities[i] : null;
        }

        /// <summary>Runs one step of the host's, printing what the editor and alerts got and any exception.</summary>
        static void Run(string what, Action step)
        {
            try { step(); }
            catch (System.Exception e)
            {
                while ((e is TargetInvocationException || e is AggregateException || e is TypeInitializationException) && e.InnerException != null) e = e.InnerException;
                Flush();
                Console.Write($"\n{what} failed: {e.GetType().Name}: {e.Message}");
            }
            Flush();
        }

        static void Flush()
        {
            foreach (var m in HostSetup.Messages.Skip(shownMessages)) Console.Write(m);
            foreach (var a in HostSetup.Alerts.Skip(shownAlerts)) Console.Write($"\n[Alert] {a}");
            shownMessages = HostSetup.Messages.Count;
            shownAlerts = HostSetup.Alerts.Count;
        }
    }
}
