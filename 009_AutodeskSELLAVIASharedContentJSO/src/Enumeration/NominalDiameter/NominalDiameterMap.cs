/*
 * Indexes the rows of the size enumeration from the active schema so that a nominal size can be
 * found by its value or by its display text, or listed by type and unit. Loading reads each row's
 * native and alternate size columns, registers display patterns in NominalDiameterDefaultDisplay,
 * and adds one NominalDiameterMapEntry per row to every index, keeping the first entry for any
 * duplicate key. A lazily built static DefaultMap serves callers that pass no map, and Reset
 * clears both that static map and the instance's indexes. NominalDiameter depends on this class
 * for display text, parsing and alternative-unit conversion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Autodesk.SELLAVIASharedContent.JSONUtils.Config;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter
{
    public class NominalDiameterMap : IEnumerable<NominalDiameterMapEntry>
    {
        /// <summary>
        /// Sorted entry lists per type|unit key, built on demand by GetByTypeAndUnit and set to
        /// null when that key gets a new entry.
        /// </summary>
        private Dictionary<string, List<NominalDiameterMapEntry>> m_type2l;
        /// <summary>
        /// ND to entry across all types; keys follow NominalDiameter equality, which includes the
        /// type, so sizes that differ only in type stay separate.
        /// </summary>
        private Dictionary<NominalDiameter, NominalDiameterMapEntry> m_nd2e;
        /// <summary>
        /// Entry by its ExtNDDisplay text; GetByDisplay builds the same kind of key with
        /// getExtDisplay.
        /// </summary>
        private Dictionary<string, NominalDiameterMapEntry> m_disp2e;
        /// <summary>
        /// For each type|unit key, ND to entry; this is the source GetByTypeAndUnit sorts.
        /// </summary>
        private Dictionary<string, Dictionary<NominalDiameter, NominalDiameterMapEntry>> m_type2e;

        public NominalDiameterMap(EnumerationDeclaration ndEnum)
        {
            m_nd2e = new Dictionary<NominalDiameter, NominalDiameterMapEntry>();
            m_disp2e = new Dictionary<string, NominalDiameterMapEntry>();
            m_type2e = new Dictionary<string, Dictionary<NominalDiameter, NominalDiameterMapEntry>>();
            m_type2l = new Dictionary<string, List<NominalDiameterMapEntry>>();

            EnumerationToMap(ndEnum);
        }

        /// <summary>
        /// Clears the shared display patterns before loading, so building any map replaces the
        /// patterns every size's ToString uses. Entries are added to the existing indexes; the
        /// constructor starts them empty.
        /// </summary>
        public void EnumerationToMap(EnumerationDeclaration ndEnum)
        {
            EnumDeclaration = ndEnum;
            // Any exception during loading ends in Reset, which discards this map's indexes and
            // also the static DefaultMap and the shared patterns.
            try
            {
                NominalDiameterDefaultDisplay.Clear();

                foreach (string oNDType in ndEnum.Types)
                {
                    Dictionary<string, EnumerationUnitData> unitDatas = ndEnum.getByType(oNDType);

                    foreach (KeyValuePair<string, EnumerationUnitData> kUnit in unitDatas)
                    {

                        String strKey = kUnit.Key;
                        EnumerationUnitData pUnit = kUnit.Value;

                        if (pUnit != null)
                        {
                            foreach (EnumerationDataRow row in pUnit.Value)
                            {
                                // Get all the values from the row in the map.  This instantiates NDs and NDDisplays for mapping

                                double ndValA = 0.0;
                                double ndValB = 0.0;
                                string ndSizeA = string.Empty;
                                string dispSizeA = string.Empty;
                                double altValA = 0.0;
                                double altValB = 0.0;
                                string altDispA = string.Empty;
                                string altSizeA = string.Empty;

                                object val = null;
                                // Get the native ND values
                                val = row["PartSizeDiaOrWidth"].Value;
                                // A row is skipped unless PartSizeDiaOrWidth parses as a number
                                // and SizeUnits is present; a missing or unparsable PartSizeHeight
                                // gives 0, i.e. a circular size.
                                if (val != null && double.TryParse(val.ToString(), NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out ndValA))
                                {
                                    val = row["PartSizeHeight"].Value;
                                    // ndValB is height for rectangular duct ND sizes
                                    if (val == null || !double.TryParse(val.ToString(), NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out ndValB))
                                        ndValB = 0.0;
                                    val = row["SizeUnits"].Value;
                                    if (val != null)
                                    {
                                        ndSizeA = Convert.ToString(val);
                                        ndSizeA = ndSizeA.Trim();

                                        // The row's type becomes the size's type, so the same
                                        // numbers under different types become different keys.
                                        NominalDiameter nd = new NominalDiameter(ndSizeA, ndValA, ndValB, oNDType);

                                        val = row["PartSizeDisplayString"].Value;
                                        if (val != null)
                                        {
                                            dispSizeA = Convert.ToString(val);
                                            dispSizeA = dispSizeA.Trim();

                                            // The first non-empty display string per type and unit
                                            // becomes that unit's pattern; later rows only supply
                                            // their own display text.
                                            NominalDiameterDefaultDisplay.Set(ndSizeA, dispSizeA, oNDType);
                                        }
                                        // Without a display string, the entry uses the size's
                                        // formatted text, which already reflects any pattern
                                        // registered by earlier rows.
                                        if (string.IsNullOrEmpty(dispSizeA))
                                        {
                                            dispSizeA = nd.ToString();
                                            string d = NominalDiameterDefaultDisplay.Get(ndSizeA, oNDType);
                                        }

                                        // Get the alternate ND values

                                        val = row["AltSizeDiaOrWidth"].Value;
                                        // Alternate columns are optional: missing or unparsable
                                        // numbers stay 0 and missing units stay empty, which gives
                                        // an alternative with IsNull true.
                                        if (val != null) double.TryParse(val.ToString(), NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out altValA);

                                        val = row["AltSizeHeight"].Value;
                                        if (val != null) double.TryParse(val.ToString(), NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out altValB);

                                        val = row["AltSizeUnits"].Value;
                                        if (val != null)
                                        {
                                            altSizeA = Convert.ToString(val);
                                            altSizeA = altSizeA.Trim();
                                        }

                                        // The alternative shares the row's type.
                                        NominalDiameter ndAlt = new NominalDiameter(altSizeA, altValA, altValB, oNDType);

                                        val = row["AltSizeDisplayString"].Value;
                                        if (val != null)
                                        {
                                            altDispA = Convert.ToString(val);
                                            altDispA = altDispA.Trim();
                                        }
                                        if (string.IsNullOrEmpty(altDispA))
                                        {
                                            altDispA = ndAlt.ToString();
                                        }

                                        NominalDiameterMapEntry entry
                                            = new NominalDiameterMapEntry(nd, dispSizeA, ndAlt, altDispA, oNDType);

                                        // AddEntry ignores, index by index, any key that is
                                        // already present, so the first row wins.
                                        AddEntry(entry, oNDType);
                                    }

                                }

                            } // end foreach datarow in units
                        }

                    } // end foreach value in unit dictionary

                } // end foreach nd type in map

            }
            catch
            {
                // just come out to default map
                Reset();
            }
        }

        /// <summary>
        /// An entry whose Type differs from type is copied with the given type so its keys match
        /// the bucket it goes into. Indexes that Reset left null are created again here.
        /// </summary>
        public void AddEntry(NominalDiameterMapEntry e, string type = "Default")
        {
            if (e == null) return;
            if (string.IsNullOrEmpty(type)) type = "Default";

            if (e.Type != type)
            {
                e = new NominalDiameterMapEntry(e.ND, e.NDDisplay, e.AltND, e.AltNDDisplay, type);
            }

            if (m_nd2e == null)
            {
                m_nd2e = new Dictionary<NominalDiameter, NominalDiameterMapEntry>();
            }
            if (!m_nd2e.ContainsKey(e.ND))
            {
                m_nd2e.Add(e.ND, e);
            }

            if (m_disp2e == null)
            {
                m_disp2e = new Dictionary<string, NominalDiameterMapEntry>();
            }
            // The first entry for each display key wins.
            if (!m_disp2e.ContainsKey(e.ExtNDDisplay))
            {
                m_disp2e.Add(e.ExtNDDisplay, e);
            }

            string strKey = ndSearchKey(type, e.ND.Units);
            if (m_type2e == null)
            {
                m_type2e = new Dictionary<string, Dictionary<NominalDiameter, NominalDiameterMapEntry>>();
            }
            if (!m_type2e.ContainsKey(strKey))
            {
                m_type2e[strKey] = new Dictionary<NominalDiameter, NominalDiameterMapEntry>();
            }
            Dictionary<NominalDiameter, NominalDiameterMapEntry> nd2e = m_type2e[strKey];
            if (!nd2e.ContainsKey(e.ND))
            {
                nd2e.Add(e.ND, e);

                // Adding a new size to a type|unit bucket invalidates that key's cached sorted
                // list.
                if (m_type2l != null)
                {
                    if (m_type2l.ContainsKey(strKey))
                        m_type2l[strKey] = null;
                }
            }
        }

        //********************************************
        // Search key for NominalDiameterMapEntry by type AND units
        //********************************************
        private string ndSearchKey(string type, string unit)
        {
            if (string.IsNullOrEmpty(type)) type = string.Empty;
            if (string.IsNullOrEmpty(unit)) unit = string.Empty;
            // Example: type Default and unit mm give Default|mm; null or empty parts become empty
            // text.
            return string.Format("{0}|{1}", type, unit);
        }


        //********************************************
        // Gets a sorted list of NominalDiameterMapEntry objects by type and units
        //********************************************
        public List<NominalDiameterMapEntry> GetByTypeAndUnit(string type, string unit)
        {
            if (string.IsNullOrEmpty(type)) type = "Default";
            if (string.IsNullOrEmpty(unit)) type = "Default";

            string strKey = ndSearchKey(type, unit);

            List<NominalDiameterMapEntry> entryList = null;
            // A cached list is reused only when it is non-empty; otherwise it is rebuilt from the
            // bucket and sorted by NominalDiameter.CompareTo, which within one type and unit means
            // by measure and then height. A missing bucket caches and returns null.
            if (m_type2l != null && m_type2l.ContainsKey(strKey) && m_type2l[strKey] != null && m_type2l[strKey].Count > 0)
            {
                entryList = m_type2l[strKey];    // get already sorted list
            }
            else
            {
                Dictionary<NominalDiameter, NominalDiameterMapEntry> nd2e = null;
                if (m_type2e != null)
                    m_type2e.TryGetValue(strKey, out nd2e);
                if (nd2e != null)
                {
                    entryList = new List<NominalDiameterMapEntry>();
                    foreach (NominalDiameterMapEntry entry in nd2e.Values)
                    {
                        entryList.Add(entry);
                    }
                    entryList.Sort((a, b) => a.ND.CompareTo(b.ND));
                }
                if (m_type2l == null)
                {
                    m_type2l = new Dictionary<string, List<NominalDiameterMapEntry>>();
                }
                m_type2l[strKey] = entryList;
            }
            return entryList;
        }


        //***************************************
        // Get ND map entry based on ND value 
        //***************************************
        public NominalDiameterMapEntry GetByND(NominalDiameter nd)
        {

            NominalDiameterMapEntry nme = null;
            // Null sizes are never found; the lookup relies on NominalDiameter's hash and
            // equality.
            if (m_nd2e != null && !nd.IsNull)
            {
                m_nd2e.TryGetValue(nd, out nme);
            }
            return nme;
        }

        //**************************************************
        // Get ND map entry based on the given display value 
        //**************************************************
        public NominalDiameterMapEntry GetByDisplay(string disp, string type = "Default")
        {
            if (string.IsNullOrEmpty(type)) type = "Default";
            NominalDiameterMapEntry ndme = null;
            if (m_disp2e != null && !string.IsNullOrEmpty(disp))
            {
                // The key is built from the type and the trimmed text by getExtDisplay, and it
                // matches only an entry whose ExtNDDisplay equals it.
                m_disp2e.TryGetValue(NominalDiameterMapEntry.getExtDisplay(type, disp.Trim()), out ndme);
            }
            return ndme;
        }

        /// <summary>
        /// Counts distinct NDs, not rows read.
        /// </summary>
        public virtual int Count { get { if (m_nd2e != null) return m_nd2e.Count; return 0; } }

        public virtual IEnumerator<NominalDiameterMapEntry> GetEnumerator()
        {
            if (m_nd2e != null)
            {
                foreach (KeyValuePair<NominalDiameter, NominalDiameterMapEntry> kme in m_nd2e)
                {
                    // Entries come out in dictionary order, not sorted; GetByTypeAndUnit gives
                    // sorted lists.
                    yield return kme.Value;
                }

            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static NominalDiameterMap s_map;
        private static bool s_maploaded = false;
        public EnumerationDeclaration EnumDeclaration;

        /// <summary> Return a map between NominalDiameter and NominalDiameterMapEntry for both native and alternate units where they exist</summary>
        public static NominalDiameterMap DefaultMap
        {
            get
            {
                // Each missing link in the schema chain returns null without marking the map
                // loaded, so the lookup is tried again on the next access.
                if (!s_maploaded)
                {
                    EnumerationDeclaration ndEnumList = null;

                    // Get the enum list from the actual schema
                    ActualSchemaDefinitionClass ndDocumentElement = SchemaDefinition.ActualSchemaDefinition;
                    if (ndDocumentElement == null) return null;

                    SchemaDefinition actualSd = ndDocumentElement.Get();
                    if (actualSd == null) return null;

                    ConfigTypeDefinition ctd = actualSd.ConfigSchemaType;
                    if (ctd == null) return null;

                    string listref = ctd.SizeDefinition;
                    if (string.IsNullOrEmpty(listref)) return null;

                    ndEnumList = actualSd.GetEnumeration(listref);

                    // Create the map
                    if (ndEnumList != null)
                    {
                        s_map = new NominalDiameterMap(ndEnumList);
                        s_maploaded = true;
                    }
                }
                return s_map;

            }
            set
            {
                // Assigning a map marks it loaded; assigning null resets the current default map
                // so that the next read rebuilds it from the schema.
                if (value != null)
                {
                    s_map = value;
                    s_maploaded = true;
                }
                else
                {
                    if (s_map != null)
                    {
                        s_map.Reset();
                    }
                }
            }

        }

        /// <summary>
        /// Besides emptying this instance, it clears the static default map and the shared display
        /// patterns, whichever map it is called on.
        /// </summary>
        public void Reset()
        {
            s_maploaded = false;
            s_map = null;
            m_nd2e = null;
            m_disp2e = null;
            m_type2e = null;
            m_type2l = null;
            NominalDiameterDefaultDisplay.Clear();
        }
        //-------------------------------------------------
        #region Collection Interface

        public bool IsNull
        {
            get
            {
                // Empty when any of the three main indexes is missing or empty; the sorted-list
                // cache is not checked.
                return m_nd2e == null || m_nd2e.Count == 0 ||
                        m_disp2e == null || m_disp2e.Count == 0 ||
                        m_type2e == null || m_type2e.Count == 0;
            }
        }

        public int CompareTo(Object other)
        {
            // A null or foreign object compares as larger, so this map sorts before it.
            if (other == null) return -1;
            if (other.GetType() != typeof(NominalDiameterMap)) return -1;

            return this.CompareTo((NominalDiameterMap)other);
        }

        public int CompareTo(NominalDiameterMap other)
        {
            if (other == null) return -1;
            int cmp;
            // Two empty maps are equal, and an empty map sorts after a non-empty one. Non-empty
            // maps order by entry count, then entry by entry over this map's NDs, returning -1 as
            // soon as other lacks one of them.
            cmp = IsNull.CompareTo(other.IsNull);
            if (IsNull && cmp == 0) return cmp;    // so they're both null
            if (other.IsNull) return -1;    // so it's mine not null
            if (IsNull) return 1;
            cmp = Count.CompareTo(other.Count);
            if (cmp != 0) return cmp;
            foreach (KeyValuePair<NominalDiameter, NominalDiameterMapEntry> kv in m_nd2e)
            {
                if (other.m_nd2e.ContainsKey(kv.Key))
                {
                    cmp = kv.Value.CompareTo(other.m_nd2e[kv.Key]);
                    if (cmp != 0)
                        return cmp;
                    else
                        continue;
                }
                else
                    return -1;
            }
            return cmp;
        }

        public override int GetHashCode()
        {
            // Built only from index sizes, with -1, -2 and -3 standing for missing or empty
            // indexes, so maps with the same sizes share a hash.
            return Count.GetHashCode() ^
                        (m_disp2e != null && m_disp2e.Count > 0 ? m_disp2e.Count : -1).GetHashCode() ^
                        (m_nd2e != null && m_nd2e.Count > 0 ? m_nd2e.Count : -2).GetHashCode() ^
                        (m_type2e != null && m_type2e.Count > 0 ? m_type2e.Count : -3).GetHashCode();
        }

        public override bool Equals(Object other)
        {
            if (other == null) return false;
            if (other.GetType() != typeof(NominalDiameterMap)) return base.Equals(other);
            // Equal exactly when CompareTo returns 0.
            return this.CompareTo((NominalDiameterMap)other) == 0;
        }

        #endregion
    }
}
