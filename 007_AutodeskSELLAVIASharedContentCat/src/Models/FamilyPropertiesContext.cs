/*
 * Exposes a part family template's family-level and per-port properties to data binding through
 * string-keyed indexers. FamilyPropertiesContext reads values from the family JSON held by its
 * PartFamilyTemplate. When a value changes, it writes to the JSON first and, only if that
 * succeeds, mirrors the string form into the template's OptionalProperties. It lazily builds one
 * FamilyPortPropertiesContext per port, and each one reads and writes the port at its index in the
 * first part record. A port write reaches every port when all ports are set to be the same. Change
 * notifications use "Item[]" so that bound indexer values refresh.
 */
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.Port;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    public class FamilyPropertiesContext : DataContextBase
    {
        /// <summary>
        /// Cached port contexts, built on the first read of Ports.
        /// </summary>
        private List<FamilyPortPropertiesContext> m_ports;

        public FamilyPropertiesContext(PartFamilyTemplate parent)
        {
            Parent = parent;
        }

        public bool AllPortsSame
        {
            get
            {
                // Reports false when the template has no optional properties, rather than
                // throwing.
                return Parent.OptionalProperties != null
                    && Parent.OptionalProperties.BSetAllPortSame;
            }
            set
            {
                if (Parent.OptionalProperties == null) return;
                // Assigning the current value does nothing, so no change notification fires.
                if (Parent.OptionalProperties.BSetAllPortSame == value) return;
                if(value)
                {
                    var ports = Ports;
                    int n = ports.Count;
                    // With no ports, turning the flag on leaves it unchanged and raises no
                    // notification.
                    if (n < 1) return;
                    var template = ports[0]; // the current port is the reference
                    for(int i=1; i < n; ++i)
                    {
                    }
                }
                // The flag is stored through the template's own property rather than on
                // OptionalProperties directly.
                Parent.BSetAllPortSame = value;
                NotifyPropertyChanged("AllPortsSame");
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="System.Object"/> with the specified property name.
        /// </summary>
        public object this[string propName]
        {
            get
            {
                // Templates that are not families expose no family properties, so reads return
                // null.
                if (!Parent.IsAFamily) return null;
                var schema = Parent.FamilyJSON.FamilyClassDefinition.Properties[propName];
                if (schema != null)
                {
                    try
                    {
                        // A property known to the schema but absent from the JSON reads as null
                        // through the caught KeyNotFoundException.
                        return Parent.FamilyJSON.Properties[propName];
                    }
                    catch (KeyNotFoundException )
                    {
                        return null;
                    }
                }
                return null;
            }

            set
            {
                var schema = Parent.FamilyJSON.FamilyClassDefinition.Properties[propName];
                // Unknown and size-related properties are ignored, matching the
                // FamilyOptionalProperties constructor, which never copies size-related values
                // into FamilyProps.
                if ((schema == null) || schema.isSizeRelated)
                    return;

                var temp = this[propName];
                if (!object.Equals(temp, value))
                {
                    // The JSON is updated first; FamilyProps is touched only if SetValue accepts
                    // the value.
                    if (Parent.FamilyJSON.SetValue(propName, value))
                    {
                        string sval = (value==null) ? null : value.ToString();
                        // A null or empty value removes the key instead of storing an empty
                        // string, so clearing a value drops it from FamilyProps entirely.
                        if (!string.IsNullOrEmpty(sval))
                        {
                            Parent.OptionalProperties.FamilyProps[propName] = sval;
                        }
                        else
                        {
                            Parent.OptionalProperties.FamilyProps.Remove(propName);
                        }

                        Parent.FamilyJSONDirty = true;
                        // An assembly context that matches this property is rebuilt from the
                        // template so it picks up the new value.
                        if (Parent.isAssembly)
                        {
                            AssemblyContext assemblyParams = Parent.AssemblyContext;
                            if (assemblyParams != null && assemblyParams.IsMatchProperty(propName))
                            {
                                Parent.AssemblyContext = new AssemblyContext(Parent);
                            }
                        }
                        Parent.NotifyRefresh();
                        // "Item[]" is the name that bindings watch for indexer changes.
                        NotifyPropertyChanged("Item[]");
                    }
                }
            }
        }

        public List<FamilyPortPropertiesContext> Ports
        {
            get
            {
                // Built once from PortCount; a later change to the port count is not reflected
                // until Ports is reassigned.
                if (m_ports == null)
                {
                    int n = Parent.PortCount;
                    m_ports = new List<FamilyPortPropertiesContext>(Parent.PortCount);
                    for (int i = 0; i < n; ++i)
                    {
                        m_ports.Add(new FamilyPortPropertiesContext(this, i));
                    }
                }
                return m_ports;
            }
            set
            {
                if (m_ports == value) return;
                m_ports = value;
                NotifyPropertyChanged("Ports");
            }
        }

        public PartFamilyTemplate Parent
        {
            get;
            set;
        }
    }

    public class FamilyPortPropertiesContext : DataContextBase
    {
        private PartClassSchema m_portSchema;

        public FamilyPortPropertiesContext(FamilyPropertiesContext parent, int index)
        {
            Parent = parent;
            // The port schema is resolved only when a connection definition name exists; both
            // indexers look properties up in it.
            var portDef = SchemaUtils.ConnectionDefinition;
            if (!string.IsNullOrEmpty(portDef))
            {
                m_portSchema = CurrentCatalogTemplate.Template.Schema[portDef];
            }
            Index = index;
        }

        public JSONPartRecord PartRecord
        {
            get
            {
                var familyDefinition = Parent.Parent.FamilyJSON;
                int n = familyDefinition.PartRecords.Count;
                // Returns null when the family JSON has no part records.
                if (n < 1) return null; // Invalid JSON?
                return familyDefinition.PartRecords[0];
            }
        }

        public JSONPort Port
        {
            get
            {
                // Ports always come from the first part record, so Index must be below that
                // record's port count.
                return PartRecord.Ports[this.Index];
            }
        }

        public object this[string propName]
        {
            get
            {
                PropertyDescription descr;
                // Properties outside the port schema, and size-related ones, read as null.
                if (!m_portSchema.Properties.TryGetValue(propName, out descr)
                || descr.isSizeRelated)
                    return null;

                return Port[propName];
            }
            set
            {
                PropertyDescription descr;
                if (!m_portSchema.Properties.TryGetValue(propName, out descr)
                || descr.isSizeRelated)
                    return;

                FamilyOptionalProperties optProps = Parent.Parent.OptionalProperties;
                var temp = this[propName];
                if (!object.Equals(temp, value))
                {
                    // The range is [bottomIndex, topIndex). With all ports the same and PortCount
                    // 3, it covers ports 0, 1 and 2; otherwise, for Index 1, it covers only port
                    // 1.
                    int bottomIndex = 0;
                    int topIndex = Parent.Parent.PortCount; // exclusive
                    if (!optProps.BSetAllPortSame)
                    {
                        bottomIndex = this.Index;
                        topIndex = bottomIndex + 1;
                    }
                    string sval = value == null ? null : value.ToString();
                    for (int i = bottomIndex; i < topIndex; ++i)
                    {
                        // A port's PortProps entry is updated only when its JSON port accepts the
                        // value, so PortProps needs an entry for every index in range.
                        if (PartRecord.Ports[i].SetValue(propName, value))
                        {
                            optProps.PortProps[i][propName] = sval;
                        }
                    }
                    // Only this port context raises the notification, even when the write reached
                    // other ports.
                    NotifyPropertyChanged("Item[]");
                }
            }
        }
        public bool isReduced
        {
            // Both flags read and write the matching PortProperty entry, and their setters notify
            // only on an actual change.
            get { return Parent.Parent.OptionalProperties.PortProps[Index].isReduced; }
            set
            {
                var old = isReduced;
                if (old == value) return;
                Parent.Parent.OptionalProperties.PortProps[Index].isReduced = value;
                NotifyPropertyChanged("isReduced");
            }
        }
        public bool isExpanded
        {
            get { return Parent.Parent.OptionalProperties.PortProps[Index].isExpanded; }
            set
            {
                var old = isExpanded;
                if (old == value) return;
                Parent.Parent.OptionalProperties.PortProps[Index].isExpanded = value;
                NotifyPropertyChanged("isExpanded");
            }
        }
        private void assignFrom(FamilyPortPropertiesContext other)
        {
            FamilyOptionalProperties optProps = Parent.Parent.OptionalProperties;
            foreach (var pair in m_portSchema.Properties)
            {
                var descr = pair.Value;
                string propName = pair.Key;
            }
        }
        public FamilyPropertiesContext Parent
        {
            get;
            set;
        }
        /// <summary>
        /// Position of this port both in the first part record's Ports and in PortProps.
        /// </summary>
        public int Index
        {
            get;
            set;
        }
    }
}
