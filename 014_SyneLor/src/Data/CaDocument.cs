/*
 * Pairs a host document with its connector manager for XML serialization. The XmlInclude
 * attributes let the serializer write and read the part and assembly subclasses wherever a
 * CaDocument is declared.
 */
using System.Xml.Serialization;
using SyneLor.Globals;
using Inventor;

namespace SyneLor.Data
{
    [System.Serializable]
    [XmlInclude(typeof(CaPartDocument))]
    [XmlInclude(typeof(CaAssemblyDocument))]
    public class CaDocument
    {
        public CaDocument()
        {
            // Binds to the active document, as the connector manager's own parameterless
            // constructor does.
            this.Document = CaAddInGlobals.ActiveDocument;
            this.ConnectorManager = new CaConnectorManager(Document);
        }

        public CaDocument(Document document)
        {
            this.Document = document;
            this.ConnectorManager = new CaConnectorManager(Document);
        }

        [XmlIgnore] public Document Document { get; private set; }

        [XmlElement] public CaConnectorManager ConnectorManager { get; set; }

        /// <summary>
        /// A static field is shared by every instance, and XmlSerializer does not write it.
        /// </summary>
        public static bool isPartDocument = true;
    }
}
