// Stand-in for AutoCAD's .NET API, namespace Autodesk.AutoCAD.Geometry: the points, vectors,
// matrices and extents the add-in reads, computed here.
using System;
using System.Linq;

namespace Autodesk.AutoCAD.Geometry
{
    public struct Point2d
    {
        public Point2d(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        // Points less than 1e-10 apart (AutoCAD's global tolerance) are equal.
        public static bool operator ==(Point2d a, Point2d b) => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y)) <= 1e-10;
        public static bool operator !=(Point2d a, Point2d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point2d p && this == p;
        public override int GetHashCode() => Math.Round(X, 6).GetHashCode() ^ Math.Round(Y, 6).GetHashCode();
        public override string ToString() => $"({X},{Y})";
    }

    public struct Point3d
    {
        public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Point3d Origin => new Point3d(0, 0, 0);
        public double DistanceTo(Point3d p) => (this - p).Length;
        internal Vector3d GetAsVector() => new Vector3d(X, Y, Z);
        public Point3d TransformBy(Matrix3d m) => m.Apply(X, Y, Z, 1).Point;
        public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static bool operator ==(Point3d a, Point3d b) => (a - b).Length <= 1e-10;
        public static bool operator !=(Point3d a, Point3d b) => !(a == b);
        public override bool Equals(object obj) => obj is Point3d p && this == p;
        public override int GetHashCode() => Math.Round(X, 6).GetHashCode() ^ Math.Round(Y, 6).GetHashCode() ^ Math.Round(Z, 6).GetHashCode();
        public override string ToString() => $"({X},{Y},{Z})";
    }

    public struct Vector3d
    {
        public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static Vector3d XAxis => new Vector3d(1, 0, 0);
        internal static Vector3d ZAxis => new Vector3d(0, 0, 1);
        internal double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        internal Point3d Point => new Point3d(X, Y, Z);
        /// <summary>Turns and scales the vector; the matrix's displacement does not apply to it.</summary>
        public Vector3d TransformBy(Matrix3d m) => m.Apply(X, Y, Z, 0);
        public static Vector3d operator -(Vector3d v) => new Vector3d(-v.X, -v.Y, -v.Z);
    }

    public struct Scale3d
    {
        public Scale3d(double factor) : this(factor, factor, factor) { }
        public Scale3d(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>A 4x4 transform in row-major order; the default value is the identity.</summary>
    public struct Matrix3d
    {
        readonly double[] m;
        Matrix3d(double[] a) { m = a; }
        double this[int r, int c] => m == null ? (r == c ? 1 : 0) : m[r * 4 + c];
        public static Matrix3d Identity => default;
        /// <summary>
        /// Displacement, Scaling and Rotation are internal here, so add-in code cannot build
        /// matrices with them, while AutoCAD makes Displacement and Rotation public.
        /// </summary>
        internal static Matrix3d Displacement(Vector3d v) => new Matrix3d(new[] { 1, 0, 0, v.X, 0, 1, 0, v.Y, 0, 0, 1, v.Z, 0, 0, 0, 1.0 });
        internal static Matrix3d Scaling(Scale3d s) => new Matrix3d(new[] { s.X, 0, 0, 0, 0, s.Y, 0, 0, 0, 0, s.Z, 0, 0, 0, 0, 1.0 });
        /// <summary>Turns by angle (radians, counterclockwise) about the axis through center.</summary>
        internal static Matrix3d Rotation(double angle, Vector3d axis, Point3d center)
        {
            double l = axis.Length, x = axis.X / l, y = axis.Y / l, z = axis.Z / l, c = Math.Cos(angle), s = Math.Sin(angle), t = 1 - c;
            var r = new Matrix3d(new[] { t * x * x + c, t * x * y - s * z, t * x * z + s * y, 0, t * x * y + s * z, t * y * y + c, t * y * z - s * x, 0,
                t * x * z - s * y, t * y * z + s * x, t * z * z + c, 0, 0, 0, 0, 1.0 });
            return Displacement(center.GetAsVector()) * r * Displacement(-center.GetAsVector());
        }
        public static Matrix3d operator *(Matrix3d a, Matrix3d b)
        {
            var r = new double[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += a[i, k] * b[k, j];
            return new Matrix3d(r);
        }
        internal Vector3d Apply(double x, double y, double z, double w) => new Vector3d(
            this[0, 0] * x + this[0, 1] * y + this[0, 2] * z + this[0, 3] * w,
            this[1, 0] * x + this[1, 1] * y + this[1, 2] * z + this[1, 3] * w,
            this[2, 0] * x + this[2, 1] * y + this[2, 2] * z + this[2, 3] * w);
    }

    /// <summary>A box; the default one is the single point (0,0,0), and AddExtents only grows it.</summary>
    public struct Extents3d
    {
        public Extents3d(Point3d min, Point3d max) { MinPoint = min; MaxPoint = max; }
        public Point3d MinPoint { get; private set; }
        public Point3d MaxPoint { get; private set; }
        /// <summary>Becomes the box around the eight transformed corners.</summary>
        public void TransformBy(Matrix3d m)
        {
            Point3d a = MinPoint, b = MaxPoint;
            this = DatabaseServices.Entity.Box(new[] { a.X, b.X }.SelectMany(x => new[] { a.Y, b.Y }.SelectMany(y => new[] { a.Z, b.Z }.Select(z => new Point3d(x, y, z).TransformBy(m))))).Value;
        }
        public void AddExtents(Extents3d src)
        {
            MinPoint = new Point3d(Math.Min(MinPoint.X, src.MinPoint.X), Math.Min(MinPoint.Y, src.MinPoint.Y), Math.Min(MinPoint.Z, src.MinPoint.Z));
            MaxPoint = new Point3d(Math.Max(MaxPoint.X, src.MaxPoint.X), Math.Max(MaxPoint.Y, src.MaxPoint.Y), Math.Max(MaxPoint.Z, src.MaxPoint.Z));
        }
    }
}
