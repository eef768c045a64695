// Stand-in for the CAD host's interop assembly: transient geometry (points, vectors, matrices, curves) computing real values.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Inventor
{
    public class Point
    {
        public Point(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double DistanceTo(Point p) => Math.Sqrt((X - p.X) * (X - p.X) + (Y - p.Y) * (Y - p.Y) + (Z - p.Z) * (Z - p.Z));
    }

    public class Vector
    {
        public Vector(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
        public void Normalize() { double l = Length; if (l > 0) { X /= l; Y /= l; Z /= l; } }
    }

    public class UnitVector
    {
        public UnitVector(double x, double y, double z)
        {
            double l = Math.Sqrt(x * x + y * y + z * z);
            if (l == 0) throw new ArgumentException("zero-length vector");
            X = x / l; Y = y / l; Z = z / l;
        }
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }
        public double DotProduct(UnitVector v) => X * v.X + Y * v.Y + Z * v.Z;
        public double AngleTo(UnitVector v) => Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(v))));
        public bool IsPerpendicularTo(UnitVector v, double Tolerance) => Math.Abs(DotProduct(v)) <= Math.Max(Tolerance, 1e-12);
    }

    public class Matrix
    {
        internal double[] T = new double[3];
        /// <summary>
        /// This stub's matrix holds only a translation and ignores ResetRotation, whereas
        /// Inventor's Matrix is a full 4x4 transform that also carries rotation.
        /// </summary>
        public void SetTranslation(Vector Translation, bool ResetRotation) { T = new[] { Translation.X, Translation.Y, Translation.Z }; }
        internal Point Apply(Point p) => new Point(p.X + T[0], p.Y + T[1], p.Z + T[2]);
    }

    public class Line
    {
        public Line(Point root, UnitVector dir) { RootPoint = root; Direction = dir; }
        /// <summary>
        /// RootPoint is internal in this stub, while Inventor's Line exposes it publicly.
        /// </summary>
        internal Point RootPoint { get; }
        public UnitVector Direction { get; }
        /// <summary>
        /// Only Line and LineSegment curves are handled here, and any other curve object fails the
        /// cast in Geo.Intersect with an InvalidCastException, whereas Inventor intersects a line
        /// with many kinds of curve.
        /// </summary>
        public ObjectsEnumerator IntersectWithCurve(object Curve, double Tol) => Geo.Intersect(RootPoint, Direction, Curve, Tol, false);
    }

    public class LineSegment
    {
        public LineSegment(Point s, Point e) { StartPoint = s; EndPoint = e; }
        public Point StartPoint { get; }
        public Point EndPoint { get; }
        public Point MidPoint => new Point((StartPoint.X + EndPoint.X) / 2, (StartPoint.Y + EndPoint.Y) / 2, (StartPoint.Z + EndPoint.Z) / 2);
        public UnitVector Direction => new UnitVector(EndPoint.X - StartPoint.X, EndPoint.Y - StartPoint.Y, EndPoint.Z - StartPoint.Z);
        public double DistanceTo(Point p) => Geo.Distance(StartPoint, Direction, p);
        public ObjectsEnumerator IntersectWithCurve(object Curve, double Tol) => Geo.Intersect(StartPoint, Direction, Curve, Tol, true, this);
    }

    public class Plane
    {
        public Plane(Point root, UnitVector normal) { RootPoint = root; Normal = normal; }
        /// <summary>
        /// RootPoint is internal in this stub, while Inventor's Plane exposes it publicly.
        /// </summary>
        internal Point RootPoint { get; }
        public UnitVector Normal { get; }
    }

    public class Circle { public Point Center { get; set; } public UnitVector Normal { get; set; } public double Radius { get; set; } }
    public class EllipseFull { public Point Center { get; set; } public UnitVector Normal { get; set; } public Vector MajorAxisVector { get; set; } public double MinorMajorRatio { get; set; } }
    public class Arc3d { public Point Center { get; set; } public UnitVector Normal { get; set; } }
    public class EllipticalArc { public Point Center { get; set; } }
    public class Sphere { public Point CenterPoint { get; set; } }
    public class Torus { public Point CenterPoint { get; set; } }
    /// <summary>
    /// Red, Green and Blue are internal fields here and cannot be read by callers, unlike the
    /// public properties of Inventor's Color.
    /// </summary>
    public class Color { public Color(byte r, byte g, byte b) { Red = r; Green = g; Blue = b; } internal byte Red, Green, Blue; }
    public class NameValueMap : Dictionary<string, object> { }

    public class TransientGeometry
    {
        public Point CreatePoint(double X = 0, double Y = 0, double Z = 0) => new Point(X, Y, Z);
        public Vector CreateVector(double X = 0, double Y = 0, double Z = 0) => new Vector(X, Y, Z);
        public UnitVector CreateUnitVector(double X = 1, double Y = 0, double Z = 0) => new UnitVector(X, Y, Z);
        public Line CreateLine(Point RootPoint, Vector Direction) => new Line(RootPoint, new UnitVector(Direction.X, Direction.Y, Direction.Z));
        public LineSegment CreateLineSegment(Point StartPoint, Point EndPoint) => new LineSegment(StartPoint, EndPoint);
        public Matrix CreateMatrix() => new Matrix();
    }

    public class TransientObjects
    {
        public ObjectCollection CreateObjectCollection() => new ObjectCollection();
        public EdgeCollection CreateEdgeCollection() => new EdgeCollection();
        public Color CreateColor(byte Red, byte Green, byte Blue) => new Color(Red, Green, Blue);
    }

    /// <summary>1-based list, as the host's collections are.</summary>
    public class Items<T> : IEnumerable
    {
        internal readonly List<T> List = new List<T>();
        public int Count => List.Count;
        public IEnumerator GetEnumerator() => new List<T>(List).GetEnumerator();
        protected T At(int i) => List[i - 1];
    }

    public class ObjectCollection : Items<object>
    {
        public object this[int Index] => At(Index);
        public void Add(object Entity) => List.Add(Entity);
    }

    public class ObjectsEnumerator : Items<object>
    {
        internal ObjectsEnumerator(IEnumerable<object> items) { List.AddRange(items); }
        public object this[int Index] => At(Index);
    }

    public class EdgeCollection : Items<Edge>
    {
        public void Add(object Entity) => List.Add((Edge)Entity);
    }

    internal static class Geo
    {
        internal static double[] Sub(Point a, Point b) => new[] { a.X - b.X, a.Y - b.Y, a.Z - b.Z };
        internal static double Dot(double[] a, UnitVector v) => a[0] * v.X + a[1] * v.Y + a[2] * v.Z;
        internal static Point Along(Point p, UnitVector d, double t) => new Point(p.X + d.X * t, p.Y + d.Y * t, p.Z + d.Z * t);

        internal static double Distance(Point root, UnitVector d, Point p)
        {
            var w = Sub(p, root);
            return Along(root, d, Dot(w, d)).DistanceTo(p);
        }

        /// <summary>Closest approach of two lines; a point when they meet within Tol.</summary>
        internal static Point Meet(Point p1, UnitVector d1, Point p2, UnitVector d2, double tol, out double t1, out double t2)
        {
            double b = d1.DotProduct(d2), den = 1 - b * b;
            var w = Sub(p1, p2);
            t1 = t2 = 0;
            if (Math.Abs(den) < 1e-12) return null;
            double d = Dot(w, d1), e = Dot(w, d2);
            t1 = (b * e - d) / den; t2 = (e - b * d) / den;
            Point a = Along(p1, d1, t1), c = Along(p2, d2, t2);
            return a.DistanceTo(c) <= Math.Max(tol, 1e-9) ? a : null;
        }

        internal static ObjectsEnumerator Intersect(Point root, UnitVector d, object curve, double tol, bool bounded, LineSegment self = null)
        {
            Point r2; UnitVector d2; LineSegment other = curve as LineSegment;
            if (other != null) { r2 = other.StartPoint; d2 = other.Direction; }
            else { var l = (Line)curve; r2 = l.RootPoint; d2 = l.Direction; }
            var p = Meet(root, d, r2, d2, tol, out double t1, out double t2);
            bool In(LineSegment s, double t) => s == null || (t >= -tol && t <= s.StartPoint.DistanceTo(s.EndPoint) + tol);
            var res = new List<object>();
            if (p != null && In(self, t1) && In(other, t2)) res.Add(p);
            return new ObjectsEnumerator(res);
        }

        internal static Point PlaneHit(Point root, UnitVector d, Plane pl)
        {
            double den = d.DotProduct(pl.Normal);
            if (Math.Abs(den) < 1e-12) throw new ArgumentException("line parallel to plane");
            return Along(root, d, Dot(Sub(pl.RootPoint, root), pl.Normal) / den);
        }
    }
}
