/*
 * Connectors whose position and direction come from host geometry, with a drawing radius that
 * every constructor sets to 1.0. RefreshGeometry first stores the entities it is given. It then
 * takes the center point from a work point or vertex, or asks MathUtilities for it, and gets the
 * direction from MathUtilities. CaUCSConnector builds on this: it switches the graphics type to
 * UCS and adds an Orientation matrix, which each of its constructors creates fresh.
 */
using System;
using System.Xml.Serialization;
using SyneLor.Common;
using Inventor;

namespace SyneLor.Data
{
    /// <summary>
    /// Lets XmlSerializer accept a CaUCSConnector wherever a CaPointConnector is declared.
    /// </summary>
    [XmlInclude(typeof(CaUCSConnector))]
    [System.Serializable]
    public class CaPointConnector : CaConnector
    {
        public CaPointConnector()
        {
            // Without an explicit type the connector is unknown; XmlSerializer then fills the rest
            // from the XML.
            ConnectorType = ConnectorType.ConnectorTypeUnknown;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypePoint;
            // The float literal 1.0f is widened to the double property.
            Radius = 1.0f;
        }

        public CaPointConnector(ConnectorType connectorType)
        {
            ConnectorType = connectorType;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypePoint;
            Radius = 1.0f;
        }

        public CaPointConnector(int index, ConnectorType connectorType)
            : base(index)
        {
            ConnectorType = connectorType;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypePoint;
            Radius = 1.0f;
        }

        public CaPointConnector(string connectorId, ConnectorType connectorType)
            : base(connectorId)
        {
            ConnectorType = connectorType;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypePoint;
            Radius = 1.0f;
        }

        [XmlElement] public double Radius { get; set; }

        public override void RefreshGeometry(object dependentPositionEntity = null, object dependentDirectionEntity = null)
        {
            // Without a position entity the call does nothing, even if a direction entity is
            // passed, so the stored entities and geometry stay as they were.
            if (dependentPositionEntity != null)
            {
                this.DependentPositionEntity = dependentPositionEntity;
                // The direction source falls back in order: the new argument, then the previously
                // stored entity, then the position entity itself. For example, a first call with
                // only a work point uses that work point for both.
                if (dependentDirectionEntity != null)
                {
                    this.DependentDirectionEntity = dependentDirectionEntity;
                }
                else if (DependentDirectionEntity == null)
                {
                    DependentDirectionEntity = DependentPositionEntity;
                }

                Point centerPoint = null;
                UnitVector currentDirection;

                // Work points and vertices expose their point directly; any other entity is
                // resolved by MathUtilities.
                if (DependentPositionEntity is WorkPoint || DependentPositionEntity is Vertex)
                {
                    WorkPoint workPoint = DependentPositionEntity as WorkPoint;
                    if (workPoint != null)
                    {
                        centerPoint = workPoint.Point;
                    }
                    Vertex vertex = DependentPositionEntity as Vertex;
                    if (vertex != null)
                    {
                        centerPoint = vertex.Point;
                    }
                }
                else
                {
                    centerPoint = MathUtilities.GetCenterPoint(DependentPositionEntity);
                }

                // A null center leaves the previous center in place, while the direction below is
                // still updated.
                if (centerPoint != null)
                {
                    SetCenterPoint(centerPoint);
                }

                currentDirection = MathUtilities.GetConnectionPointDirection(DependentDirectionEntity);
                SetDirection(currentDirection);
            }
        }
    }

    [System.Serializable]
    public class CaUCSConnector : CaPointConnector
    {
        public CaUCSConnector()
        {
            // The UCS default type is AssemblyConnector, unlike the base class, which defaults to
            // unknown.
            ConnectorType = ConnectorType.AssemblyConnector;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypeUCS;
            Radius = 1.0f;
            Orientation = new CaMatrix();
        }

        public CaUCSConnector(ConnectorType connectorType)
        {
            ConnectorType = connectorType;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypeUCS;
            Radius = 1.0f;
            Orientation = new CaMatrix();
        }

        /// <summary>
        /// The base constructor has already set the type and radius; this body switches the
        /// graphics type to UCS and adds an Orientation.
        /// </summary>
        public CaUCSConnector(int index, ConnectorType connectorType) : base(index, connectorType)
        {
            ConnectorType = connectorType;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypeUCS;
            Radius = 1.0f;
            Orientation = new CaMatrix();
        }

        public CaUCSConnector(string connectorId, ConnectorType connectorType)
            : base(connectorId, connectorType)
        {
            ConnectorType = connectorType;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypeUCS;
            Radius = 1.0f;
            Orientation = new CaMatrix();
        }

        /// <summary>
        /// Written as an XML element, so the orientation round-trips with the connector.
        /// </summary>
        [XmlElement] public CaMatrix Orientation { get; set; }
    }
}
