using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using System;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration
{
    /*
     Expected file structure..
    {
        "Definition": {
            "#": {
                "Description": "#",
                "ToolTip": "Nominal bore",
                "Type": "Count",
                "UIOrderNo": 14,
                "isResult": false
            }
        },
        "Data": {
            "Default": {
                "Default": [
                    {
                        "#": "6",
                        "Half Depth Cylinder Height": "0.125",
                        "Half Depth Cylinder Radius": "0.09375",
                        "Preferred Size": true,
                        "Row Name": "6",
                        "Thread Depth": "0.09",
                        "Thread Diameter": "0.105",
                        "Thread Pitch": "0.0125",
                        "Through Hole Diameter": "0.09",
                        "Thru Stud Hole Centerline to Edge Distance": "0.525",
                        "Tube Cylinder Radius": "0.09",
                        "arrowSize": "1.375",
                        "baffleCenterToEdgeDistance": "0.525",
                        "baffleRadius": "0.09375",
                        "elementId": -1,
                        "height": "0.25",
                        "nominalSize": "1"
                    }
                ]
            }
        }
    }
    */


    public class EnumerationDeclaration : SELLAVIABaseJSON
    {
        /// <summary>
        /// Enumeration tables read from the Definition and Data JSON: Data is grouped by type, then
        /// by unit, each holding rows of cells.
        /// </summary>
        public EnumerationDeclaration()
        {
            m_croot = null;
        }
        public EnumerationDeclaration(string path)
        {
            // Prevent missing initialization of internals
            m_croot = null;

            if (!String.IsNullOrEmpty(path))
            {
                ReadFromFile(path);
            }
        }

        /// <summary>
        /// Lookup order: the requested type, then "Default", then the first non-empty type; a
        /// non-empty match is also cached as the current unit table for getByUnit.
        /// </summary>
        public Dictionary<string, EnumerationUnitData> getByType(string type = "Default")
        {
            if (string.IsNullOrEmpty(type))
            {
                type = "Default";
            }
            if (m_enumerationByType == null)
            {
                return null;
            }
            // m_lastType is updated even when the requested type is not found, so a later reload
            // uses it.
            this.m_lastType = type; // Update the last used type

            // Try to get enumeration..
            Dictionary<string, EnumerationUnitData> result = null;
            if (m_enumerationByType.TryGetValue(type, out result) && result != null && result.Count > 0)
            {
                // Setup the enumeration units..
                m_enumerationByUnit = result;
                return result;
            }
            if (m_enumerationByType.TryGetValue("Default", out result) && result != null && result.Count > 0)
            {
                // Setup the enumeration units as the "Default"
                m_enumerationByUnit = result;
                return result;
            }

            // See if we can find an alternative..
            foreach (string key in m_enumerationByType.Keys)
            {
                if (m_enumerationByType.TryGetValue(key, out result) && result != null && result.Count > 0)
                {
                    // Setup the enumeration units..
                    m_enumerationByUnit = result;
                    break;
                }
            }

            // No result found..
            return result;
        }

        /// <summary>
        /// Falls back in the same way as getByType: the requested unit, then "Default", then the
        /// first unit with rows.
        /// </summary>
        public EnumerationUnitData getByUnit(string unit = "Default")
        {
            if (string.IsNullOrEmpty(unit)) // Prevent null calls
            {
                unit = "Default";
            }

            // If no unit data set, get from last used..
            if (m_enumerationByUnit == null)
            {
                this.getByType(this.m_lastType); // loads the enumeration based on the last fetched type
            }

            // Try to obtain enumeration for unit..
            EnumerationUnitData result = null;
            if (m_enumerationByUnit != null)
            {
                if (m_enumerationByUnit.TryGetValue(unit, out result) && result != null && !result.IsNull)
                {
                    // Return the enumeration for the unit..
                    return result;
                }
                if (m_enumerationByUnit.TryGetValue("Default", out result) && result != null && !result.IsNull)
                {
                    // Return the enumeration["Default"] for the unit..
                    return result;
                }
                // Try to find alternatives..
                foreach (string key in m_enumerationByUnit.Keys)
                {
                    if (m_enumerationByUnit.TryGetValue(key, out result) && result != null && !result.IsNull)
                    {
                        break;
                    }
                }
            }

            // No result found..
            return result;
        }
        public EnumerationUnitData this[string type, string unit]
        {
            get
            {
                // Get the enumeration type..
                Dictionary<string, EnumerationUnitData> enumerationByUnit = this.getByType(type);
                if (enumerationByUnit != null)
                {
                    return this.getByUnit(unit);
                }
                return null;
            }
        }
        public EnumerationUnitData this[string unit]
        {
            get
            {
                return this.getByUnit(unit);
            }
        }
        public System.Array Types
        {
            get
            {
                return m_enumerationByType == null ? null : m_enumerationByType.Keys.ToArray();
            }
        }

        public System.Array Keys
        {
            get
            {
                return m_enumerationByUnit == null ? null : m_enumerationByUnit.Keys.ToArray();
            }
        }

        // @function    : ResultKey
        // @summary     :
        //  Return the name of the key which is specified as isResult==true
        //
        public string ResultKey
        {
            get
            {
                if (EnumerationDefintion() == null)
                {
                    return this.m_ResKey;
                }

                // if the lazy loader has been invoked but no filter keys set, then loop thru..
                if (m_ResKey == null && !m_ResKeyChecked)
                {
                    // None found? Let's search
                    foreach (KeyValuePair<string, BaseEnumerationDefinition> kvp in EnumerationDefintion())
                    {
                        if (kvp.Value.isResult)
                        {
                            this.m_ResKey = kvp.Key;
                            break;
                        }
                    }

                    // Set the filter key checked flag..
                    m_ResKeyChecked = true;
                }
                return this.m_ResKey;
            }
        }

        // @function    : FilterKeys
        // @summary     :
        //  Return the name of the keys which are specified as isFilter==true
        //
        public ArrayList FilterKeys
        {
            get 
            {
                if (EnumerationDefintion() == null)
                {
                    return this.m_FilterKeys;
                }

                // if the lazy loader has been invoked but no filter keys set, then loop thru..
                if (m_FilterKeys == null && !m_FilterKeysChecked)
                {
                    // None found? Let's search
                    foreach (KeyValuePair<string, BaseEnumerationDefinition> kvp in EnumerationDefintion())
                    {
                        if (kvp.Value.isFilter)
                        {
                            // The list stays null when no key is flagged isFilter.
                            if (m_FilterKeys == null)
                            {
                                m_FilterKeys = new ArrayList();
                            }
                            m_FilterKeys.Add(kvp.Key);
                        }
                    }

                    // Set the filter key checked flag..
                    m_FilterKeysChecked = true;
                }
                return this.m_FilterKeys;
            }
        }
		
		public Dictionary<string, BaseEnumerationDefinition> EnumerationDefintion()
		{
			if (m_croot == null)
			{
				return null;
			}
			
			return m_croot.Definition;
		}

        public override void ReadFromString(string jsonData)
        {
            //Stop execution if enumeration jsonData is not present
            if (!String.IsNullOrEmpty(jsonData))
            {
                var jsonSerializer = new JavaScriptSerializer();

                // Adjust to the file size
                if (jsonData.Length > jsonSerializer.MaxJsonLength)
                {
                    jsonSerializer.MaxJsonLength = Convert.ToInt32(jsonData.Length * 1.25);
                }

                m_croot = jsonSerializer.Deserialize<EnumerationRoot>(jsonData);
                traverse(m_croot.Data);
                // After a load, the current unit table is chosen again from the last used type.
                getByType(this.m_lastType); // Set the type that supports the last type..
            }
        }

        internal void setRootData(EnumerationRoot croot = null)
        {
            m_croot = croot;
        }

        // Declaration loop..
        protected void traverse(Dictionary<string, object> node)
        {
            if (node == null)
            {
                return;
            }
            // Each load discards earlier tables; m_enumerationByUnit is then left pointing at the
            // last type read until getByType runs.
            m_enumerationByType = new Dictionary<string, Dictionary<string, EnumerationUnitData>>();
            foreach (KeyValuePair<string, object> kvpType in node)
            {
                m_enumerationByType[kvpType.Key] = null;
                
                if (kvpType.Value != null)
                {
                    m_enumerationByUnit = new Dictionary<string, EnumerationUnitData>();
                    // Each type must be a JSON object and each unit a JSON array of objects; other
                    // shapes throw NullReferenceException.
                    foreach (KeyValuePair<string, object> kvp in kvpType.Value as Dictionary<string, object>)
                    {
                        m_enumerationByUnit[kvp.Key] = null;

                        if (kvp.Value != null)
                        {
                            var eda = new EnumerationUnitData();
                            var data = kvp.Value as ArrayList;
                            for (int i = 0; i < data.Count; i++)
                            {
                                var edr = new EnumerationDataRow();
                                foreach (KeyValuePair<string, object> kvpdata in data[i] as Dictionary<string, object>)
                                {
                                    EnumerationDataCell edc = new EnumerationDataCell(kvpdata.Key);
                                    edc.Value = kvpdata.Value;
                                    // Every column in Data must be declared in Definition, or
                                    // KeyNotFoundException is thrown.
                                    edc.Definition = m_croot.Definition[kvpdata.Key];
                                    edr.Add(kvpdata.Key, edc);
                                }
                                eda.Add(edr);
                            }
                            m_enumerationByUnit[kvp.Key] = eda;
                        }
                    }
                    m_enumerationByType[kvpType.Key] = m_enumerationByUnit;
                }
            }
        }
        public bool IsNull
        {
            get
            {
                // True until both a type table and a current unit table exist with at least one
                // entry.
                if (this.m_croot == null || m_enumerationByUnit == null || m_enumerationByUnit.Count == 0
                    || m_enumerationByType == null || m_enumerationByType.Count == 0)
                {
                    return true;
                }

                // Not null
                return false;
            }
        }

        EnumerationRoot m_croot;
        Dictionary<string, EnumerationUnitData> m_enumerationByUnit = null;
        Dictionary<string, Dictionary<string, EnumerationUnitData>> m_enumerationByType = null; 

        string m_lastType = "Default";
        string m_ResKey = null;
        bool m_ResKeyChecked = false;
        public ArrayList m_FilterKeys = null;
        public bool m_FilterKeysChecked = false;
    }
}
