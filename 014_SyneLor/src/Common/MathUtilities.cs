/*
 * Derives direction vectors, center points and radius-like sizes from Inventor selections such as
 * faces, edges, work features, sketch entities and pairs or triples of entities, and samples
 * points on circles and arcs. GetCenterPoint and GetDependentRadius both read a face's edge loops,
 * the former through GetEdgeCollection, and pick either one qualifying edge or the whole first
 * loop. Where no direct geometry query gives a point, a work point is created inside a transaction
 * on the active document, and that transaction is aborted in a finally block so the model keeps no
 * trace of it. The center and radius lookups catch exceptions and return null or 0, while the
 * direction lookup returns the X axis when no case matches.
 */
using System;
using System.Collections.Generic;
using Inventor;
using SyneLor.Globals;
using SyneLor.Processor;

namespace SyneLor.Common
{
    /// <summary>
    /// Holds only static helpers with no fields, so no state carries between calls; application and
    /// document context come from CaAddInGlobals.
    /// </summary>
    public class MathUtilities
    {
        #region Direction

        /// <summary>
        /// Returns a unit direction for the entity: normals for planar faces, circular or full
        /// elliptical edges, planes and work planes, and the axis direction for work axes, lines
        /// and sketch lines. The type tests run in order, so an object matching an earlier test
        /// never reaches a later one.
        /// </summary>
        public static UnitVector GetConnectionPointDirection(Object dependentEntity)
        {
            // Spheres and tori are matched but produce nothing here, so they end at the default X
            // axis.
            if (dependentEntity is Sphere)
            {
            }
            else if (dependentEntity is Torus)
            {
            }
            else if (dependentEntity is Face)
            {
                Face face = (Face)dependentEntity;
                
                if (face != null)
                {
                    // Sphere and torus faces take no action and end at the default; any other face
                    // returns a normal only when its geometry is a Plane.
                    if (face.SurfaceType == SurfaceTypeEnum.kSphereSurface ||
                        face.SurfaceType == SurfaceTypeEnum.kTorusSurface)
                    {
                    }
                    else
                    {
                        // A planar face reports its normal. Other faces fall through to the default.
                        Plane plane = face.Geometry as Plane;
                        if (plane != null)
                        {
                            return plane.Normal;
                        }
                    }
                }
            }
            else if (dependentEntity is Edge)
            {
                Edge edge = (Edge)dependentEntity;

                // Only full circles, full ellipses and circular arcs give a normal; elliptical
                // arcs, line segments and other curve types break out and end at the default.
                switch(edge.GeometryType)
                {
                    case CurveTypeEnum.kCircleCurve:
                        Circle circle = (Circle)edge.Geometry;
                        if (circle != null)
                        {
                            return circle.Normal;
                        }
                        break;
                    case CurveTypeEnum.kEllipseFullCurve:
                        EllipseFull ellipse = (EllipseFull)edge.Geometry;
                        if (ellipse != null)
                        {
                            return ellipse.Normal;
                        }
                        break;
                    case CurveTypeEnum.kCircularArcCurve:
                        Arc3d arc3d = (Arc3d)edge.Geometry;
                        if (arc3d != null)
                        {
                            return arc3d.Normal;
                        }
                        break;
                    default:
                        break;
                }
            }
            else if (dependentEntity is WorkAxis)
            {
                WorkAxis workAxis = (WorkAxis)dependentEntity;

                Point startPoint;
                Point endPoint;

                // GetSize gives two points on the axis; their difference points from start to end,
                // so the sign of the result follows that order.
                workAxis.GetSize(out startPoint, out endPoint);

                Vector vector = (Vector)CaAddInGlobals.Application.TransientGeometry.CreateVector(
                    endPoint.X - startPoint.X,
                    endPoint.Y - startPoint.Y,
                    endPoint.Z - startPoint.Z);

                // Scales the difference to length 1, e.g. (0, 0, 5) becomes (0, 0, 1), before its
                // components are copied into a UnitVector.
                vector.Normalize();

                return (UnitVector)CaAddInGlobals.Application.TransientGeometry.CreateUnitVector(
                    vector.X, vector.Y, vector.Z);
            }
            else if (dependentEntity is Plane)
            {
                Plane plane = (Plane)dependentEntity;
                return plane.Normal;
            }
            else if (dependentEntity is WorkPlane)
            {
                WorkPlane workPlane = (WorkPlane)dependentEntity;
                return workPlane.Plane.Normal;
            }
            else if (dependentEntity is Line)
            {
                Line line = (Line)dependentEntity;
                return line.Direction;
            }
            else if (dependentEntity is SketchLine)
            {
                SketchLine line = (SketchLine)dependentEntity;
                // Uses the sketch line's 3D geometry, so the direction is in model space rather
                // than sketch space.
                return line.Geometry3d.Direction;
            }

            // Every case that did not return reaches this fallback: the global X axis.
            return (UnitVector)CaAddInGlobals.Application.TransientGeometry.CreateUnitVector(1, 0, 0);
        }

        #endregion

        #region Center

        /// <summary>
        /// Absolute tolerance of 1e-10, so 1.0 and 1.0 + 5e-11 are equal while 1.0 and 1.000001 are
        /// not; here it compares dot products of unit vectors, which lie near the range -1 to 1.
        /// </summary>
        public static bool DoubleEqual(double l, double r)
        {
            return Math.Abs(l - r) <= 1e-10;
        }

        /// <summary>
        /// Returns a representative point: centers of spheres, tori and their faces, centers of
        /// circle, ellipse and arc edges, midpoints of straight edges, positions of work points,
        /// vertices and sketch points, the intersection of two or three entities given as an
        /// ObjectCollection, or the centroid of a face's first edge loop. An exception, an
        /// unrecognised type or a case with no point gives null.
        /// </summary>
        public static Point GetCenterPoint(Object dependentEntity)
        {
            try
            {
                // edge and edges are filled only by the Face and Edge branches and consumed after
                // the type tests; every other branch returns directly.
                Edge edge = null;

                EdgeCollection edges = null;

                if (dependentEntity is Sphere)
                {
                    return ((Sphere)dependentEntity).CenterPoint;
                }
                else if (dependentEntity is Torus)
                {
                    return ((Torus)dependentEntity).CenterPoint;
                }
                else if (dependentEntity is Face)
                {
                    Face face = (Face)dependentEntity;

                    if (face != null)
                    {
                        if (face.SurfaceType == SurfaceTypeEnum.kSphereSurface ||
                            face.SurfaceType == SurfaceTypeEnum.kTorusSurface)
                        {
                            return face.Geometry.CenterPoint;
                        }
                    }

                    // Other faces hand off to GetEdgeCollection, which may pick one edge from an
                    // inner loop (edge) and lists the first loop's edges (edges) when that loop
                    // has any.
                    edges = GetEdgeCollection(dependentEntity, out edge);
                }
                else if (dependentEntity is Edge)
                {
                    edge = (Edge)dependentEntity;
                }
                else if (dependentEntity is WorkPoint)
                {
                    return ((WorkPoint)dependentEntity).Point;
                }
                else if (dependentEntity is Vertex)
                {
                    return ((Vertex)dependentEntity).Point;
                }
                else if (dependentEntity is SketchPoint)
                {
                    return ((SketchPoint)dependentEntity).Geometry3d;
                }
                else if (dependentEntity is SketchPoint3D)
                {
                    return ((SketchPoint3D)dependentEntity).Geometry;
                }
                else if (dependentEntity is ObjectCollection)
                {
                    // Reads the collection, 1-based as Inventor collections are, as two or three
                    // entities whose intersection is wanted; fewer than two items make the
                    // indexing throw and end in the outer catch with null.
                    ObjectCollection objectCollection = (ObjectCollection)dependentEntity;
                    Point point = null;

                    CaTransactionManager activeATManager = CaAddInGlobals.CaTransactionManager;
                    // The transaction opens before the work point is created and is aborted in the
                    // finally block, so the temporary work point is rolled back whether the method
                    // returns or throws.
                    activeATManager.BeginTransaction(CaAddInGlobals.ActiveDocument, "temp", CaTransactionType.CaTransactionNormal);
                    try
                    {

                    WorkPoint workPoint = null;

                    object object1 = null;
                    bool isLine = false;

                    // Faces, sketches and work planes count as surfaces; edges, work axes, sketch
                    // lines and 3D sketch lines count as curves and set isLine. Anything else is
                    // cast to WorkPlane, which throws for other types and ends in the outer catch
                    // with null.
                    if (objectCollection[1] is Face)
                    {
                        object1 = (Face)objectCollection[1];
                    }
                    else if (objectCollection[1] is Sketch)
                    {
                        object1 = (Sketch)objectCollection[1];
                    }
                    else if (objectCollection[1] is Edge)
                    {
                        isLine = true;
                        object1 = (Edge)objectCollection[1];
                    }
                    else if (objectCollection[1] is WorkAxis)
                    {
                        isLine = true;
                        object1 = (WorkAxis)objectCollection[1];
                    }
                    else if (objectCollection[1] is SketchLine)
                    {
                        isLine = true;
                        object1 = (SketchLine)objectCollection[1];
                    }
                    else if (objectCollection[1] is SketchLine3D)
                    {
                        isLine = true;
                        object1 = (SketchLine3D)objectCollection[1];
                    }
                    else
                    {
                        object1 = (WorkPlane)objectCollection[1];
                    }

                    object object2 = null;
                    bool isLine2 = false;

                    // The second item is classified the same way into object2 and isLine2.
                    if (objectCollection[2] is Face)
                    {
                        object2 = (Face)objectCollection[2];
                    }
                    else if (objectCollection[2] is Sketch)
                    {
                        object2 = (Sketch)objectCollection[2];
                    }
                    else if (objectCollection[2] is Edge)
                    {
                        isLine2 = true;
                        object2 = (Edge)objectCollection[2];
                    }
                    else if (objectCollection[2] is WorkAxis)
                    {
                        isLine2 = true;
                        object2 = (WorkAxis)objectCollection[2];
                    }
                    else if (objectCollection[2] is SketchLine)
                    {
                        isLine2 = true;
                        object2 = (SketchLine)objectCollection[2];
                    }
                    else if (objectCollection[2] is SketchLine3D)
                    {
                        isLine2 = true;
                        object2 = (SketchLine3D)objectCollection[2];
                    }
                    else
                    {
                        object2 = (WorkPlane)objectCollection[2];
                    }

                    // Exactly three items are intersected as three surfaces with AddByThreePlanes;
                    // the third item accepts only faces, sketches and work planes.
                    if (objectCollection.Count == 3)
                    {
                        object object3 = null;
                        if (objectCollection[3] is Face)
                        {
                            object3 = (Face)objectCollection[3];
                        }
                        else if (objectCollection[3] is Sketch)
                        {
                            object3 = (Sketch)objectCollection[3];
                        }
                        else
                        {
                            object3 = (WorkPlane)objectCollection[3];
                        }

                        workPoint = CaAddInGlobals.ActiveDocument.ComponentDefinition.WorkPoints.AddByThreePlanes(
                            object1, object2, object3, true);
                    }
                    else
                    {
                        // Any other count uses only the first two items; failures here are
                        // swallowed, so the transaction still aborts and null is returned.
                        try
                        {
                            // Two curves meet via AddByTwoLines, a curve and a surface via
                            // AddByCurveAndEntity, which takes the curve first, hence the swapped
                            // arguments when only the second item is a curve. Two surfaces create
                            // nothing and give null.
                            if (isLine && isLine2)
                            {
                                workPoint = CaAddInGlobals.ActiveDocument.ComponentDefinition.WorkPoints.AddByTwoLines(
                                    object1, object2, true);
                            }
                            else if (isLine)
                            {
                                workPoint = CaAddInGlobals.ActiveDocument.ComponentDefinition.WorkPoints.AddByCurveAndEntity(
                                    object1, object2, System.Type.Missing, true);
                            }
                            else if (isLine2)
                            {
                                workPoint = CaAddInGlobals.ActiveDocument.ComponentDefinition.WorkPoints.AddByCurveAndEntity(
                                    object2, object1, System.Type.Missing, true);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }

                    // workPoint stays null when no case applied or creation failed, so null is
                    // returned.
                    if (workPoint != null)
                    {
                        point = workPoint.Point;
                    }

                    return point;
                    }
                    finally
                    {
                        activeATManager.AbortTransaction();
                    }
                }

                // Reached for Edge inputs and for faces where GetEdgeCollection picked a single
                // edge.
                if (edge != null)
                {
                    // Curved edges return their center, straight edges their midpoint as a
                    // symmetry center. Other curve types fall through to the edge-collection step,
                    // which for a plain Edge input has edges null, so null is returned.
                    switch (edge.GeometryType)
                    {
                        case CurveTypeEnum.kCircleCurve:
                            Circle circle = (Circle)edge.Geometry;
                            if (circle != null)
                            {
                                return circle.Center;
                            }
                            break;
                        case CurveTypeEnum.kEllipseFullCurve:
                            EllipseFull ellipse = (EllipseFull)edge.Geometry;
                            if (ellipse != null)
                            {
                                return ellipse.Center;
                            }
                            break;
                        case CurveTypeEnum.kCircularArcCurve:
                            Arc3d arc3d = (Arc3d)edge.Geometry;
                            if (arc3d != null)
                            {
                                return arc3d.Center;
                            }
                            break;
                        case CurveTypeEnum.kEllipticalArcCurve:
                            EllipticalArc ellipticalArc = edge.Geometry as EllipticalArc;
                            if (ellipticalArc != null)
                            {
                                return ellipticalArc.Center;
                            }
                            break;
                        //Symmetry Center
                        case CurveTypeEnum.kLineSegmentCurve:
                            LineSegment lineSegment = edge.Geometry as LineSegment;
                            if (lineSegment != null)
                            {
                                return lineSegment.MidPoint;
                            }
                            break;
                    }
                }

                // Only faces get here with edges set, when no single edge gave a point;
                // AddAtCentroid places a temporary work point at the centroid of the first loop's
                // edges, e.g. a 4 × 2 rectangle with a corner at the origin gives (2, 1, 0).
                if (edges != null && edges.Count > 0)
                {
                    Point point = null;

                    CaTransactionManager activeATManager = CaAddInGlobals.CaTransactionManager;
                    // Same temporary-transaction pattern as the collection case: point is read
                    // inside the try, then the abort in finally removes the work point.
                    activeATManager.BeginTransaction(CaAddInGlobals.ActiveDocument, "temp", CaTransactionType.CaTransactionNormal);

                    try
                    {
                        WorkPoint wp = CaAddInGlobals.ActiveDocument.ComponentDefinition.WorkPoints.AddAtCentroid(edges, true);

                        point = wp.Point;
                    }
                    finally
                    {
                        activeATManager.AbortTransaction();
                    }
                    return point;
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Splits a face's edge loops into an optional single edge (out edge) and a copy of the
        /// first loop's edges as an EdgeCollection. edge is assigned before the try, so the out
        /// parameter is set on every path; non-face input, an empty first loop or an exception
        /// returns null.
        /// </summary>
        public static EdgeCollection GetEdgeCollection(object dependentEntity, out Edge edge)
        {
            edge = null;

            try
            {
                Edges edges = null;
                if (dependentEntity is Face)
                {
                    Face face = (Face)dependentEntity;

                    // With one loop, that loop's edge becomes edge only when it is the loop's sole
                    // edge, e.g. a disc bounded by one circle.
                    if (face.EdgeLoops.Count == 1)
                    {
                        if (face.EdgeLoops[1].Edges.Count == 1)
                        {
                            edge = face.EdgeLoops[1].Edges[1];
                        }
                        edges = face.EdgeLoops[1].Edges;
                    }
                    else
                    {
                        // With several loops, loops 2 onward are scanned for the first made of a
                        // single circle, full ellipse, circular arc, elliptical arc or line
                        // segment edge; the scan stops at the first match.
                        for (int i = 2; i <= face.EdgeLoops.Count; i++)
                        {
                            if (face.EdgeLoops[i].Edges.Count == 1)
                            {
                                if (face.EdgeLoops[i].Edges[1].GeometryType == CurveTypeEnum.kCircleCurve ||
                                    face.EdgeLoops[i].Edges[1].GeometryType == CurveTypeEnum.kEllipseFullCurve ||
                                    face.EdgeLoops[i].Edges[1].GeometryType == CurveTypeEnum.kCircularArcCurve ||
                                    face.EdgeLoops[i].Edges[1].GeometryType == CurveTypeEnum.kEllipticalArcCurve ||
                                    face.EdgeLoops[i].Edges[1].GeometryType == CurveTypeEnum.kLineSegmentCurve)
                                {
                                    edge = face.EdgeLoops[i].Edges[1];
                                    break;
                                }
                            }
                        }
                        // The first loop's edges are returned whether or not an inner edge was
                        // found.
                        edges = face.EdgeLoops[1].Edges;
                    }
                }

                if (edges != null && edges.Count > 0)
                {
                    // Edges are copied one by one into a transient EdgeCollection, the collection
                    // type that GetCenterPoint passes to AddAtCentroid.
                    EdgeCollection edgeCollection = (EdgeCollection)CaAddInGlobals.Application.TransientObjects.CreateEdgeCollection();

                    foreach (Edge edge0 in edges)
                    {
                        edgeCollection.Add(edge0);
                    }

                    return edgeCollection;
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Collects edges to depend on: every edge of a face's first loop, or the given edge
        /// itself. It returns a collection on every path, empty for other types; an exception
        /// leaves whatever was already added.
        /// </summary>
        public static ObjectCollection GetDependentEdges(Inventor.InventorServer application, object dependentEntity)
        {
            ObjectCollection edges = application.TransientObjects.CreateObjectCollection();

            try
            {
                if (dependentEntity is Face)
                {
                    Face face = (Face)dependentEntity;

                    if (face != null)
                    {
                        Plane plane = face.Geometry as Plane;

                        // Either branch adds the first loop's edges in loop order; a loop such as
                        // a single circle yields one edge.
                        if (face.EdgeLoops[1].Edges.Count == 1)
                        {
                            Edge edge = face.EdgeLoops[1].Edges[1];
                            if (edge != null)
                            {
                                edges.Add(edge);
                            }
                        }
                        else
                        {
                            for (int i = 1; i <= face.EdgeLoops[1].Edges.Count; i++)
                            {
                                Edge edge = face.EdgeLoops[1].Edges[i];
                                if (edge != null)
                                {
                                    edges.Add(edge);
                                }
                            }
                        }
                    }
                }
                else if (dependentEntity is Edge)
                {
                    Edge edge = (Edge)dependentEntity;
                    if (edge != null)
                    {
                        edges.Add(edge);
                    }
                }
            }
            catch
            {
            }

            return edges;
        }

        /// <summary>
        /// Returns the center of a segment list it accepts as a regular enough polygon, otherwise
        /// null. Four segments pass when one pairing of sides has equal lengths and the first
        /// segment is perpendicular to a side of the other pair; three or more than four pass when
        /// all lengths are equal. Lengths use exact equality and perpendicularity a zero tolerance.
        /// </summary>
        private static Point GetPolygonCenter(Inventor.Application application, List<LineSegment> lineSegments)
        {
            bool polygon = false;
            if (lineSegments.Count == 4)
            {
                if (lineSegments[0].StartPoint.DistanceTo(lineSegments[0].EndPoint) == lineSegments[1].StartPoint.DistanceTo(lineSegments[1].EndPoint) &&
                    lineSegments[2].StartPoint.DistanceTo(lineSegments[2].EndPoint) == lineSegments[3].StartPoint.DistanceTo(lineSegments[3].EndPoint) &&
                    lineSegments[0].Direction.IsPerpendicularTo(lineSegments[2].Direction, 0))
                {
                    polygon = true;
                }
                else if (lineSegments[0].StartPoint.DistanceTo(lineSegments[0].EndPoint) == lineSegments[2].StartPoint.DistanceTo(lineSegments[2].EndPoint) &&
                    lineSegments[1].StartPoint.DistanceTo(lineSegments[1].EndPoint) == lineSegments[3].StartPoint.DistanceTo(lineSegments[3].EndPoint) &&
                    lineSegments[0].Direction.IsPerpendicularTo(lineSegments[1].Direction, 0))
                {
                    polygon = true;
                }
                else if (lineSegments[0].StartPoint.DistanceTo(lineSegments[0].EndPoint) == lineSegments[3].StartPoint.DistanceTo(lineSegments[3].EndPoint) &&
                    lineSegments[1].StartPoint.DistanceTo(lineSegments[1].EndPoint) == lineSegments[2].StartPoint.DistanceTo(lineSegments[2].EndPoint) &&
                    lineSegments[0].Direction.IsPerpendicularTo(lineSegments[1].Direction, 0))
                {
                    polygon = true;
                }
            }
            else if (lineSegments.Count > 4 || lineSegments.Count == 3)
            {
                // Hexagon and Pentagon and Triangle
                polygon = true;

                double length = lineSegments[0].StartPoint.DistanceTo(lineSegments[0].EndPoint);

                foreach (LineSegment lineSegment in lineSegments)
                {
                    if (length != lineSegment.StartPoint.DistanceTo(lineSegment.EndPoint))
                    {
                        polygon = false;
                        break;
                    }
                }              
            }

            Point point = null;
            // polygon is still false for 0, 1 or 2 segments, so null is returned for those.
            if (polygon)
            {
                // Averages all 2n endpoints; in a closed loop each vertex appears twice, so this
                // is the vertex average. E.g. the square (0,0), (2,0), (2,2), (0,2): X sum
                // 2·(0+2+2+0) = 8, divided by 8 gives 1, so (1, 1, 0).
                point = application.TransientGeometry.CreatePoint(0, 0, 0);
                foreach (LineSegment lineSegment in lineSegments)
                {
                    point.X += lineSegment.StartPoint.X + lineSegment.EndPoint.X;
                    point.Y += lineSegment.StartPoint.Y + lineSegment.EndPoint.Y;
                    point.Z += lineSegment.StartPoint.Z + lineSegment.EndPoint.Z;
                }
                point.X /= (2 * lineSegments.Count);
                point.Y /= (2 * lineSegments.Count);
                point.Z /= (2 * lineSegments.Count);
            }

            return point;
        }
       
        #endregion

        #region Radius

        /// <summary>
        /// Returns a radius-like size for a face or edge: a circle's radius, an ellipse's scaled
        /// axis length, a quarter of a line's length, or for a face bounded only by straight edges
        /// a value from its 3, 4 or more sides. Zero means no value was found, including on any
        /// exception.
        /// </summary>
        public static double GetDependentRadius(Inventor.Application application, Object dependentEntity)
        {
            try
            {
                Edge edge = null;

                Edges edges = null;

                if (dependentEntity is Face)
                {
                    Face face = (Face)dependentEntity;

                    // A single-loop face with several edges qualifies only if every edge is
                    // straight; one curved edge returns 0 at once.
                    if (face.EdgeLoops.Count == 1)
                    {
                        if (face.EdgeLoops[1].Edges.Count == 1)
                        {
                            edge = face.EdgeLoops[1].Edges[1];
                        }
                        else
                        {
                            foreach (Edge edge0 in face.EdgeLoops[1].Edges)
                            {
                                if (edge0.GeometryType != CurveTypeEnum.kLineSegmentCurve)
                                {
                                    return 0;
                                }
                            }
                            edges = face.EdgeLoops[1].Edges;
                        }
                    }
                    else
                    {
                        // For multi-loop faces only loops 2 onward are searched, for the first
                        // that is one circle or full ellipse; if none is, edge and edges stay null
                        // and 0 is returned.
                        for (int i = 2; i <= face.EdgeLoops.Count; i++)
                        {
                            if (face.EdgeLoops[i].Edges.Count == 1)
                            {
                                if (face.EdgeLoops[i].Edges[1].GeometryType == CurveTypeEnum.kCircleCurve ||
                                    face.EdgeLoops[i].Edges[1].GeometryType == CurveTypeEnum.kEllipseFullCurve)
                                {
                                    edge = face.EdgeLoops[i].Edges[1];
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (dependentEntity is Edge)
                {
                    edge = (Edge)dependentEntity;
                }

                if (edge != null)
                {
                    Circle circle = edge.Geometry as Circle;
                    if (circle != null)
                    {
                        return circle.Radius;
                    }
                    else
                    {
                        EllipseFull ellipse = edge.Geometry as EllipseFull;
                        LineSegment lineSegment;
                        if (ellipse != null)
                        {
                            Vector majorVector = ellipse.MajorAxisVector;
                            // Scales the major axis vector's length by MinorMajorRatio, e.g.
                            // length 10 with ratio 0.4 gives 4.
                            return majorVector.Length * ellipse.MinorMajorRatio;
                        }
                        else if ((lineSegment = (edge.Geometry as LineSegment)) != null)
                        {
                            // A straight edge gives a quarter of its length, e.g. 8 gives 2.
                            return 0.25 * lineSegment.EndPoint.DistanceTo(lineSegment.StartPoint);
                        }
                    }
                }

                if (edges != null)
                {
                    // Three straight sides: two lines are built through l1's endpoints with
                    // directions v1 − v2 and v3 − v1, which depend on the order and orientation of
                    // the edges. The distance from l1 to their single intersection point is
                    // returned, or 0 if they don't meet in exactly one point within 1e-10.
                    if (edges.Count == 3)
                    {
                        // edges is set only after the check that every edge is a line segment, so
                        // these as-casts give segments.
                        LineSegment l1 = edges[1].Geometry as LineSegment;
                        LineSegment l2 = edges[2].Geometry as LineSegment;
                        LineSegment l3 = edges[3].Geometry as LineSegment;

                        UnitVector v1 = l1.Direction;
                        UnitVector v2 = l2.Direction;
                        UnitVector v3 = l3.Direction;

                        Vector v4 = (Vector)CaAddInGlobals.Application.TransientGeometry.CreateVector(
                            v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z);
                        Vector v5 = (Vector)CaAddInGlobals.Application.TransientGeometry.CreateVector(
                            v3.X - v1.X, v3.Y - v1.Y, v3.Z - v1.Z);

                        Line line1 = (Line)CaAddInGlobals.Application.TransientGeometry.CreateLine(l1.StartPoint, v4);
                        Line line2 = (Line)CaAddInGlobals.Application.TransientGeometry.CreateLine(l1.EndPoint, v5);

                        ObjectsEnumerator enumerator = line1.IntersectWithCurve(line2, 1e-10);

                        if (enumerator.Count == 1)
                        {
                            return l1.DistanceTo(enumerator[1] as Point);
                        }

                        return 0;
                    }
                    else if (edges.Count == 4)
                    {
                        LineSegment l1 = edges[1].Geometry as LineSegment;
                        LineSegment l2 = edges[2].Geometry as LineSegment;
                        LineSegment l3 = edges[3].Geometry as LineSegment;
                        LineSegment l4 = edges[4].Geometry as LineSegment;

                        if (DoubleEqual(Math.Abs(l1.Direction.DotProduct(l3.Direction)), 1) && 
                            DoubleEqual(Math.Abs(l2.Direction.DotProduct(l4.Direction)), 1))
                        {
                            Point point1 = l1.MidPoint;
                            Point point2 = l3.MidPoint;
                            Point point3 = CaAddInGlobals.Application.TransientGeometry.CreatePoint(
                                (point1.X + point2.X) / 2, (point1.Y + point2.Y) / 2, (point1.Z + point2.Z) / 2);

                            double value1 = l1.DistanceTo(point3);
                            double value2 = l4.DistanceTo(point3);

                            return value1 < value2 ? value1 : value2;
                        }
                    }
                    else if (edges.Count > 4)
                    {
                        int jPointer;
                        int edgeCount = edges.Count;

                        // 2.0 lies above any dot product of unit vectors, so the first pair only
                        // records its value and later pairs are compared against it.
                        double value = 2.0;

                        for (int i = 1; i <= edgeCount; i ++)
                        {
                            if (i == edgeCount)
                            {
                                jPointer = 1;
                            }
                            else
                            {
                                jPointer = i + 1;
                            }

                            LineSegment l1 = edges[i].Geometry as LineSegment;
                            LineSegment l2 = edges[jPointer].Geometry as LineSegment;

                            if (value > 1)
                            {
                                value = l1.Direction.DotProduct(l2.Direction);
                            }
                            else if (!DoubleEqual(value, l1.Direction.DotProduct(l2.Direction)))
                            {
                                return 0;
                            }
                        }

                        // For edges running head to tail, edges[1 + n/2] is the side opposite edge
                        // 1. With even n the lines run vertex to opposite vertex, with odd n
                        // vertex to the opposite side's midpoint; in a regular polygon both pass
                        // through the center. E.g. a regular hexagon with side 2: n = 6, index 3,
                        // lines from the starts of edges 1 and 2 to those of edges 4 and 5, and
                        // the distance from edge 1's midpoint to their crossing is √3 ≈ 1.732.
                        int index = edgeCount / 2;

                        LineSegment l11 = edges[1].Geometry as LineSegment;
                        LineSegment l12 = edges[2].Geometry as LineSegment;

                        LineSegment l21 = edges[1 + index].Geometry as LineSegment;
                        LineSegment l22 = edges[2 + index].Geometry as LineSegment;

                        LineSegment l31 = null;
                        LineSegment l32 = null;

                        l31 = CaAddInGlobals.Application.TransientGeometry.CreateLineSegment(l11.StartPoint, 
                            edgeCount % 2 == 0 ? l21.StartPoint : l21.MidPoint);
                        l32 = CaAddInGlobals.Application.TransientGeometry.CreateLineSegment(l12.StartPoint, 
                            edgeCount % 2 == 0 ? l22.StartPoint : l22.MidPoint);

                        // If the two lines don't meet in exactly one point, control falls through
                        // to the final return of 0.
                        ObjectsEnumerator enumerator = l31.IntersectWithCurve(l32, 1e-10);

                        if (enumerator.Count == 1)
                        {
                            return l11.MidPoint.DistanceTo(enumerator[1] as Point);
                        }

                    }
                }

            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Returns the absolute cosine of the angle between the two directions, |dot| divided by
        /// the product of lengths, so 0 for perpendicular and 1 for parallel or opposite lines
        /// whatever their orientation.
        /// </summary>
        private static double GetCosValueforTwoLines(LineSegment line1, LineSegment line2)
        {
            double molecude = Math.Abs((line1.Direction.X) * (line2.Direction.X) +
                 (line1.Direction.Y) * (line2.Direction.Y) + (line1.Direction.Z) * (line2.Direction.Z));
            double denominator = Math.Sqrt(Math.Pow(line1.Direction.X, 2) + Math.Pow(line1.Direction.Y, 2) +
                Math.Pow(line1.Direction.Z, 2)) * Math.Sqrt(Math.Pow(line2.Direction.X, 2) +
                Math.Pow(line2.Direction.Y, 2) + Math.Pow(line2.Direction.Z, 2));
            return molecude / denominator;
        }

        /// <summary>
        /// Returns every segment sharing any endpoint with line, comparing coordinates exactly; a
        /// segment equal to line in the list matches itself, and endpoints that differ only by
        /// rounding don't match.
        /// </summary>
        private static List<LineSegment> GetAdjacentLines(LineSegment line, List<LineSegment> lineSegments)
        {
            List<LineSegment> adjacentlines = new List<LineSegment>();

            foreach (LineSegment lineSegment in lineSegments)
            {
                if ((line.StartPoint.X == lineSegment.StartPoint.X &&
                 line.StartPoint.Y == lineSegment.StartPoint.Y &&
                 line.StartPoint.Z == lineSegment.StartPoint.Z) ||
                 (line.StartPoint.X == lineSegment.EndPoint.X &&
                 line.StartPoint.Y == lineSegment.EndPoint.Y &&
                 line.StartPoint.Z == lineSegment.EndPoint.Z) ||
                 (line.EndPoint.X == lineSegment.StartPoint.X &&
                 line.EndPoint.Y == lineSegment.StartPoint.Y &&
                 line.EndPoint.Z == lineSegment.StartPoint.Z) ||
                 (line.EndPoint.X == lineSegment.EndPoint.X &&
                 line.EndPoint.Y == lineSegment.EndPoint.Y &&
                 line.EndPoint.Z == lineSegment.EndPoint.Z))
                {
                    adjacentlines.Add(lineSegment);
                }
            }
            return adjacentlines;
        }

        /// <summary>
        /// Samples a circle of radius dRadius around the origin in the XY plane at z=0. The loop
        /// runs 0 to iSegments inclusive, giving iSegments + 1 points whose last repeats the first,
        /// e.g. radius 1 with 4 segments gives about (1,0), (0,1), (-1,0), (0,-1), (1,0). A
        /// negative count yields an empty list, and zero yields one point with NaN coordinates.
        /// </summary>
        public static List<Point> CalculateCirclePoints(TransientGeometry transientGeometry,
           double dRadius, int iSegments)
        {
            List<Point> circlePoints = new List<Point>();
            double step = (2 * Math.PI) / iSegments;
            for (Int64 iRow = 0; iRow <= iSegments; iRow++)
            {
                double alpha = (step * iRow);
                double x = dRadius * Math.Cos(alpha);
                double y = dRadius * Math.Sin(alpha);
                circlePoints.Add(transientGeometry.CreatePoint(x, y, 0));
            }

            return circlePoints;
        }

        /// <summary>
        /// Samples indices lStart to lEnd inclusive of a circle split into lSegments steps, then
        /// shifts every point by dDistance along X, giving lEnd − lStart + 1 points, or none when
        /// lEnd &lt; lStart. E.g. radius 1, lSegments 8, indices 0 to 2, dDistance 5: angles 0°,
        /// 45° and 90° give (6,0), about (5.707,0.707) and (5,1).
        /// </summary>
        public static List<Point> CalculateArcPoints(TransientGeometry transientGeometry,
            double dRadius, Int64 lStart, Int64 lEnd, double dDistance, Int64 lSegments)
        {
            List<Point> arcPoints = new List<Point>();

            double step = (2 * Math.PI) / lSegments;

            for (Int64 iRow = lStart; iRow <= lEnd; iRow++)
            {
                double alpha = (step * iRow);
                
                double x = dRadius * Math.Cos(alpha) + dDistance;
                double y = dRadius * Math.Sin(alpha);
                arcPoints.Add(transientGeometry.CreatePoint(x, y, 0));
            }
            return arcPoints;
        }

        #endregion
    }
}
