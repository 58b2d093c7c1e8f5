// Stand-in for AutoCAD's .NET API, namespace Autodesk.AutoCAD.DatabaseServices (entity part):
// lines, polylines, circles, texts, attributes, block references and tables, with the geometry the
// add-in reads (extents, block transforms, explode) computed here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum TextHorizontalMode { TextLeft = 0 }
    public enum TextVerticalMode { TextBase = 0 }
    public enum CellAlignment { MiddleLeft = 4, MiddleCenter = 5 }

    public abstract class Entity : DBObject
    {
        public ObjectId LayerId { get => G(ObjectId.Null); set => S(value); }
        /// <summary>The name of the entity's layer ("0" while it has none).</summary>
        public string Layer => LayerId.IsNull ? "0" : ((SymbolTableRecord)LayerId.O).Name;
        public void SetLayerId(ObjectId newValue, bool allowHiddenLayer) => LayerId = newValue;
        public bool Visible { get => G(true); set => S(value); }
        /// <summary>The name of the block holding the entity, such as "*Model_Space".</summary>
        public string BlockName => (OwnerId.IsNull ? null : OwnerId.O as BlockTableRecord)?.Name ?? "";
        public ResultBuffer XData
        {
            get { var a = G<TypedValue[]>(null); return a == null ? null : new ResultBuffer(a); }
            set => S(value?.AsArray());
        }
        public HyperLinkCollection Hyperlinks => Bag<HyperLinkCollection>(nameof(Hyperlinks));
        public Extents3d? Bounds => Extents();
        /// <summary>
        /// Failures here throw InvalidOperationException with the status name as its message, while
        /// AutoCAD reports them as Autodesk.AutoCAD.Runtime.Exception, so a catch of that type
        /// misses them; Explode below and in Table does the same.
        /// </summary>
        public Extents3d GeometricExtents => Extents() ?? throw new InvalidOperationException("eInvalidExtents");
        /// <summary>
        /// This has an empty body in this stub, while in AutoCAD it marks the entity's graphics to
        /// be redrawn.
        /// </summary>
        public void RecordGraphicsModified(bool setModified) { }
        /// <summary>Puts the entity on the database's current layer (and a text on its current style).</summary>
        public void SetDatabaseDefaults(Database sourceDatabase)
        {
            LayerId = sourceDatabase.Clayer;
            if (this is DBText t) t.TextStyleId = sourceDatabase.Textstyle;
        }
        internal void SetDefaults(Database db)
        {
            if (LayerId.IsNull) LayerId = db.Clayer;
            if (this is DBText t && t.TextStyleId.IsNull) t.TextStyleId = db.Textstyle;
        }
        /// <summary>Adds new entities outside the database that make this one up; throws when it has no parts.</summary>
        public virtual void Explode(DBObjectCollection entitySet) => throw new InvalidOperationException("eNotApplicable");
        internal virtual Extents3d? Extents() => null;
        internal virtual void Transform(Matrix3d m) { }

        internal static Extents3d? Box(IEnumerable<Point3d> points)
        {
            Extents3d? e = null;
            foreach (var p in points)
            {
                if (e == null) e = new Extents3d(p, p);
                else { var x = e.Value; x.AddExtents(new Extents3d(p, p)); e = x; }
            }
            return e;
        }
        /// <summary>The box from y0 to y1 above a text's base point, width w, turned by its rotation about that point.</summary>
        internal static Extents3d? TextBox(Point3d at, double w, double y0, double y1, double rotation)
        {
            var m = Matrix3d.Displacement(at.GetAsVector()) * Matrix3d.Rotation(rotation, Vector3d.ZAxis, Point3d.Origin);
            return Box(new[] { new Point3d(0, y0, 0), new Point3d(w, y0, 0), new Point3d(w, y1, 0), new Point3d(0, y1, 0) }.Select(p => p.TransformBy(m)));
        }
        /// <summary>The angle and scale the matrix gives a direction along X.</summary>
        internal static (double angle, double scale) TurnOf(Matrix3d m)
        {
            var x = Vector3d.XAxis.TransformBy(m);
            return (Math.Atan2(x.Y, x.X), x.Length);
        }
    }

    public class HyperLink
    {
        public string Name { get; set; }
        public string SubLocation { get; set; }
        public string Description { get; set; }
    }
    public class HyperLinkCollection : Collection<HyperLink> { }

    public class Line : Entity
    {
        public Line(Point3d pointer1, Point3d pointer2) { StartPoint = pointer1; EndPoint = pointer2; }
        public Point3d StartPoint { get => G(Point3d.Origin); set => S(value); }
        public Point3d EndPoint { get => G(Point3d.Origin); set => S(value); }
        internal override Extents3d? Extents() => Box(new[] { StartPoint, EndPoint });
        internal override void Transform(Matrix3d m) { StartPoint = StartPoint.TransformBy(m); EndPoint = EndPoint.TransformBy(m); }
    }

    /// <summary>Straight segments only (bulges are not kept).</summary>
    public class Polyline : Entity
    {
        List<Point2d> V => Bag<List<Point2d>>("V");
        static Point3d P3(Point2d p) => new Point3d(p.X, p.Y, 0);
        /// <summary>
        /// The bulge and both widths are dropped here, while AutoCAD keeps them for each vertex.
        /// </summary>
        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth) { Touch(); V.Insert(index, pt); }
        public int NumberOfVertices => V.Count;
        public Point2d GetPoint2dAt(int index) => V[index];
        public bool Closed { get => G(false); set => S(value); }
        public Point3d StartPoint => P3(V[0]);
        public Point3d EndPoint => Closed ? StartPoint : P3(V[V.Count - 1]);
        internal override Extents3d? Extents() => Box(V.Select(P3));
        /// <summary>One line per segment, with the closing one when closed, on the polyline's layer.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            for (int i = 0; i < V.Count - (Closed ? 0 : 1); i++)
                entitySet.Add(new Line(P3(V[i]), P3(V[(i + 1) % V.Count])) { LayerId = LayerId, Visible = Visible });
        }
        internal override void Transform(Matrix3d m)
        {
            Touch();
            for (int i = 0; i < V.Count; i++) { var p = P3(V[i]).TransformBy(m); V[i] = new Point2d(p.X, p.Y); }
        }
    }
    public class Polyline3d : Entity { }

    public class Circle : Entity
    {
        public Point3d Center { get => G(Point3d.Origin); set => S(value); }
        public double Radius { get => G(0.0); set => S(value); }
        internal override Extents3d? Extents() => Box(new[] { new Point3d(Center.X - Radius, Center.Y - Radius, Center.Z), new Point3d(Center.X + Radius, Center.Y + Radius, Center.Z) });
        internal override void Transform(Matrix3d m) { Center = Center.TransformBy(m); Radius *= TurnOf(m).scale; }
    }

    /// <summary>Text extents follow one rule: each character is 0.6 x the height wide, the height above the base line.</summary>
    public class DBText : Entity
    {
        public string TextString { get => G(""); set => S(value); }
        public Point3d Position { get => G(Point3d.Origin); set => S(value); }
        public Point3d AlignmentPoint { get => G(Point3d.Origin); set => S(value); }
        public double Height { get => G(0.2); set => S(value); }
        public double Rotation { get => G(0.0); set => S(value); }
        public TextHorizontalMode HorizontalMode { get => G(TextHorizontalMode.TextLeft); set => S(value); }
        public TextVerticalMode VerticalMode { get => G(TextVerticalMode.TextBase); set => S(value); }
        public ObjectId TextStyleId { get => G(ObjectId.Null); set => S(value); }
        /// <summary>The extents are always worked out from Position, so there is nothing to adjust.</summary>
        public void AdjustAlignment(Database alignmentDb) { }
        internal override Extents3d? Extents() => TextBox(Position, 0.6 * Height * TextString.Length, 0, Height, Rotation);
        internal override void Transform(Matrix3d m)
        {
            var (angle, scale) = TurnOf(m);
            Position = Position.TransformBy(m);
            AlignmentPoint = AlignmentPoint.TransformBy(m);
            Rotation += angle;
            Height *= scale;
        }
    }
    public class AttributeReference : DBText
    {
        public string Tag { get => G(""); set => S(value); }
    }
    public class AttributeDefinition : DBText
    {
        public string Tag { get => G(""); set => S(value); }
    }

    public class MText : Entity
    {
        public string Contents { get => G(""); set => S(value); }
        /// <summary>Contents without formatting: \P breaks the line, a stack \S..; keeps its text, other codes and braces go.</summary>
        public string Text => Regex.Replace(Regex.Replace(Regex.Replace(Contents, @"\\S([^;]*);", "$1"), @"\\P", "\n"), @"\\[LlOoKk]|\\[A-Za-z][^;\\]*;|[{}]", "");
        public Point3d Location { get => G(Point3d.Origin); set => S(value); }
        public double TextHeight { get => G(0.2); set => S(value); }
        public double Rotation { get => G(0.0); set => S(value); }
        /// <summary>Location is the top left corner; lines are TextHeight apart, each as wide as the DBText rule gives.</summary>
        internal override Extents3d? Extents()
        {
            var lines = Text.Split('\n');
            return TextBox(Location, 0.6 * TextHeight * lines.Max(l => l.Length), -TextHeight * lines.Length, 0, Rotation);
        }
        internal override void Transform(Matrix3d m)
        {
            var (angle, scale) = TurnOf(m);
            Location = Location.TransformBy(m);
            Rotation += angle;
            TextHeight *= scale;
        }
    }

    public class DynamicBlockReferenceProperty : ICloneable
    {
        public string PropertyName { get; internal set; }
        public object Value { get; internal set; }
        public object Clone() => MemberwiseClone();
    }
    public class DynamicBlockReferencePropertyCollection : ReadOnlyCollection<DynamicBlockReferenceProperty>
    {
        internal DynamicBlockReferencePropertyCollection(IList<DynamicBlockReferenceProperty> list) : base(list) { }
    }

    public class AttributeCollection : IEnumerable
    {
        readonly BlockReference owner;
        internal AttributeCollection(BlockReference owner) { this.owner = owner; }
        public int Count => owner.Bag<List<ObjectId>>("Atts").Count(i => !i.IsErased);
        internal ObjectId AppendAttribute(AttributeReference attributeToAdd)
        {
            var id = owner.AddTo("Atts", attributeToAdd);
            attributeToAdd.SetDefaults(owner.Db);
            return id;
        }
        public IEnumerator GetEnumerator() => owner.Live("Atts");
    }

    /// <summary>
    /// BlockTableRecord is the block the reference draws (for a dynamic block, its variant);
    /// DynamicBlockTableRecord is the definition it was inserted from.
    /// </summary>
    public class BlockReference : Entity
    {
        public BlockReference(Point3d position, ObjectId blockTableRecord) { Position = position; P["Btr"] = blockTableRecord; }
        public Point3d Position { get => G(Point3d.Origin); set => S(value); }
        public double Rotation { get => G(0.0); set => S(value); }
        public Scale3d ScaleFactors { get => G(new Scale3d(1)); set => S(value); }
        public ObjectId BlockTableRecord => G(ObjectId.Null, "Btr");
        public ObjectId DynamicBlockTableRecord => G(BlockTableRecord, "Dyn");
        public bool IsDynamicBlock => Bag<List<DynamicBlockReferenceProperty>>("Props").Count > 0;
        public DynamicBlockReferencePropertyCollection DynamicBlockReferencePropertyCollection => new DynamicBlockReferencePropertyCollection(Bag<List<DynamicBlockReferenceProperty>>("Props"));
        public AttributeCollection AttributeCollection => new AttributeCollection(this);
        /// <summary>Position x rotation about Z x scale x minus the block's base point.</summary>
        public Matrix3d BlockTransform => Matrix3d.Displacement(Position.GetAsVector()) * Matrix3d.Rotation(Rotation, Vector3d.ZAxis, Point3d.Origin)
            * Matrix3d.Scaling(ScaleFactors) * Matrix3d.Displacement(-((global::Autodesk.AutoCAD.DatabaseServices.BlockTableRecord)BlockTableRecord.O).Origin.GetAsVector());
        /// <summary>Copies of the block's entities outside the database, moved by BlockTransform, keeping their layers.</summary>
        public override void Explode(DBObjectCollection entitySet)
        {
            var m = BlockTransform;
            foreach (ObjectId id in (IEnumerable)BlockTableRecord.O)
            {
                var e = (Entity)id.O.Clone();
                // Transform takes a single angle and a single scale from where the X direction
                // lands. So under an uneven ScaleFactors a copied circle stays a circle and a text
                // keeps its shape, while AutoCAD's explode turns such a circle into an ellipse.
                e.Transform(m);
                entitySet.Add(e);
            }
        }
        internal override Extents3d? Extents()
        {
            var parts = new DBObjectCollection();
            Explode(parts);
            return Box(parts.Cast<Entity>().Concat(AttributeCollection.Cast<ObjectId>().Select(i => (Entity)i.O))
                .Select(e => e.Bounds).Where(b => b != null).SelectMany(b => new[] { b.Value.MinPoint, b.Value.MaxPoint }));
        }
        internal override void Transform(Matrix3d m)
        {
            var (angle, scale) = TurnOf(m);
            var s = ScaleFactors;
            Position = Position.TransformBy(m);
            Rotation += angle;
            ScaleFactors = new Scale3d(s.X * scale, s.Y * scale, s.Z * scale);
        }
    }

    /// <summary>A new table has one row and one column; Position is its top left corner.</summary>
    public class Table : BlockReference
    {
        public Table() : base(Point3d.Origin, ObjectId.Null)
        {
            RowH.Add(1);
            ColW.Add(1);
            Grid.Add(new List<Cell> { new Cell() });
        }
        internal List<double> RowH => Bag<List<double>>("RowH");
        internal List<double> ColW => Bag<List<double>>("ColW");
        internal List<List<Cell>> Grid => Bag<List<List<Cell>>>("Grid");
        public ObjectId TableStyle { get => G(ObjectId.Null); set => S(value); }
        public void SetRowHeight(double height) { Touch(); for (int i = 0; i < RowH.Count; i++) RowH[i] = height; }
        public void SetColumnWidth(double width) { Touch(); for (int i = 0; i < ColW.Count; i++) ColW[i] = width; }
        public void InsertRows(int row, double height, int rows)
        {
            Touch();
            for (int k = 0; k < rows; k++)
            {
                RowH.Insert(row, height);
                Grid.Insert(row, ColW.Select(_ => new Cell()).ToList());
            }
        }
        public void InsertColumns(int col, double width, int columns)
        {
            Touch();
            for (int k = 0; k < columns; k++)
            {
                ColW.Insert(col, width);
                foreach (var r in Grid) r.Insert(col, new Cell());
            }
        }
        public RowsCollection Rows => new RowsCollection(this);
        public ColumnsCollection Columns => new ColumnsCollection(this);
        public CellRange Cells => new CellRange(this);
        public double Height => RowH.Sum();
        /// <summary>
        /// The box ignores Rotation and ScaleFactors, while in AutoCAD a table's extents turn and
        /// scale with the table.
        /// </summary>
        internal override Extents3d? Extents() => new Extents3d(new Point3d(Position.X, Position.Y - Height, Position.Z), new Point3d(Position.X + ColW.Sum(), Position.Y, Position.Z));
        /// <summary>
        /// This always throws here, while AutoCAD explodes a table into its lines and texts.
        /// </summary>
        public override void Explode(DBObjectCollection entitySet) => throw new InvalidOperationException("eNotApplicable");
    }
    public class RowsCollection
    {
        readonly Table t;
        internal RowsCollection(Table table) { t = table; }
        public int Count => t.RowH.Count;
    }
    public class ColumnsCollection
    {
        readonly Table t;
        internal ColumnsCollection(Table table) { t = table; }
        public int Count => t.ColW.Count;
        public Column this[int index] => new Column(t, index);
    }
    public class Column
    {
        readonly Table t;
        readonly int i;
        internal Column(Table table, int index) { t = table; i = index; }
        public double Width { get => t.ColW[i]; set { t.Touch(); t.ColW[i] = value; } }
    }
    public class CellRange
    {
        readonly Table t;
        internal CellRange(Table table) { t = table; }
        public Cell this[int row, int column] => t.Grid[row][column];
    }
    public class Cell : ICloneable
    {
        public object Value { get; set; }
        /// <summary>The value as text, in the current culture.</summary>
        public string TextString { get => Convert.ToString(Value, CultureInfo.CurrentCulture); set => Value = value; }
        public double? TextHeight { get; set; }
        public CellAlignment? Alignment { get; set; }
        public ObjectId? TextStyleId { get; set; }
        public object Clone() => MemberwiseClone();
    }
}
