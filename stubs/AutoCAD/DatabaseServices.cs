// Stand-in for AutoCAD's .NET API, namespace Autodesk.AutoCAD.DatabaseServices (database part): an
// in-memory drawing database with object ids, nested transactions that roll back, symbol tables,
// dictionaries, Xrecords and result buffers. It keeps what the add-in stores and gives it back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode { ForRead = 0, ForWrite = 1 }
    public enum DwgVersion { AC1032 = 33 }
    public enum AnnotativeStates { NotApplicable = 0, False = 1, True = 2 }
    public enum DxfCode { Text = 1, ExtendedDataAsciiString = 1000, ExtendedDataRegAppName = 1001 }

    /// <summary>Names one object of one database; equal ids name the same object.</summary>
    public struct ObjectId : IEquatable<ObjectId>
    {
        internal readonly Database Db;
        internal readonly long H;
        internal ObjectId(Database db, long handle) { Db = db; H = handle; }
        public static ObjectId Null => default(ObjectId);
        public bool IsNull => Db == null;
        public bool IsValid => Db != null && Db.Objs.ContainsKey(H);
        public bool IsErased => IsValid && O.IsErased;
        public RXClass ObjectClass => new RXClass(O.GetType());
        internal DBObject O => Db.Objs[H];
        /// <summary>Opens the object in its database's top transaction.</summary>
        public DBObject GetObject(OpenMode mode) => (Db?.TransactionManager.TopTransaction ?? throw new InvalidOperationException("eNoActiveTransactions")).GetObject(this, mode);
        public bool Equals(ObjectId other) => Db == other.Db && H == other.H;
        public override bool Equals(object obj) => obj is ObjectId i && Equals(i);
        public override int GetHashCode() => H.GetHashCode();
        public static bool operator ==(ObjectId a, ObjectId b) => a.Equals(b);
        public static bool operator !=(ObjectId a, ObjectId b) => !a.Equals(b);
        public override string ToString() => "(" + H + ")";
    }

    /// <summary>
    /// An object's state lives in a property bag, so a transaction can keep a copy the first time
    /// the object changes in it and put that copy back on abort. There is one instance per id.
    /// </summary>
    public abstract class DBObject : IDisposable
    {
        internal Dictionary<string, object> P = new Dictionary<string, object>();
        internal Database Db;
        internal long H;
        public ObjectId ObjectId => Db == null ? ObjectId.Null : new ObjectId(Db, H);
        public ObjectId Id => ObjectId;
        public ObjectId OwnerId => G(ObjectId.Null);
        public bool IsErased => G(false);
        public bool IsWriteEnabled { get; internal set; }
        public AnnotativeStates Annotative { get => G(AnnotativeStates.NotApplicable); set => S(value); }
        public ObjectId ExtensionDictionary => G(ObjectId.Null);
        public void CreateExtensionDictionary()
        {
            if (ExtensionDictionary.IsNull) S(Db.Add(new DBDictionary(), ObjectId), nameof(ExtensionDictionary));
        }
        /// <summary>Opens for write in the top transaction; an object already open for write throws, as does an entity on a locked layer.</summary>
        public void UpgradeOpen()
        {
            if (IsWriteEnabled) throw new InvalidOperationException("eWasOpenForWrite");
            OnLockedLayer();
            IsWriteEnabled = true;
            Db?.TransactionManager.TopTransaction?.Written.Add(this);
        }
        public void Erase() => Erase(true);
        public void Erase(bool erasing) => S(erasing, nameof(IsErased));
        public void Dispose() { }
        /// <summary>A copy outside any database (no id, owner or extension dictionary).</summary>
        public object Clone()
        {
            var c = Dup(null, null);
            c.P.Remove(nameof(OwnerId));
            c.P.Remove(nameof(ExtensionDictionary));
            return c;
        }
        internal DBObject Dup(Database db, Func<ObjectId, ObjectId> map)
        {
            var c = (DBObject)MemberwiseClone();
            c.Db = db;
            c.IsWriteEnabled = false;
            c.P = CopyState(map);
            return c;
        }
        internal void OnLockedLayer()
        {
            if (this is Entity e && !e.LayerId.IsNull && ((LayerTableRecord)e.LayerId.O).IsLocked) throw new InvalidOperationException("eOnLockedLayer");
        }
        internal T G<T>(T def, [CallerMemberName] string name = null) => P.TryGetValue(name, out var v) ? (T)v : def;
        /// <summary>
        /// Stores the change whether or not the object was opened for write, unlike AutoCAD, which
        /// throws eNotOpenForWrite when an object opened only for read is changed; Erase and every
        /// property setter go through here, so none of them checks the open mode.
        /// </summary>
        internal void S(object value, [CallerMemberName] string name = null) { Touch(); P[name] = value; }
        internal void Touch() => Db?.TransactionManager.Touch(this);
        internal T Bag<T>(string name) where T : new() => (T)(P.TryGetValue(name, out var v) ? v : P[name] = new T());
        internal IEnumerator Live(string name) => Bag<List<ObjectId>>(name).Where(i => !i.IsErased).ToList().GetEnumerator();
        internal ObjectId AddTo(string name, DBObject o)
        {
            Touch();
            var id = Db.Add(o, ObjectId);
            Bag<List<ObjectId>>(name).Add(id);
            return id;
        }
        internal Dictionary<string, object> CopyState(Func<ObjectId, ObjectId> map) => P.ToDictionary(k => k.Key, k => Copy(k.Value, map));
        static object Copy(object v, Func<ObjectId, ObjectId> map)
        {
            switch (v)
            {
                case ObjectId id: return map == null ? id : map(id);
                case DBDictionaryEntry e: return new DBDictionaryEntry(e.Key, (ObjectId)Copy(e.Value, map));
                case string s: return s;
                case Array a: return a.Clone();
                case IList l:
                    var n = (IList)Activator.CreateInstance(v.GetType());
                    foreach (var x in l) n.Add(Copy(x, map));
                    return n;
                case ICloneable c: return c.Clone();
                default: return v;
            }
        }
    }

    public class Database
    {
        internal static readonly Dictionary<string, Database> Saved = new Dictionary<string, Database>();
        internal Dictionary<long, DBObject> Objs = new Dictionary<long, DBObject>();
        long next = 1, lt, bt, l0, cl, st, tbs, ms;

        /// <summary>A new drawing: layer "0" (current), text style "Standard", a table style and model space.</summary>
        internal Database(string fileName)
        {
            Filename = fileName;
            lt = Add(new LayerTable(), ObjectId.Null).H;
            bt = Add(new BlockTable(), ObjectId.Null).H;
            var styles = new TextStyleTable();
            Add(styles, ObjectId.Null);
            cl = l0 = ((LayerTable)Objs[lt]).Add(new LayerTableRecord { Name = "0" }).H;
            ms = ((BlockTable)Objs[bt]).Add(new BlockTableRecord { Name = BlockTableRecord.ModelSpace }).H;
            st = styles.Add(new TextStyleTableRecord { Name = "Standard" }).H;
            tbs = Add(new TableStyle(), ObjectId.Null).H;
        }
        ObjectId I(long h) => new ObjectId(this, h);
        public TransactionManager TransactionManager { get; private set; } = new TransactionManager();
        public ObjectId LayerTableId => I(lt);
        public ObjectId BlockTableId => I(bt);
        public ObjectId LayerZero => I(l0);
        public ObjectId Clayer { get => I(cl); set => cl = value.H; }
        public ObjectId Textstyle => I(st);
        public ObjectId Tablestyle => I(tbs);
        public ObjectId CurrentSpaceId => I(ms);
        public string Filename { get; private set; }

        /// <summary>
        /// Writes a listing of the objects to fileName and keeps a copy of the drawing under that
        /// name, which DocumentCollection.Open gives back.
        /// </summary>
        public void SaveAs(string fileName, DwgVersion version)
        {
            // Writes a plain text listing of handles and type names, not a DWG file as AutoCAD
            // does, and the version argument is ignored.
            File.WriteAllLines(fileName, Objs.Values.Select(o => o.H + " " + o.GetType().Name + (o.IsErased ? " (erased)" : "")));
            Saved[fileName] = Copy(fileName);
            Filename = fileName;
        }
        internal Database Copy(string fileName)
        {
            var d = (Database)MemberwiseClone();
            d.Filename = fileName;
            d.TransactionManager = new TransactionManager();
            d.Objs = Objs.ToDictionary(k => k.Key, k => k.Value.Dup(d, id => id.IsNull ? id : new ObjectId(d, id.H)));
            return d;
        }
        internal ObjectId Add(DBObject o, ObjectId owner)
        {
            if (o.Db != null) throw new InvalidOperationException("eAlreadyInDb");
            o.Db = this;
            o.H = next++;
            Objs[o.H] = o;
            if (!owner.IsNull) o.P[nameof(DBObject.OwnerId)] = owner;
            TransactionManager.TopTransaction?.New.Add(o);
            return o.ObjectId;
        }
    }

    public class TransactionManager
    {
        internal readonly List<Transaction> Open = new List<Transaction>();
        public Transaction StartTransaction()
        {
            var t = new Transaction(this);
            Open.Add(t);
            return t;
        }
        internal Transaction TopTransaction => Open.LastOrDefault();
        internal void Touch(DBObject o)
        {
            var t = TopTransaction;
            if (t != null && !t.Snap.ContainsKey(o) && !t.New.Contains(o)) t.Snap[o] = o.CopyState(null);
        }
    }

    /// <summary>
    /// Commit keeps the changes (a nested one hands them to the transaction below it); Abort, or
    /// Dispose without Commit, puts back every object changed in it and erases the objects it added.
    /// </summary>
    public class Transaction : IDisposable
    {
        readonly TransactionManager tm;
        bool done;
        internal readonly Dictionary<DBObject, Dictionary<string, object>> Snap = new Dictionary<DBObject, Dictionary<string, object>>();
        internal readonly List<DBObject> New = new List<DBObject>(), Written = new List<DBObject>();
        internal Transaction(TransactionManager manager) { tm = manager; }

        /// <summary>Always the same instance for an id; a null, unknown or erased id throws, as does opening an entity on a locked layer for write.</summary>
        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            if (id.IsNull) throw new InvalidOperationException("eNullObjectId");
            if (!id.IsValid) throw new InvalidOperationException("eInvalidInput");
            var o = id.O;
            if (o.IsErased) throw new InvalidOperationException("eWasErased");
            if (mode == OpenMode.ForWrite && !o.IsWriteEnabled)
            {
                o.OnLockedLayer();
                o.IsWriteEnabled = true;
                Written.Add(o);
            }
            return o;
        }
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add && !New.Contains(obj)) New.Add(obj);
        }
        public void Commit() => End(true);
        public void Abort() => End(false);
        public void Dispose() => End(false);
        void End(bool keep)
        {
            if (done) return;
            done = true;
            int at = tm.Open.IndexOf(this);
            var below = at > 0 ? tm.Open[at - 1] : null;
            tm.Open.Remove(this);
            if (keep && below != null)
            {
                foreach (var s in Snap.Where(s => !below.Snap.ContainsKey(s.Key) && !below.New.Contains(s.Key)))
                    below.Snap[s.Key] = s.Value;
                below.New.AddRange(New);
                below.Written.AddRange(Written);
                return;
            }
            if (!keep)
            {
                foreach (var s in Snap) s.Key.P = s.Value;
                foreach (var o in New) o.P[nameof(DBObject.IsErased)] = true;
            }
            foreach (var o in Written.Where(o => !tm.Open.Any(t => t.Written.Contains(o))))
                o.IsWriteEnabled = false;
        }
    }

    /// <summary>Looks names up ignoring case; enumerates the live records of a copy of its list.</summary>
    public abstract class SymbolTable : DBObject, IEnumerable
    {
        public ObjectId Add(SymbolTableRecord value) => Has(value.Name) ? throw new InvalidOperationException("eDuplicateRecordName") : AddTo("Ids", value);
        public bool Has(string key) => Find(key) != null;
        public ObjectId this[string key] => Find(key)?.ObjectId ?? throw new InvalidOperationException("eKeyNotFound");
        SymbolTableRecord Find(string key) => Bag<List<ObjectId>>("Ids").Select(i => (SymbolTableRecord)i.O)
            .FirstOrDefault(r => !r.IsErased && string.Equals(r.Name, key, StringComparison.OrdinalIgnoreCase));
        public IEnumerator GetEnumerator() => Live("Ids");
    }
    public class LayerTable : SymbolTable { }
    public class BlockTable : SymbolTable { }
    public class TextStyleTable : SymbolTable { }

    public abstract class SymbolTableRecord : DBObject
    {
        public string Name { get => G(""); set => S(value); }
        /// <summary>Records from an external reference carry "xref|" in their names.</summary>
        public bool IsDependent => Name.Contains("|");
    }
    public class LayerTableRecord : SymbolTableRecord
    {
        public Color Color { get => G<Color>(null); set => S(value); }
        public bool IsOff { get => G(false); set => S(value); }
        public bool IsFrozen { get => G(false); set => S(value); }
        public bool IsLocked { get => G(false); set => S(value); }
    }
    public class TextStyleTableRecord : SymbolTableRecord { }
    public class ViewTableRecord : SymbolTableRecord { }
    public class TableStyle : DBObject { }

    public class BlockTableRecord : SymbolTableRecord, IEnumerable
    {
        public const string ModelSpace = "*Model_Space";
        /// <summary>Adds the entity to the database; one with no layer goes on the current layer.</summary>
        public ObjectId AppendEntity(Entity entity)
        {
            var id = AddTo("Ids", entity);
            entity.SetDefaults(Db);
            return id;
        }
        public IEnumerator GetEnumerator() => Live("Ids");
        internal Point3d Origin { get => G(Point3d.Origin); set => S(value); }
        /// <summary>
        /// Decides from the name alone, whereas AutoCAD reports whether the record belongs to a
        /// layout, so a record named like model or paper space counts here even when no layout uses
        /// it.
        /// </summary>
        public bool IsLayout => Name == ModelSpace || Name.StartsWith("*Paper_Space", StringComparison.OrdinalIgnoreCase);
        public bool IsAnonymous => Name.StartsWith("*") && !IsLayout;
    }

    public struct DBDictionaryEntry
    {
        internal DBDictionaryEntry(string key, ObjectId value) { Key = key; Value = value; }
        public string Key { get; }
        public ObjectId Value { get; }
    }

    /// <summary>Keys are compared ignoring case; entries whose object is erased are left out.</summary>
    public class DBDictionary : DBObject, IEnumerable
    {
        List<DBDictionaryEntry> E => Bag<List<DBDictionaryEntry>>("E");
        ObjectId Find(string key) => E.FirstOrDefault(e => string.Equals(e.Key, key, StringComparison.OrdinalIgnoreCase) && !e.Value.IsErased).Value;
        public bool Contains(string searchKey) => !Find(searchKey).IsNull;
        public ObjectId GetAt(string entryName) { var id = Find(entryName); return id.IsNull ? throw new InvalidOperationException("eKeyNotFound") : id; }
        /// <summary>Puts the object under the key (adding it to the database when new), replacing any entry of that key.</summary>
        public ObjectId SetAt(string searchKey, DBObject newValue)
        {
            Touch();
            var id = newValue.Db == null ? Db.Add(newValue, ObjectId) : newValue.ObjectId;
            E.RemoveAll(e => string.Equals(e.Key, searchKey, StringComparison.OrdinalIgnoreCase));
            E.Add(new DBDictionaryEntry(searchKey, id));
            return id;
        }
        public IEnumerator GetEnumerator() => E.Where(e => !e.Value.IsErased).ToList().GetEnumerator();
    }

    public class Xrecord : DBObject
    {
        /// <summary>Reads and writes copies, as AutoCAD does.</summary>
        public ResultBuffer Data
        {
            get { var a = G<TypedValue[]>(null); return a == null ? null : new ResultBuffer(a); }
            set => S(value?.AsArray());
        }
    }

    public struct TypedValue
    {
        public TypedValue(int typeCode, object value) { TypeCode = (short)typeCode; Value = value; }
        public short TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer : IEnumerable, IDisposable
    {
        readonly List<TypedValue> values;
        public ResultBuffer(params TypedValue[] values) { this.values = values.ToList(); }
        internal TypedValue[] AsArray() => values.ToArray();
        public IEnumerator GetEnumerator() => values.GetEnumerator();
        public void Dispose() { }
    }

    public class DBObjectCollection : System.Collections.ObjectModel.Collection<DBObject>, IDisposable
    {
        public void Dispose() { }
    }
}
