/*
 * View model for one geometry script, looked up by name in the GeometryTemplateManager singleton.
 * Most getters load details lazily through Refresh on first access. Refresh copies the tips,
 * engine, port count and parameters from the script and raises change notifications. Image and
 * DimImage query the manager on every read. Refresh runs once per instance, so changing ScriptName
 * later does not reload the cached details.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.ComponentModel;
using Autodesk.Infrastructure.ContentTools.Storage;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class GraphicsThumbnail : DataContextBase
    {
        /// <summary>
        /// Stores the name only; no lookup happens until a lazily loaded property is read.
        /// </summary>
        public GraphicsThumbnail(string scriptName)
        {
            m_scriptName = scriptName;
            m_initialized = false;
        }

        /// <summary>
        /// Set by Refresh; guards every lazy getter so the lookup runs once.
        /// </summary>
        private bool m_initialized;
        private string m_scriptName;
        private string m_Description;
        private string m_ToolTip;
        private string m_scriptEngine;
        private string m_p3dParametricScript;
        private int m_portCount;
        private List<ArrayOfScript.Script.Param> m_parameters;

        private void Refresh()
        {
            // Set before the lookup, so a missing script or an exception is not retried, and later
            // reads return null or 0.
            m_initialized = true;
            try
            {
                GeometryTemplateManager gtm = GeometryTemplateManager.Instance;
                ArrayOfScript.Script script = gtm.FindScript(m_scriptName);
                if (script != null)
                {
                    m_Description = script.ShortTip;
                    m_ToolTip = script.LongTip;
                    // A null or empty LongTip falls back to the script name, so ToolTip is
                    // non-empty whenever the script was found.
                    if (string.IsNullOrEmpty(m_ToolTip))
                    {
                        m_ToolTip = m_scriptName;
                    }
                    m_scriptEngine = script.ScriptEngine;
                    m_portCount = script.ConnPortNum;
                    // Starts equal to the script name; the setter can later replace it without
                    // notification.
                    m_p3dParametricScript = m_scriptName;
                    m_parameters = script.Params;
                    // Image is notified even though it is not cached, so bindings re-query the
                    // manager.
                    NotifyPropertyChanged("Description", "ToolTip", "Image", "ScriptEngine");
                }
            }
            catch (Exception)
            {
            }
        }

        public string ScriptName
        {
            get
            {
                return m_scriptName;
            }
            set
            {
                if (m_scriptName == value)
                {
                    return;
                }
                // m_initialized is not reset here, so Description, ToolTip and the other cached
                // values still describe the earlier script.
                m_scriptName = value;
                NotifyPropertyChanged("ScriptName");
            }
        }

        public string Description
        {
            get
            {
                if (!m_initialized)
                {
                    Refresh();
                }
                return m_Description;
            }
            set
            {
                if (m_Description == value)
                {
                    return;
                }
                m_Description = value;
                NotifyPropertyChanged("Description");
            }
        }

        public string ToolTip
        {
            get
            {
                if (!m_initialized)
                {
                    Refresh();
                }
                return m_ToolTip;
            }
            set
            {
                if (m_ToolTip == value)
                {
                    return;
                }
                m_ToolTip = value;
                NotifyPropertyChanged("ToolTip");
            }
        }

        /// <summary>
        /// Not cached; each read asks the manager for the preview of the current ScriptName.
        /// </summary>
        public ImageSource Image
        {
            get
            {
                return GeometryTemplateManager.Instance.GetPreviewImage(m_scriptName);
            }
        }

        public ImageSource DimImage
        {
            get
            {
                return GeometryTemplateManager.Instance.GetDimensionImage(m_scriptName);
            }
        }

        public string ScriptEngine
        {
            get
            {
                if (!m_initialized)
                {
                    Refresh();
                }
                return m_scriptEngine;
            }
            set
            {
                if (m_scriptEngine == value)
                {
                    return;
                }
                m_scriptEngine = value;
                NotifyPropertyChanged("ScriptEngine");
            }
        }


        public string P3dParametricScript
        {
            get
            {
                if (!m_initialized)
                {
                    Refresh();
                }
                return m_p3dParametricScript;
            }
            set
            {
                m_p3dParametricScript = value;
            }
        }


        public int PortCount
        {
            get
            {
                if (!m_initialized)
                {
                    Refresh();
                }
                return m_portCount;
            }
            set
            {
                // Unlike the string properties, this setter and those of P3dParametricScript and
                // Parameters raise no change notification.
                m_portCount = value;
            }
        }

        public List<string> ScriptParams
        {
            get
            {
                if (!m_initialized)
                {
                    Refresh();
                }
                // Builds a new list on each read; it is empty when the script had no parameters or
                // was not found.
                return m_parameters == null ? new List<string>() : m_parameters.ConvertAll(p => p.Name );
            }
        }
        
        public List<ArrayOfScript.Script.Param> Parameters
        {
            get
            {
                if (!m_initialized)
                {
                    Refresh();
                }
                // Returns the stored reference taken from the script's Params, so callers share
                // that list rather than a copy.
                return m_parameters;
            }
            set
            {
                m_parameters = value;
            }
        }

        public override string ToString()
        {
            return m_scriptName;
        }


        public bool IsSuperUserMode
        {
            get
            {
                // Reads the application-wide flag on every access.
                return App.Current.IsSuperUserMode;
            }
        }


        public bool IsEditable
        {
            get
            {
                if (!m_initialized)
                {
                    Refresh();
                }
                // Only the exact, case-sensitive engine name "IptParametric" makes a thumbnail
                // editable.
                return (this.ScriptEngine == "IptParametric");
            }
        }

    }
}
