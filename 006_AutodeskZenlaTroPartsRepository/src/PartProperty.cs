using System;
using System.Collections.Generic;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// Represents Part Property (catalog attibute) definition.
    /// </summary>
    public class PartProperty
    {
        private string m_name;
        private string m_displayName;
        private Type m_type;
        private int m_length;
        private object m_defaultValue;
        private bool m_added;
        private bool m_hidden;                  // Hidden in Edit property dlg
        private bool m_onlyread;                // Read only in Edit property  dlg
        private bool m_isexpression;
        private Dictionary<string, string> m_attrs;

        /// <summary>
        /// Public constructor.
        /// </summary>
        public PartProperty()
        {
            m_name = String.Empty;
            m_type = typeof(String);
            // Default length is 255 characters, with a string type and a DBNull default.
            m_length = 255;
            m_defaultValue = DBNull.Value;
            m_added = false;
            m_hidden = false;
            m_onlyread = false;
            m_displayName = String.Empty;
            m_isexpression = false;
            // Attribute names are looked up case-insensitively.
            m_attrs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Public constructor.
        /// </summary>
        public PartProperty(string name, Type type, int len, object defaultVal)
        {
            m_name = name;
            m_type = type;
            m_length = len;
            m_defaultValue = defaultVal;
            // This public constructor marks the property as added, which makes it suitable for
            // passing to AddPartProperty.
            m_added = true;
            m_hidden = false;
            m_onlyread = false;
            m_displayName = String.Empty;
            m_isexpression = false;
            m_attrs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }
        /// <summary>
        /// Used when reading existing columns, where every flag comes from column attributes.
        /// </summary>
        internal PartProperty(string name, Type type, int len, object defaultVal,
            bool added, bool hidden, bool onlyread, bool isexpression, string dispName)
        {
            m_name = name;
            m_type = type;
            m_length = len;
            m_defaultValue = defaultVal;
            m_added = added;
            m_hidden = hidden;
            m_onlyread = onlyread;
            m_displayName = dispName;
            m_isexpression = isexpression;
            m_attrs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }


        /// <summary>
        /// Physical name of a catalog attribute (database column name).
        /// </summary>
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        /// <summary>
        /// Display name of the property; the physical name is used when none is set.
        /// </summary>
        public string DisplayName
        {
            // An empty display name falls back to the physical name, so this never returns an
            // empty string while Name is set.
            get
            {
                if (String.IsNullOrEmpty(m_displayName))
                {
                    return m_name;
                }
                else
                {
                    return m_displayName;
                }
            }
            set { m_displayName = value; }
        }

        /// <summary>
        /// Data Type of the property (one of the standard properties).
        /// </summary>
        public Type Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// Length of the property value depending from the data type of defined property.
        /// </summary>
        public int Length
        {
            get { return m_length; }
            set { m_length = value; }
        }

        /// <summary>
        /// Default value depending from the data type of the defined property.
        /// </summary>
        public object DefaultValue
        {
            get { return m_defaultValue; }
            set { m_defaultValue = value; }
        }

        /// <summary>
        /// A flag whether this property was added to the part class.
        /// </summary>
        public bool IsAdded
        {
            get { return m_added; }
            set { m_added = value; }
        }

        /// <summary>
        /// A flag is used (in Edit property dialog) to mark property as hidden.
        /// </summary>
        public bool IsHidden
        {
            get { return m_hidden; }
            set { m_hidden = value; }
        }

        /// <summary>
        /// A flag is used (in Edit property dialog) to mark property as readonly.
        /// </summary>
        public bool IsReadOnly
        {
            get { return m_onlyread; }
            set { m_onlyread = value; }
        }

        /// <summary>
        /// A flag whether the db column is an expression.
        /// </summary>
        public bool IsExpression
        {
            get { return m_isexpression; }
            set { m_isexpression = value; }
        }

        /// <summary>
        /// A name-value pair which can hold some metadata about the part.
        /// </summary>
        public string GetAttributeValue(string attrname)
        {
            // Returns null for an unknown attribute name.
            string val;
            if (m_attrs.TryGetValue(attrname, out val))
            {
                return val;
            }
            return null;
        }

        /// <summary>
        /// Overwrites any existing value for the same name, which is case-insensitive.
        /// </summary>
        internal void SetAttributeValue(string attrname, string val)
        {
            m_attrs[attrname] = val;
        }
    }

}
