/*
 * Defines a connector with conical graphics in the same way as the circular one. Every constructor
 * runs a base CaConnector constructor (default, index or id), then assigns the connector type,
 * marks the graphics as conical and gives a radius of 1. Radius is written as an XML element.
 */
using SyneLor.Common;
using System;

namespace SyneLor.Data
{
    [Serializable]
    public class CaConeConnector : CaConnector
    {
        public CaConeConnector()
        {
            // The default constructor leaves the type unknown for a caller or the serializer to
            // set.
            ConnectorType = ConnectorType.ConnectorTypeUnknown;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypeConical;
            Radius = 1;
        }
        public CaConeConnector(ConnectorType connectorType) : base()
        {
            ConnectorType = connectorType;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypeConical;
            Radius = 1;
        }
        public CaConeConnector(int index, ConnectorType connectorType) :
            base(index)
        {
            ConnectorType = connectorType;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypeConical;
            Radius = 1;
        }

        /// <summary>
        /// The base constructor takes the id; this body only adds the cone-specific settings.
        /// </summary>
        public CaConeConnector(string connectorId, ConnectorType connectorType) :
            base(connectorId)
        {
            ConnectorType = connectorType;
            ConnectorGraphicsType = CaConnectorGraphicsType.ConnectorGraphicsTypeConical;
            Radius = 1;
        }
        [System.Xml.Serialization.XmlElement]
        public double Radius { get; set; }

        /// <summary>
        /// Only delegates to the base refresh, with both optional entities passed through
        /// unchanged.
        /// </summary>
        public override void RefreshGeometry(object dependentPositionEntity = null, object dependentDirectionEntity = null)
        {
            base.RefreshGeometry(dependentPositionEntity, dependentDirectionEntity);
        }
    }
}
