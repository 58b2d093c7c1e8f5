/*
 * Two editor commands read and write the text of an object stored under the AEC_TEXT_NOTE key in a
 * picked entity's extension dictionary. GETAECNOTE prints the object's runtime type and the value
 * of its first public instance property named Text, Note or Contents. SETAECNOTE prompts for a
 * string and assigns it through the first writable one of those. The note object's type is only
 * known at run time, so both commands reach the property by reflection instead of a cast, and
 * neither creates a missing note object.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcadBlockExtractor_UI
{
    public class AecNotes
    {
        /// <summary>
        /// Key of the note entry in the extension dictionary, shared by both commands.
        /// </summary>
        const string NoteKey = "AEC_TEXT_NOTE";

        [Autodesk.AutoCAD.Runtime.CommandMethod("GETAECNOTE")]
        public static void GetAecNote()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            var pr = ed.GetEntity("\nSelect entity: ");
            if (pr.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK) return;

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                var ent = (Entity)tr.GetObject(pr.ObjectId, OpenMode.ForRead);

                // Returning here or at the later exits without Commit lets the transaction be
                // disposed and aborted, which loses nothing because everything here is opened for
                // read.
                if (ent.ExtensionDictionary.IsNull)
                {
                    ed.WriteMessage("\n(no extension dictionary)");
                    return;
                }

                var extDict = (DBDictionary)tr.GetObject(ent.ExtensionDictionary, OpenMode.ForRead);
                if (!extDict.Contains(NoteKey))
                {
                    ed.WriteMessage("\n(no 'AEC_TEXT_NOTE' entry)");
                    return;
                }

                var noteId = extDict.GetAt(NoteKey);
                var obj = tr.GetObject(noteId, OpenMode.ForRead);

                // Reflect a common public string property.
                var t = obj.GetType();
                // Names are tried in this order and the first public instance property found wins,
                // whatever its type; if Text exists, Note and Contents are never checked.
                string[] candidates = { "Text", "Note", "Contents" };
                System.Reflection.PropertyInfo prop = null;
                foreach (var name in candidates)
                {
                    prop = t.GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    if (prop != null) break;
                }

                ed.WriteMessage("\nAEC note runtime type: " + t.FullName);

                if (prop == null)
                {
                    ed.WriteMessage("\nCould not find a readable string property (tried Text/Note/Contents).");
                    return;
                }

                // A property whose value is not a string gives null through the as cast, so the
                // line below then prints nothing after the label.
                string notes = prop.GetValue(obj) as string;
                ed.WriteMessage("\nNotes: " + notes);

                tr.Commit();
            }
        }

        [Autodesk.AutoCAD.Runtime.CommandMethod("SETAECNOTE")]
        public static void SetAecNote()
        {
            var doc = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument;
            var ed = doc.Editor;

            var pr = ed.GetEntity("\nSelect entity: ");
            if (pr.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK) return;

            var input = ed.GetString("\nEnter new Notes text: ");
            // Both prompts finish before the transaction starts, so cancelling either one leaves
            // the drawing untouched.
            if (input.Status != Autodesk.AutoCAD.EditorInput.PromptStatus.OK) return;

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                var ent = (Entity)tr.GetObject(pr.ObjectId, OpenMode.ForWrite);

                if (ent.ExtensionDictionary.IsNull)
                {
                    // The entity is already open for write, so the dictionary can be created here;
                    // on the no-note exit below, the uncommitted transaction is aborted and this
                    // new dictionary is rolled back with it.
                    ent.CreateExtensionDictionary();
                }

                var extDict = (DBDictionary)tr.GetObject(ent.ExtensionDictionary, OpenMode.ForWrite);

                if (!extDict.Contains(NoteKey))
                {
                    // Only an existing note object is modified.
                    ed.WriteMessage("\nNo 'AEC_TEXT_NOTE' object present on this entity.");
                    return;
                }

                var noteId = extDict.GetAt(NoteKey);
                var obj = tr.GetObject(noteId, OpenMode.ForWrite);
                var t = obj.GetType();

                string[] candidates = { "Text", "Note", "Contents" };
                System.Reflection.PropertyInfo prop = null;
                foreach (var name in candidates)
                {
                    prop = t.GetProperty(name, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
                    // A property that exists but cannot be written does not stop the search, e.g.
                    // a read-only Text with a writable Contents selects Contents. With no later
                    // match, prop ends as null from the last lookup, and a read-only Contents
                    // leaves prop set but unwritable, so the check below covers both cases.
                    if (prop != null && prop.CanWrite) break;
                }

                if (prop == null || !prop.CanWrite)
                {
                    ed.WriteMessage("\nCould not find a writable string property (tried Text/Note/Contents).");
                    return;
                }

                // The entered string is assigned as typed, an empty answer included; only the
                // Commit below saves it.
                prop.SetValue(obj, input.StringResult);
                ed.WriteMessage("\nNotes updated.");

                tr.Commit();
            }
        }
    }
}
