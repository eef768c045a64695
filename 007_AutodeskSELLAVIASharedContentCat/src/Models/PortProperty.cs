/*
 * Holds the non-size-related connection properties of one port as string pairs, for editing and
 * XML persistence. Values live in a SerializableDictionary that is created lazily. The list of
 * allowed names comes from the port schema of the owning family, or of the current family when no
 * owner is set, and is rebuilt whenever Parent changes. Equality and hashing compare the stored
 * values but skip "PortName", so two ports that differ only in name count as the same. isReduced
 * and isExpanded form a pair in which setting one true clears the other.
 */
using System;
using System.Collections;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.Port;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using System.Xml.Serialization;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    [System.Serializable()]
    public class PortProperty : IEquatable<PortProperty>
    {
        private SerializableDictionary m_portPropertyValues = null;        
        private ArrayList m_portPropertyNames;
        private PartFamilyTemplate m_Parent;
        private bool m_isReduced = false;
        private bool m_isExpanded = false;

        [System.Xml.Serialization.XmlIgnore]
        public ArrayList PortPropertyNames
        {
            get
            {
                // Built on first use and cached until Parent is reassigned.
                if (m_portPropertyNames == null)
                {
                    m_portPropertyNames = new ArrayList();
                    string className = null;
                    if (Parent != null)
                    {
                        className = Parent.FamilyJSON.FamilyClassDefinition.PortDefinitionName;
                    }
                    else
                    {
                        // Without an owner, the current catalog's current family is used. If any
                        // link in that chain throws, the generic connection definition from
                        // SchemaUtils is used instead.
                        try
                        {
                            className = CurrentCatalogTemplate.CurrentFamily.FamilyJSON.FamilyClassDefinition.PortDefinitionName;
                        }
                        catch (Exception)
                        {
                            className = SchemaUtils.ConnectionDefinition;
                        }
                    }
                    var portSchema = SchemaUtils.ActualSchema[className];
                    foreach (var param in portSchema.Properties)
                    {
                        // Size-related schema properties are left out of the names.
                        if(!param.Value.isSizeRelated)
                            m_portPropertyNames.Add(param.Key);
                    }
                }
                return m_portPropertyNames;
            }
        }

        public SerializableDictionary PortPropertyValues {
            get {
                    if (m_portPropertyValues == null)
                    {
                        m_portPropertyValues = new SerializableDictionary();
                    }
                return m_portPropertyValues;
            }
            set{
                    m_portPropertyValues = value;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public PartFamilyTemplate Parent
        {
            get
            {
                return m_Parent;
            }
            set
            {
                m_Parent = value;
                // Clears the cached names so they are rebuilt from the new owner's port schema.
                m_portPropertyNames = null;
            }
        }
        public string this[string name]
        {
            get
            {
                // A missing key reads as an empty string rather than throwing. The setter adds or
                // overwrites.
                if (!PortPropertyValues.TryGetValue(name, out var value))
                {
                    return string.Empty;
                }
                return value;
            }
            set
            {
                PortPropertyValues[name] = value;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        private bool IsEmpty => m_portPropertyValues == null || m_portPropertyValues.Count == 0;


        public bool isReduced
        {
            get
            {
                return m_isReduced;
            }
            set
            {
                m_isReduced = value;
                //two properties cannot true at the same time
                if(m_isReduced)
                {
                    isExpanded = false;
                }
            }
        }

        public bool isExpanded
        {
            get
            {
                return m_isExpanded;
            }
            set
            {
                m_isExpanded = value;
                 //two properties cannot true at the same time
                if(m_isExpanded)
                {
                    isReduced = false;
                }
            }
        }
        public PortProperty()
        {
            m_portPropertyValues = null; 
        }


        public PortProperty(PortProperty reference)
        {
            m_portPropertyValues = null;
            // Values are copied into a new dictionary, so edits to the copy don't reach the
            // reference. An empty reference leaves the copy's dictionary unset.
            if (!reference.IsEmpty)
            {
                m_portPropertyValues = new SerializableDictionary();
                foreach (var item in reference.PortPropertyValues)
                {
                    m_portPropertyValues[item.Key] = reference[item.Key];
                }
            }
            isReduced = reference.isReduced;
            isExpanded = reference.isExpanded;
            // Parent is assigned last, which also clears the cached names.
            Parent = reference.Parent;
        }

        public PortProperty(JSONPort reference,PartClassSchema portDef,PartFamilyTemplate parent)
        {
            m_portPropertyValues = null;
            Parent = parent;
            // A null port leaves the values unset. Otherwise each non-size-related schema property
            // gets the port's value as text, or an empty string when the port has none.
            if (reference != null)
            {
                m_portPropertyValues = new SerializableDictionary();
                foreach (var prop in portDef.Properties)
                {
                    // An exception while reading one property skips only that property; the rest
                    // are still stored.
                    try
                    {
                        if (!prop.Value.isSizeRelated)
                        {
                            if (reference[prop.Key] != null)
                            {
                                m_portPropertyValues[prop.Key] = reference[prop.Key].ToString();
                            }
                            else
                                m_portPropertyValues[prop.Key] = String.Empty;
                        }
                    }
                    catch(System.Exception)
                    {
                        
                    }
                }
            }
        }

        /// <summary>
        /// Combines the hashes of the stored keys and values, leaving out "PortName" as Equals does.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 0;
            foreach (var item in PortPropertyValues)
            {
                if (item.Key.Equals("PortName"))
                {
                    continue;
                }
                // Addition doesn't depend on order, so the same entries give the same hash
                // whatever order the dictionary yields them in. unchecked lets the sum wrap on
                // overflow.
                unchecked
                {
                    hash += item.Key.GetHashCode() * 31 + (item.Value?.GetHashCode() ?? 0);
                }
            }
            return hash;
        }
        public bool Equals(PortProperty other)
        {
            // If references are the same thay are the same
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            if (ReferenceEquals(other, null))
            {
                return false;
            }

            var temporaryPortProperty = other.PortPropertyValues;

            //do count comparison to make sure they own same count
            if (temporaryPortProperty.Keys.Count != PortPropertyValues.Keys.Count)
            {
                return false;
            }

            foreach (var item in m_portPropertyValues.Keys)
            {
                if (item.Equals("PortName"))
                {
                    continue;
                }
                // Example: {PortName "P1", Diam "10"} equals {PortName "P2", Diam "10"}. But {Diam
                // "10", Type "A"} and {Diam "10", Kind "A"} differ, because "Type" is missing on
                // the other side.
                if (!temporaryPortProperty.ContainsKey(item) ||
                    !m_portPropertyValues[item].Equals(other[item]))
                {
                    return false;
                }
            }

            //if we reach this point then the properties are equal
            return true;
        }

        public override bool Equals(Object port2)
        {
            return this.Equals(port2 as PortProperty);
        }

        public static bool operator ==(PortProperty port1, PortProperty port2)
        {
            // A null left side equals only a null right side. Otherwise Equals deals with a null
            // right side.
            if (ReferenceEquals(port1, null))
            {
                return ReferenceEquals(port2, null);
            }
            return port1.Equals(port2);
        }

        public static bool operator !=(PortProperty port1, PortProperty port2)
        {
            return !(port1 == port2);
        }
    }
}
