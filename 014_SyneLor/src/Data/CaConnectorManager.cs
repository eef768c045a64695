/*
 * Holds one document's connectors in an XML-serializable dictionary keyed by connector id,
 * together with a counter for issuing new ids. The host Document is marked XmlIgnore, so only the
 * connectors and the counter are written out. Lookups by type, by name and by graphics node id
 * each scan every stored connector.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using SyneLor.Common;
using SyneLor.Globals;
using Inventor;

namespace SyneLor.Data
{
    [System.Serializable]
    public class CaConnectorManager
    {
        public CaConnectorManager()
        {
            // The parameterless constructor binds to whatever document is active. XmlSerializer
            // also needs a public parameterless constructor to create the object.
            Document = CaAddInGlobals.ActiveDocument;
            this.Connectors = new CaSerializableDictionary<string, CaConnector>();
            NextConnectorId = 0;
        }

        /// <summary>
        /// NextConnectorId is not set here, but as an int it still starts at 0.
        /// </summary>
        public CaConnectorManager(Document document)
        {
            this.Document = document;
            this.Connectors = new CaSerializableDictionary<string, CaConnector>();
        }

        [XmlElement] public CaSerializableDictionary<string, CaConnector> Connectors { get; set; }

        [XmlElement] public int NextConnectorId { get; set; }

        [XmlIgnore] public Document Document { get; set; }

        public CaConnector this[string connectorId]
        {
            get
            {
                // Returns null for an unknown id instead of throwing. The setter adds a new entry
                // or replaces an existing one.
                return !this.Connectors.ContainsKey(connectorId) ? null : this.Connectors[connectorId];
            }

            set
            {
                this.Connectors[connectorId] = value;
            }
        }
        public int GetNextConnectorId()
        {
            // Pre-increment: starting from 0 the first call returns 1. Because the counter is
            // serialized, ids carry on after a reload.
            return ++NextConnectorId;
        }

        public int GetMaxConnectorGraphicsId()
        {
            // Starting at 0 means an empty dictionary, or one with only non-positive ids, yields
            // 0.
            int maxId = 0;
            foreach (var kvp in Connectors)
            {
                if (kvp.Value.GraphicsNodeId > maxId)
                {
                    maxId = kvp.Value.GraphicsNodeId;
                }
            }

            return maxId;
        }

        public bool HasConnectorType(ConnectorType ct)
        {
            foreach (var s in Connectors.Keys)
            {
                if (Connectors[s].ConnectorType == ct)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// When no type is passed, only pipe connectors are returned.
        /// </summary>
        public List<CaConnector> GetConnectors(ConnectorType ct = ConnectorType.PipeConnector)
        {
            List<CaConnector> connectorList = new List<CaConnector>();
            foreach (var s in Connectors.Keys)
            {
                if (Connectors[s].ConnectorType == ct)
                {
                    connectorList.Add(Connectors[s]);
                }
            }

            return connectorList;
        }

        public bool IsConnectorExist(string connectorName)
        {
            foreach (KeyValuePair<string, CaConnector> kvp in Connectors)
            {
                // string.Equals here is an ordinal, case-sensitive match, so "Inlet" and "inlet"
                // count as different names.
                if (kvp.Value.ConnectorName.Equals(connectorName))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
