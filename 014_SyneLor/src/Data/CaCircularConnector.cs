/*
 * Defines a connector drawn as a circle. Each constructor chains to a CaConnector constructor
 * (default, index or id), then sets the connector type, marks the graphics as circular and starts
 * the radius at 1. Radius is serialized as an XML element, and geometry refresh is left entirely
 * to the base class.
 */
using SyneLor.Common;
using System;
using System.Xml.Serialization;

namespace SyneLor.Data
{
    [Serializable]
    public class CaCircularConnector: CaConnector
    {
        public CaCircularConnector()
        {
            // With no type argument the connector stays unknown until a caller assigns
            // ConnectorType.
            ConnectorType = ConnectorType.ConnectorTypeUnknown ;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypeCircular;
            Radius = 1;
        }
        public CaCircularConnector(ConnectorType connectorType) : base()
        {
            ConnectorType = connectorType;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypeCircular;
            Radius = 1;
        }

        /// <summary>
        /// The base constructor takes the index; only the type, graphics kind and radius are set
        /// here.
        /// </summary>
        public CaCircularConnector(int index, ConnectorType connectorType) :
            base(index)
        {
            ConnectorType = connectorType;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypeCircular;
            Radius = 1;
        }

        public CaCircularConnector(string connectorId, ConnectorType connectorType) :
            base(connectorId)
        {
            ConnectorType = connectorType;
            ConnectorGraphicsType  = CaConnectorGraphicsType.ConnectorGraphicsTypeCircular;
            Radius = 1;
        }

        [XmlElement]
        public double Radius { get; set; }

        /// <summary>
        /// Hands both optional dependent entities, null by default, straight to the base refresh;
        /// nothing circle-specific is recomputed.
        /// </summary>
        public override void RefreshGeometry(object dependentPositionEntity = null, object dependentDirectionEntity = null)
        {
            base.RefreshGeometry(dependentPositionEntity, dependentDirectionEntity);
        }
    }
}
