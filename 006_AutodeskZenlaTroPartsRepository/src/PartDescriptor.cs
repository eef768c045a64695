/*
 * Builds cached lists and case-insensitive lookups of part properties and port properties for one
 * parts table, taking them from the table's columns and the attributes stored on those columns.
 * Initialize walks every column the table exposes, including columns owned by other tables, and
 * sorts each kept column into the part set or the port set by its PORTNAME attribute.
 * PartPropertyFromColumn turns one column and its attributes into a PartProperty. AddPartProperty
 * and RemovePartProperty change the table schema and then call Initialize again, so the cached
 * lists and dictionaries match the table. Initialize has to run before any method that reads
 * m_tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// Describes structure of the parts catalog(database(s) schema).
    /// </summary>
    internal class PartDescriptor
    {
        /// <summary>
        /// Initialize leaves these three geometry columns out of both the part set and the port
        /// set.
        /// </summary>
        static internal string GeometryDomainProp = "ContentDomain";
        static internal string GeometryNameProp = "ContentGeometryTemplate";
        static internal string GeometryDefinitionProp = "ContentGeometryParamDefinition";
        /// <summary>
        /// Column attribute names. PartPropertyFromColumn reads them and AddPartProperty writes
        /// some of them. A non-empty PORTNAME attribute marks a column as a port property.
        /// </summary>
        static internal string PORTATTRIBUTENAME = "PORTNAME";
        static internal string DEFAULTVALUE = "DEFAULTVALUE";
        static internal string CHARLENGTH = "CHARLENGTH";
        static internal string ADDEDPROPERTY = "ADDEDPROPERTY";
        static internal string ISHIDDENPROPERTY = "ISHIDDEN";
        static internal string ISREADONLYPROPERTY = "ISREADONLY";
        /// <summary>
        /// ISHIDDEN and ISREADONLY count as set only when their value equals this text, compared
        /// without regard to case.
        /// </summary>
        static internal string TRUEVALUE = "TRUE";

        /// <summary>
        /// Supplies the string table for display names and the event-firing switch used during the
        /// default-value backfill.
        /// </summary>
        private PartsRepository m_rep;
        private Autodesk.ZenlaTro.DataObjects.PnPTable m_tab;    // Could be any physical table
        // This is Collection of Part Properties. First are 
        // "business" Part Properties, then come
        // System Part Properties (Geometry Domain Name Param ...)
        private StringCollection m_propnames;
        // This is Collection of Port Properties. First are 
        // "business" Port Properties, then come
        // System Port Properties (Geometry Domain Name Param ...)
        private StringCollection m_portpropsnames;
        // This is Collection of Part Properties 
        // which are defined in this table ONLY.
        private StringCollection m_localpropnames;

        // name is not case sensitive
        private Dictionary<String, PartProperty> m_props;        // part properties dictionary

        // name is not case sensitive
        private Dictionary<String, PartProperty> m_portprops;    // ports properties dictionary

        /// <summary>
        /// m_tab stays null until Initialize is called.
        /// </summary>
        internal PartDescriptor(PartsRepository rep)
        {
            m_rep = rep;
            m_tab = null;
            m_propnames = new StringCollection();
            m_portpropsnames = new StringCollection();
            m_localpropnames = new StringCollection();
            // The OrdinalIgnoreCase comparer makes lookups ignore case, so "nominaldiameter" finds
            // the "NominalDiameter" entry.
            m_props = new Dictionary<String, PartProperty>(StringComparer.OrdinalIgnoreCase);
            m_portprops = new Dictionary<String, PartProperty>(StringComparer.OrdinalIgnoreCase);
        }

        internal void Initialize(Autodesk.ZenlaTro.DataObjects.PnPTable tab)
        {
            // New collections are created instead of clearing the old ones. A caller still holding
            // a collection from an earlier PropertyNames call keeps the old contents.
            m_propnames = new StringCollection();
            m_portpropsnames = new StringCollection();
            m_localpropnames = new StringCollection();
            m_props = new Dictionary<String, PartProperty>(StringComparer.OrdinalIgnoreCase);
            m_portprops = new Dictionary<String, PartProperty>(StringComparer.OrdinalIgnoreCase);

            foreach (Autodesk.ZenlaTro.DataObjects.PnPColumn col in tab.AllColumns)
            {
                // System columns and columns owned by the PnPBase table are never treated as
                // properties.
                if (!col.IsSystem)
                {
                    if (Autodesk.ZenlaTro.DataObjects.PnPDatabase.CompareIdentifiers(col.Table.Name,
                        Autodesk.ZenlaTro.DataObjects.PnPDatabase.PnPBase) != 0)
                    {
                        if (Autodesk.ZenlaTro.DataObjects.PnPDatabase.CompareIdentifiers(col.Name, GeometryDomainProp) != 0 &&
                            Autodesk.ZenlaTro.DataObjects.PnPDatabase.CompareIdentifiers(col.Name, GeometryNameProp) != 0 &&
                            Autodesk.ZenlaTro.DataObjects.PnPDatabase.CompareIdentifiers(col.Name, GeometryDefinitionProp) != 0)
                        {
                            // A non-empty PORTNAME attribute sends the column to the port set.
                            // Without it, the column is a part property.
                            string portname = tab.GetColumnAttribute(col.Name, PORTATTRIBUTENAME);
                	        if (String.IsNullOrEmpty(portname))
                	        {
                    		    m_propnames.Add(col.Name);
                    		    // Columns owned by another table reached through AllColumns go
                    		    // into the full name list but not into the local list.
                    		    if (Autodesk.ZenlaTro.DataObjects.PnPDatabase.CompareIdentifiers(col.Table.Name, tab.Name) == 0)
                    		    {
                                    m_localpropnames.Add(col.Name);
                    		    }
                    		    // If two columns share a name, the name list gets the name twice,
                    		    // but the dictionary keeps the definition built from the first
                    		    // column seen.
                    		    if (!m_props.ContainsKey(col.Name))
                    		    {
                    			    m_props.Add(col.Name, PartPropertyFromColumn(col));
                    		    }
                	        }
                	        else
                	        {
                    		    // NominalDiameter and NominalUnit are port columns that are also
                    		    // listed as part properties, so they appear in both sets. As in
                    		    // the branch above, the first column seen defines the property.
                    		    if (Autodesk.ZenlaTro.DataObjects.PnPDatabase.CompareIdentifiers(col.Name, "NominalDiameter") == 0 ||
                                    Autodesk.ZenlaTro.DataObjects.PnPDatabase.CompareIdentifiers(col.Name, "NominalUnit") == 0)
                    		    {
                                    m_propnames.Add(col.Name);
                                    if (!m_props.ContainsKey(col.Name))
                                    {
                                        m_props.Add(col.Name, PartPropertyFromColumn(col));
                                    }
                    		    }
                                // Each port column goes into the port set, including the two
                                // nominal columns that were also added as part properties.
                                m_portpropsnames.Add(col.Name);
                                if (!m_portprops.ContainsKey(col.Name))
                                {
                                    m_portprops.Add(col.Name, PartPropertyFromColumn(col)); 
                                }
                	        }
                        }
                    }
                }
            }
            // The table is stored only after the loop completes.
            m_tab = tab;
        }

        internal Autodesk.ZenlaTro.DataObjects.PnPTable Table
        {
            get { return m_tab; }
        }
        internal StringCollection PropertyNames
        {
            get { return m_propnames; }
        }
        internal StringCollection LocalPropertyNames
        {
            get { return m_localpropnames; }
        }
        internal StringCollection PortPropertyNames
        {
            get { return m_portpropsnames; }
        }

        /// <summary>
        /// Attributes are read from the column's owning table, which may differ from m_tab.
        /// DEFAULTVALUE is kept as a string, or as DBNull when empty. CHARLENGTH becomes 0 when it
        /// is missing or does not parse, because int.TryParse writes 0 on failure. For example,
        /// "40" gives 40 and "abc" gives 0.
        /// </summary>
        internal PartProperty PartPropertyFromColumn(Autodesk.ZenlaTro.DataObjects.PnPColumn col)
        {
            Autodesk.ZenlaTro.DataObjects.PnPTable tab = col.Table;
            object val = DBNull.Value;
            string strval = tab.GetColumnAttribute(col.Name, DEFAULTVALUE);
            bool add = false;
            if (!String.IsNullOrEmpty(strval))
            {
                val = (object)(strval);
            }
            strval = tab.GetColumnAttribute(col.Name, CHARLENGTH);
            int len = 0;
            if (!String.IsNullOrEmpty(strval))
            {
                int.TryParse(strval, out len);
            }
            // Any non-empty ADDEDPROPERTY value marks the property as added. Hidden and read-only
            // also need the value to match TRUE.
            strval = tab.GetColumnAttribute(col.Name, ADDEDPROPERTY);
            if (!String.IsNullOrEmpty(strval))
            {
                add = true;
            }
            strval = tab.GetColumnAttribute(col.Name, ADDEDPROPERTY);
            strval = tab.GetColumnAttribute(col.Name, ISHIDDENPROPERTY);
            bool hidden = false;
            if ( !String.IsNullOrEmpty(strval) && String.Compare(strval,TRUEVALUE,true) == 0 )
            {
                hidden = true;
            }
            strval = tab.GetColumnAttribute(col.Name, ISREADONLYPROPERTY);
            bool onlyread = false;
            if (!String.IsNullOrEmpty(strval) && String.Compare(strval, TRUEVALUE, true) == 0)
            {
                onlyread = true;
            }
            string dispname = String.Empty;
            // Uses the localized column name from the string table. It falls back to the column
            // name when there is no string table or no entry.
            if (m_rep.StringTable == null || 
                !m_rep.StringTable.FindLocalizedString(Autodesk.ZenlaTro.Common.AppStringTableReader.StringTableType.TABLECOLUMN,
                tab.Name, col.Name, ref dispname))
            {
                dispname = col.Name;
            }


            PartProperty ppr = new PartProperty(col.Name, col.ColumnType, len, val, add, hidden, onlyread, col.IsExpression, dispname);
            // Copies every column attribute onto the property, including the ones already read
            // above, so GetAttributeValue can return them.
            StringCollection attrnames = tab.GetColumnAttributeNames(col.Name);
            foreach (String attrname in attrnames)
            {
                string attrval = tab.GetColumnAttribute(col.Name, attrname);
                ppr.SetAttributeValue(attrname, attrval);
            }
            return ppr;
        }
        /// <summary>
        /// A length greater than MaxStringValueLength throws instead of producing a column.
        /// </summary>
        internal Autodesk.ZenlaTro.DataObjects.PnPColumn PartPropertyToColumn(PartProperty prop)
        {
            if (prop.Length > Autodesk.ZenlaTro.DataObjects.PnPDatabase.MaxStringValueLength)
            {
                throw new PartRepositoryException(ErrorStatus.PropertyLengthGtr255);
            }
            else
            {
                return new Autodesk.ZenlaTro.DataObjects.PnPColumn(prop.Name, prop.Type, prop.Length);
            }
        }
        
        /// <summary>
        /// With blocal true, only the table's own Columns are checked. Otherwise AllColumns,
        /// including inherited columns, is checked. The name must also be in the part dictionary,
        /// so a port, geometry or system column returns null. NominalDiameter and NominalUnit are
        /// the exception, because they are in both sets.
        /// </summary>
        internal PartProperty GetPartProperty(string propname, bool blocal)
        {
            bool bfound = false;
            if (blocal)
            {
                bfound = m_tab.Columns.Contains(propname);
            }
            else
            {
                bfound = m_tab.AllColumns.Contains(propname);
            }
            if (bfound)
            {
                bfound = m_props.ContainsKey(propname);
            }
            if (bfound)
            {
                return m_props[propname];
            }
            return null;
        }
        /// <summary>
        /// The steps run in order: reject duplicates, add the column, write its attributes and
        /// display name, backfill the default into existing rows, then rebuild the caches with
        /// Initialize.
        /// </summary>
        internal void AddPartProperty(PartProperty prop)
        {
            if (m_tab.AllColumns.Contains(prop.Name))
            {
                throw new PartRepositoryException(ErrorStatus.PropertyAlreadyDefined);
            }
            // Also rejects a name already used by a column in this table or in any table derived
            // from it.
            if (DerivedPropertyDefined(m_tab, prop.Name))
            {
                throw new PartRepositoryException(ErrorStatus.PropertyAlreadyDefinedInDerivedClass);
            }
            Autodesk.ZenlaTro.DataObjects.PnPColumn col = PartPropertyToColumn(prop);
            m_tab.Columns.Add(col);
            // This marker makes PartPropertyFromColumn report IsAdded for the column once
            // Initialize rereads it.
            m_tab.SetColumnAttribute(prop.Name, ADDEDPROPERTY, "TRUE");
            bool bsetDefVal = false;
            // Both null and DBNull mean there is no default. Any other value is stored through
            // ToString.
            if (prop.DefaultValue != null && prop.DefaultValue != DBNull.Value)
            {
                m_tab.SetColumnAttribute(prop.Name, DEFAULTVALUE, prop.DefaultValue.ToString());
                bsetDefVal = true;
            }
            if (prop.Length > 0)
            {
                m_tab.SetColumnAttribute(prop.Name, CHARLENGTH, prop.Length.ToString());
            }
            // DisplayName returns Name when no display name is set, so only a display name that
            // differs from the name gets stored. The string table is then flagged as modified.
            if ( !String.IsNullOrEmpty(prop.DisplayName) && prop.Name != prop.DisplayName)
            {
                m_tab.SetColumnAttribute(prop.Name, 
                    Autodesk.ZenlaTro.DataObjects.PnPDatabase.DisplayNameAttribute, prop.DisplayName);
                if (m_rep.StringTable != null)
                {
                    m_rep.StringTable.SetLocalizedString(Autodesk.ZenlaTro.Common.AppStringTableReader.StringTableType.TABLECOLUMN,
                            m_tab.Name, prop.Name, prop.DisplayName);
                    m_rep.StringTableModified = true;
                }
            }


            // Event firing is switched off while existing rows receive the default, and the
            // finally block restores the previous setting. Any exception during the backfill is
            // swallowed, so the property stays added even if some rows were not updated.
            if (bsetDefVal)
            {
                // Set column value of the parts to their default value
                // We do NOT want signal user about this action
                bool bprevstate = m_rep.EnableEventFiring;
                m_rep.EnableEventFiring = false;
                try
                {
                    Autodesk.ZenlaTro.DataObjects.PnPRow[] arow = m_tab.Select();
                    for (int i = 0; i < arow.Length; i++)
                    {
                        //take into account only new property
                        arow[i][prop.Name] = prop.DefaultValue;
                    }
                }
                catch
                {
                }
                finally
                {
                    m_rep.EnableEventFiring = bprevstate;
                }
            }


            // Rebuilds the lists and dictionaries so the new column shows up in them.
            Initialize(m_tab);
        }
        /// <summary>
        /// The column is removed from the table that owns it, which can be an ancestor of m_tab
        /// when the property is inherited.
        /// </summary>
        internal void RemovePartProperty(string name)
        {
            if (!m_tab.AllColumns.Contains(name))
            {
                throw new PartRepositoryException(ErrorStatus.PropertyDoesNotExist);
            }
            Autodesk.ZenlaTro.DataObjects.PnPColumn col = m_tab.AllColumns[name];
            Autodesk.ZenlaTro.DataObjects.PnPTable tab = col.Table;
            if (!tab.Columns.Remove(col))
            {
                throw new PartRepositoryException(ErrorStatus.FailedToRemoveProperty);
            }
            Initialize(m_tab);
        }
        /// <summary>
        /// Returns true as soon as the property is found in this table's own columns or,
        /// recursively, in any derived table looked up by name in the same database. Otherwise it
        /// returns false.
        /// </summary>
        internal bool DerivedPropertyDefined(Autodesk.ZenlaTro.DataObjects.PnPTable tab, string prop)
        {
            Autodesk.ZenlaTro.DataObjects.PnPDatabase db = tab.Database;
            if (tab.Columns.Contains(prop))
            {
                return true;
            }
            foreach (String derivetab in tab.DerivedTables)
            {
                Autodesk.ZenlaTro.DataObjects.PnPTable derivedtab = db.Tables[derivetab];
                if (DerivedPropertyDefined(derivedtab, prop))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// The name must be in the table's AllColumns and in the port dictionary. Otherwise the
        /// method returns null.
        /// </summary>
        internal PartProperty GetPortProperty(string propname)
        {
            bool bfound = false;
            bfound = m_tab.AllColumns.Contains(propname);
            if (bfound)
            {
                bfound = m_portprops.ContainsKey(propname);
            }
            if (bfound)
            {
                return m_portprops[propname];
            }
            return null;
        }
    }
}
