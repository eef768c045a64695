/*
 * Builds the candidate graphics scripts for the family in CurrentCatalogTemplate and tracks which
 * one is selected. _Refresh asks GeometryTemplateManager for scripts by family class name and,
 * optionally, the primary end type. It selects the thumbnail whose name matches the family's
 * P3DParamMode script. The list is built on the first read of GraphicsThumbnails. Refresh rebuilds
 * it, and setting ObeyEndType clears it so the next read rebuilds it.
 */
using System.Collections.Generic;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;
using Autodesk.SELLAVIASharedContent.JSONUtils.Config;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    using Autodesk.Infrastructure.ContentTools.Storage;

    public class GraphicsThumbnailContainer : DataContextBase
    {

        /// <summary>
        /// Rebuilds, then notifies, because _Refresh writes m_thumbnails directly and would
        /// otherwise only signal SelectedItem.
        /// </summary>
        public void Refresh()
        {
            _Refresh();
            NotifyPropertyChanged("GraphicsThumbnails", "HasEndType", "EndTypeFilterDescription");
        }

        private void _Refresh()
        {
            // When the current template is not a family, the list stays null and the selection is
            // cleared, so the GraphicsThumbnails getter retries on every read.
            List<GraphicsThumbnail> thumbnails = null;
            GraphicsThumbnail selectedThumbnail = null;
            PartFamilyTemplate family = CurrentCatalogTemplate.CurrentFamily;
            if (PartFamilyTemplate.IsFamily(family))
            {
                string scriptId = string.Empty;
                // Any other graphic mode leaves scriptId empty.
                P3DParamMode p3dGraphics = (family.GraphicMode as P3DParamMode);
                if (p3dGraphics != null)
                {
                    scriptId = p3dGraphics.ScriptName;
                }
                string name = family.PartFamilyClassName;

                string endType = string.Empty;
                // Valve actuators always list scripts of every end type, whatever ObeyEndType
                // says.
                if (this.ObeyEndType && (name != "ValveActuator"))
                {
                    endType = family.PrimaryEndType;
                }
                
                thumbnails = new List<GraphicsThumbnail>();
                GeometryTemplateManager gtm = GeometryTemplateManager.Instance;
                string[] scriptNames = gtm.GetScripts(name, endType);
                foreach (string scriptName in scriptNames)
                {
                    GraphicsThumbnail thumb = new GraphicsThumbnail(scriptName);
                    thumbnails.Add(thumb);
                    // If the manager returns a name twice, the later thumbnail wins the selection.
                    if (scriptName == scriptId)
                    {
                        selectedThumbnail = thumb;
                    }
                }
            }
            m_thumbnails = thumbnails;
            SelectedItem = selectedThumbnail;
        }

        /// <summary>
        /// Filtering by end type is on by default.
        /// </summary>
        bool m_obeyEndType = true;


        public GraphicsThumbnailContainer()
        {
        }

        public List<GraphicsThumbnail> GraphicsThumbnails {
            get
            {
                if (m_thumbnails == null)
                {
                    _Refresh();
                }
                return m_thumbnails;
            }
            set
            {
                if (m_thumbnails == value)
                {
                    return;
                }
                m_thumbnails = value;
                NotifyPropertyChanged("GraphicsThumbnails");
            }
        }

        private List<GraphicsThumbnail> m_thumbnails;
        private GraphicsThumbnail m_selectedItem;

        public GraphicsThumbnail SelectedItem
        {
            get
            {
                return m_selectedItem;
            }
            set
            {
                if (m_selectedItem == value)
                {
                    return;
                }
                m_selectedItem = value;
                NotifyPropertyChanged("SelectedItem");
            }
        }

        public bool ObeyEndType
        {
            get
            {
                return m_obeyEndType;
            }
            set
            {
                if (m_obeyEndType == value)
                {
                    return;
                }
                m_obeyEndType = value;
                // Drops the cache so the next read rebuilds with the new filter; SelectedItem
                // keeps its old value until then.
                m_thumbnails = null;
                NotifyPropertyChanged("ObeyEndType", "GraphicsThumbnails");
            }
        }

        public bool HasEndType
        {
            get
            {
                PartFamilyTemplate family = CurrentCatalogTemplate.CurrentFamily;
                // Checks ConnectionName rather than IsFamily or PrimaryEndType, so a null family
                // gives false.
                return (family != null) && !string.IsNullOrEmpty(family.ConnectionName);
            }
        }

        public string EndTypeFilterDescription
        {
            get
            {
                if (!PartFamilyTemplate.IsFamily(CurrentCatalogTemplate.CurrentFamily))
                    return null;

                UIPartFamilyPropertyConnection connection =
                    SchemaUtils.ActualSchema.ConfigSchemaType.UISpecification.PartFamilyProperties.Connection;
                // Inserts the schema's connection description into the localized format string.
                return string.Format(Resources.IDS_CONSTRAIN_BY_ENDTYPE_DESCRIPTION, connection.ConnectionDescription);
            }
        }
    }
    
}
