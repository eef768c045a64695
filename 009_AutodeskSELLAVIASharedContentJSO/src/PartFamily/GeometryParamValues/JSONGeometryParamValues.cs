/*
 * Holds the geometry parameter values of one part record, keyed by parameter name, and mirrors
 * them into the owning part record's properties. SetDefault looks up a script by template name,
 * records each of its parameters in m_ParamDict and writes a starting value for each. SetValue is
 * the write path: with the special-geometry flag off, it accepts only names in m_ParamDict and
 * converts the value to the parameter's internal type; with the flag on, it passes any name and
 * value through unchanged. traverse and the indexer setter both go through SetValue.
 */
using Autodesk.Infrastructure.ContentTools.Storage;
using Script = Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.Script;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;


namespace Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.GeometryParamValues
{
    public class JSONGeometryParamValues : SELLAVIABaseJSON
    {
        private bool m_AllowSpezialGeometry;

        
        // script info properties for events and definition
        private Script m_metaData = null;

        private JSONPartRecord m_Owner = null;

        /// <summary>
        /// Filled only by SetDefault, so until a template is loaded and with special geometry off,
        /// every SetValue call returns false.
        /// </summary>
        private Dictionary<string, Script.Param> m_ParamDict = new Dictionary<string, Script.Param>();
        #region ctor
        public JSONGeometryParamValues()
        {
        }

        public JSONGeometryParamValues(Dictionary<string, object> dict) : base(dict)
        {}

        public JSONGeometryParamValues(JSONPartRecord owner, bool AllowSpezialGeometry)
        {
            if (owner != null)
            {
                Owner = owner;
            }
            this.m_AllowSpezialGeometry = AllowSpezialGeometry;
        }


        public JSONGeometryParamValues(bool AllowSpezialGeometry)
        {
            this.m_AllowSpezialGeometry = AllowSpezialGeometry;
        }
        public JSONGeometryParamValues(string GeometryParamTemplate, string targetUnit = null)
        {
            SetDefault(GeometryParamTemplate, targetUnit);
        }

        /// <summary>
        /// Loads template defaults only when an owner is given; with a null owner, the object stays
        /// empty and m_ParamDict has no entries.
        /// </summary>
        public JSONGeometryParamValues(JSONPartRecord owner, string GeometryParamTemplate)
        {
            if (owner != null)
            {
                Owner = owner;
                SetDefault(GeometryParamTemplate);
            }
        }
        #endregion

        public void SetDefault(string GeometryParamTemplate, string targetUnit = null)
        {
            if (string.IsNullOrEmpty(GeometryParamTemplate))
                return;

            m_metaData = GeometryTemplateManager.Instance.FindScript(GeometryParamTemplate);
            if (m_metaData == null)
                return;
            

            // The factor from the script's length unit to targetUnit is computed once and reused
            // for every length parameter.
            double conversionFactor = HelperUtils.UnitToUnit(m_metaData.LengthUnit, targetUnit, 1);
            
            foreach (Script.Param p in m_metaData.Params)
            {
                m_ParamDict[p.ParamName] = p;
                object vv = null;

                // Without a target unit, vv stays null, so each parameter is written as null
                // rather than its default. With a target unit, a LENGTH-typed default that parses
                // as an invariant-culture number is scaled; for example, "10" with a factor of
                // 25.4 becomes 254.0, while other defaults stay strings.
                if (targetUnit != null)
                {
                    // default with target unit
                    vv = p.DefaultValue;
                    double d;
                    if ( p.Type.StartsWith("LENGTH", StringComparison.InvariantCultureIgnoreCase) && double.TryParse(p.DefaultValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                        vv = (d * conversionFactor);
                
                }

                SetValue(p.ParamName, vv);
                         
            }
            
        }
    

        public bool SetValue(string key, object value, bool setAppliesToSize = false)
        {
            // Returns false without storing when the key is unknown and special geometry is off;
            // otherwise it returns true.
            if (!m_AllowSpezialGeometry && !m_ParamDict.ContainsKey(key))
                return false;
                        
            if (m_AllowSpezialGeometry)
                SetPropertyValue(key, value, setAppliesToSize);
            else
                SetPropertyValue(key, HelperUtils.ConvertValue(value, GetInternalFieldType(m_ParamDict[key].ParamType)), setAppliesToSize);

            return true;
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="name">The field name.</param>
        /// <param name="value">The value.</param>
        public override void SetPropertyValue(string name, object value, bool setOnlyGeometry = false)
        {
                 
            base.SetPropertyValue(name, value, false);

            if (Owner == null)
                return;
                  
            // Names the part record does not already hold are not added to it.
            IDictionary<string, object> d = ((JSONPartRecord)Owner).Properties;

            if (!setOnlyGeometry)
            {
            
                if (d.ContainsKey(name))
                {
                    // A null value is mirrored only when the name is not a known parameter or its
                    // parameter has no Expression, so null never overwrites an expression-driven
                    // value in the part record.
                    if (value != null || !m_ParamDict.ContainsKey(name) || string.IsNullOrEmpty(m_ParamDict[name].Expression))
                        d[name] = value;

                }
            }
        }

        /// <summary>
        /// Maps by the upper-cased type name: exactly INT to Int16, names starting BOOL to Boolean,
        /// STRING or ENUM to String, and anything else, LENGTH included, to Double. A null
        /// paramType throws on ToUpper.
        /// </summary>
        public static string GetInternalFieldType(string paramType)
        {
            string result = HelperUtils.GetInternalFieldType("Double");
            string pt = paramType.ToUpper();
            if (pt.Equals("INT"))
            {
                result = HelperUtils.GetInternalFieldType("Int16");
            }
            else if (pt.StartsWith("BOOL"))
            {
                result = HelperUtils.GetInternalFieldType("Boolean");
            }
            else if (pt.StartsWith("STRING") || pt.StartsWith("ENUM"))
            {
                result = HelperUtils.GetInternalFieldType("String");
            }
            return result;
        }

        /// <summary>
        /// The getter reads m_props directly, while the setter goes through SetValue, so an
        /// assignment may be rejected or converted and read back differently.
        /// </summary>
        public new object this[string key]
        {

            get { return m_props[key]; }
            set { SetValue(key, value); }
        }


        #region static properties
        [JsonIgnore]
        public JSONPartRecord Owner
        {
            get { return m_Owner; }
            set { m_Owner = value; }
        }
        #endregion

        [JsonIgnore]
        //Gets the Dictionary for further process or upload
        public SELLAVIADictionary<string, object> GeometryParamValuesToOutput
        {
            get
            {
               // Returns null when there are no properties; otherwise it returns a new dictionary
               // holding the same pairs.
               SELLAVIADictionary<string, object> dict = null;
                if (Properties != null && Properties.Count > 0)
                {
                    dict = new SELLAVIADictionary<string, object>();
                    foreach (KeyValuePair<string, object> kvp in Properties)
                        dict[kvp.Key] = kvp.Value;
                }
                return dict;
            }
        }

        /// <summary>
        /// Writes each entry through SetValue; if one throws, m_props is replaced by the node
        /// itself, though values already mirrored to the owner stay there.
        /// </summary>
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
