/*
 * Reads documentation text attached to entities from three places: hyperlinks, Xrecords in the
 * extension dictionary, and string XData. DUMPEDOC prints all three for a picked entity.
 * TryGetNotes returns one string, searching named Xrecords, then any Xrecord, then XData, with
 * FirstStringFromResultBuffer choosing the first non-blank text value in a buffer.
 * SetNotesViaXrecord writes to the "Notes" Xrecord, the first key TryGetNotes checks, so a
 * non-blank value written there is what it later returns. Each public method opens and commits its
 * own transaction on the active document's database.
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Geometry;

namespace AcadBlockExtractor_UI
{
    public class DocDataFixed
    {
        [CommandMethod("DUMPEDOC")]
        public static void DumpEntityDocumentation()
        {
            var doc = Application.DocumentManager.MdiActiveDocument;
            var db = doc.Database;
            var ed = doc.Editor;

            var per = ed.GetEntity("\nSelect entity: ");
            if (per.Status != PromptStatus.OK) return;

            using (var tr = db.TransactionManager.StartTransaction())
            {
                var ent = (Entity)tr.GetObject(per.ObjectId, OpenMode.ForRead);

                // Hyperlinks (commonly used for doc links)
                ed.WriteMessage($"\n--- Hyperlinks ({ent.Hyperlinks.Count}) ---");
                foreach (HyperLink link in ent.Hyperlinks)
                    ed.WriteMessage($"\n  {link.Name}  ({link.SubLocation})  {link.Description}");

                // ExtensionDictionary: often custom fields/tags
                ed.WriteMessage("\n--- ExtensionDictionary (Xrecords) ---");
                if (!ent.ExtensionDictionary.IsNull)
                {
                    var xDict = (DBDictionary)tr.GetObject(ent.ExtensionDictionary, OpenMode.ForRead);
                    foreach (DBDictionaryEntry de in xDict)
                    {
                        ed.WriteMessage($"\n  Key: {de.Key}");
                        // Only Xrecord entries, recognised by their DXF class name, are expanded;
                        // any other object in the dictionary is shown just by its class name.
                        if (de.Value.ObjectClass.DxfName == "XRECORD")
                        {
                            var xrec = (Xrecord)tr.GetObject(de.Value, OpenMode.ForRead);
                            using var data = xrec.Data; // ResultBuffer with typed pairs
                            if (data != null)
                            {
                                var it = data.GetEnumerator();
                                while (it.MoveNext())
                                {
                                    var tv = (TypedValue)it.Current;
                                    // No line break precedes each value, so an Xrecord's typed
                                    // values print on the same line as its key, e.g. "Key: Notes
                                    // [1] Pump A".
                                    ed.WriteMessage($"    [{tv.TypeCode}] {tv.Value}");
                                }
                            }
                        }
                        else
                        {
                            ed.WriteMessage($"    ({de.Value.ObjectClass.Name})");
                        }
                    }
                }
                else
                {
                    ed.WriteMessage("\n  <no extension dictionary>");
                }

                // XData with custom app (if your docs are stored as XData under your app name)
                ed.WriteMessage("\n--- XData (strings) ---");
                using (var xdata = ent.XData)
                {
                    if (xdata != null)
                    {
                        var enumerator = xdata.GetEnumerator();
                        while (enumerator.MoveNext())
                        {
                            var tv = (TypedValue)enumerator.Current;
                            // Only application names, code 1000 ASCII strings and code 1 text are
                            // printed; numbers, points, handles and other XData items are skipped.
                            // Each RegApp line opens a group, so the strings printed after it
                            // belong to that application.
                            if (tv.TypeCode == (int)DxfCode.ExtendedDataRegAppName)
                                ed.WriteMessage($"\n  RegApp: {tv.Value}");
                            else if (tv.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                                ed.WriteMessage($"\n    [String] {tv.Value}");
                            else if (tv.TypeCode == (int)DxfCode.Text)
                                ed.WriteMessage($"\n    [Text] {tv.Value}");
                        }
                    }
                    else
                    {
                        ed.WriteMessage("\n  <no XData>");
                    }
                }

                // Commit ends a transaction in which nothing was changed.
                tr.Commit();
            }
        }

        /// <summary>
        /// Tries to read documentation/notes from multiple sources:
        /// 1) Xrecord in ExtensionDictionary with key "Notes", "Documentation" or "DocNotes", else any Xrecord holding a string
        /// 2) XData strings first found (ascii/text)
        /// </summary>
        public static bool TryGetNotes(ObjectId entId, out string notes)
        {
            // notes stays null when every source comes up empty, because the lookups below never
            // yield an empty or blank string.
            notes = null;
            var doc = Application.DocumentManager.MdiActiveDocument;

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                // entId has to belong to the active document's database, since the transaction is
                // started there.
                var ent = (Entity)tr.GetObject(entId, OpenMode.ForRead);

                // 1) Prefer explicit Notes Xrecord by common keys
                var noteKeys = new string[] { "Notes", "Documentation", "DocNotes" };
                if (!ent.ExtensionDictionary.IsNull)
                {
                    var xDict = (DBDictionary)tr.GetObject(ent.ExtensionDictionary, OpenMode.ForRead);

                    // A key that exists but holds no usable string falls through to the next key
                    // in the list.
                    foreach (var key in noteKeys)
                    {
                        if (xDict.Contains(key))
                        {
                            var xrec = (Xrecord)tr.GetObject(xDict.GetAt(key), OpenMode.ForRead);
                            using (var data = xrec?.Data) notes = FirstStringFromResultBuffer(data);
                            if (!string.IsNullOrEmpty(notes)) { tr.Commit(); return true; }
                        }
                    }

                    // Also scan all xrecords for a string value
                    foreach (DBDictionaryEntry de in xDict)
                    {
                        // This pass takes entries in dictionary order and revisits the named keys
                        // already tried; any entry that is not an Xrecord is skipped by its class
                        // name before the cast.
                        if (de.Value.ObjectClass.DxfName != "XRECORD") continue;
                        var xrec = (Xrecord)tr.GetObject(de.Value, OpenMode.ForRead);
                        using (var data = xrec?.Data) notes = FirstStringFromResultBuffer(data);
                        if (!string.IsNullOrEmpty(notes)) { tr.Commit(); return true; }
                    }
                }

                // 2) XData (registered app)
                using (var xdata = ent.XData)
                {
                    if (xdata != null)
                    {
                        // Unlike the dump, the registered application name plays no part here, so
                        // the first non-blank text from any application is returned.
                        notes = xdata.Cast<TypedValue>()
                                     .Where(tv => tv.TypeCode == (int)DxfCode.ExtendedDataAsciiString || tv.TypeCode == (int)DxfCode.Text)
                                     .Select(tv => tv.Value as string)
                                     .FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
                        if (!string.IsNullOrEmpty(notes)) { tr.Commit(); return true; }
                    }
                }

                tr.Commit();
            }
            // Reached only when no source gave a non-blank string.
            return false;
        }

        /// <summary>Sets an Xrecord with key "Notes" containing a single string value.</summary>
        public static void SetNotesViaXrecord(ObjectId entId, string value)
        {
            var doc = Application.DocumentManager.MdiActiveDocument;

            using (var tr = doc.TransactionManager.StartTransaction())
            {
                // The entity is opened for read; the UpgradeOpen below raises it to write only when
                // its extension dictionary has to be created.
                var ent = (Entity)tr.GetObject(entId, OpenMode.ForRead);

                if (ent.ExtensionDictionary.IsNull)
                {
                    ent.UpgradeOpen();
                    ent.CreateExtensionDictionary();
                }

                // The dictionary is opened for write in every case, because the Notes entry may
                // have to be added to it.
                var xDict = (DBDictionary)tr.GetObject(ent.ExtensionDictionary, OpenMode.ForWrite);
                Xrecord xrec;

                if (xDict.Contains("Notes"))
                    xrec = (Xrecord)tr.GetObject(xDict.GetAt("Notes"), OpenMode.ForWrite);
                else
                {
                    xrec = new Xrecord();
                    // SetAt adds the new Xrecord under the key and makes the dictionary its owner;
                    // AddNewlyCreatedDBObject then registers it with the transaction so that it is
                    // kept on Commit.
                    xDict.SetAt("Notes", xrec);
                    tr.AddNewlyCreatedDBObject(xrec, true);
                }

                // Any previous contents of the Xrecord are replaced by this single code 1 value. A
                // blank value is stored but TryGetNotes skips it, e.g. "  " makes TryGetNotes
                // return false unless another source holds text.
                xrec.Data = new ResultBuffer(new TypedValue((int)DxfCode.Text, value));
                tr.Commit();
            }
        }

        internal static string FirstStringFromResultBuffer(ResultBuffer rb)
        {
            // A missing buffer yields null instead of an exception, so callers can pass
            // Xrecord.Data directly.
            if (rb == null) return null;
            // Code 1 and code 1000 items are kept in buffer order and the first non-whitespace
            // string wins; e.g. [(1,"  "), (1000,"Pump A"), (1,"B")] returns "Pump A". Items of
            // those codes whose value is not a string become null and are passed over.
            return rb.Cast<TypedValue>()
                     .Where(tv => tv.TypeCode == (int)DxfCode.Text || tv.TypeCode == (int)DxfCode.ExtendedDataAsciiString)
                     .Select(tv => tv.Value as string)
                     .FirstOrDefault(s => !string.IsNullOrWhiteSpace(s));
        }
    }
}
