// Stand-in for the CAD host's interop assembly: work features, topology (faces, edges) and iMates, kept as plain records
// whose locations are computed from the entities they are built on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Inventor
{
    /// <summary>Something a reference key can name; it is gone once deleted from its owner.</summary>
    public class Entity
    {
        internal IList Owner;
        internal static readonly List<object> Keys = new List<object>();
        /// <summary>
        /// KeyContext is ignored, and the key is just this entity's index in one process-wide list,
        /// so a key means nothing in another session, unlike the host's persistent keys.
        /// </summary>
        public void GetReferenceKey(ref byte[] ReferenceKey, int KeyContext)
        {
            int i = Keys.IndexOf(this);
            if (i < 0) { Keys.Add(this); i = Keys.Count - 1; }
            ReferenceKey = BitConverter.GetBytes(i);
        }
        internal bool Alive => Owner == null || Owner.Contains(this);
    }

    public class ReferenceKeyManager
    {
        int contexts;
        public int CreateKeyContext() => ++contexts;
        /// <summary>
        /// A saved context holds only its number, and loading gives that number back; no binding
        /// data is kept.
        /// </summary>
        public void SaveContextToArray(int KeyContext, ref byte[] ContextData) { ContextData = BitConverter.GetBytes(KeyContext); }
        public int LoadContextFromArray(ref byte[] ContextData) => BitConverter.ToInt32(ContextData, 0);
        /// <summary>
        /// KeyContext is ignored and MatchType is always null here; a key binds only while its
        /// entity is still in its owner's list.
        /// </summary>
        public object BindKeyToObject(byte[] ReferenceKey, int KeyContext, out object MatchType)
        {
            MatchType = null;
            int i = ReferenceKey.Length == 4 ? BitConverter.ToInt32(ReferenceKey, 0) : -1;
            var e = i >= 0 && i < Entity.Keys.Count ? Entity.Keys[i] as Entity : null;
            if (e == null || !e.Alive) throw new COMException("The reference key could not be bound.");
            return e;
        }
    }

    public class WorkPoint : Entity
    {
        internal WorkPoint(Point p, WorkPointDefinitionEnum type, object def) { Point = p; DefinitionType = type; Definition = def; }
        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public Point Point { get; }
        public WorkPointDefinitionEnum DefinitionType { get; }
        public object Definition { get; }
        /// <summary>
        /// RetainDependents is ignored; deleting only removes the item from its collection.
        /// </summary>
        public void Delete(bool RetainDependents = false) => Owner.Remove(this);
    }

    public class WorkAxis : Entity
    {
        internal WorkAxis(Point root, UnitVector dir) { Line = new Line(root, dir); }
        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public Line Line { get; }
        public void Delete(bool RetainDependents = false) => Owner.Remove(this);
        /// <summary>
        /// The two points are the root and one unit along the direction, not the axis's displayed
        /// extent as in the host.
        /// </summary>
        public void GetSize(out Point Point1, out Point Point2) { Point1 = Line.RootPoint; Point2 = Geo.Along(Line.RootPoint, Line.Direction, 1); }
    }

    public class WorkPlane { public WorkPlane(Plane plane) { Plane = plane; } public Plane Plane { get; } }

    public class CentroidWorkPointDef { public object Entities { get; internal set; } }
    public class CurveAndEntityWorkPointDef { public object CurveEntity { get; internal set; } public object Entity { get; internal set; } }
    public class LineAndFaceWorkPointDef { public object Line { get; internal set; } public Face Face { get; internal set; } }
    public class MidPointWorkPointDef { public Edge Edge { get; internal set; } }
    public class PointWorkPointDef { public object Point { get; internal set; } }
    public class ThreePlanesWorkPointDef { public object Plane1 { get; internal set; } public object Plane2 { get; internal set; } public object Plane3 { get; internal set; } }
    public class TorusCenterPointWorkPointDef { public Face Face { get; internal set; } }
    public class SphereCenterPointWorkPointDef { public Face Face { get; internal set; } }
    public class TwoLinesWorkPointDef { public object Line1 { get; internal set; } public object Line2 { get; internal set; } }
    public class FixedWorkPointDef { public Point Point { get; internal set; } }

    public class Named<T> : Items<T> where T : class
    {
        Func<T, string> name;
        internal Named(Func<T, string> name) { this.name = name; }
        public T this[object Index] => Index is string s
            ? List.FirstOrDefault(x => name(x) == s) ?? throw new ArgumentException("No item named " + s)
            : At(Convert.ToInt32(Index));
        internal T Put(T item) { List.Add(item); if (item is Entity e) e.Owner = List; return item; }
    }

    public class WorkPoints : Named<WorkPoint>
    {
        internal Action<Action> Undo = a => { };
        internal WorkPoints() : base(w => w.Name) { }
        WorkPoint New(Point p, WorkPointDefinitionEnum t, object def)
        {
            var w = Put(new WorkPoint(p, t, def) { Name = "Work Point" + (Count + 1) });
            Undo(() => List.Remove(w));
            return w;
        }
        /// <summary>
        /// The Construction argument is ignored by every add method in this stub.
        /// </summary>
        public WorkPoint AddFixed(Point Point, bool Construction = false) => New(new Point(Point.X, Point.Y, Point.Z), WorkPointDefinitionEnum.kFixedWorkPoint, new FixedWorkPointDef { Point = Point });
        public WorkPoint AddByPoint(object Point, bool Construction = false) => New(Topo.PointOf(Point), WorkPointDefinitionEnum.kPointWorkPoint, new PointWorkPointDef { Point = Point });
        public WorkPoint AddByMidPoint(object Edge, bool Construction = false) => New(((LineSegment)((Edge)Edge).Geometry).MidPoint, WorkPointDefinitionEnum.kMidPointWorkPoint, new MidPointWorkPointDef { Edge = (Edge)Edge });
        /// <summary>
        /// The point is the plain average of edge centers, not a true centroid: edges (0,0)-(10,0)
        /// and (10,0)-(10,2) give (7.5,0.5) here.
        /// </summary>
        public WorkPoint AddAtCentroid(object Entities, bool Construction = false)
        {
            var edges = Entities is Edge e ? new List<Edge> { e } : Entities is EdgeLoop l ? l.Edges.List : ((EdgeCollection)Entities).List;
            if (edges.Count == 0) throw new ArgumentException("no entities");
            var c = edges.Select(Topo.CenterOf).ToList();
            return New(new Point(c.Average(p => p.X), c.Average(p => p.Y), c.Average(p => p.Z)), WorkPointDefinitionEnum.kCentroidWorkPoint, new CentroidWorkPointDef { Entities = Entities });
        }
        public WorkPoint AddBySphereCenterPoint(object Sphere, bool Construction = false) => New(((Sphere)((Face)Sphere).Geometry).CenterPoint, WorkPointDefinitionEnum.kSphereCenterPointWorkPoint, new SphereCenterPointWorkPointDef { Face = (Face)Sphere });
        public WorkPoint AddByTorusCenterPoint(object Torus, bool Construction = false) => New(((Torus)((Face)Torus).Geometry).CenterPoint, WorkPointDefinitionEnum.kTorusCenterPointWorkPoint, new TorusCenterPointWorkPointDef { Face = (Face)Torus });
        public WorkPoint AddByTwoLines(object Line1, object Line2, bool Construction = false)
        {
            var a = Topo.LineOf(Line1); var b = Topo.LineOf(Line2);
            var p = Geo.Meet(a.RootPoint, a.Direction, b.RootPoint, b.Direction, 1e-8, out _, out _) ?? throw new ArgumentException("the lines do not meet");
            return New(p, WorkPointDefinitionEnum.kTwoLinesWorkPoint, new TwoLinesWorkPointDef { Line1 = Line1, Line2 = Line2 });
        }
        /// <summary>The proximity point must be a point or left out; anything else is rejected as the host does.</summary>
        public WorkPoint AddByCurveAndEntity(object Curve, object Entity, object ProximityPoint = null, bool Construction = false)
        {
            // Past this check the proximity point is unused; the curve must be linear and the
            // entity a plane or line, while the host also takes other curves and surfaces.
            if (ProximityPoint != null && ProximityPoint != Type.Missing && !(ProximityPoint is Point)) throw new ArgumentException("ProximityPoint must be a Point");
            var a = Topo.LineOf(Curve);
            var pl = Topo.PlaneOf(Entity);
            Point p;
            if (pl != null) p = Geo.PlaneHit(a.RootPoint, a.Direction, pl);
            else { var b = Topo.LineOf(Entity); p = Geo.Meet(a.RootPoint, a.Direction, b.RootPoint, b.Direction, 1e-8, out _, out _) ?? throw new ArgumentException("no intersection"); }
            return Entity is Face f
                ? New(p, WorkPointDefinitionEnum.kLineAndFaceWorkPoint, new LineAndFaceWorkPointDef { Line = Curve, Face = f })
                : New(p, WorkPointDefinitionEnum.kCurveAndEntityWorkPoint, new CurveAndEntityWorkPointDef { CurveEntity = Curve, Entity = Entity });
        }
        public WorkPoint AddByThreePlanes(object P1, object P2, object P3, bool Construction = false)
        {
            var ps = new[] { Topo.PlaneOf(P1), Topo.PlaneOf(P2), Topo.PlaneOf(P3) };
            var n = ps.Select(q => new[] { q.Normal.X, q.Normal.Y, q.Normal.Z }).ToArray();
            var d = ps.Select(q => q.Normal.X * q.RootPoint.X + q.Normal.Y * q.RootPoint.Y + q.Normal.Z * q.RootPoint.Z).ToArray();
            double Det(double[] a, double[] b, double[] c) => a[0] * (b[1] * c[2] - b[2] * c[1]) - a[1] * (b[0] * c[2] - b[2] * c[0]) + a[2] * (b[0] * c[1] - b[1] * c[0]);
            double det = Det(n[0], n[1], n[2]);
            if (Math.Abs(det) < 1e-12) throw new ArgumentException("the planes do not meet in a point");
            var cols = Enumerable.Range(0, 3).Select(k => Enumerable.Range(0, 3).Select(r => Enumerable.Range(0, 3).Select(c => c == k ? d[r] : n[r][c]).ToArray()).ToArray()).ToArray();
            return New(new Point(Det(cols[0][0], cols[0][1], cols[0][2]) / det, Det(cols[1][0], cols[1][1], cols[1][2]) / det, Det(cols[2][0], cols[2][1], cols[2][2]) / det),
                WorkPointDefinitionEnum.kThreePlanesWorkPoint, new ThreePlanesWorkPointDef { Plane1 = P1, Plane2 = P2, Plane3 = P3 });
        }
    }

    public class WorkAxes : Named<WorkAxis>
    {
        internal Action<Action> Undo = a => { };
        internal WorkAxes() : base(w => w.Name) { }
        WorkAxis New(Point p, UnitVector d)
        {
            var w = Put(new WorkAxis(p, d) { Name = "Work Axis" + (Count + 1) });
            Undo(() => List.Remove(w));
            return w;
        }
        public WorkAxis AddFixed(Point Point, UnitVector Axis, bool Construction = false) => New(Point, Axis);
        /// <summary>
        /// Only a planar surface works: any other face gives a null plane and the call fails, while
        /// the host takes any surface.
        /// </summary>
        public WorkAxis AddByNormalToSurface(object Surface, object Point, bool Construction = false) => New(Topo.PointOf(Point), Topo.PlaneOf(Surface).Normal);
        public WorkAxis AddByLineAndPoint(object Line, object Point, bool Construction = false) => New(Topo.PointOf(Point), Topo.LineOf(Line).Direction);
    }

    public class Face : Entity
    {
        public Face(object geometry, params EdgeLoop[] loops)
        {
            Geometry = geometry;
            // Any geometry but a Sphere or Torus is reported as a plane, unlike the host, which
            // reports the real surface type.
            SurfaceType = geometry is Sphere ? SurfaceTypeEnum.kSphereSurface : geometry is Torus ? SurfaceTypeEnum.kTorusSurface : SurfaceTypeEnum.kPlaneSurface;
            EdgeLoops.List.AddRange(loops);
            foreach (var l in loops) foreach (Edge e in l.Edges) e.Faces.List.Add(this);
        }
        public SurfaceTypeEnum SurfaceType { get; }
        public dynamic Geometry { get; }
        public EdgeLoops EdgeLoops { get; } = new EdgeLoops();
    }

    public class Edge : Entity
    {
        public Edge(object geometry)
        {
            Geometry = geometry;
            GeometryType = geometry is LineSegment ? CurveTypeEnum.kLineSegmentCurve : geometry is Line ? CurveTypeEnum.kLineCurve : geometry is Circle ? CurveTypeEnum.kCircleCurve
                : geometry is Arc3d ? CurveTypeEnum.kCircularArcCurve : geometry is EllipseFull ? CurveTypeEnum.kEllipseFullCurve : geometry is EllipticalArc ? CurveTypeEnum.kEllipticalArcCurve : CurveTypeEnum.kUnknownCurve;
        }
        public CurveTypeEnum GeometryType { get; }
        public object Geometry { get; }
        public Faces Faces { get; } = new Faces();
    }

    public class Edges : Items<Edge> { public Edge this[object Index] => At(Convert.ToInt32(Index)); }
    public class EdgeLoop { public EdgeLoop(params Edge[] edges) { Edges.List.AddRange(edges); } public Edges Edges { get; } = new Edges(); }
    public class EdgeLoops : Items<EdgeLoop> { public EdgeLoop this[object Index] => At(Convert.ToInt32(Index)); }
    public class Faces : Items<Face> { }
    public class Vertex : Entity { public Vertex(Point p) { Point = p; } public Point Point { get; } }
    public class Sketch { }
    public class SketchLine { public SketchLine(LineSegment g) { Geometry3d = g; } public LineSegment Geometry3d { get; } }
    public class SketchLine3D { public SketchLine3D(LineSegment g) { Geometry = g; } public LineSegment Geometry { get; } }
    public class SketchPoint { public SketchPoint(Point p) { Geometry3d = p; } public Point Geometry3d { get; } }
    public class SketchPoint3D { public SketchPoint3D(Point p) { Geometry = p; } public Point Geometry { get; } }

    /// <summary>Reads locations, lines and planes off the entities the host's methods accept.</summary>
    internal static class Topo
    {
        internal static Point PointOf(object o) =>
            o is Point p ? p : o is WorkPoint w ? w.Point : o is Vertex v ? v.Point : o is SketchPoint s ? s.Geometry3d : o is SketchPoint3D s3 ? s3.Geometry
            : throw new ArgumentException("not a point entity: " + o);

        internal static Line LineOf(object o)
        {
            if (o is Edge e) o = e.Geometry;
            if (o is SketchLine sl) o = sl.Geometry3d;
            if (o is SketchLine3D sl3) o = sl3.Geometry;
            if (o is WorkAxis wa) return wa.Line;
            if (o is Line l) return l;
            if (o is LineSegment s) return new Line(s.StartPoint, s.Direction);
            throw new ArgumentException("not a linear entity: " + o);
        }

        internal static Plane PlaneOf(object o) => o is Plane p ? p : o is WorkPlane w ? w.Plane : o is Face f ? f.Geometry as Plane : null;

        internal static Point CenterOf(Edge e) =>
            e.Geometry is LineSegment s ? s.MidPoint : e.Geometry is Circle c ? c.Center : e.Geometry is Arc3d a ? a.Center
            : e.Geometry is EllipseFull f ? f.Center : e.Geometry is EllipticalArc ea ? ea.Center : throw new ArgumentException("unsupported edge");
    }

    public class iMateDefinition
    {
        internal iMateDefinition(ObjectTypeEnum t, string name) { Type = t; Name = name; }
        internal IList Owner;
        public string Name { get; set; }
        public ObjectTypeEnum Type { get; }
        public void Delete() => Owner.Remove(this);
    }
    public class MateiMateDefinition : iMateDefinition { internal MateiMateDefinition(string n) : base(ObjectTypeEnum.kMateiMateDefinitionObject, n) { } internal object Entity; }
    public class AngleiMateDefinition : iMateDefinition { internal AngleiMateDefinition(string n) : base(ObjectTypeEnum.kAngleiMateDefinitionObject, n) { } internal object Entity; }
    public class CompositeiMateDefinition : iMateDefinition, IEnumerable
    {
        internal CompositeiMateDefinition(string n) : base(ObjectTypeEnum.kCompositeiMateDefinitionObject, n) { }
        internal List<iMateDefinition> Members = new List<iMateDefinition>();
        internal string[] MatchList;
        public IEnumerator GetEnumerator() => Members.GetEnumerator();
    }

    public class iMateDefinitions : Items<iMateDefinition>
    {
        T Put<T>(T d) where T : iMateDefinition
        {
            if (List.Any(x => x.Name == d.Name)) throw new ArgumentException("iMate name in use: " + d.Name);
            List.Add(d); d.Owner = List; return d;
        }
        /// <summary>
        /// Offset, InferredType, BiasPoint and MatchList are ignored; only the entity and name are
        /// kept.
        /// </summary>
        public MateiMateDefinition AddMateiMateDefinition(object Entity, double Offset, InferredTypeEnum InferredType, object BiasPoint, string Name, object MatchList) => Put(new MateiMateDefinition(Name) { Entity = Entity });
        /// <summary>
        /// FlipNormal, Angle, RefVector and MatchList are ignored here.
        /// </summary>
        public AngleiMateDefinition AddAngleiMateDefinition(object Entity, bool FlipNormal, double Angle, object RefVector, string Name, object MatchList) => Put(new AngleiMateDefinition(Name) { Entity = Entity });
        public CompositeiMateDefinition AddCompositeiMateDefinition(ObjectCollection Members, string Name, object MatchList)
        {
            var c = new CompositeiMateDefinition(Name) { MatchList = MatchList as string[] };
            foreach (iMateDefinition m in Members) { List.Remove(m); c.Members.Add(m); m.Owner = c.Members; }
            return Put(c);
        }
    }
}
