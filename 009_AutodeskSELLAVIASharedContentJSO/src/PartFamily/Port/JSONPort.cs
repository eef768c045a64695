/*
 * Represents one port of a part record as a property bag whose allowed keys come from a port class
 * schema, reached through Owner.Owner.Owner and indexed by schema name. GlobalPortProperties and
 * SizePortProperties split that schema's properties into non-size and size-related keys, each list
 * starting with PortNumber. SetValue stores only keys found in either list, converted to the
 * schema's field type, and SetDefault fills every key. Equality ignores identifying keys, while
 * CalcPortIdKeyName joins the visible or required non-GUID values into the string that seeds the
 * port GUID.
 */
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter;
using Newtonsoft.Json;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.Port
{
    public class JSONPort : SELLAVIABaseJSON, IEquatable<JSONPort>
    {

        private int m_PortNo = -1;
        
        
        // internal schema of the dependent object
        private PartClassSchema m_PortDef = null;
        // dictionary readonly
        private ArrayList m_globalPortProperties = null;
        // dictionary readonly
        private ArrayList m_sizePortProperties = null;

        private bool m_IsAssemblyConnector = false;

        private JSONPartRecord m_Owner = null;

        #region ctor
        /// <summary>
        /// Owner is still null at this point, so SetDefault is never called here and the port
        /// starts empty, as it does with the dictionary constructor.
        /// </summary>
        public JSONPort()
        {
            if(Owner != null)
            {
                SetDefault();
            }
        }
        /// <summary>
        /// With a null owner, nothing is set, and PortNumber later resolves to 1.
        /// </summary>
        public JSONPort(Int32 portNumber, JSONPartRecord owner)
        {
            if (owner != null)
            {
                Owner = owner;
                PortNumber = portNumber;
                SetDefault();
            }
        }

        public JSONPort(Int32 portNumber, JSONPartRecord owner, bool isAssemblyConnector = false)
        {
            if (owner != null)
            {
                Owner = owner;
                PortNumber = portNumber;
                // Set before SetDefault so the schema lookup can pick the AssemblyConnector
                // definition.
                IsAssemblyConnector = isAssemblyConnector;
                SetDefault();
            }
        }
        #endregion

        #region static properties

        [JsonIgnore]
        public Int32 PortNumber
        {
            get
            {
                // A value below 1 means unset and is replaced once and cached. An owner holding 3
                // ports gives 5 (count plus 2); no owner or no ports list gives 1. Once resolved,
                // the number does not change as more ports are added.
                if (m_PortNo < 1)
                {
                    if (Owner != null && Owner.Ports != null)
                    {
                        m_PortNo = Owner.Ports.Count + 2; // this is really the upcoming portnumber,
                        // not the last inprogress number
                        // not the count of ports
                    }
                    else
                    {
                        m_PortNo = 1;
                    }
                }
                return m_PortNo;
            }
            set
            {
                m_PortNo = value;
            }
        }

        [JsonIgnore]
        public PartClassSchema PortClassDefinition
        {
            get
            {
                // For assembly connectors, the AssemblyConnector schema is tried first, and a
                // failed lookup is swallowed. A null result falls through to the family's port
                // definition name, which needs the full owner chain or throws. The result is
                // cached, so changing IsAssemblyConnector afterwards has no effect.
                if (m_PortDef == null && IsAssemblyConnector){
                    try
                    {
                        m_PortDef = Owner.Owner.Owner["AssemblyConnector"];
                    }
                    catch (Exception) { }
                }

                if (m_PortDef == null)
                {
                    m_PortDef = Owner.Owner.Owner[Owner.Owner.FamilyClassDefinition.PortDefinitionName];
                }
                return m_PortDef;
            }
        }
        #endregion

        #region static methods


        public void SetDefault()
        {
            // Global keys take the schema default, with null when there is none; size-related keys
            // are set to null. PortNumber in either list gets the resolved port number.
            foreach (string keyField in GlobalPortProperties)
            {
                if (keyField.Equals("PortNumber"))
                {
                    SetValue(keyField, PortNumber);
                }
                else
                {
                    object defaultValue = PortClassDefinition.Properties[keyField].DefaultValue;

                    if (defaultValue != null)
                    {
                        SetValue(keyField, defaultValue);
                    }
                    else
                    {
                        SetValue(keyField, null);
                    }
                }
            }

            foreach (string keyField in SizePortProperties)
            {
                if (keyField.Equals("PortNumber"))
                {
                    SetValue(keyField, PortNumber);
                }
                else
                {
                    SetValue(keyField, null);
                }
            }
        }

        #endregion

        [JsonIgnore]
        public ArrayList GlobalPortProperties
        {
            get
            {
                // Builds both lists in one pass over the schema and caches them; a schema property
                // named PortNumber would appear twice in its list.
                if (m_globalPortProperties == null)
                {
                    m_globalPortProperties = new ArrayList { "PortNumber" };
                    m_sizePortProperties = new ArrayList { "PortNumber" };
                    foreach (var item in PortClassDefinition.Properties)
                    {
                        if (!item.Value.isSizeRelated)
                        {
                            m_globalPortProperties.Add(item.Key);
                        }
                        else
                        {
                            m_sizePortProperties.Add(item.Key);
                        }
                    }
                }
                return m_globalPortProperties;
            }
        }

        [JsonIgnore]
        public ArrayList SizePortProperties
        {
            get
            {
                if (m_sizePortProperties == null)
                {
                    // Read only for its side effect of building m_sizePortProperties.
                    ArrayList temp = GlobalPortProperties;
                }
                return m_sizePortProperties;
            }
        }

        public bool SetValue(string key, object value)
        {
            // Keys outside both lists are ignored, yet the method still returns true, so the
            // result never signals a rejection.
            if (GlobalPortProperties.Contains(key) || SizePortProperties.Contains(key))
            {
                SetPropertyValue(key, HelperUtils.ConvertValue(value, PortClassDefinition.Properties[key].FieldType));
            }
            return true;
        }


        [JsonIgnore]
        public bool IsAssemblyConnector{
            get { return this.m_IsAssemblyConnector; }
            set { this.m_IsAssemblyConnector = value; }
        }

        [JsonIgnore]
        public string PortName
        {
            get
            {
                return GetPropertyValue<string>("PortName", string.Empty);
            }
        }

        [JsonIgnore]
        public string NominalUnit
        {
            get
            {
                string sizekey = "NominalUnit";
                try
                {
                    // The unit key comes from the UnitType of the configured size property. If any
                    // step of that chain throws, the key stays NominalUnit, and "in" is passed as
                    // the fallback value.
                    sizekey = PortClassDefinition.Properties[Owner.Owner.Owner.ConfigSchemaType.SizeDefinition].UnitType;
                }
                catch (Exception) { }
                return GetPropertyValue<string>(sizekey, "in");
            }
        }

        [JsonIgnore]
        public double NominalDiameter
        {
            get
            {
                string sizekey = "NominalDiameter";
                try
                {
                    // Uses the configured size definition name as the key, falling back to
                    // NominalDiameter when the chain throws and passing -1 as the fallback value.
                    sizekey = Owner.Owner.Owner.ConfigSchemaType.SizeDefinition;
                }
                catch (Exception) { }
                return GetPropertyValue<double>(sizekey, -1d);
            }
        }

        [JsonIgnore]
        public double NominalHeight
        {
            get
            {
                string sizekey = "NominalHeight";
                try
                {
                    sizekey = Owner.Owner.Owner.ConfigSchemaType.SizeHeightDefinition;
                }
                catch (Exception) { }
                // When the resolved height key is null, the height is 0 without any lookup.
                if (sizekey != null)
                {
                    return GetPropertyValue<double>(sizekey, 0d);
                }
                return 0;

            }
        }

        [JsonIgnore]
        public string PortEndType
        {
            get
            {
                return GetPropertyValue<string>("PortEndType", string.Empty);
            }
        }

        [JsonIgnore]
        public new object this[string name]
        {
            // This read-only indexer hides the base one, so writes through a JSONPort reference
            // must use SetValue; the fallback passed is an empty string.
            get { return GetPropertyValue<object>(name, string.Empty); }
        }

        public JSONPort(Dictionary<string, object> dict) : base(dict)
        {
        }


        /// <summary>
        /// Returns a constant, because Equals compares only this port's non-identifying keys; ports
        /// that Equals calls equal therefore always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }

        public static bool operator ==(JSONPort port1, JSONPort port2)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(port1, port2))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)port1 == null) || ((object)port2 == null))
            {
                return false;
            }

            return port1.Equals(port2);
        }

        public static bool operator !=(JSONPort port1, JSONPort port2)
        {
            return !(port1 == port2);
        }

        public bool Equals(JSONPort other)
        {
            // If both are null, or both are same instance, return true.
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // If one is null, but not both, return false.
            if (((object)other == null))
            {
                return false;
            }



            // Only keys held by this port are checked, skipping port number, name, id, position
            // and direction, so two ports that differ only in those values are equal. Values are
            // compared by ToString, so 2 and "2" match.
            foreach (string key in m_props.Keys)
            {
                if ((!key.Equals("PortNumber")) && (!key.Equals("PortName")) && (!key.Equals("PortId"))
                    && (!key.Equals("PortPosition")) && (!key.Equals("PortDirection")))
                {
                    if (this[key] == null && other[key] != null)
                    {
                        return false;
                    }
                    else if (this[key] != null && other[key] == null)
                    {
                        return false;
                    }
                    else if (this[key] != null && other[key] != null && !this[key].ToString().Equals(other[key].ToString()))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public override bool Equals(object obj)
        {
            // An argument that is not a JSONPort becomes null and compares unequal.
            return this.Equals(obj as JSONPort);
        }

        [JsonIgnore]
        public JSONPartRecord Owner
        {
            get { return m_Owner; }
            set { m_Owner = value; }
        }


        /// <summary>
        /// Creates a GUID from the owning part family's GUID and the identifying port values.
        /// </summary>
        /// <returns>Guid based on identifying port features</returns>
        public Guid CalcPortId()
        {
            // Seeds the id with the PartFamilyId reached through Owner.Owner, so both owners must
            // be set.
            return (CalcPortId(Owner.Owner.PartFamilyId,this));
        }

        /// <summary>
        /// Creates a GUID from the given base GUID and the identifying port values.
        /// </summary>
        /// <returns>Guid based on identifying port features</returns>
        public Guid CalcPortId(Guid baseguid)
        {
            return CalcPortId(baseguid, this);
        }
        public static Guid CalcPortId(Guid baseguid, JSONPort ppRecord)
        {
            return HelperUtils.CalcGuid(baseguid, CalcPortIdKeyName(ppRecord));
        }

        public static string CalcPortIdKeyName(JSONPort ppRecord)
        {
            string sName = string.Empty;

            string delimiter = "|";

            // Skips GUID-typed fields, and hidden fields unless they are required. For example,
            // included values "DN" and "50" give "|DN|50|", and a port with no included values
            // gives "|".
            foreach (KeyValuePair<string, object> kv in ppRecord.Properties)
            {
                PropertyDescription PropertyDescription = ppRecord.PortClassDefinition.Properties[kv.Key];
                bool isRequired = PropertyDescription.isRequired;
                bool isHidden = PropertyDescription.isHidden;
                bool isReadOnly = PropertyDescription.isReadOnly;
                string sFieldType = PropertyDescription.FieldType;
                string sValueTyp = HelperUtils.kTypeGuid;

                if (!PropertyDescription.FieldType.Equals(HelperUtils.kTypeGuid))
                {
                    if (!PropertyDescription.isHidden || PropertyDescription.isRequired)
                    {
                        string myString = ppRecord.GetPropertyValue<string>(kv.Key, string.Empty);
                        if (myString == null)
                        {
                            myString = string.Empty;
                        }
                        sName = sName + delimiter + myString.ToString();
                    }
                }
            }
            sName = sName + delimiter;

            return sName;
        }

        [JsonIgnore]
        // Gets remaining output values without exclusion constraints
        public SELLAVIADictionary<string, object> PortToOutput
        {
            get
            {
                SELLAVIADictionary<string, object> dict = null;
                // Returns null only when Properties is null; otherwise it returns a new dictionary
                // with the same pairs, which may be empty.
                if (Properties != null)
                {
                    dict = new SELLAVIADictionary<string, object>();
                    foreach (KeyValuePair<string, object> kvp in Properties)
                    {
                        string part = kvp.Key;
                        object value = kvp.Value;
                        dict[part] = value;
                    }
                }
                return dict;
            }

        }

        [JsonIgnore]
        public NominalDiameter BaseSize
        {
            get
            {
                // Builds a new size object on every read, repeating the owner-chain lookups for
                // unit, diameter and height and reading the family's SizeType.
                return new NominalDiameter(NominalUnit, NominalDiameter, NominalHeight, Owner.Owner.SizeType);
            }
        }

        public void traverse(Dictionary<string, object> node)
        {
            if (node != null)
            {
                try
                {
                    foreach (KeyValuePair<string, object> field in node)
                    {
                        string param = field.Key;
                        object value = field.Value;
                        // Keys outside both property lists are dropped by SetValue; an exception
                        // during conversion replaces m_props with the node itself.
                        SetValue(param, value);
                    }
                }
                catch (Exception)
                {
                    m_props = node;
                }
            }
        }
    }
}
