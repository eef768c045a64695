/*
 * Keeps one process-wide cache that pairs each open Inventor part or assembly document with its
 * CaDocument wrapper, and persists that wrapper inside the document's own attribute sets. The
 * indexer fills the cache on demand: AddDocument deserializes XML stored under the
 * ContentBuilderAttributeSets set and falls back to a new wrapper if nothing is read. After a
 * successful read, each connector's saved position and direction entities are rebound.
 * UpdateDocument, or RemoveDocument with saveChanges, takes the reverse path: it writes XML back
 * into that set, plus one attribute set per connector holding reference keys. A document must be
 * cached before UpdateDocument writes anything.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LanraLin;
using SyneLor.Data;
using SyneLor.Common;
using SyneLor.Globals;

namespace MinoVia.AutoGenerate.Data
{
    public class CaDocumentManager
    {
        #region Private fields
        /// <summary>
        /// Created on the first read of Instance and never reassigned afterwards.
        /// </summary>
        private static CaDocumentManager theManager;
        /// <summary>
        /// Keyed by the Inventor document object itself using the dictionary's default equality.
        /// Entries hold either a CaPartDocument or a CaAssemblyDocument.
        /// </summary>
        private Dictionary<Inventor.Document, CaDocument> documents;
        #endregion

        #region Contructors
        private CaDocumentManager()
        {
            documents = new Dictionary<Inventor.Document, CaDocument>();
        }

        public static CaDocumentManager Instance
        {
            get
            {
                if (theManager == null)
                {
                    theManager = new CaDocumentManager();
                    return theManager;
                }
                return theManager;
            }
        }

        public CaDocument Current
        {
            get
            {
                // Resolves through the indexer, so the first request for the active document also
                // loads and caches it.
                return this[CaAddInGlobals.ActiveDocument];
            }
        }

        public CaDocument this[Inventor.Document document]
        {
            get
            {
                // A miss triggers AddDocument. For a document that is neither a part nor an
                // assembly, nothing is added, so the lookup below throws KeyNotFoundException.
                if (!documents.ContainsKey(document))
                {
                    AddDocument(document);
                }
                return documents[document];
            }
        }
        #endregion

        #region Public Managing methods
        /// <summary>
        /// Overwrites any existing entry for the document, discarding its in-memory state. Other
        /// document types are ignored.
        /// </summary>
        public void AddDocument(Inventor.Document document)
        {
            if (document is Inventor.PartDocument)
            {
                CaPartDocument partDoc;
                // A null result means the stored XML could not be turned into a part wrapper, so a
                // fresh wrapper is built from the document.
                partDoc = DeserializeDocument(document) as CaPartDocument;
                if (partDoc == null)
                    partDoc = new CaPartDocument(document);
                documents[document] = partDoc;
            }
            else if (document is Inventor.AssemblyDocument)
            {
                CaAssemblyDocument assDoc;
                assDoc = DeserializeDocument(document) as CaAssemblyDocument;
                if(assDoc == null)
                    assDoc = new CaAssemblyDocument(document);
                documents[document] = assDoc;
            }
        }

        /// <summary>
        /// Unknown documents are ignored. With saveChanges, the wrapper is written into the
        /// document's attribute sets before it leaves the cache; afterwards UpdateDocument would
        /// find nothing to write.
        /// </summary>
        public void RemoveDocument(Inventor.Document document, bool saveChanges = false)
        {
            if (documents.ContainsKey(document))
            {
                if (saveChanges)
                {
                    UpdateDocument(document);
                }
                documents.Remove(document);
            }
        }

        /// <summary>
        /// Unlike AddDocument, acts only on documents already cached. It replaces the wrapper with
        /// what is stored in the document, or with a blank one if nothing can be read.
        /// </summary>
        public void RefreshDocument(Inventor.Document document)
        {
            if (documents.ContainsKey(document))
            {
                if (document is Inventor.PartDocument)
                {
                    CaPartDocument partDoc;
                    partDoc = DeserializeDocument(document) as CaPartDocument;
                    if (partDoc == null)
                        partDoc = new CaPartDocument(document);
                    documents[document] = partDoc;
                }
                else if (document is Inventor.AssemblyDocument)
                {
                    CaAssemblyDocument assDoc;
                    assDoc = DeserializeDocument(document) as CaAssemblyDocument;
                    if (assDoc == null)
                        assDoc = new CaAssemblyDocument(document);
                    documents[document] = assDoc;
                }
            }
        }

        /// <summary>
        /// Persists nothing for uncached documents, because serialization reads the wrapper from
        /// the cache.
        /// </summary>
        public void UpdateDocument(Inventor.Document document)
        {
            if (documents.ContainsKey(document))
            {
                SerializeDocument(document);
            }
        }
        #endregion

        #region Private Serialization methods
        /// <summary>
        /// Both branches write to the same set and attribute name, so a document holds a single
        /// serialized wrapper. Connector links are written after the XML.
        /// </summary>
        private void SerializeDocument(Inventor.Document document)
        {
            if (document is Inventor.PartDocument)
            {
                string xml = XmlUtility<CaPartDocument>.Serialize(documents[document] as CaPartDocument, Encoding.UTF8);
                // SetAttributeSet replaces the whole set, so earlier XML never lingers beside the
                // new value.
                SetAttributeSet(document, "ContentBuilderAttributeSets", "ContentBuilderAttribute", xml);
                SerializeConnectorDepency(document);
            }
            else if (document is Inventor.AssemblyDocument)
            {
                string xml = XmlUtility<CaAssemblyDocument>.Serialize(documents[document] as CaAssemblyDocument, Encoding.UTF8);
                SetAttributeSet(document, "ContentBuilderAttributeSets", "ContentBuilderAttribute", xml);
                SerializeConnectorDepency(document);
            }
        }

        /// <summary>
        /// Returns null for other document types and when deserialization yields nothing. Connector
        /// dependencies are rebound only for a wrapper that was read successfully.
        /// </summary>
        private CaDocument DeserializeDocument(Inventor.Document document)
        {
            CaDocument doc = null;

            if (document is Inventor.PartDocument)
            {
                // A missing set or attribute produces an empty string rather than null, and that
                // string is passed to the deserializer as is.
                string xml = GetXmlAttributeSet(document, "ContentBuilderAttributeSets", "ContentBuilderAttribute");
                doc = XmlUtility<CaPartDocument>.Deserialize(xml, Encoding.UTF8);
                if (doc != null)
                    DeserializeConnectorDepency(doc);                
            }
            else if(document is Inventor.AssemblyDocument)
            {
                string xml = GetXmlAttributeSet(document, "ContentBuilderAttributeSets", "ContentBuilderAttribute");
                doc = XmlUtility<CaAssemblyDocument>.Deserialize(xml, Encoding.UTF8);
                if (doc != null)
                    DeserializeConnectorDepency(doc);
            }
            return doc;
        }

        /// <summary>
        /// Reads only when both the set and the named attribute exist, converting the stored value
        /// with ToString.
        /// </summary>
        private string GetXmlAttributeSet(Inventor.Document doc, string attribSetName, string attribName)
        {
            Inventor.AttributeSet attribSet = GetAttributeSet(doc, attribSetName);
            if (attribSet != null && attribSet.get_NameIsUsed(attribName))
            {
                //Get the value
                return attribSet[attribName].Value.ToString();
            }
            return string.Empty;
        }

        private Inventor.AttributeSet GetAttributeSet(Inventor.Document doc, string attribSetName)
        {
            Inventor.AttributeSets attribSets = doc.AttributeSets;
            Inventor.AttributeSet foundAttribSet = null;
            // Linear scan with an exact, case-sensitive name match; the first match wins, and null
            // means not found.
            foreach (Inventor.AttributeSet attribSet in attribSets)
            {
                if (string.Equals(attribSet.Name, attribSetName))
                {
                    foundAttribSet = attribSet;
                    break;
                }
            }
            return foundAttribSet;
        }

        /// <summary>
        /// Deleting and re-adding the set drops every other attribute it held, not just attribName.
        /// </summary>
        private void SetAttributeSet(Inventor.Document doc, string attribSetName, string attribName, string value)
        {
            Inventor.AttributeSets attribSets = doc.AttributeSets;
            //Replace an existing AttributeSet.
            if (attribSets.get_NameIsUsed(attribSetName))
            {
                attribSets.get_Item(attribSetName).Delete();
            }
            Inventor.AttributeSet attribSet = attribSets.Add(attribSetName, false);
            attribSet.Add(attribName, Inventor.ValueTypeEnum.kStringType, value);
        }
        #endregion

        #region Saving or Loading Dependency
        private void SerializeConnectorDepency(Inventor.Document doc)
        {
            //Get Current Documente.
            CaDocument cpDoc = documents[doc];
            //remove all connector depending.
            Inventor.AttributeSets attribSets = doc.AttributeSets;
            // Deletes every set whose name contains the connector id prefix before writing, so
            // removed connectors leave no stale links; matching sets are collected first and
            // deleted after enumeration.
            List<Inventor.AttributeSet> staleSets = new List<Inventor.AttributeSet>();
            foreach (Inventor.AttributeSet attribSet in attribSets)
            {
                if (attribSet.Name.Contains(CaConstants.CONNECTIONPOINT_ID_PREFIX))
                    staleSets.Add(attribSet);
            }
            foreach (Inventor.AttributeSet staleSet in staleSets)
                staleSet.Delete();
            // This early return comes after the stale sets are removed, so a document whose
            // connectors were all deleted keeps no dependency sets.
            if (cpDoc.ConnectorManager.Connectors.Count == 0)
                return;
            Dictionary<string, CaConnector>.ValueCollection connectorDefs = cpDoc.ConnectorManager.Connectors.Values;
            // Each connector gets its own set named by its ConnectorId; the deletion above clears
            // only names containing the prefix.
            foreach (CaConnector cpDef in connectorDefs)
            {
                SaveDependency(doc, cpDef);
            }
        }

        private void DeserializeConnectorDepency(CaDocument doc)
        {
            Inventor.AttributeSets attribSets = doc.Document.AttributeSets;
            foreach (CaConnector cpDef in doc.ConnectorManager.Connectors.Values)
            {
                // Position and direction are bound separately from the same set, using the Ref and
                // Dir attribute pairs.
                object refEntity = LoadDependency(doc.Document, cpDef.ConnectorId);
                object dirEntity = LoadDependency(doc.Document, cpDef.ConnectorId, true);
                // Only the position entity decides the outcome. A missing direction still
                // refreshes geometry, passing null for it, while an unbindable position locks the
                // connector's browser node.
                if (refEntity != null)
                    cpDef.RefreshGeometry(refEntity, dirEntity);
                else
                    cpDef.DisplayState = Inventor.BrowserNodeDisplayStateEnum.kLocked;
            }
        }

        /// <summary>
        /// Looks up the set whose name equals cpID exactly. Returns null if that set is missing, if
        /// either attribute of the chosen pair is missing, or if binding fails.
        /// </summary>
        public object LoadDependency(Inventor.Document doc, string cpID, bool isDirection = false)
        {
            object entity = null;
            Inventor.AttributeSets arrtibSets = doc.AttributeSets;
            Inventor.AttributeSet arrtibSet = null;

            foreach (Inventor.AttributeSet setItem in arrtibSets)
            {
                if (setItem.Name == cpID)
                {
                    arrtibSet = setItem;
                    break;
                }
            }
            if (arrtibSet != null)
            {
                string keyName = "RefEntityKey";
                string ctxName = "RefEntityContextData";
                // These names must match the ones SaveDependencyObject writes for the same
                // isDirection value.
                if (isDirection)
                {
                    keyName = "DirEntityKey";
                    ctxName = "DirEntityContextData";
                }
                Inventor.ReferenceKeyManager refMan = doc.ReferenceKeyManager;
                if (arrtibSet.get_NameIsUsed(keyName) && arrtibSet.get_NameIsUsed(ctxName))
                {
                    //get data from AttributeSets.
                    byte[] savedKey = (byte[])arrtibSet[keyName].Value;
                    byte[] savedContext = (byte[])arrtibSet[ctxName].Value;
                    // The saved context is loaded first because BindKeyToObject needs the returned
                    // context index to interpret the key.
                    int loadedContext = refMan.LoadContextFromArray(ref savedContext);
                    object proxyObj;
                    try
                    {
                        // The proxy output is ignored and only the returned object is used. A
                        // COMException from binding leaves entity null, which the caller treats as
                        // an unbound dependency.
                        entity = refMan.BindKeyToObject(savedKey, loadedContext, out proxyObj);
                    }
                    catch(System.Runtime.InteropServices.COMException)
                    {
                    }
                }
            }
            return entity;
        }

        private void SaveDependency(Inventor.Document doc, CaConnector cpDef)
        {
            // A connector lacking either entity gets no set at all, so on load its position cannot
            // be bound and it ends up locked.
            if (cpDef == null || cpDef.DependentPositionEntity == null || cpDef.DependentDirectionEntity == null)
                return;
            // Errors are swallowed so one connector cannot stop the others from being saved;
            // SaveDependencyObject also catches its own errors.
            try
            {
                //Get AttributeSets from Document.
                Inventor.AttributeSets attribSets = doc.AttributeSets;
                //Create new AttributeSet with key name equal Connectionpoint Id.
                Inventor.AttributeSet attribSet = attribSets.Add(cpDef.ConnectorId, false);
                Inventor.ReferenceKeyManager referenceKeyManager = doc.ReferenceKeyManager;

                // Position is written before direction, both into the same set.
                SaveDependencyObject(referenceKeyManager, cpDef, attribSet);
                SaveDependencyObject(referenceKeyManager, cpDef, attribSet, true);
            }
            catch
            {
                //Do nothing
            }
        }

        private void SaveDependencyObject(
            Inventor.ReferenceKeyManager referenceKeyManager,
            CaConnector cpDef,
            Inventor.AttributeSet attrSet, bool isDirection = false)
        {
            if (cpDef == null)
                return;

            object entity = null;
            string keyName = null;
            string ctxName = null;
            // isDirection picks both the entity and the attribute names, keeping each key paired
            // with its own context.
            if (isDirection)
            {
                if (cpDef.DependentDirectionEntity == null)
                    return;
                entity = cpDef.DependentDirectionEntity;
                keyName = "DirEntityKey";
                ctxName = "DirEntityContextData";
            }
            else
            {
                if (cpDef.DependentPositionEntity == null)
                    return;
                entity = cpDef.DependentPositionEntity;
                keyName = "RefEntityKey";
                ctxName = "RefEntityContextData";
            }
            try
            {
                byte[] savedKey = new byte[0];
                byte[] savedContext = new byte[0];

                // A new key context is created per entity, so each saved key is stored with the
                // context it was created in.
                int ctxIndex = referenceKeyManager.CreateKeyContext();
                // Only faces, edges, work points, vertices and work axes are handled; any other
                // entity leaves savedKey empty.
                if (entity is Inventor.Face)
                {
                    Inventor.Face entityObject = (Inventor.Face)entity;
                    entityObject.GetReferenceKey(ref savedKey, ctxIndex);
                    referenceKeyManager.SaveContextToArray(ctxIndex, ref savedContext);
                }
                else if (entity is Inventor.Edge)
                {
                    Inventor.Edge entityObject = (Inventor.Edge)entity;
                    entityObject.GetReferenceKey(ref savedKey, ctxIndex);
                    referenceKeyManager.SaveContextToArray(ctxIndex, ref savedContext);
                }
                else if (entity is Inventor.WorkPoint)
                {
                    Inventor.WorkPoint entityObject = (Inventor.WorkPoint)entity;
                    entityObject.GetReferenceKey(ref savedKey, ctxIndex);
                    referenceKeyManager.SaveContextToArray(ctxIndex, ref savedContext);
                }
                else if (entity is Inventor.Vertex)
                {
                    Inventor.Vertex entityObject = (Inventor.Vertex)entity;
                    entityObject.GetReferenceKey(ref savedKey, ctxIndex);
                    referenceKeyManager.SaveContextToArray(ctxIndex, ref savedContext);
                }
                else if (entity is Inventor.WorkAxis)
                {
                    Inventor.WorkAxis entityObject = (Inventor.WorkAxis)entity;
                    entityObject.GetReferenceKey(ref savedKey, ctxIndex);
                    referenceKeyManager.SaveContextToArray(ctxIndex, ref savedContext);
                }
                // An empty key means the entity type was unsupported or produced no key. In that
                // case neither attribute is written, and LoadDependency reads this as not found.
                if (savedKey.Length > 0)
                {
                    attrSet.Add(keyName, Inventor.ValueTypeEnum.kSafeArrayOfByteType, savedKey);
                    attrSet.Add(ctxName, Inventor.ValueTypeEnum.kSafeArrayOfByteType, savedContext);
                }
            }
            catch
            {
                //Do nothing
            }
        }
        #endregion
    }
}
