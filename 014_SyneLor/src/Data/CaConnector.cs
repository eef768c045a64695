/*
 * Models a connector on the active CAD document, kept both as XML-serializable plain values and as
 * live Inventor geometry built from them. RefreshGeometry reads a centre point and a unit
 * direction off the dependent entities through MathUtilities. The CenterPoint and Direction
 * setters rebuild the live objects from deserialized values. UpdateWorkPointAxis then builds the
 * connector in the component definition: UpdateWorkPoint creates a hidden named work point,
 * UpdateWorkAxis a hidden axis through it, and UpdateWorkIMateConnector a mate, an angle and a
 * composite iMate named from those. OnDeletingConnector and OnRenamingConnector later find these
 * objects only through the stored name properties, so those names are the sole link between the
 * saved data and the document.
 */
using System;

using System.Xml;
using System.Xml.Serialization;
using SyneLor.Common;

using System.Reflection;
using System.Runtime.InteropServices;

using Inventor;

using System.Collections;
using Microsoft.CSharp.RuntimeBinder;
using SyneLor.Globals;

namespace SyneLor.Data
{
    /// <summary>
    /// The XmlInclude attributes let the serializer write and read the three derived connector
    /// types through a CaConnector-typed reference, all under the "Connector" root element.
    /// </summary>
    [Serializable()]
    [XmlInclude(typeof(CaCircularConnector))]
    [XmlInclude(typeof(CaPointConnector))]
    [XmlInclude(typeof(CaConeConnector))]
    [System.Xml.Serialization.XmlRoot("Connector")]
    public class CaConnector
    {
        /// <summary>
        /// Live geometry used by UpdateWorkAxis for fixed axes; each setter below also updates the
        /// plain copy, so the two stay in step.
        /// </summary>
        private Inventor.Point centerPoint;
        private Inventor.UnitVector direction;

        /// <summary>
        /// Plain copies that the XML properties expose; when live geometry exists, the getters
        /// refresh these from it.
        /// </summary>
        private SyneLor.Common.Point3d centerPointP3d;
        private SyneLor.Common.Vector3d directionV3d;

        /// <summary>
        /// How many numbered "_1" to "_12" style names UpdateWorkIMateConnector adds to the list it
        /// passes when creating the composite iMate.
        /// </summary>
        private int m_maxPortNo = 12;
        /// <summary>
        /// Parameterless constructor as required by XmlSerializer; it leaves Index and ConnectorId
        /// unset, and the serializer fills ConnectorId from XML afterwards.
        /// </summary>
        public CaConnector()
        {
            DisplayState = Inventor.BrowserNodeDisplayStateEnum.kDefaultDisplayState;
            // The document is captured at construction, so a connector created or deserialized
            // while some document is active binds to that document.
            Document = CaAddInGlobals.ActiveDocument;
            GraphicsNodeId = -1;
        }

        public CaConnector(int index)
        {
            Index = index;
            // ConnectorId is the shared prefix followed by the index, so index 3 gives the prefix
            // with "3" appended.
            ConnectorId = string.Format("{0}{1}", CaConstants.CONNECTIONPOINT_ID_PREFIX, Index);
            DisplayState = Inventor.BrowserNodeDisplayStateEnum.kDefaultDisplayState;
            Document = CaAddInGlobals.ActiveDocument;
            GraphicsNodeId = -1;
        }

        public CaConnector(string connectorId)
        {
            ConnectorId = connectorId;
            DisplayState = Inventor.BrowserNodeDisplayStateEnum.kDefaultDisplayState;
            Document = CaAddInGlobals.ActiveDocument;
            GraphicsNodeId = -1;
        }

        /// <summary>
        /// Not serialized and privately set, so only the int constructor gives it a value; a
        /// deserialized connector has Index 0.
        /// </summary>
        [XmlIgnore]
        public int Index
        {
            get; private set;
        }

        [XmlElement]
        public int GraphicsNodeId { get; set; }

        [XmlElement]
        public string ConnectorName { get; set; }

        [XmlElement]
        public string ConnectorDescription { get; set; }

        [XmlElement]
        public int OrderNumber { get; set; }

        [XmlElement]
        public string ConnectorId { get; set; }

        [XmlIgnore]
        public Boolean IsSick
        {
            // Derived from DisplayState on every read, so it is never stored in XML.
            get { return this.DisplayState == BrowserNodeDisplayStateEnum.kSickDisplayState; }
        }

        [XmlIgnore]
        public BrowserNodeDisplayStateEnum DisplayState { get; set; }

        /// <summary>
        /// DisplayState itself is ignored by the serializer and travels as its enum name; on read,
        /// GetDisplayState maps the name back, and unknown text gives the default state.
        /// </summary>
        [XmlElement]
        public string DisplayStateString
        {
            get { return DisplayState.ToString(); }
            set { DisplayState = GetDisplayState(value); }
        }

        [XmlElement]
        public ConnectorType ConnectorType { get; set; }

        [XmlElement]
        public CaConnectorGraphicsType ConnectorGraphicsType { get; set; }

        [XmlElement]
        public Point3d CenterPoint
        {
            // When live geometry exists, the getter copies its coordinates into the plain value
            // first, so serialization writes the latest refreshed position rather than the one
            // last set.
            get
            {
                if (centerPoint != null)
                {
                    centerPointP3d.X = centerPoint.X;
                    centerPointP3d.Y = centerPoint.Y;
                    centerPointP3d.Z = centerPoint.Z;
                }
                return centerPointP3d;
            }
            set
            {
                // A null value leaves both the plain copy and the live point unchanged.
                if (value == null)
                {
                    return;
                }

                centerPointP3d = value;
                // Rebuilding the live point needs CaAddInGlobals.Application, so deserializing a
                // connector depends on the add-in application being available.
                this.centerPoint = CaAddInGlobals.Application.TransientGeometry.CreatePoint(centerPointP3d.X, centerPointP3d.Y, centerPointP3d.Z);
            }
        }

        [XmlElement]
        public SyneLor.Common.Vector3d Direction
        {
            get
            {
                // Same refresh-before-return pattern as CenterPoint, copying the live unit
                // vector's components into the serialized copy.
                if (direction != null)
                {
                    directionV3d.X = direction.X;
                    directionV3d.Y = direction.Y;
                    directionV3d.Z = direction.Z;
                }
                return directionV3d;
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                directionV3d = value;
                // The live unit vector is rebuilt from the plain components so that UpdateWorkAxis
                // can use it after a load without first calling RefreshGeometry.
                this.direction = CaAddInGlobals.Application.TransientGeometry.CreateUnitVector(directionV3d.X, directionV3d.Y, directionV3d.Z);
            }
        }

        [XmlElement]
        public bool ReverseNormal { get; set; }

        /// <summary>
        /// Dependent entities are live document objects and are not serialized; after a load they
        /// stay null until a caller supplies them.
        /// </summary>
        [XmlIgnore]
        public object DependentPositionEntity { get; set; }

        [XmlIgnore]
        public object DependentDirectionEntity { get; set; }

        [XmlIgnore]
        public Document Document { get; set; }

        /// <summary>
        /// The name fields below are how delete and rename find this connector's work point, axis
        /// and iMates in the component definition.
        /// </summary>
        [XmlElement]
        public string WorkPointName { get; set; }

        /// <summary>
        /// True when UpdateWorkPoint could not copy a picked work point and reused it; deletion and
        /// renaming then leave that point alone.
        /// </summary>
        [XmlElement]
        public bool useOriginalWorkPoint { get; set; }

        [XmlElement]
        public string WorkAxisName { get; set; }

        [XmlElement]
        public string MateConstrainName { get; set; }

        [XmlElement]
        public string AngleConstrainName { get; set; }

        [XmlElement]
        public string CompositeConstrainName { get; set; }

        [XmlElement]
        public bool IsMovePoint { get; set; }

        [XmlElement]
        public bool IsRotatePoint { get; set; }

        [XmlElement]
        public bool IsConnectPoint { get; set; }

        private BrowserNodeDisplayStateEnum GetDisplayState(string displayState)
        {
            // Walks every enum value from the default member up to the sick member, comparing
            // names; a null or unmatched string falls through to the default state.
            for (BrowserNodeDisplayStateEnum i = BrowserNodeDisplayStateEnum.kDefaultDisplayState; i <= BrowserNodeDisplayStateEnum.kSickDisplayState; i++)
            {
                if (displayState == i.ToString())
                {
                    return i;
                }
            }

            return BrowserNodeDisplayStateEnum.kDefaultDisplayState;
        }

        /// <summary>
        /// Returns the live vector, which is null until a setter, SetDirection or RefreshGeometry
        /// has provided one.
        /// </summary>
        public UnitVector GetDirection()
        {
            return this.direction;
        }

        /// <summary>
        /// Keeps the live vector and its serialized copy in step; a null argument is ignored.
        /// </summary>
        protected void SetDirection(UnitVector value)
        {
            if (value != null)
            {
                this.direction = value;
                this.directionV3d = new Vector3d(this.direction.X, this.direction.Y, this.direction.Z);
            }
        }

        /// <summary>
        /// Same pairing for the centre point; a null point leaves the previous centre in place.
        /// </summary>
        protected void SetCenterPoint(Point cp)
        {
            if (cp != null)
            {
                this.centerPoint = cp;
                this.centerPointP3d = new Point3d(this.centerPoint.X, centerPoint.Y, this.centerPoint.Z);
            }
        }

        /// <summary>
        /// Resolves which entities define position and direction, then recomputes the centre and
        /// direction from them through MathUtilities. A null argument keeps the entity stored from
        /// an earlier call.
        /// </summary>
        public virtual void RefreshGeometry(object dependentPositionEntity = null, object dependentDirectionEntity = null)
        {
            if (dependentPositionEntity != null)
            {
                DependentPositionEntity = dependentPositionEntity;
            }

            if (this.ConnectorType == ConnectorType.ReferencePoint)
            {
                // Reference points carry no direction, so the argument is dropped; the stored
                // DependentDirectionEntity is left as it was.
                dependentDirectionEntity = null;
            }
            else
            {
                if (dependentDirectionEntity != null)
                {
                    DependentDirectionEntity = dependentDirectionEntity;
                }
                else if (DependentDirectionEntity == null)
                {
                    // With no direction entity given or stored, the position entity supplies both
                    // values, for example a single circular face giving both its centre and its
                    // normal.
                    DependentDirectionEntity = DependentPositionEntity;
                }
            }

            // set center point
            Inventor.Point cp = MathUtilities.GetCenterPoint(DependentPositionEntity);
            // If no centre can be computed, the previous centre is kept.
            if (cp != null)
            {
                SetCenterPoint(cp);
            }

            // set direction
            if (this.ConnectorType != ConnectorType.ReferencePoint && DependentDirectionEntity != null)
            {
                UnitVector dir = MathUtilities.GetConnectionPointDirection(DependentDirectionEntity);
                // On a null direction this returns at once, leaving the previous direction in
                // place; the loop body never repeats.
                while (dir == null)
                {
                    return;
                }

                // Negating each component reverses the vector, so (0, 0, 1) becomes (0, 0, -1);
                // its length is unchanged.
                if (ReverseNormal)
                {
                    dir.X *= -1.0;
                    dir.Y *= -1.0;
                    dir.Z *= -1.0;
                }

                SetDirection(dir);
            }
        }

        /// <summary>
        /// Default names derive from the connector name: "J1" gives "J1_rp" for a reference point
        /// and "J1_wp" otherwise.
        /// </summary>
        private string getDefaultWorkpointName(string connectorName)
        {
            if (this.ConnectorType == ConnectorType.ReferencePoint)
            {
                return string.Format("{0}_rp", connectorName);
            }
            else
            {
                return string.Format("{0}_wp", connectorName);
            }
        }

        private string getDefaultWorkAxisName(string connectorName)
        {
            // "J1" gives "J1_ax".
            return string.Format("{0}_ax", connectorName);
        }

        private string getDefaultCompositeConstrainName(string connectorName)
        {
            // Composite iMate name is "i" plus the connector name, so "J1" gives "iJ1".
            return string.Format("i{0}", connectorName);
        }

        private string getDefaultMateConstrainName(string wPointName)
        {
            // Built from the work point name, so "J1_wp" gives "iJ1_wp"; the angle name from
            // "J1_ax" is "iJ1_ax".
            return string.Format("i{0}", wPointName);
        }

        private string getDefaultAngleConstrainName(string wAxisName)
        {
            return string.Format("i{0}", wAxisName);
        }


        /// <summary>
        /// Rebuilds the connector's document objects for the current name and entities. Entities
        /// passed in are used for this call only and are not stored in the dependent-entity
        /// properties.
        /// </summary>
        public virtual void UpdateWorkPointAxis(string connectorName, object dependentPositionEntity = null, object dependentDirectionEntity = null)
        {
            if (string.IsNullOrEmpty(connectorName))
            {
                // A null or empty name falls back to the stored ConnectorName.
                connectorName = this.ConnectorName;
            }

            if (dependentPositionEntity == null)
            {
                dependentPositionEntity = DependentPositionEntity;
            }

            if (ConnectorType == ConnectorType.ReferencePoint)
            {
                dependentDirectionEntity = null;
            }
            else
            {
                if (dependentDirectionEntity == null)
                {
                    dependentDirectionEntity = DependentDirectionEntity;
                }

                if (dependentDirectionEntity == null)
                {
                    // Same fallback chain as RefreshGeometry: argument, then stored direction
                    // entity, then the position entity.
                    dependentDirectionEntity = dependentPositionEntity;
                }
            }

            // Names are regenerated on each call, and UpdateWorkPoint and UpdateWorkAxis delete
            // any existing object with the same name, so a repeat call replaces the earlier
            // objects instead of adding copies.
            WorkPointName = getDefaultWorkpointName(connectorName);
            WorkAxisName = getDefaultWorkAxisName(connectorName);
            // Cleared so UpdateWorkPoint deletes the existing point of this name before building;
            // it is set again only if copying a picked point fails.
            useOriginalWorkPoint = false;

            // Held as dynamic; the callees cast it to a part or an assembly definition to reach
            // its collections.
            dynamic baseCmpDef = CaAddInGlobals.ActiveDocument.ComponentDefinition;

            Inventor.WorkPoint wPoint = UpdateWorkPoint(baseCmpDef, dependentPositionEntity, WorkPointName);

            // Reference points get only the work point, with no axis and no iMates.
            if (ConnectorType != ConnectorType.ReferencePoint)
            {
                Inventor.WorkAxis wAxis = UpdateWorkAxis(baseCmpDef, dependentDirectionEntity, WorkAxisName, wPoint);
                UpdateWorkIMateConnector(baseCmpDef, connectorName, wPoint, wAxis);
            }
        }

        /// <summary>
        /// Creates a hidden work point named wpName from the position entity, choosing the
        /// construction by the entity's type. It returns null when none of the branches produces a
        /// point.
        /// </summary>
        public virtual Inventor.WorkPoint UpdateWorkPoint(object baseCompDef, object dependentPositionEntity, string wpName)
        {
            Inventor.WorkPoints workPoints = null;
            Inventor.PartComponentDefinition partDef = baseCompDef as Inventor.PartComponentDefinition;
            Inventor.AssemblyComponentDefinition asmDef = baseCompDef as Inventor.AssemblyComponentDefinition;
            // Any definition that is not an assembly is treated as a part.
            if (asmDef != null)
            {
                workPoints = asmDef.WorkPoints;
            }
            else
            {
                workPoints = partDef.WorkPoints;
            }

            // Removes an earlier point of the same name. The indexer throws when no point has that
            // name, and that exception is swallowed.
            if (!useOriginalWorkPoint)
            {
                Inventor.WorkPoint tempworkpoint = null;
                try
                {
                    tempworkpoint = workPoints[wpName];
                }
                catch (System.Exception e)
                {

                }
                if (tempworkpoint != null)
                {
                    tempworkpoint.Delete(true);
                }
            }

            Inventor.WorkPoint wPoint = null;
            Inventor.WorkPoint origPoint = null;
            // Reset before the build; it becomes true only in the catch below.
            useOriginalWorkPoint = false;
            bool isVolatile = false;

            // A picked work point is rebuilt from its own definition, so the connector owns a
            // separate point of the same kind, non-volatile.
            if (dependentPositionEntity is Inventor.WorkPoint)
            {
                // make a copy of it
                origPoint = dependentPositionEntity as Inventor.WorkPoint;

                try
                {
                    Inventor.WorkPointDefinitionEnum dType = origPoint.DefinitionType;

                    switch (dType)
                    {
                        case Inventor.WorkPointDefinitionEnum.kCentroidWorkPoint:
                            Inventor.CentroidWorkPointDef cwpDef = origPoint.Definition as Inventor.CentroidWorkPointDef;
                            Inventor.EdgeCollection edges = CaAddInGlobals.Application.TransientObjects.CreateEdgeCollection();
                            // A centroid definition's entities may be an edge loop, a single edge
                            // or an edge collection; each form is turned into an edge collection
                            // for AddAtCentroid.
                            Inventor.EdgeLoop edgeloop = cwpDef.Entities as Inventor.EdgeLoop;
                            if (edgeloop != null)
                            {
                                foreach (Inventor.Edge edge in ((dynamic)origPoint.Definition).Entities.Edges)
                                {
                                    edges.Add(edge);
                                }
                            }
                            else
                            {
                                Inventor.Edge edge = cwpDef.Entities as Inventor.Edge;
                                if (edge != null)
                                {
                                    edges.Add(edge);
                                }
                                else
                                {
                                    Inventor.EdgeCollection edgeCollection = cwpDef.Entities as Inventor.EdgeCollection;
                                    if (edgeCollection != null)
                                    {
                                        edges = edgeCollection;
                                    }
                                }
                            }
                            wPoint = workPoints.AddAtCentroid(edges, isVolatile);
                            break;
                        case Inventor.WorkPointDefinitionEnum.kCurveAndEntityWorkPoint:
                            Inventor.CurveAndEntityWorkPointDef caewpDef = origPoint.Definition as Inventor.CurveAndEntityWorkPointDef;
                            dynamic curveEntity = caewpDef.CurveEntity;
                            dynamic otherEntity = caewpDef.Entity;
                            wPoint = workPoints.AddByCurveAndEntity(curveEntity, otherEntity, Type.Missing, isVolatile);
                            break;
                        case Inventor.WorkPointDefinitionEnum.kLineAndFaceWorkPoint:
                            Inventor.LineAndFaceWorkPointDef lafwpDef = origPoint.Definition as Inventor.LineAndFaceWorkPointDef;
                            wPoint = workPoints.AddByCurveAndEntity(lafwpDef.Line, lafwpDef.Face, Type.Missing, isVolatile);
                            break;
                        case Inventor.WorkPointDefinitionEnum.kMidPointWorkPoint:
                            Inventor.MidPointWorkPointDef mpwpDef = origPoint.Definition as Inventor.MidPointWorkPointDef;
                            wPoint = workPoints.AddByMidPoint(mpwpDef.Edge, isVolatile);
                            break;
                        case Inventor.WorkPointDefinitionEnum.kPointWorkPoint:
                            try
                            {
                                Inventor.PointWorkPointDef pwpDef = origPoint.Definition as Inventor.PointWorkPointDef;
                                dynamic trPoint = pwpDef.Point;
                                wPoint = workPoints.AddByPoint(trPoint, isVolatile);
                            }
                            catch (Exception exc)
                            {
                                // Any failure to copy a point definition becomes the same
                                // "Unsupported Workpoint" exception, which the outer catch
                                // handles.
                                throw new System.Exception("Unsupported Workpoint");
                            }

                            break;
                        case Inventor.WorkPointDefinitionEnum.kThreePlanesWorkPoint:
                            Inventor.ThreePlanesWorkPointDef twpDef = origPoint.Definition as Inventor.ThreePlanesWorkPointDef;
                            wPoint = workPoints.AddByThreePlanes(twpDef.Plane1, twpDef.Plane2, twpDef.Plane3, isVolatile);
                            break;
                        case Inventor.WorkPointDefinitionEnum.kTorusCenterPointWorkPoint:
                            Inventor.TorusCenterPointWorkPointDef tcpwpDef = origPoint.Definition as Inventor.TorusCenterPointWorkPointDef;
                            wPoint = workPoints.AddByTorusCenterPoint(tcpwpDef.Face, isVolatile);
                            break;
                        case Inventor.WorkPointDefinitionEnum.kSphereCenterPointWorkPoint:
                            Inventor.SphereCenterPointWorkPointDef scpwpDef = origPoint.Definition as Inventor.SphereCenterPointWorkPointDef;
                            wPoint = workPoints.AddBySphereCenterPoint(scpwpDef.Face, isVolatile);
                            break;
                        case Inventor.WorkPointDefinitionEnum.kTwoLinesWorkPoint:
                            Inventor.TwoLinesWorkPointDef twlwpDef = origPoint.Definition as Inventor.TwoLinesWorkPointDef;
                            wPoint = workPoints.AddByTwoLines(twlwpDef.Line1, twlwpDef.Line2, isVolatile);
                            break;
                        case Inventor.WorkPointDefinitionEnum.kFixedWorkPoint:
                            Inventor.FixedWorkPointDef fwpDef = origPoint.Definition as Inventor.FixedWorkPointDef;
                            wPoint = workPoints.AddFixed(fwpDef.Point, isVolatile);
                            break;
                        default:
                            throw new System.Exception("Unsupported Workpoint");
                    }
                }
                catch (System.Exception e)
                {
                    // When copying fails for any reason, including an unsupported definition type,
                    // the picked point itself is adopted under its own name. The block at the end
                    // then leaves its name and visibility untouched.
                    this.WorkPointName = wpName = origPoint.Name;
                    wPoint = origPoint;
                    useOriginalWorkPoint = true;
                }
            }
            else if (dependentPositionEntity is Inventor.Face)
            {
                Inventor.Face face = (Inventor.Face)dependentPositionEntity;
                if (face != null)
                {
                    // Spheres and tori give their centre point directly; any other face uses the
                    // centroid of the edges MathUtilities collects from it.
                    if (face.SurfaceType == Inventor.SurfaceTypeEnum.kSphereSurface)
                    {
                        wPoint = workPoints.AddBySphereCenterPoint(face, false);
                    }
                    else if (face.SurfaceType == Inventor.SurfaceTypeEnum.kTorusSurface)
                    {
                        wPoint = workPoints.AddByTorusCenterPoint(face, false);
                    }
                    else
                    {
                        Inventor.Edge tempEdge = null;
                        Inventor.EdgeCollection edges = Common.MathUtilities.GetEdgeCollection(dependentPositionEntity, out tempEdge);
                        wPoint = workPoints.AddAtCentroid(edges, false);
                    }
                }
            }
            else if (dependentPositionEntity is Inventor.Edge)
            {
                Inventor.Edge edge = (Inventor.Edge)dependentPositionEntity;

                // midpoint is not working, so we use centroid instead
                wPoint = workPoints.AddAtCentroid(edge, false);
            }
            else if (dependentPositionEntity is Inventor.Vertex)
            {
                // Vertices, 2D sketch points and 3D sketch points each pass straight to
                // AddByPoint.
                wPoint = workPoints.AddByPoint(dependentPositionEntity, false);
            }
            else if (dependentPositionEntity is Inventor.SketchPoint)
            {
                wPoint = workPoints.AddByPoint(dependentPositionEntity, false);
            }
            else if (dependentPositionEntity is Inventor.SketchPoint3D)
            {
                wPoint = workPoints.AddByPoint(dependentPositionEntity, false);
            }
            else if (dependentPositionEntity is Inventor.ObjectCollection)
            {
                // A collection of two or three entities defines the point by intersection;
                // ObjectCollection indexing is 1-based.
                Inventor.ObjectCollection objects = (Inventor.ObjectCollection)dependentPositionEntity;
                dynamic obj1 = null;
                bool isObj1Dependent = false;
                // Edges, work axes and 2D and 3D sketch lines are flagged as linear; faces and
                // sketches are not; any other type goes to the WorkPlane cast, which throws for
                // anything that is not a work plane.
                if (objects[1] is Inventor.Face)
                {
                    obj1 = (Inventor.Face)objects[1];
                }
                else if (objects[1] is Inventor.Sketch)
                {
                    obj1 = (Inventor.Sketch)objects[1];
                }
                else if (objects[1] is Inventor.Edge)
                {
                    isObj1Dependent = true;
                    obj1 = (Inventor.Edge)objects[1];
                }
                else if (objects[1] is Inventor.WorkAxis)
                {
                    isObj1Dependent = true;
                    obj1 = (Inventor.WorkAxis)objects[1];
                }
                else if (objects[1] is Inventor.SketchLine)
                {
                    isObj1Dependent = true;
                    obj1 = (Inventor.SketchLine)objects[1];
                }
                else if (objects[1] is Inventor.SketchLine3D)
                {
                    isObj1Dependent = true;
                    obj1 = (Inventor.SketchLine3D)objects[1];
                }
                else
                {
                    obj1 = (Inventor.WorkPlane)objects[1];
                }

                dynamic obj2 = null;
                bool isObj2Dependent = false;
                if (objects[2] is Inventor.Face)
                {
                    obj2 = (Inventor.Face)objects[2];
                }
                else if (objects[2] is Inventor.Sketch)
                {
                    obj2 = (Inventor.Sketch)objects[2];
                }
                else if (objects[2] is Inventor.Edge)
                {
                    isObj2Dependent = true;
                    obj2 = (Inventor.Edge)objects[2];
                }
                else if (objects[2] is Inventor.WorkAxis)
                {
                    isObj2Dependent = true;
                    obj2 = (Inventor.WorkAxis)objects[2];
                }
                else if (objects[2] is Inventor.SketchLine)
                {
                    isObj2Dependent = true;
                    obj2 = (Inventor.SketchLine)objects[2];
                }
                else if (objects[2] is Inventor.SketchLine3D)
                {
                    isObj2Dependent = true;
                    obj2 = (Inventor.SketchLine3D)objects[2];
                }
                else
                {
                    obj2 = (Inventor.WorkPlane)objects[2];
                }

                // Three entities are treated as planes and intersected; the third is never flagged
                // linear.
                if (objects.Count == 3)
                {
                    dynamic obj3 = null;
                    if (objects[3] is Inventor.Face)
                    {
                        obj3 = (Inventor.Face)objects[3];
                    }
                    else if (objects[3] is Inventor.Sketch)
                    {
                        obj3 = (Inventor.Sketch)objects[3];
                    }
                    else
                    {
                        obj3 = (Inventor.WorkPlane)objects[3];
                    }
                    wPoint = workPoints.AddByThreePlanes(obj1, obj2, obj3);
                }
                else
                {
                    try
                    {
                        // Two linear entities meet as two lines; with one linear entity, it goes
                        // first as the curve and the other is the entity it meets.
                        if (isObj1Dependent && isObj2Dependent)
                        {
                            wPoint = workPoints.AddByTwoLines(obj1, obj2);
                        }
                        else if (isObj1Dependent)
                        {
                            // When neither entity is linear, no branch runs and wPoint stays null.
                            wPoint = workPoints.AddByCurveAndEntity(obj1, obj2);
                        }
                        else if (isObj2Dependent)
                        {
                            wPoint = workPoints.AddByCurveAndEntity(obj2, obj1);
                        }
                    }
                    catch (System.Exception e)
                    {
                        // some dependent entity's that intersects can not generate work point. so simply ignore the error.
                    }
                }
            }
            else
            {
                // set to center point
                wPoint = workPoints.AddAtCentroid(dependentPositionEntity, false);
            }

            // Only points this method created are renamed and hidden; an adopted original keeps
            // its name and visibility.
            if (wPoint != null && !useOriginalWorkPoint)
            {
                wPoint.Name = wpName;
                wPoint.Visible = false;
            }

            return wPoint;
        }

        /// <summary>
        /// Replaces any existing axis named axName with a new hidden axis tied to wPoint, choosing
        /// the construction by the direction entity's type. Several branches fall back to a fixed
        /// axis from the stored centerPoint and direction, so RefreshGeometry or the XML setters
        /// must have set them first.
        /// </summary>
        public virtual Inventor.WorkAxis UpdateWorkAxis(object baseCompDef, object dependentEntity, string axName, Inventor.WorkPoint wPoint)
        {
            bool isVolatile = false;
            Inventor.WorkAxes workAxes = null;
            Inventor.PartComponentDefinition partDef = baseCompDef as Inventor.PartComponentDefinition;
            Inventor.AssemblyComponentDefinition asmDef = baseCompDef as Inventor.AssemblyComponentDefinition;
            if (asmDef != null)
            {
                workAxes = asmDef.WorkAxes;
            }
            else
            {
                workAxes = partDef.WorkAxes;
            }

            Inventor.WorkAxis tempworkaxis = null;
            try
            {
                // The indexer throws for a missing name, which is swallowed, so a first build
                // proceeds with nothing to delete.
                tempworkaxis = workAxes[axName];
            }
            catch (System.Exception e)
            {

            }
            if (tempworkaxis != null)
            {
                tempworkaxis.Delete(true);
            }

            Inventor.WorkAxis wAxis = null;
            if (dependentEntity is Inventor.Face)
            {
                Inventor.Face face = (Inventor.Face)dependentEntity;
                if (face != null)
                {
                    // A face yields an axis normal to it through the connector's work point.
                    wAxis = workAxes.AddByNormalToSurface(face, wPoint, isVolatile);
                }
            }
            else if (dependentEntity is Inventor.Edge)
            {
                Inventor.Edge edge = (Inventor.Edge)dependentEntity;
                if (edge != null)
                {
                    // For closed or arc-shaped edges, the first adjacent planar face gives the
                    // axis normal; for example, a circular edge on a flat end face gives an axis
                    // along the hole. With no planar neighbour, and for every other curve type,
                    // the fixed axis from the stored geometry is used.
                    switch (edge.GeometryType)
                    {
                        // Circle, CircularArc, EllipseFull: add work axis with normal to face.
                        case Inventor.CurveTypeEnum.kCircleCurve:
                        case Inventor.CurveTypeEnum.kCircularArcCurve:
                        case Inventor.CurveTypeEnum.kEllipseFullCurve:
                            Inventor.Face face = null;
                            foreach (Inventor.Face f in edge.Faces)
                            {
                                if (f.SurfaceType == Inventor.SurfaceTypeEnum.kPlaneSurface)
                                {
                                    face = f;
                                    break;
                                }
                            }
                            if (face != null)
                            {
                                wAxis = workAxes.AddByNormalToSurface(face, wPoint, isVolatile);
                            }
                            else
                            {
                                wAxis = workAxes.AddFixed(this.centerPoint, this.direction, isVolatile);
                            }
                            break;
                        // Polyline, Unknown
                        case Inventor.CurveTypeEnum.kUnknownCurve:
                        case Inventor.CurveTypeEnum.kPolylineCurve:
                        // Line, LineSegment 
                        case Inventor.CurveTypeEnum.kLineCurve:
                        case Inventor.CurveTypeEnum.kLineSegmentCurve:
                        // Ellipse Arc, Helix, Helix2d, HelixApprox, Ellipse Half, 
                        case Inventor.CurveTypeEnum.kEllipticalArcCurve:
                        case Inventor.CurveTypeEnum.kHelixCurve:
                        case Inventor.CurveTypeEnum.kHelixCurve2d:
                        case Inventor.CurveTypeEnum.kHelixCurveApprox:
                        case Inventor.CurveTypeEnum.kEllipseHalfCurve:
                        // NurbsCurve, NurbsCurve2d, CublicSpline, 
                        case Inventor.CurveTypeEnum.kNurbsCurve:
                        case Inventor.CurveTypeEnum.kNurbsCurve2d:
                        case Inventor.CurveTypeEnum.kCubicSplineCurve:
                        default:
                            wAxis = workAxes.AddFixed(this.centerPoint, this.direction, isVolatile);
                            break;
                    }
                }
            }
            else if (dependentEntity is Inventor.WorkAxis)
            {
                Inventor.WorkAxis workAxis = (Inventor.WorkAxis)dependentEntity;
                if (workAxis != null)
                {
                    // Work axes, lines and sketch lines are each passed with the work point to
                    // AddByLineAndPoint.
                    wAxis = workAxes.AddByLineAndPoint(workAxis, wPoint, isVolatile);
                }
            }
            else if (dependentEntity is Inventor.Plane)
            {
                Inventor.Plane plane = (Inventor.Plane)dependentEntity;
                if (plane != null)
                {
                    // Planes and work planes get an axis normal to them through the work point, as
                    // faces do.
                    wAxis = workAxes.AddByNormalToSurface(plane, wPoint, isVolatile);
                }
            }
            else if (dependentEntity is Inventor.WorkPlane)
            {
                Inventor.WorkPlane plane = (Inventor.WorkPlane)dependentEntity;
                if (plane != null)
                {
                    wAxis = workAxes.AddByNormalToSurface(plane, wPoint, isVolatile);
                }
            }
            else if (dependentEntity is Inventor.Line)
            {
                Inventor.Line line = (Inventor.Line)dependentEntity;
                if (line != null)
                {
                    wAxis = workAxes.AddByLineAndPoint(line, wPoint, isVolatile);
                }
            }
            else if (dependentEntity is Inventor.SketchLine)
            {
                Inventor.SketchLine line = (Inventor.SketchLine)dependentEntity;
                if (line != null)
                {
                    wAxis = workAxes.AddByLineAndPoint(line, wPoint, isVolatile);
                }
            }
            else
            {
                // Any other entity type uses the fixed axis from the stored centre and direction.
                wAxis = workAxes.AddFixed(this.centerPoint, this.direction, isVolatile);
            }

            if (wAxis != null)
            {
                wAxis.Name = axName;
                wAxis.Visible = false;
            }

            return wAxis;
        }

        /// <summary>
        /// Replaces this connector's iMates with a mate on the work point, an angle on the axis
        /// when there is one, and a composite grouping them. Nothing happens without a work point.
        /// </summary>
        public virtual void UpdateWorkIMateConnector(object baseCompDef, string connectorName, Inventor.WorkPoint wPoint = null, Inventor.WorkAxis wAxis = null)
        {
            if (wPoint != null)
            {
                Inventor.iMateDefinitions iMateDefs = null;
                Inventor.PartComponentDefinition partDef = baseCompDef as Inventor.PartComponentDefinition;
                Inventor.AssemblyComponentDefinition asmDef = baseCompDef as Inventor.AssemblyComponentDefinition;
                if (asmDef != null)
                {
                    iMateDefs = asmDef.iMateDefinitions;
                }
                else
                {
                    iMateDefs = partDef.iMateDefinitions;
                }

                // All three names come from the current connector, point and axis names; with no
                // axis the angle name is null and the angle step is skipped.
                CompositeConstrainName = getDefaultCompositeConstrainName(connectorName);
                MateConstrainName = wPoint != null ? getDefaultMateConstrainName(wPoint.Name) : null;
                AngleConstrainName = wAxis != null ? getDefaultAngleConstrainName(wAxis.Name) : null;

                Inventor.ObjectCollection collection = CaAddInGlobals.Application.TransientObjects.CreateObjectCollection();

                // The part before the first underscore is the stem. "iJ1" gives the stem "iJ1";
                // "iJ_3" gives "iJ", and the list becomes iJ, iJ_3, iJ_1, iJ_2, iJ_4 up to iJ_12,
                // since the duplicate iJ_3 is skipped.
                string n0 = CompositeConstrainName.Split('_')[0];
                ArrayList paramList = new ArrayList() { n0, CompositeConstrainName };

                for (int i = 1; i <= m_maxPortNo; i++)
                {
                    string str = string.Format("{0}_{1}", n0, i);
                    if (!paramList.Contains(str))
                    {
                        paramList.Add(str);
                    }
                }

                // Converted to a string array because AddCompositeiMateDefinition takes the name
                // list as an array.
                Array array = paramList.ToArray(typeof(string));

                // Remove existing constrains
                try
                {
                    if (iMateDefs != null)
                    {
                        // Every matching iMate, nested or top-level, is deleted from a copied
                        // list, so the collection is not enumerated after it has changed.
                        ArrayList al = getAllImates(iMateDefs);
                        foreach (Inventor.iMateDefinition iMateDef in al)
                        {
                            try
                            {
                                // Deleting same-named iMates first lets a rebuild reuse the names.
                                // The composite name is compared without an empty check because it
                                // was assigned just above.
                                if (
                                    ((!string.IsNullOrEmpty(MateConstrainName)) && MateConstrainName == iMateDef.Name) ||
                                    ((!string.IsNullOrEmpty(AngleConstrainName)) && AngleConstrainName == iMateDef.Name) ||
                                    CompositeConstrainName == iMateDef.Name
                                    )
                                {
                                    iMateDef.Delete();
                                }
                            }
                            catch (System.Exception e)
                            {

                            }
                        }
                    }
                }
                catch (System.Exception e)
                {

                }

                // Mate on the work point with zero offset and no inferred geometry, named
                // MateConstrainName.
                Inventor.MateiMateDefinition mate = iMateDefs.AddMateiMateDefinition(wPoint, 0.0, Inventor.InferredTypeEnum.kNoInference, Type.Missing, MateConstrainName, Type.Missing);
                collection.Add(mate);

                if (wAxis != null)
                {
                    // Angle on the axis at zero, with ReverseNormal passed as the second argument,
                    // so a reversed connector carries that flag into the iMate.
                    Inventor.AngleiMateDefinition angle = iMateDefs.AddAngleiMateDefinition(wAxis, ReverseNormal, 0.0, Type.Missing, AngleConstrainName, Type.Missing);
                    collection.Add(angle);
                }

                // The composite groups the mate and the optional angle under the connector-level
                // name, together with the list built above.
                Inventor.CompositeiMateDefinition composition = iMateDefs.AddCompositeiMateDefinition(collection, CompositeConstrainName, array);
            }
        }

        /// <summary>
        /// Removes what UpdateWorkPointAxis created, looked up by the stored names. Every lookup
        /// and delete failure is swallowed, so a missing object does not stop the rest.
        /// </summary>
        public virtual void OnDeletingConnector()
        {
            dynamic baseCmpDef = CaAddInGlobals.ActiveDocument.ComponentDefinition;

            // remove work point
            if ((!this.useOriginalWorkPoint) && (!string.IsNullOrEmpty(WorkPointName)))
            {
                Inventor.WorkPoint wp = null;
                try
                {
                    wp = baseCmpDef.WorkPoints[WorkPointName];
                }
                catch (System.Exception e)
                {

                }
                if (wp != null)
                {
                    wp.Delete(true);
                }
            }

            // Reference points get no axis or iMates from UpdateWorkPointAxis, so only their work
            // point is removed.
            if (this.ConnectorType != ConnectorType.ReferencePoint)
            {
                // remove work axis
                if (!string.IsNullOrEmpty(WorkAxisName))
                {
                    Inventor.WorkAxis wa = null;
                    try
                    {
                        wa = baseCmpDef.WorkAxes[WorkAxisName];
                    }
                    catch (System.Exception e)
                    {

                    }
                    if (wa != null)
                    {
                        wa.Delete(true);
                    }
                }

                // remove coincident work point constrains
                try
                {
                    Inventor.iMateDefinitions iMates = baseCmpDef.iMateDefinitions;
                    // Name matches are checked on the flattened list from getAllImates, so members
                    // inside composite iMates are found too.
                    ArrayList al = getAllImates(iMates);
                    foreach (Inventor.iMateDefinition iMate in al)
                    {
                        try
                        {
                            if (
                                ((!string.IsNullOrEmpty(MateConstrainName)) && MateConstrainName == iMate.Name) ||
                                ((!string.IsNullOrEmpty(AngleConstrainName)) && AngleConstrainName == iMate.Name) ||
                                ((!string.IsNullOrEmpty(CompositeConstrainName)) && CompositeConstrainName == iMate.Name)
                                )
                            {
                                iMate.Delete();
                            }
                        }
                        catch (System.Exception e)
                        {

                        }
                    }
                }
                catch (System.Exception e)
                {

                }
            }
        }


        /// <summary>
        /// The point and axis are renamed first, because the new mate and angle names are built
        /// from WorkPointName and WorkAxisName. ConnectorName itself changes for all connectors.
        /// </summary>
        public virtual void OnRenamingConnector(string newName)
        {
            // Lookups go through the stored names, so renaming needs those names to still match
            // the document objects.
            dynamic baseCmpDef = CaAddInGlobals.ActiveDocument.ComponentDefinition;

            // rename work point
            if ((!this.useOriginalWorkPoint) && (!string.IsNullOrEmpty(WorkPointName)))
            {
                Inventor.WorkPoint wp = null;
                try
                {
                    wp = baseCmpDef.WorkPoints[WorkPointName];
                }
                catch (System.Exception e)
                {

                }
                if (wp != null)
                {
                    // New name from newName, so "J1_wp" becomes "J2_wp"; the stored name follows
                    // the object's actual name after the assignment.
                    wp.Name = getDefaultWorkpointName(newName);
                    WorkPointName = wp.Name;
                }
            }

            if (this.ConnectorType != ConnectorType.ReferencePoint)
            {
                // rename work axis
                if (!string.IsNullOrEmpty(WorkAxisName))
                {
                    Inventor.WorkAxis wa = null;
                    try
                    {
                        wa = baseCmpDef.WorkAxes[WorkAxisName];
                    }
                    catch (System.Exception e)
                    {

                    }
                    if (wa != null)
                    {
                        wa.Name = getDefaultWorkAxisName(newName);
                        WorkAxisName = wa.Name;
                    }
                }

                // rename constrains
                try
                {
                    Inventor.iMateDefinitions iMates = baseCmpDef.iMateDefinitions;
                    ArrayList al = getAllImates(iMates);
                    foreach (Inventor.iMateDefinition iMate in al)
                    {
                        // Mate and angle names are rebuilt from the work point and axis names
                        // updated just above, for example "iJ1_wp" becoming "iJ2_wp". An adopted
                        // original point keeps its name, so its mate name stays the same.
                        if (
                            ((!string.IsNullOrEmpty(MateConstrainName)) && MateConstrainName == iMate.Name)
                            )
                        {
                            iMate.Name = getDefaultMateConstrainName(WorkPointName);
                            MateConstrainName = iMate.Name;
                        }
                        else if (
                            ((!string.IsNullOrEmpty(AngleConstrainName)) && AngleConstrainName == iMate.Name)
                            )
                        {
                            iMate.Name = getDefaultAngleConstrainName(WorkAxisName);
                            AngleConstrainName = iMate.Name;
                        }
                        else if (
                            ((!string.IsNullOrEmpty(CompositeConstrainName)) && CompositeConstrainName == iMate.Name)
                            )
                        {
                            iMate.Name = getDefaultCompositeConstrainName(newName);
                            CompositeConstrainName = iMate.Name;
                        }
                    }

                    // Reached only when the iMate pass finishes without an exception escaping to
                    // the catch below.
                    this.ConnectorName = newName;
                }
                catch (System.Exception e)
                {

                }
            }
            else
            {
                this.ConnectorName = newName;
            }
        }

        /// <summary>
        /// Flattens iMates into one list: for a composite, its members come first, then the
        /// composite itself. A composite C holding mate M and angle A yields M, A, C, so callers
        /// delete or rename the members before the group. An empty or null collection gives an
        /// empty list.
        /// </summary>
        private ArrayList getAllImates(Inventor.iMateDefinitions iMDefinitions)
        {
            ArrayList ret = new ArrayList();
            if (iMDefinitions != null && iMDefinitions.Count > 0)
            {
                foreach (Inventor.iMateDefinition idef in iMDefinitions)
                {
                    if (idef.Type == ObjectTypeEnum.kCompositeiMateDefinitionObject)
                    {
                        Inventor.CompositeiMateDefinition cids = idef as Inventor.CompositeiMateDefinition;
                        foreach (Inventor.iMateDefinition ids in cids)
                        {
                            ret.Add(ids);
                        }
                    }
                    ret.Add(idef);
                }
            }
            return ret;
        }
    }
}
