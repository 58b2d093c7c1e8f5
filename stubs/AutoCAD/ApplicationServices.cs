// Stand-in for AutoCAD's .NET API, namespaces Autodesk.AutoCAD.ApplicationServices (and .Core),
// .EditorInput, .Runtime, .Colors, .Internal and .Windows: the host's documents, editor and
// application calls the add-in makes. The editor's prompts are answered by whoever drives the
// stand-in (a test, or the host example from its input); messages and alerts are recorded.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace Autodesk.AutoCAD.ApplicationServices.Core
{
    public static class Application
    {
        internal static readonly List<string> Alerts = new List<string>();
        public static DocumentCollection DocumentManager { get; } = new DocumentCollection();
        public static Autodesk.AutoCAD.Windows.Window MainWindow { get; } = new Autodesk.AutoCAD.Windows.Window();
        /// <summary>Records the message (HostSetup.Alerts); nothing is shown and nothing waits.</summary>
        public static void ShowAlertDialog(string message) => Alerts.Add(message);
    }
}

namespace Autodesk.AutoCAD.ApplicationServices
{
    public static class Application
    {
        public static DocumentCollection DocumentManager => Core.Application.DocumentManager;
        public static void ShowAlertDialog(string message) => Core.Application.ShowAlertDialog(message);
    }

    public class DocumentCollection
    {
        public Document MdiActiveDocument { get; set; }
        /// <summary>Opens, and makes active, a copy of a drawing saved in this session with Database.SaveAs.</summary>
        public Document Open(string fileName, bool forReadOnly)
        {
            if (!Database.Saved.TryGetValue(fileName, out var saved))
                throw new FileNotFoundException("Only drawings saved in this session can be opened.", fileName);
            return MdiActiveDocument = new Document(saved.Copy(fileName));
        }
    }

    public class Document
    {
        internal Document(Database database) { Database = database; }
        public Database Database { get; }
        public Editor Editor { get; } = new Editor();
        public string Name => Database.Filename;
        public Autodesk.AutoCAD.DatabaseServices.TransactionManager TransactionManager => Database.TransactionManager;
        public DocumentLock LockDocument() => new DocumentLock();
        /// <summary>No command line runs here: the command is echoed to the editor's messages.</summary>
        public void SendStringToExecute(string command, bool activate, bool wrapUpInactiveDoc, bool echoCommand) => Editor.WriteMessage(command);
    }

    public class DocumentLock : IDisposable
    {
        public void Dispose() { }
    }
}

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { Error = -5001, Cancel = -5002, None = 5000, OK = 5100 }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; }
        public string MessageForRemoval { get; set; }
    }

    public class SelectionSet
    {
        readonly ObjectId[] ids;
        internal SelectionSet(ObjectId[] ids) { this.ids = ids; }
        public int Count => ids.Length;
        public ObjectId[] GetObjectIds() => (ObjectId[])ids.Clone();
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value) { Status = status; Value = value; }
        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string text) { Status = status; StringResult = text; }
        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, ObjectId id) : base(status, null) { ObjectId = id; }
        public ObjectId ObjectId { get; }
    }

    /// <summary>
    /// Each prompt takes the next queued answer (or asks Answerer when none is queued): ObjectId[]
    /// picks a selection (an empty one is an Error), an ObjectId an entity, a string a string, a
    /// PromptStatus ends the prompt with that status, a Func&lt;object&gt; is called for the answer
    /// at prompt time. Anything else, or no answer, cancels.
    /// </summary>
    public class Editor
    {
        internal static readonly Queue<object> Answers = new Queue<object>();
        internal static Func<string, object> Answerer;
        internal static readonly List<string> Messages = new List<string>();
        ViewTableRecord view = new ViewTableRecord();

        static object Next(string prompt)
        {
            var a = Answers.Count > 0 ? Answers.Dequeue() : Answerer?.Invoke(prompt);
            return a is Func<object> f ? f() : a;
        }
        static PromptStatus Other(object a) => a is PromptStatus s ? s : PromptStatus.Cancel;
        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            var a = Next(options.MessageForAdding);
            if (!(a is ObjectId[] ids)) return new PromptSelectionResult(Other(a), null);
            return ids.Length == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }
        public PromptEntityResult GetEntity(string message)
        {
            var a = Next(message);
            return a is ObjectId id ? new PromptEntityResult(PromptStatus.OK, id) : new PromptEntityResult(Other(a), ObjectId.Null);
        }
        public PromptResult GetString(string message)
        {
            var a = Next(message);
            return a is string s ? new PromptResult(PromptStatus.OK, s) : new PromptResult(Other(a), null);
        }
        public void WriteMessage(string message, params object[] parameter) => Messages.Add(parameter.Length == 0 ? message : string.Format(message, parameter));
        public void Regen() { }
        public ViewTableRecord GetCurrentView() => (ViewTableRecord)view.Clone();
        public void SetCurrentView(ViewTableRecord value) => view = value;
        public void SetImpliedSelection(ObjectId[] selectedObjects) { }
        public bool IsQuiescent => true;
    }
}

namespace Autodesk.AutoCAD.Runtime
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string globalName) { GlobalName = globalName; }
        public string GlobalName { get; }
    }

    public interface IExtensionApplication
    {
        void Initialize();
        void Terminate();
    }

    /// <summary>The runtime class of an object: Name such as "AcDbLine", DxfName such as "LINE".</summary>
    public class RXClass
    {
        static readonly Dictionary<string, string> dxf = new Dictionary<string, string>
        {
            ["DBDictionary"] = "DICTIONARY", ["DBText"] = "TEXT", ["BlockReference"] = "INSERT", ["Polyline"] = "LWPOLYLINE",
            ["Table"] = "ACAD_TABLE", ["AttributeReference"] = "ATTRIB", ["AttributeDefinition"] = "ATTDEF",
            ["LayerTableRecord"] = "LAYER", ["BlockTableRecord"] = "BLOCK_RECORD", ["TextStyleTableRecord"] = "STYLE",
        };
        internal RXClass(Type type)
        {
            Name = "AcDb" + (type.Name.StartsWith("DB") ? type.Name.Substring(2) : type.Name);
            DxfName = dxf.TryGetValue(type.Name, out var d) ? d : type.Name.ToUpperInvariant();
        }
        public string Name { get; }
        public string DxfName { get; }
    }
}

namespace Autodesk.AutoCAD.Colors
{
    public sealed class Color
    {
        Color(byte r, byte g, byte b) { Red = r; Green = g; Blue = b; }
        public static Color FromRgb(byte red, byte green, byte blue) => new Color(red, green, blue);
        public byte Red { get; }
        public byte Green { get; }
        public byte Blue { get; }
    }
}

namespace Autodesk.AutoCAD.Internal
{
    public static class Utils
    {
        /// <summary>There is no drawing window here to focus.</summary>
        public static void SetFocusToDwgView() { }
    }
}

namespace Autodesk.AutoCAD.Windows
{
    /// <summary>The host's main window; there is none here, so its handle is zero.</summary>
    public class Window
    {
        public IntPtr Handle => IntPtr.Zero;
    }
}
