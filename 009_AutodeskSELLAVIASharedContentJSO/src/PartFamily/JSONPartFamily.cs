/*
 * Represents a part family as a keyed property store bound to a schema class definition, and
 * converts between raw parsed JSON and typed part, group, detail and geometry records.
 * ReadFromString deserializes the text and hands the embedded node to traverse, which resolves the
 * class definition from PartFamilyClassName, resets properties to schema defaults and then fills
 * them from the node. Typed views such as PartRecords, GroupRecords, DetailRecords and Geometry
 * are cached in fields and written back to the store, so later reads and output agree.
 * FamilyDataToOutput rebuilds a plain dictionary with a reference list, which WriteToFile,
 * WriteToStream and the copy constructor all serialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web.Script.Serialization;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.DetailRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.GroupRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.Port;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Newtonsoft.Json;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily
{
    /// <summary>
    /// Keeps values in two places: the property store reached through GetPropertyValue and
    /// SetPropertyValue, and typed lists cached in fields. Every typed setter writes its list back
    /// to the store, so code reading either side sees the same objects.
    /// </summary>
    public class JSONPartFamily : ACItem
    {
        /// <summary>
        /// Class definition for this family, assigned directly by the class-name constructor and by
        /// traverse, or resolved lazily from ClassName by FamilyClassDefinition.
        /// </summary>
        PartClassSchema m_classDef;

        /// <summary>
        /// Lazily built wrapper over m_props. ReadFromString sets it back to null so the next
        /// Properties read wraps the newly parsed dictionary instead of the old one.
        /// </summary>
        private ACItemDictionary m_acitemDict = null;
        public override IDictionary<string, object> Properties
        {
            get
            {
                // Built on first access only, so the same wrapper is returned until m_props is
                // replaced.
                if (m_acitemDict == null)
                {
                    m_acitemDict = new ACItemDictionary(m_props);
                }
                return m_acitemDict;
            }
        }

        //Constructors
        public JSONPartFamily()
        {
            // "Parts" matches the first path segment that GetUri writes. The null-conditional
            // leaves ContentDomain null when no schema definition is active.
            ContentType = "Parts";
            ContentDomain = SchemaDefinition.ActualSchemaDefinition.Get()?.ContentDomain;
        }

        public JSONPartFamily(JSONPartFamily other)
        {
            // Copies by serializing the other family's output dictionary and parsing it back, so
            // the new instance is built from freshly parsed dictionaries rather than sharing the
            // other's typed lists.
            string jsonData = JsonConvert.SerializeObject(other.FamilyDataToOutput, Formatting.None);
            ReadFromString(jsonData);
        }


        public JSONPartFamily(string partFamilyClassName)
        {
            // Order matters: the domain is set first, then the class definition is looked up
            // through Owner, and only then can SetDefault fill properties from that definition.
            ContentType = "Parts";
            ContentDomain = SchemaDefinition.ActualSchemaDefinition.Get()?.ContentDomain;
            m_classDef = Owner.GetClassDefinition(partFamilyClassName);
            this.SetDefault();
        }


        //Functions 
        public void SetDefault()
        {
            // Resets every non-size property to its schema default, converted to the declared
            // field type, or to null when the schema gives no default, so values from a previous
            // class definition don't survive. Nothing happens while no class definition can be
            // resolved.
            if (this.FamilyClassDefinition != null)
            {
                foreach (string propertyName in GlobalFamilyProperties) 
                {
                    object new_value = null;
                    // A name listed in GlobalFamilyProperties but absent from the definition is
                    // simply cleared.
                    if(this.FamilyClassDefinition.Properties.ContainsKey(propertyName))
                    {
                        new_value = this.FamilyClassDefinition.Properties[propertyName].DefaultValue;
                    }

                    if (new_value != null)
                    {
                        
                        SetPropertyValue(propertyName, HelperUtils.ConvertValue(new_value, this.FamilyClassDefinition.Properties[propertyName].FieldType), false);
                    }
                    else 
                    {
                        SetPropertyValue(propertyName, null, false);
                    }
                }

                // Assemblies hold their content in a Geometry node and other families in
                // PartRecords. The matching name is added to the global list so checked SetValue
                // calls accept it, and its value starts out empty.
                if (IsAssembly == true)
                {
                    m_globalFamilyProperties.Add("Geometry");
                    SetPropertyValue("Geometry", null, false);
                }
                else 
                {
                    m_globalFamilyProperties.Add("PartRecords");
                    SetPropertyValue("PartRecords", null, false);
                }

                // PartContentDomain follows the owning schema and is converted to the field type
                // the definition declares for it.
                if (this.Owner != null)
                {
                    SetPropertyValue("PartContentDomain", HelperUtils.ConvertValue((object)Owner.ContentDomain,
                     this.FamilyClassDefinition.Properties["PartContentDomain"].FieldType), false);
                }
                
                // The class name is written last, so it reflects the definition that supplied the
                // defaults above.
                SetPropertyValue("PartFamilyClassName", this.FamilyClassDefinition.Name, false);
            }
        }

        //SchemaDefinition for Part
        [JsonIgnore]
        public PartClassSchema FamilyClassDefinition
        {
            // Resolved on first read from the stored PartFamilyClassName through
            // SetFamilyClassDefinition, which also applies defaults. It stays null if the owner
            // knows no such class.
            get
            {
                if (m_classDef == null)
                {
                    SetFamilyClassDefinition();
                }
                return m_classDef;
            }
        }

        public void SetFamilyClassDefinition(PartClassSchema newSchema)
        {
            // This is a reference comparison. Passing the schema already in use skips SetDefault
            // and keeps current values, while any other schema, null included, is stored and
            // triggers a reset of the global properties to its defaults.
            if (m_classDef != newSchema)
            {
                m_classDef = newSchema;
                SetDefault();
            }
        }

        public void SetFamilyClassDefinition(string newClassName)
        {
            // Looks the name up in the owning schema definition, then goes through the same change
            // check as the overload above.
            PartClassSchema newSchema = Owner.GetClassDefinition(newClassName);
            SetFamilyClassDefinition(newSchema);
        }

        public void SetFamilyClassDefinition()
        {
            // Re-resolves using the class name already held in the property store.
            PartClassSchema newSchema = Owner.GetClassDefinition(ClassName);
            SetFamilyClassDefinition(newSchema);
        }

        /// <summary>
        /// Both lists are filled together by the GlobalFamilyProperties getter, which splits the
        /// definition's properties by their isSizeRelated flag.
        /// </summary>
        ArrayList m_globalFamilyProperties;
        ArrayList m_globalSizeProperties;
        [JsonIgnore]
        public ArrayList GlobalFamilyProperties
        {
            get
            {
                if (m_globalFamilyProperties == null)
                {
                    m_globalFamilyProperties = new ArrayList();
                    m_globalSizeProperties = new ArrayList();
                    foreach (var prop in FamilyClassDefinition.Properties)
                    {
                        // For example, a definition with A marked size-related and B not gives a
                        // family list of [B] and a size list of [A].
                        if (prop.Value.isSizeRelated == false)
                        {
                            m_globalFamilyProperties.Add(prop.Key);
                        }
                        else
                        {
                            m_globalSizeProperties.Add(prop.Key);
                        }
                    }
                }
                return m_globalFamilyProperties;
            }
        }

        [JsonIgnore]
        public ArrayList GlobalSizeProperties
        {
            get
            {
                if (m_globalSizeProperties == null)
                {
                    // The value is discarded; reading GlobalFamilyProperties is what fills
                    // m_globalSizeProperties, as a side effect.
                    var tmp = GlobalFamilyProperties;
                }

                return m_globalSizeProperties;
            }
        }

        [JsonIgnore]
        public string AssemblyBaseClass 
        {
            get {
                return FamilyClassDefinition.BaseClass;
            } 
        }
        [JsonIgnore]
        public bool IsAssembly
        {
            get {
                // Reads the schema's nullable assembly flag. SetDefault, IsEmpty and
                // FamilyDataToOutput all branch on it.
                return FamilyClassDefinition.isAssembly.Value;
            } 
        }

        [JsonIgnore]
        public bool IsAssemblyBase
        {
            get
            {
                // True when the class definition lists at least one assembly property.
                if (FamilyClassDefinition.AssemblyProperties.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        [JsonIgnore]
        public bool IsEmpty
        {
            // Emptiness depends on the kind of family. A missing class name counts as empty. An
            // assembly is empty without geometry or when any occurrence lacks a part family id, so
            // occurrences with ids "a" and "" make it empty. Any other family is empty without
            // part records.
            get 
            {
                //scenario 1: if the part family is empty
                if (String.IsNullOrEmpty(ClassName))
                {
                    return true;
                }

                //scenario 2: if this is an assembly part family
                if (IsAssembly)
                {
                    JSONGeometry temp_geometry = Geometry;

                    if (temp_geometry == null)
                    {
                        return true;
                    }
                    //if any of the occurrences don't have part family id assigned, it is also considered empty
                    foreach (var occurrence in temp_geometry.Keys)
                    {
                        JSONOccurrence o = temp_geometry[occurrence];
                        if (String.IsNullOrEmpty(o.PartFamilyId))
                        {
                            return true;
                        }
                    }
                }
                //scenario 3: if this is a non assembly part familly
                else
                {
                    // A null list and an empty list both count as empty here.
                    if (PartRecords == null || PartRecords.Count == 0)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Null-tolerant form of IsEmpty for callers that hold a possibly null reference.
        /// </summary>
        public static bool IsNullOrEmpty(JSONPartFamily partFamilyDefinition)
        {
            if (partFamilyDefinition == null)
                return true;
            else
                return partFamilyDefinition.IsEmpty;
        }

        //Sizes
        public JSONPartRecord AddSize(JSONPartRecord sizeRecord)
        {
            // The record is attached to this family before it is stored.
            sizeRecord.Owner = this;
            var recordList = this.PartRecords;

            // PartRecords is reassigned even when the list already exists, because the setter
            // writes the list back into the property store. A new list is created and stored on
            // first use.
            if (recordList == null)
            {
                recordList = new List<JSONPartRecord>();
                PartRecords = recordList;
            }
            else
            {
                PartRecords = recordList;
            }
            recordList.Add(sizeRecord);
            
            return sizeRecord;
        }

        public JSONPartRecord AddSize()
        {
            // Creates a record bound to this family and stores it through the overload above.
            JSONPartRecord newSize = new JSONPartRecord(this);
            return AddSize(newSize);
        }

        public JSONPartRecord getSize(Guid sizeId)
        {
            // Linear search that returns the first record whose PartSizeId matches, or null.
            foreach (var sizeRecord in PartRecords)
            {
                if (sizeRecord.PartSizeId == sizeId)
                {
                    return sizeRecord;
                }
            }
            return null;
        }

        public JSONPartRecord getSize(string sizeKey)
        {
            foreach (var sizeRecord in PartRecords)
            {
                // Prefix match where the first hit wins: asking for "10" also matches a record
                // keyed "100" if that record comes first in the list.
                if (sizeRecord.SizeKey.StartsWith(sizeKey))
                {
                    return sizeRecord;
                }
            }
            return null;
        }

        public List<JSONPartRecord> getPartsForThisSize(string sizeKey)
        {
            // Unlike getSize, this collects every record whose SizeKey begins with the given text,
            // in list order. An empty list means no match.
            List<JSONPartRecord> parts = new List<JSONPartRecord>();
            foreach (var part in PartRecords)
            {
                if (part.SizeKey.StartsWith(sizeKey))
                {
                    parts.Add(part);
                }
            }
            return parts;
        }

        [JsonIgnore]
        public ArrayList PartRecordsToOutput
        {
            get
            {
                // Stays null rather than empty when there are no part records, so the output
                // carries null for that key.
                ArrayList sizeRecords = null;
                if (this.PartRecords != null)
                {
                    sizeRecords = new ArrayList();
                    foreach (JSONPartRecord sizeRecord in PartRecords)
                    {
                        sizeRecords.Add(sizeRecord.PartSizeRecordToOutput);
                    }
                }
                return sizeRecords;
            }
        }

        [JsonIgnore]
        public Dictionary<string, object> GroupRecordsToOutput
        {
            get
            {
                // Groups are first rebuilt from the detail records, so the output mirrors the
                // current details rather than the groups that were read in.
                SyncGroupRecords();
                Dictionary<string, object> groups = null;
                if (this.GroupRecords != null)
                {
                    groups = new Dictionary<string, object>();
                    foreach (JSONGroupRecord group in GroupRecords)
                    {
                        // Unnamed groups and the group named "General" share the "General" key.
                        // For example, groups "" and "General" both land there, and the later one
                        // in the list replaces the earlier one.
                        if (string.IsNullOrEmpty(group.Name) || group.Name == "General")
                        {
                            groups["General"] = group.GroupRecordToOutput;
                        }
                        else
                        {
                            groups[group.Name] = group.GroupRecordToOutput;
                        }
                    }
                }
                return groups;
            }
        }

        [JsonIgnore]
        public Dictionary<string, object> DetailRecordsToOutput
        {
            get
            {
                // Null when there are no detail records. Entries are keyed by detail name, so of
                // two details with the same name only the later one is kept.
                Dictionary<string, object> details = null;
                if (this.DetailRecords != null)
                {
                    details = new Dictionary<string, object>();
                    foreach (JSONDetailRecord detail in DetailRecords)
                    {
                        details[detail.Name] = detail.DetailRecordToOutput;
                    }
                }
                return details;
            }
        }

        List<JSONPartRecord> m_PartSizeRecords = null;
        [JsonIgnore]
        public List<JSONPartRecord> PartRecords
        {
            get
            {
                if (m_PartSizeRecords == null)
                {
                    // After parsing, the stored value is an ArrayList of dictionaries. Each
                    // dictionary becomes a JSONPartRecord owned by this family. The typed list is
                    // then cached and written back, so later readers of the store see records
                    // rather than dictionaries.
                    object value = GetPropertyValue("PartRecords", (object)null);
                    if (value != null)
                    {
                        List<JSONPartRecord> tmp_records = value as List<JSONPartRecord>;
                        if (tmp_records == null)
                        {
                            ArrayList tmp_list = value as ArrayList;
                            tmp_records = new List<JSONPartRecord>();
                            foreach (var tmp in tmp_list)
                            {
                                JSONPartRecord record = new JSONPartRecord(tmp as Dictionary<string, object>);
                                record.Owner = this;
                                tmp_records.Add(record);
                            }
                            m_PartSizeRecords = tmp_records;
                            SetValue("PartRecords", m_PartSizeRecords, false);
                        }
                    }
                }
                return m_PartSizeRecords;
            }
            set
            {
                // Caches and stores the same list object, so later edits to it show in both views.
                // Assigning null clears both.
                m_PartSizeRecords = value;
                SetValue("PartRecords", m_PartSizeRecords, false);
            }
        }

        List<JSONGroupRecord> m_PartGroupRecords = null;
        [JsonIgnore]
        public List<JSONGroupRecord> GroupRecords
        {
            get
            {
                // Uses the same lazy conversion as PartRecords, except that groups arrive as a
                // dictionary keyed by group name. A missing node is replaced with a new empty
                // list, which is also written to the store.
                if (m_PartGroupRecords == null)
                {
                    object value = GetPropertyValue(kGeometryParamGroups, (object)null);
                    if (value != null)
                    {
                        List<JSONGroupRecord> tmp_records = value as List<JSONGroupRecord>;
                        if (tmp_records == null)
                        {
                            Dictionary<String, object> tmp_list = value as Dictionary<String, object>;
                            tmp_records = new List<JSONGroupRecord>();
                            foreach (var tmp in tmp_list)
                            {
                                JSONGroupRecord record = new JSONGroupRecord(tmp.Key, this, tmp.Value as Dictionary<string, object>);
                                record.Owner = this;
                                tmp_records.Add(record);
                            }
                            m_PartGroupRecords = tmp_records;
                            SetValue(kGeometryParamGroups, m_PartGroupRecords, false);
                        }
                    }
                    else
                    {
                        m_PartGroupRecords = new List<JSONGroupRecord>();
                        SetValue(kGeometryParamGroups, m_PartGroupRecords, false);
                    }
                }
                return m_PartGroupRecords;
            }
            set
            {
                m_PartGroupRecords = value;
                SetValue(kGeometryParamGroups, m_PartGroupRecords, false);
            }
        }

        //update the the groups record in case there are updates in detail records
        public void SyncGroupRecords()
        {
            // Rebuilds the group list from the detail records. Details sharing a GroupName merge
            // into one group that holds all their names and the lowest priority. For example,
            // details W ("Main Body", priority 3) and L ("Main Body", priority 1) give one group
            // named "MainBody", labelled "Main Body", with names {W, L} and priority 1. Without
            // details the existing groups are left alone.
            List<JSONDetailRecord> details = DetailRecords;
            if (details != null)
            {
                Hashtable combined_groups = new Hashtable();
                foreach (JSONDetailRecord detail in details)
                {
                    if (combined_groups.Contains(detail.GroupName))
                    {
                        JSONGroupRecord group_record = combined_groups[detail.GroupName] as JSONGroupRecord;
                        group_record.ParamNameSet.Add(detail.Name);
                        group_record.Priority = group_record.Priority > detail.Priority ? detail.Priority : group_record.Priority;
                    }
                    else
                    {
                        // The group key drops spaces, while the label keeps the original text.
                        JSONGroupRecord group_record = new JSONGroupRecord(detail.GroupName.Replace(" ", String.Empty), this);
                        group_record.ParamNameSet.Add(detail.Name);
                        group_record.Label = detail.GroupName;
                        group_record.ClassName = ClassName;
                        group_record.Priority = detail.Priority;
                        combined_groups[detail.GroupName] = group_record;
                    }
                }

                // Groups come out in Hashtable enumeration order, not in the order the details
                // were listed. The rebuilt list replaces the cached groups and is written back.
                m_PartGroupRecords = new List<JSONGroupRecord>();
                foreach (JSONGroupRecord group_record in combined_groups.Values)
                {
                    m_PartGroupRecords.Add(group_record);
                }

                SetValue(kGeometryParamGroups, m_PartGroupRecords, false);
            }
        }

        /// <summary>
        /// Works in the opposite direction to SyncGroupRecords. Each detail takes the label of the
        /// first group that lists its name, and details named in no group keep their GroupName.
        /// traverse calls it once both groups and details are loaded, whichever arrives first.
        /// </summary>
        private void UpdatePartDetailRecords()
        {
            List<JSONGroupRecord> groupRecords = GroupRecords;
            List<JSONDetailRecord> details = DetailRecords;
            if (details != null && groupRecords != null)
            {
                foreach (JSONDetailRecord detail in details)
                {
                    foreach (JSONGroupRecord group_record in groupRecords)
                    {
                        if (group_record.ParamNameSet.Contains(detail.Name))
                        {
                            detail.GroupName = group_record.Label;
                            break;
                        }
                    }
                }
            }
        }


        List<JSONDetailRecord> m_PartDetailRecords = null;
        [JsonIgnore]
        public List<JSONDetailRecord> DetailRecords
        {
            get
            {
                if (m_PartDetailRecords == null)
                {
                    // Details convert like groups, but a missing node leaves the cache null
                    // instead of creating an empty list. SyncGroupRecords and
                    // DetailRecordsToOutput both treat null as having no details.
                    object value = GetPropertyValue(kGeometryParamDetails, (object)null);
                    if (value != null)
                    {
                        List<JSONDetailRecord> tmp_records = value as List<JSONDetailRecord>;
                        if (tmp_records == null)
                        {
                            Dictionary<String, object> tmp_list = value as Dictionary<String, object>;
                            tmp_records = new List<JSONDetailRecord>();
                            foreach (var tmp in tmp_list)
                            {
                                JSONDetailRecord record = new JSONDetailRecord(tmp.Key, this, tmp.Value as Dictionary<string, object>);
                                record.Owner = this;
                                tmp_records.Add(record);
                            }
                            m_PartDetailRecords = tmp_records;
                            SetValue(kGeometryParamDetails, m_PartDetailRecords, false);
                        }
                    }
                }
                return m_PartDetailRecords;
            }
            set
            {
                m_PartDetailRecords = value;
                SetValue(kGeometryParamDetails, m_PartDetailRecords, false);
            }
        }

        JSONGeometry m_Geometry = null;
        [JsonIgnore]
        public JSONGeometry Geometry
        {
            get
            {
                if (m_Geometry == null)
                {
                    // A stored JSONGeometry is used as it is, while a raw dictionary from parsing
                    // is wrapped in a new JSONGeometry owned by this family. Either way the result
                    // is cached and written back.
                    object value = GetPropertyValue("Geometry", (object)null);
                    if (value != null)
                    {
                        JSONGeometry temp = value as JSONGeometry;

                        if (temp == null)
                        {
                            temp = new JSONGeometry(this, value as Dictionary<string, object>);
                        }
                        m_Geometry = temp;
                        SetPropertyValue("Geometry", m_Geometry, false);
                    }
                }
                return m_Geometry;
            }
            set
            {
                m_Geometry = value;
                SetPropertyValue("Geometry", m_Geometry, false);
            }
        }

        /// <summary>
        /// Maps each class property name to the geometry property it links to. Built once from the
        /// class definition, and left null when there is no definition.
        /// </summary>
        Dictionary<string, string> m_linkedGeometryProperties = null;
        [JsonIgnore]
        public Dictionary<string, string> linkedGeometryProperties
        {
            get
            {
                if (m_linkedGeometryProperties == null)
                {
                    if( this.FamilyClassDefinition != null && this.FamilyClassDefinition.Properties != null)
                    {
                        m_linkedGeometryProperties = new Dictionary<string,string>();

                        foreach (var property in FamilyClassDefinition.Properties)
                        {
                            // Properties with an empty or missing link are left out.
                            if (!String.IsNullOrEmpty(property.Value.linkedGeometryProperty))
                            {
                                m_linkedGeometryProperties[property.Key] = property.Value.linkedGeometryProperty;
                            }
                        }
                    }
                }
                return m_linkedGeometryProperties;
            }
        }
        /// <summary>
        /// Zero means not yet known, so the getter keeps rereading the first part record's port
        /// count until it gets a nonzero value.
        /// </summary>
        int m_PortCount = 0;
        public int PortCount
        {
            get
            {
                if (m_PortCount == 0)
                    m_PortCount = PartRecords[0].Ports.Count;
                return m_PortCount;
            }
            set
            {
                // The cached count is always updated, but the store only when the class already
                // has a PortCount property.
                m_PortCount = value;
                if (Properties.ContainsKey("PortCount"))
                {
                    SetPropertyValue("PortCount", value, false);
                }
            }
        }
        /// <summary>
        /// Uses the same zero-means-unknown caching as PortCount, read from the first record's
        /// connectors. A null connector list keeps the count at zero.
        /// </summary>
        int m_AssemblyConnectorCount = 0;
        public int AssemblyConnectorCount
        {
            get
            {
                if (m_AssemblyConnectorCount == 0)
                {
                    if(PartRecords[0].AssemblyConnectors != null)
                        m_AssemblyConnectorCount = PartRecords[0].AssemblyConnectors.Count;
                }
                return m_AssemblyConnectorCount;
            }
            set
            {
                m_AssemblyConnectorCount = value;
                if (Properties.ContainsKey("AssemblyConnectorCount"))
                {
                    SetPropertyValue("AssemblyConnectorCount", value, false);
                }
            }
        }

        public string SizeType
        {
            get
            {
                // SizeTypeKey names the property that holds the size type. Without that key, or
                // when the property is unset, the type is "Default".
                string sizeTypeKey = this.SizeTypeKey;
                if (sizeTypeKey != null)
                {
                    return this.GetPropertyValue<string>(sizeTypeKey, "Default");
                }
                return "Default";
            }
        }

        public List<NominalDiameterMapEntry> NominalDiameters
        {
            get 
            {
                // Filters the default map by this family's size type and primary unit. Returns
                // null when no primary unit can be worked out.
                if (PrimaryUnit != null)
                {
                    NominalDiameterMap map = DefaultSizeMap;
                    List<NominalDiameterMapEntry> byTypeAndUnit = map.GetByTypeAndUnit(SizeType, PrimaryUnit);

                    return map.GetByTypeAndUnit(SizeType, PrimaryUnit);
                }                
                return null;
            }
        }

        public NominalDiameterMap DefaultSizeMap
        {
            get
            {
                // Every read returns NominalDiameterMap.DefaultMap. BaseSizeList and SizeRange add
                // entries to it for port sizes missing under this family's type and unit.
                return NominalDiameterMap.DefaultMap;
            }
        }

        SELLAVIADictionary<string, object> m_BaseSizeList;
        [JsonIgnore]
        public SELLAVIADictionary<string, object> BaseSizeList
        {
            get
            {
                // Rebuilt when missing or when its count differs from the number of part records.
                // Records with a null base size are skipped, so the counts can differ, and the
                // list is then rebuilt on each read.
                if (m_BaseSizeList == null || m_BaseSizeList.Count != (PartRecords?.Count ?? 0))
                {
                    m_BaseSizeList = new SELLAVIADictionary<string, object>();

                    List<JSONPartRecord> records = this.PartRecords;
                    
                    if (records != null)
                    {
                        foreach (JSONPartRecord record in this.PartRecords)
                        {
                            if (record.Ports != null)
                            {
                                foreach (JSONPort temp_port in record.Ports)
                                {
                                    NominalDiameter temp_ND = temp_port.BaseSize;
                                    // Each port size is looked up by display text among this
                                    // family's nominal diameters. If it is absent, a new entry for
                                    // that size is added to the default map under the family's
                                    // size type.
                                    String displayName = temp_ND.ToDisplayString(this.DefaultSizeMap);

                                    //update default size map for NominalDiameter
                                    if (NominalDiameters.Find(e => e.NDDisplay == displayName) == null)
                                    {
                                        this.DefaultSizeMap.AddEntry(new NominalDiameterMapEntry(temp_ND), SizeType);
                                    }

                                }
                            }
                            // Only records with a base size are listed. They are keyed by SizeKey,
                            // so of two records with the same key only the later one is kept.
                            NominalDiameter base_size = record.BaseSize;
                            if (!base_size.IsNull)
                            {
                                m_BaseSizeList[record.SizeKey] = record;
                            }
                        }

                        // Ordering is left to the dictionary's own Sort.
                        m_BaseSizeList.Sort();
                    }
                }
                return m_BaseSizeList;
            }
            set
            {
                m_BaseSizeList = value;
            }
        }

        /// <summary>
        /// The result of comparing a port's size with the record's base size: smaller is Reduced,
        /// larger is Expanded and equal is Plain. NOMINALCOMPAREOPTIONCENTER is another name for
        /// Plain.
        /// </summary>
        public enum NominalCompareOption
        {
            Reduced = -1,
            Plain = 0,
            NOMINALCOMPAREOPTIONCENTER = Plain,
            Expanded = 1
        }

        /// <summary>
        /// Maps port numbers to compare options. It is filled only as a side effect of reading
        /// SizeRange.
        /// </summary>
        Dictionary<int, NominalCompareOption> m_SizePortDifference;
        public Dictionary<int, NominalCompareOption> SizePortDifference
        {
            get
            {
                if (m_SizePortDifference == null)
                {
                    // Reading SizeRange recomputes the map; the size tree it returns is dropped
                    // here.
                    var tmp = SizeRange;
                }

                return m_SizePortDifference;
            }
        }


        public string SizeTypeKey
        {
            // Returns null when no class definition resolves. The setter changes the class
            // definition object itself, not this family's stored properties.
            get { if (this.FamilyClassDefinition != null) { return this.FamilyClassDefinition.SizeTypeKey; } else { return null; } }
            set { this.FamilyClassDefinition.SizeTypeKey = value; }
        }

        [JsonIgnore]
        public SELLAVIADictionary<NominalDiameter, object> SizeRange
        {
            // Builds a tree of sizes in which each record's base size is a top-level key and each
            // further port's size nests one level deeper. For a three-port family, a record with
            // base 4 and ports 1 and 2 at 3 and 2 gives range[4][3][2] = an empty dictionary. A
            // single-port family just maps each base size to null. Returns null when there are no
            // part records.
            get
            {
                SELLAVIADictionary<NominalDiameter, object> range = null;

                if (PartRecords != null)
                {
                    range = new SELLAVIADictionary<NominalDiameter, object>();
                    //store reducer type,
                    m_SizePortDifference = new Dictionary<int, NominalCompareOption>();
                    // Cleared after the first record that has a base size, so only that record
                    // decides the compare option for each port.
                    bool firstPort = true;
                    foreach (JSONPartRecord record in PartRecords)
                    {
                        NominalDiameter temp_ND = record.BaseSize;
                        if (!temp_ND.IsNull)
                        {
                            SELLAVIADictionary<NominalDiameter, object> newDict = null;

                            if (range.ContainsKey(temp_ND))
                            {
                                newDict = range[temp_ND] as SELLAVIADictionary<NominalDiameter, object>;
                            }
                            else
                            {
                                //if the part family is single port, just add the size as the key and not adding anything to it
                                if (this.PortCount > 1)
                                {
                                    newDict = new SELLAVIADictionary<NominalDiameter, object>();
                                    range[temp_ND] = newDict;
                                }
                                else
                                {
                                    // A single-port family keeps only the base size as a key.
                                    range[temp_ND] = null;
                                }
                            }

                            for (int i = 1; i < this.PortCount; i++)
                            {
                                JSONPort temp_port = record.GetPort(i);
                                if (temp_port != null)
                                {
                                    NominalDiameter temp_subND = temp_port.BaseSize;
                                    if (!temp_subND.IsNull)
                                    {
                                        SELLAVIADictionary<NominalDiameter, object> newSubDict = null;

                                        if (newDict.ContainsKey(temp_subND))
                                        {
                                            newSubDict = newDict[temp_subND] as SELLAVIADictionary<NominalDiameter, object>;
                                        }
                                        else
                                        {
                                            //if the part family is single port, just add the size as the key and not adding anything to it
                                            if (this.PortCount > 1)
                                            {
                                                newDict[temp_subND] = newSubDict = new SELLAVIADictionary<NominalDiameter, object>();
                                            }
                                            else
                                            {
                                                newDict[temp_subND] = null;
                                            }
                                        }

                                        //update default size map for NominalDiameter
                                        NominalDiameterMap map = this.DefaultSizeMap;
                                        // Adds the port size to the default map when this family's
                                        // nominal diameters don't already contain its entry.
                                        if (! this.NominalDiameters.Contains(map.GetByND(temp_subND)) )
                                        {
                                            this.DefaultSizeMap.AddEntry(new NominalDiameterMapEntry(temp_subND), SizeType);
                                        }

                                        if (firstPort == true)
                                        {
                                            // Each port is compared with the record's base size,
                                            // not with the previous port, and any result other
                                            // than -1 or 1 counts as Plain. For example, base 4
                                            // with a port of 3 gives -1, so that port is marked
                                            // Reduced.
                                            int compare = temp_subND.CompareTo(temp_ND);
                                            if (compare == -1)
                                            {
                                                // also update reducer type
                                                m_SizePortDifference[temp_port.PortNumber] = NominalCompareOption.Reduced;
                                            }
                                            else if (compare == 1)
                                            {
                                                // also update reducer type
                                                m_SizePortDifference[temp_port.PortNumber] = NominalCompareOption.Expanded;
                                            }
                                            else
                                            {
                                                m_SizePortDifference[temp_port.PortNumber] = NominalCompareOption.Plain;
                                            }
                                        }

                                        // Moves one level down, so the next port's size is filed
                                        // under this one.
                                        newDict = newSubDict;
                                    }
                                }
                            }

                            firstPort = false;
                        }
                    }
                }

                return range;
            }
        }

        public string GeometryParamEngine
        {
            // GeometryParamEngine and GeometryParamTemplate together decide whether
            // FamilyDataToOutput adds a template folder dependency.
            get { return this.GetPropertyValue<string>("GeometryParamEngine", (string)null); }
            set { this.SetPropertyValue("GeometryParamEngine", value, false); }
        }
        public string GeometryParamTemplate
        {
            get { return this.GetPropertyValue<string>("GeometryParamTemplate", (string)null); }
            set { this.SetPropertyValue("GeometryParamTemplate", value, false); }
        }
        public string LengthUnit
        {
            get { return this.GetPropertyValue<string>(kLengthUnit, (string)null); }
            set { this.SetPropertyValue(kLengthUnit, value, false); }
        }
        public string PartCategory
        {
            get
            {
                // Always ends up returning the schema's category for the current class name. An
                // empty stored value, or one that differs, is overwritten with that category, so
                // reading this property can also change the store.
                var value = this.GetPropertyValue<string>("PartCategory", (string)null);

                var new_value = Owner.GetCategory(ClassName);

                if (String.IsNullOrEmpty(value) || !value.Equals(new_value))
                {
                    PartCategory = value = new_value;
                }

                return value;
            }
            set
            {
                this.SetPropertyValue("PartCategory", value, false);
            }
        }

        public string ClassName 
        {
            // The class name is stored under PartFamilyClassName, the same key that SetDefault and
            // traverse use.
            get { return this.GetPropertyValue<string>("PartFamilyClassName", (string)null); }
            set { this.SetPropertyValue("PartFamilyClassName", value, false); }
        }

        private String m_PrimaryUnit = null;
        [JsonIgnore]
        public String PrimaryUnit
        {
            get
            {
                // An empty unit counts as unset and is worked out again from the first port of the
                // first part record, falling back to LengthUnit. Once a non-empty unit is cached,
                // later record changes don't replace it.
                if (String.IsNullOrEmpty(m_PrimaryUnit))
                {
                    if (this.PartRecords != null && this.PartRecords.Count > 0)
                    {
                        m_PrimaryUnit = this.PartRecords[0].Ports[0].NominalUnit;
                    }
                    else
                    {
                        m_PrimaryUnit = this.LengthUnit;
                    }
                }
                return m_PrimaryUnit;
            }
            set
            {
                m_PrimaryUnit = value;
            }
        }
        [JsonIgnore]
        public String PrimaryPortEndType
        {
            get
            {
                // Every step is guarded, so a family without records or ports yields null.
                if (this.PartRecords != null && this.PartRecords.Count > 0 && this.PartRecords[0].Ports != null && this.PartRecords[0].Ports.Count > 0)
                {
                    return this.PartRecords[0].Ports[0].PortEndType;
                }

                return null;
            }
        }

        private bool m_isReduced = false;
        public bool isReduced
        {
            get
            {
                // True when any port of the first record differs in nominal diameter from its
                // first port, so diameters 4, 4 and 2 make it true. A true result stays cached
                // until the setter changes it, while false is worked out again on each read.
                if ( !m_isReduced && this.PartRecords != null && this.PartRecords.Count > 0 && this.PartRecords[0].Ports != null && this.PartRecords[0].Ports.Count > 0)
                {
                    double refND = this.PartRecords[0].Ports[0].NominalDiameter;
                    foreach(JSONPort temp_E in this.PartRecords[0].Ports)
                    {
                        if (refND != temp_E.NominalDiameter)
                        {
                            m_isReduced = true;
                            break;
                        }
                    }
                }

                return m_isReduced;
            }

            set
            {
                m_isReduced = value;
            }
        }

        public bool hasGraphic
        {
            // Reads the class definition's nullable graphic flag.
            get { return this.FamilyClassDefinition.hasGraphic.Value; }
        }
        public String ShortDescription
        {
            get { return this.GetPropertyValue<String>("ShortDescription", (string)null); }
            set { this.SetPropertyValue("ShortDescription", value, false); }
        }

        public string PartFamilyLocalName
        {
            get 
            {
                // Falls back to the global name when no local name is stored.
                var value =  this.GetPropertyValue<String>("PartFamilyLocalName", (string)null);
                if(String.IsNullOrEmpty(value))
                {
                    value = PartFamilyGlobalName;
                }
                return value;
            }
            
            set { this.SetPropertyValue("PartFamilyLocalName", value, false); }
        }

        public string PartFamilyGlobalName
        {
            get {return this.GetPropertyValue<String>("PartFamilyGlobalName", (string)null); }
            set { this.SetPropertyValue("PartFamilyGlobalName", value, false); }
        }

        public string DefaultGlobalName
        {
            // Display name "Elbow" with an id whose text starts "3f2a9c10-" gives "Elbow
            // (3f2a9c)", the first six characters of the id's default text form.
            get {return string.Format("{0} ({1})", this.FamilyClassDefinition.DisplayName, this.PartFamilyId.ToString().Substring(0,6)); }
        }

        public Guid PartFamilyId
        {
            // Guid.Empty is returned when no id is stored.
            get { return GetPropertyValue("PartFamilyId", Guid.Empty); }
            set { SetPropertyValue("PartFamilyId", value, false); }
        }

        Autodesk.SELLAVIASharedContent.JSONUtils.Schema.SchemaDefinition m_Owner;
        [JsonIgnore]
        public Autodesk.SELLAVIASharedContent.JSONUtils.Schema.SchemaDefinition Owner
        {
            get
            {
                // Resolved lazily through the setter, so the active schema's content domain is
                // copied onto the family at the same time.
                if (m_Owner == null)
                {
                    Owner = Autodesk.SELLAVIASharedContent.JSONUtils.Schema.SchemaDefinition.ActualSchemaDefinition.Get();
                }
                return m_Owner;
            }
            set
            {
                m_Owner = value;
                // Assigning null clears the owner but keeps the old ContentDomain.
                if ( value != null)
                {
                   ContentDomain = value.ContentDomain;
                }
            }
        }

        //Out put
        [JsonIgnore]
        public SELLAVIADictionary<string, object> FamilyDataToOutput
        {
            get
            {
                // Assembles a new dictionary for serialization. It holds the item-level attributes
                // copied from m_props, a converted copy of the embedded data, names and content
                // domain lifted to the top level, and a References list of every URI this family
                // depends on. Returns null when m_props is null.
                bool isAssembly = IsAssembly;

                SELLAVIADictionary<string, object> res = null;
                if (m_props != null)
                {
                    res = new SELLAVIADictionary<string, object>();

                    // copy the extended attributes
                    foreach (var key in ACItem.m_itemPropNames)
                    {
                        // Every item attribute name is copied, with null for names missing from
                        // m_props, so the output always has the full set of those keys.
                        object value = null;
                        m_props.TryGetValue(key, out value);
                        res.Add(key, value);
                    }

                    IDictionary<string, object> embedded = EmbeddedData;
                    // The embedded PartContentDomain takes precedence; otherwise the active
                    // schema's domain is used, both for the output and for every URI built below.
                    String tmp_ContentDomain = TryGetValue(embedded, "PartContentDomain") ?? Autodesk.SELLAVIASharedContent.JSONUtils.Schema.SchemaDefinition.ActualSchemaDefinition.Get().ContentDomain;
                    List<String> dependencyList = new List<string>();


                    string tmp_GeometryParamEngine = this.GeometryParamEngine;
                    // These engines depend on their template folder, split after the first two
                    // characters of the template name: template "AB1234" gives
                    // "/Parts/Templates/AB/1234/".
                    if (tmp_GeometryParamEngine == "IptParametric" ||
                    tmp_GeometryParamEngine == "IamParametric" ||
                    tmp_GeometryParamEngine == "IAssembly")
                    {
                        string tmp_GeometryParamTemplate = this.GeometryParamTemplate;
                        dependencyList.Add(string.Format("/Parts/Templates/{0}/{1}/", tmp_GeometryParamTemplate.Substring(0, 2),
                            tmp_GeometryParamTemplate.Substring(2)));
                    }
                    SELLAVIADictionary<String, object> tmp_embedded = new SELLAVIADictionary<string, object>();
                    res[kEmbeddedData] = tmp_embedded;


                    String tmp_className = ClassName;

                    // The keys are copied first because the output getters called in the loop,
                    // such as GroupRecordsToOutput through SyncGroupRecords, write values back
                    // with SetValue while the loop runs.
                    List<String> keyList = new List<String>(embedded.Keys);
                    foreach (var key in keyList)
                    {
                        object eValue = embedded[key];
                        if(key == "PartRecords")
                        {
                            // do not update the part records for assembly part families, 
                            // because the assembly part records would have something like port numbers, code handles them already
                            if(isAssembly == true)
                                continue;
                            eValue = this.PartRecordsToOutput;
                            tmp_embedded[key] = eValue;
                            // With 2D section export on, each size adds a dependency built by
                            // GetUri from the class name, the size id and the domain, with the
                            // ".A2DSections" extension.
                            if( this.FamilyClassDefinition.Export2DSection == true && PartRecords != null)
                            {
                                foreach (JSONPartRecord sizeRecord in PartRecords)
                                {
                                    dependencyList.Add(GetUri(tmp_className, sizeRecord.PartSizeId, tmp_ContentDomain, ".A2DSections"));
                                }
                            }                            
                        }
                        else if (key == kGeometryParamGroups)
                        {
                            // Groups and details are output only for non-assembly families that
                            // already have the node, and both are rebuilt from the typed lists
                            // rather than copied raw.
                            if ( (isAssembly == true ) || (eValue == null))
                                continue;
                            eValue = GroupRecordsToOutput;
                            tmp_embedded[key] = eValue;
                        }
                        else if (key == kGeometryParamDetails)
                        {
                            if ((isAssembly == true) || (eValue == null))
                                continue;
                            eValue = DetailRecordsToOutput;
                            tmp_embedded[key] = eValue;
                        }
                        else if (key == "Geometry")
                        {
                            // only assembly part families carry a geometry node
                            if (isAssembly == false)
                                continue;
                            // A typed geometry contributes its Properties and its dependencies,
                            // while a raw value is copied unchanged and adds none.
                            JSONGeometry geo = eValue as JSONGeometry;
                            if (geo != null)
                            {
                                tmp_embedded[key] = geo.Properties;
                                foreach (string occurrence in geo.Keys)
                                {
                                    JSONOccurrence component = geo[occurrence];
                                    if (component != null)
                                    {
                                        // The class name is the occurrence key up to the first
                                        // colon. Key "Elbow:2" with family id 77 and domain
                                        // "Metric" gives "/Parts/Metric/Elbow/77.ACItem", which is
                                        // added once however many occurrences share it.
                                        string tmp_uri = GetUri(occurrence.Split(':')[0], component.PartFamilyId, tmp_ContentDomain);
                                        // every Geometry/ child has its own part family and thus we need to add it to our dependency list
                                        if (!dependencyList.Contains(tmp_uri))
                                        {
                                            dependencyList.Add(tmp_uri);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                tmp_embedded[key] = eValue;
                            }

                        }
                        else
                        {
                            tmp_embedded[key] = eValue;
                        }

                    }
                    // Names and description are read from the converted embedded copy and stored
                    // as text, or as null when absent.
                    res[kGlobalName] = TryGetValue(tmp_embedded, "PartFamilyGlobalName");
                    res[kLocalName] = TryGetValue(tmp_embedded, "PartFamilyLocalName");
                    res[kLocalDescription] = TryGetValue(tmp_embedded, "ShortDescription");
                    res[kContentDomain] = tmp_ContentDomain;
                    // Reading Uri recomputes it from the class name and id.
                    res[kUri] = this.Uri;
                    // now add the compatible standard part design code
                    IList<String> names = res[kCompatibleStandards] as IList<String>;
                    // The design code is appended only when the copied compatible-standards value
                    // is a string list and the embedded data holds a code.
                    String codeName = TryGetValue(tmp_embedded, "CompatibleStandardDesignCode");
                    if (names != null && codeName != null)
                    {
                        names.Add(codeName);
                    }
                    // Each dependency becomes a one-entry object with a "Uri" key, in the order
                    // the dependencies were added.
                    res[kReferences] = dependencyList.ConvertAll(item =>
                    {
                        var uri = new Dictionary<string, string>();
                        uri["Uri"] = item;
                        return uri;
                    });
                }


                return res;
            }
        }

        /// <summary>
        /// Returns null for a missing key or a null value, and the value's text otherwise, so
        /// numbers and Guids come back as strings.
        /// </summary>
        private static string TryGetValue(IDictionary<string, object> dict, string key)
        {
            object value;
            if (!dict.TryGetValue(key, out value) || value == null)
            {
                return null;
            }
            return value.ToString();
        }

        //Reading from String 
        public override void ReadFromString(string jsonData)
        {
            
            // JavaScriptSerializer rejects input longer than MaxJsonLength, which defaults to
            // 2,097,152 characters. The limit is therefore raised to 1.25 times the input length,
            // so a 4,000,000-character document gets a limit of 5,000,000.
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            if (jsonData.Length > serializer.MaxJsonLength)
            {
                serializer.MaxJsonLength = Convert.ToInt32(jsonData.Length * 1.25);
            }
            Dictionary<String, object> tmp_temp = serializer.Deserialize<Dictionary<string, object>>(jsonData);
            
            // Only the embedded node is interpreted; the other top-level entries stay as parsed. A
            // missing or non-dictionary node makes traverse return at once.
            traverse(tmp_temp[kEmbeddedData] as IDictionary<string, object>);

            // The traversed (converted) embedded data is kept, and the wrapper is rebuilt over
            // the new dictionary so the top-level values read back as the document's.
            tmp_temp[kEmbeddedData] = EmbeddedData;
            // Replaces the whole store, so top-level values the previous m_props held are dropped
            // in favour of the parsed document.
            m_props = tmp_temp;
            m_acitemDict = null;
        }

        /// <summary>
        /// Interprets one embedded node. When the node has PartFamilyClassName, it resolves the
        /// class definition, resets properties to defaults and then applies each entry: records,
        /// groups and details become typed lists, and everything else goes through checked
        /// SetValue. Without that key the indexer throws, and the whole node is kept raw as
        /// EmbeddedData.
        /// </summary>
        void traverse(IDictionary<string, Object> node)
            {
                //base case
                if (node == null)
                {
                    return;
                }

                try // this is a standard part
                {
                    string tmp_class = node["PartFamilyClassName"].ToString();
                    // Assigned directly rather than through SetFamilyClassDefinition, so
                    // SetDefault below runs even when the same schema was already set.
                    m_classDef = Owner.GetClassDefinition(tmp_class);

                    this.SetDefault();
                
                    foreach (var temp_node in node)
                    {
                        string tempKey = temp_node.Key;
                        object tempValue = temp_node.Value;

                        if (tempKey.Equals("PartRecords"))
                        {
                            try
                            {
                                List<JSONPartRecord> tmp_list = new List<JSONPartRecord>();
                                // Each raw dictionary fills a record bound to this family's class.
                                // If the value is not a parsed list, the fallback below casts it
                                // directly, and a failed cast leaves PartRecords null.
                                foreach (Object tmp_part in node["PartRecords"] as ArrayList)
                                {
                                    Dictionary<string, object> tmp_partRecord = tmp_part as Dictionary<string, object>;

                                    JSONPartRecord tempPartRecord = new JSONPartRecord(this, tmp_class);
                                    tempPartRecord.traverse(tmp_partRecord);
                                tmp_list.Add(tempPartRecord);
                                }
                                PartRecords = tmp_list;
                            }
                            catch (Exception)
                            {
                                PartRecords = node["PartRecords"] as List<JSONPartRecord>;
                            }
                        }
                        else if (tempKey.Equals(kGeometryParamGroups))
                        {
                            try
                            {
                                Dictionary<String, object> groups = node[kGeometryParamGroups] as Dictionary<String, object>;

                                List<JSONGroupRecord> tmp_list = new List<JSONGroupRecord>();
                            if (groups != null)
                            {
                                foreach (var group in groups)
                                {
                                    JSONGroupRecord group_record = new JSONGroupRecord(group.Key, this, tmp_class);
                                    Dictionary<string, object> recordDict = group.Value as Dictionary<string, object>;
                                    group_record.traverse(recordDict);
                                    tmp_list.Add(group_record);
                                }
                            }
                            GroupRecords = tmp_list;
                            // Groups and details can appear in either order, and whichever arrives
                            // second triggers UpdatePartDetailRecords so the details take their
                            // group labels.
                            if (tmp_list.Count != 0 && m_PartDetailRecords != null)
                            {
                                UpdatePartDetailRecords();
                            }
                        }
                        catch (Exception)
                            {
                                GroupRecords = node[kGeometryParamGroups] as List<JSONGroupRecord>;
                            }
                        }
                        else if (tempKey.Equals(kGeometryParamDetails))
                        {
                            try
                            {
                                Dictionary<String, object> details = node[kGeometryParamDetails] as Dictionary<String, object>;

                                List<JSONDetailRecord> tmp_list = new List<JSONDetailRecord>();
                                if (details != null)
                                {
                                    foreach (var detail in details)
                                    {
                                        JSONDetailRecord detail_record = new JSONDetailRecord(detail.Key, this, tmp_class);
                                        Dictionary<string, object> recordDict = detail.Value as Dictionary<string, object>;
                                        detail_record.traverse(recordDict);
                                        tmp_list.Add(detail_record);
                                    }
                                }
                                DetailRecords = tmp_list;
                            if (tmp_list.Count != 0 && m_PartGroupRecords != null)
                            {
                                UpdatePartDetailRecords();
                            }
                        }
                            catch (Exception)
                            {
                                DetailRecords = node[kGeometryParamDetails] as List<JSONDetailRecord>;
                            }
                        }
                        else
                        {
                            // Keys outside the global family properties are dropped here, and
                            // accepted values are converted to the field type the class definition
                            // declares.
                            SetValue(tempKey, tempValue);
                        }
                    }

                }
                catch (Exception)// this is an assembly part
                {
                    // Any exception thrown inside the loop also ends up here, which stores the
                    // node raw after some values may already have been applied.
                    EmbeddedData = node;
                }
            }

        //Setters for Part Family Data
        public bool SetValue(string key, object value)
        {
            // A two-argument call binds to this overload rather than the one with the optional
            // parameter, and it always checks the key.
            return SetValue(key, value, true);
        }

        public bool SetValue(string key, object value, bool checkKey = true)
        {
            // With checkKey false, the value is stored as given under any key, without conversion.
            // The typed properties use this path.
            if (checkKey)
            {
                //filter out the non_global field also the geometry node.
                if (!GlobalFamilyProperties.Contains(key))
                {
                    return false;
                }

                SetPropertyValue(key, HelperUtils.ConvertValue(value, this.FamilyClassDefinition.Properties[key].FieldType), false);
            }
            else
            {
                SetPropertyValue(key, value, false);
            }
            return true;
        }

        public string SetOutputFolder(string path)
        {
            // Builds path, then ClassName as a subfolder, then PartFamilyId with ".ACItem". The
            // result is stored in FilePath and returned.
            FilePath = System.IO.Path.Combine(path, ClassName, PartFamilyId.ToString() + ".ACItem");
            return FilePath;
        }

        //write To file
        public override bool WriteToFile(string path)
        {
            // Serializes the same dictionary FamilyDataToOutput builds, indented, and passes the
            // text to the base WriteToFile overload.
            string UI_JSON = JsonConvert.SerializeObject(FamilyDataToOutput, Formatting.Indented);

            return WriteToFile(path, UI_JSON);
        }

        //write to stream
        static Encoding m_utf8NoBom = new UTF8Encoding(false);

        /// <summary>
        /// One serializer and one BOM-less UTF-8 encoding are shared by every WriteToStream call.
        /// </summary>
        static Newtonsoft.Json.JsonSerializer m_serializer = new Newtonsoft.Json.JsonSerializer();

        public void WriteToStream(Stream strm)
        {
            // Disposing the StreamWriter also closes the caller's stream, so the stream can't be
            // written to afterwards.
            using (StreamWriter sw = new System.IO.StreamWriter(strm, m_utf8NoBom))
            using (JsonWriter writer = new Newtonsoft.Json.JsonTextWriter(sw))
            {
                writer.Formatting = Newtonsoft.Json.Formatting.Indented;
                m_serializer.Serialize(writer, FamilyDataToOutput);

            }
        }

        public override string Uri
        {
            get
            {
                // Recomputed on every read from ClassName and PartFamilyId and also stored into
                // the base Uri, so the base value matches the last read.
                return base.Uri = GetUri(ClassName, PartFamilyId.ToString());
            }
        }

        public static string GetUri(string className, object partFamilyId, string contentDomain = null, string extension = null)
        {
            // Class "Elbow", id 77 and domain "Metric" give "/Parts/Metric/Elbow/77.ACItem". A
            // null domain falls back to the active schema's domain, and a null extension to
            // ".ACItem".
            return string.Format("/{0}/{1}/{2}/{3}{4}", "Parts",
                contentDomain ?? SchemaDefinition.ActualSchemaDefinition.Get().ContentDomain,
                className, partFamilyId.ToString(), extension ?? ".ACItem");
        }

    }
}
