/*
 * Moves and compares tabular data between the plant side and an external sheet side, using a
 * shared PnPMap. PnPExportManager pulls rows from one or more export sources and writes a header
 * plus one row of values per source row into a single target, sheet by sheet. PnPImportManager
 * reads the target (plant side) and an import source (sheet side) and keys every row by its UID
 * values. It matches sheet rows to target rows by those keys and collects each changed cell into a
 * PnPDifferances table. StringCollectionEqualityComparer lets a list of UID values serve as a
 * dictionary key. Both managers reach the map through PnPDataChangeManager and call Prepare on
 * their endpoints before reading them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml.Serialization;

namespace Autodesk.ZenlaTro.Common
{
    /// <summary>
    /// for checking equality
    /// </summary>
    public class StringCollectionEqualityComparer : 
        System.Collections.Generic.IEqualityComparer<System.Collections.Specialized.StringCollection> 
    { 
        /// <summary>
        /// Two collections are equal only when they have the same length and the same strings in
        /// the same order, compared ordinally and case-sensitively; ["A","B"] and ["B","A"] are not
        /// equal.
        /// </summary>
        public bool Equals(System.Collections.Specialized.StringCollection x, System.Collections.Specialized.StringCollection y) 
        { 
            if (x.Count != y.Count) 
            { 
                return false; 
            } 
            for (int i = 0; i < x.Count; i++) 
            { 
                if (x[i] != y[i]) 
                { 
                    return false; 
                } 
            } 
            return true; 
        } 
        /// <summary>
        /// XOR of the element hashes ignores order, so ["A","B"] and ["B","A"] share a hash while
        /// Equals keeps them apart; equal collections still always get equal hashes, which is what
        /// Dictionary needs. An empty collection hashes to 0, and two equal strings cancel each
        /// other out.
        /// </summary>
        public int GetHashCode(System.Collections.Specialized.StringCollection obj) 
        { 
            int hashcode = 0; 
            foreach (string s in obj) 
            { 
                hashcode ^= s.GetHashCode(); 
            } 
            return hashcode; 
        } 
        
    }
    #region PnPDataChangeManager
    /// <summary>
    /// Base for the import and export managers: holds the PnPMap given at construction, which the
    /// derived managers read only through Map.
    /// </summary>
    public abstract class PnPDataChangeManager
    {
        PnPMap m_map;
        public PnPDataChangeManager(PnPMap map)
        {
            m_map = map;
        }
        /// <summary>
        /// Virtual so a derived manager can supply a different map; every use of the map in the
        /// managers below goes through this property.
        /// </summary>
        public virtual PnPMap Map
        {
            get
            {
                return m_map;
            }
        }
    }
    #endregion
    #region PnPDifferances
    /// <summary>
    /// Table of changed cells filled by PnPImportManager.FindDifferances, keyed by MapCellKey, with
    /// the old value, new value and sheet file name in each MapCellValue.
    /// </summary>
    public class PnPDifferances
    {
        Hashtable m_hashtab;
        public Hashtable HashTable
        {
            get
            {
                return m_hashtab;
            }
        }
        public PnPDifferances()
        {
            m_hashtab = new Hashtable();
        }
        /// <summary>
        /// Hashtable.Add throws ArgumentException when the key is already present; use the indexer
        /// to overwrite an existing entry.
        /// </summary>
        public void Add(MapCellKey key, MapCellValue val)
        {
            m_hashtab.Add(key, val);
        }
        /// <summary>
        /// The key should be present: MapCellValue is a value type, so unboxing the null returned
        /// for a missing key throws instead of giving a default value.
        /// </summary>
        public MapCellValue FindCellValue(MapCellKey key)
        {
            MapCellValue mcv = (MapCellValue)m_hashtab[key];
            return mcv;
        }
        /// <summary>
        /// Copies the keys into a new array sized to the current count; the order is whatever order
        /// the Hashtable enumerates, not insertion order.
        /// </summary>
        public MapCellKey[] Keys()
        {
            MapCellKey[] keys = new MapCellKey[m_hashtab.Count];
            m_hashtab.Keys.CopyTo(keys, 0);
            return keys;
        }
        /// <summary>
        /// Setting adds the key if absent or replaces its value, unlike Add, which throws on a
        /// duplicate.
        /// </summary>
        public MapCellValue this[MapCellKey key]
        {
            get
            {
                return (MapCellValue)m_hashtab[key];
            }
            set
            {
                m_hashtab[key] = value;
            }
        }
        public bool Contains(MapCellKey key)
        {
            return m_hashtab.Contains(key);
        }

    }
    #endregion
    #region PnPExportManager
    /// <summary>
    /// PnPExportManager is used to export data from the 
    /// Process Plant to an external source
    /// </summary>
    public class PnPExportManager : PnPDataChangeManager
    {
        PnPExportTarget m_target = null;
        ArrayList m_sources = null;

        /// <summary>
        /// Wraps the single source in a new list, so Export handles one source and many sources the
        /// same way.
        /// </summary>
        public PnPExportManager(PnPMap map, PnPExportTarget target, PnPExportSource source)
            : base(map)
        {
            m_target = target;
            m_sources = new ArrayList();
            m_sources.Add(source);
        }

        /// <summary>
        /// Keeps the caller's list itself rather than a copy, so changes made to it before Export
        /// change which sources are written.
        /// </summary>
        public PnPExportManager(PnPMap map, PnPExportTarget target, ArrayList sources)
            : base(map)
        {
            m_target = target;
            m_sources = sources;
        }

        /// <summary>
        /// Prepares the target once, then takes each source in list order: prepares it, writes its
        /// header on the first row, writes one target row per Next() with values in
        /// GetPropertyNames order, and closes it. Final runs once after all sources. A source with
        /// no rows gets a header-only sheet only when bWriteSheetsWithNoData is true; otherwise
        /// nothing is written for it.
        /// </summary>
        public void Export(bool bWriteSheetsWithNoData)
        {
            m_target.Prepare(Map);
            // A target has only one property list.
            foreach (PnPExportSource source in m_sources)
            {
                // Becomes true once this source's header has been written, so the header is
                // emitted at most once per source.
                bool firstRun = false;

                source.Prepare(Map);
                StringCollection scSource = source.GetPropertyNames();
                while (source.Next())
                {
                    // write headers
                    if (!firstRun)
                    {
                        WriteHeader(source);
                        firstRun = true;
                    }

                    // write values
                    m_target.NewRow();
                    // Values follow the order of scSource, while WriteHeader asks the source for
                    // its property names again, so values line up with header columns only if
                    // GetPropertyNames returns the same order both times.
                    foreach (string propName in scSource)
                    {
                        m_target.newValue(source[propName]);
                    }
                }

                // firstRun is still false here only when the first Next() returned false, i.e. the
                // source had no rows.
                if (firstRun == false && bWriteSheetsWithNoData)
                {
                    WriteHeader(source);
                }

                source.Close();
            }
            m_target.Final();
        }

        /// <summary>
        /// Selects the source's sheet on the target before adding columns, so the columns land on
        /// the sheet that the following rows go to. Each column carries the source's read-only flag
        /// for that property.
        /// </summary>
        private void WriteHeader(PnPExportSource source)
        {
            // write headers - In ZenlaTro AddIn I may use the description but in customer
            // side, I have to use just use the name. 
            StringCollection bp = source.GetPropertyNames();
            m_target.ActiveSheet = source.SheetName;
            foreach (string propertyName in bp)
            {
                bool isReadOnly = source.IsReadOnly(propertyName);
                m_target.NewCol(propertyName, isReadOnly);
            }
        }

    }
    #endregion

    #region PnPImportManager
    /// <summary>
    /// Compares plant data (target) with sheet data (source). m_primaryKey names the UID column
    /// when no class map matches the sheet, and it is passed to MakeDiffKey in every case.
    /// </summary>
    public class PnPImportManager : PnPDataChangeManager
    {
        PnPImportTarget m_target = null;
        PnPImportSource m_source = null;
        string m_primaryKey = null;
        public PnPImportManager(
            string primaryKey,
            PnPImportTarget target,
            PnPImportSource source,
            PnPMap map)
            : base(map)
        {
            m_target = target;
            m_source = source;
            m_primaryKey = primaryKey;
        }
        /// <summary>
        /// Look for the differences in "export" target (Process Plant Data source)
        /// and "import" source (Excel file source). This method only finds the
        /// differences.  It does not make any attempt to update the PnPMap.
        /// </summary>
        public PnPDifferances FindDifferances()
        {
            // find the mapping class.
            PnPClassMap classMap = null;
            // Looks up the class map by the source's sheet name. Any exception is swallowed and
            // leaves classMap null, which switches the rest of the method to plain primary-key
            // matching where property names and column names are taken as identical.
            try
            {
                if (this.Map != null)
                {
                    classMap = this.Map.FindClassPropertyMapByClassName(m_source.SheetName);
                }
            }
            catch
            {
                // ignore if it's null.
            }


            // Both endpoints must be prepared before their property names or rows are read below.
            m_target.Prepare(Map);
            m_source.Prepare(Map);

            PnPDifferances dif = new PnPDifferances();

            StringCollectionEqualityComparer scec = new StringCollectionEqualityComparer();

            //  if the source and target DO NOT have the primary key, it's an error; don't return diffs
            StringCollection targetUIDNames = new StringCollection();
            StringCollection sourceUIDNames = new StringCollection();

            // With a class map, the UID properties come from the map and the source side uses each
            // pair's external column name in the same order, so the i-th source UID lines up with
            // the i-th target UID. Without one, both sides use the single primary key and share
            // one collection.
            if (classMap != null)
            {
                targetUIDNames = classMap.UIDPropertyNames;
                foreach (string tempStr in targetUIDNames)
                {
                    PnPPropertyPair pair = classMap.FindPairByClassPropertyName(tempStr);
                    sourceUIDNames.Add(pair.ExternalPropertyName);
                }
            }
            else
            {
                targetUIDNames.Add(m_primaryKey);
                sourceUIDNames = targetUIDNames;
            }
            StringCollection targetProperties = null;
            StringCollection sourceProperties = m_source.getPropertyNames();
            // Each of these checks returns an empty table instead of throwing: the source has no
            // columns, a source UID column is missing from the sheet, or a target UID property is
            // missing from the target.
            if (sourceProperties == null || sourceProperties.Count == 0)
                return dif;
            bool isSourceMatch = true;
            foreach (string tempStr in sourceUIDNames)
            {
                if (sourceProperties.Contains(tempStr) == false) // uid column must exist in source columns
                {
                    isSourceMatch = false;
                    break;
                }
            }
            if (!isSourceMatch)
                return dif;
            targetProperties = m_target.getPropertyNames();
            foreach (string tempStr in targetUIDNames)
            {
                if (targetProperties.Contains(tempStr) == false)
                {
                    isSourceMatch = false;
                    break;
                }
            }

            if (!isSourceMatch)
                return dif;

            try
            {
                // hashProperty maps a target property to the column name used to read it from the
                // target; hashSourceProperty maps a sheet column to the target property it
                // updates. Without a class map both are identity maps over the target properties;
                // with one, only target properties that have a pair are included.
                Hashtable hashProperty = new Hashtable();
                Hashtable hashSourceProperty = new Hashtable();
                string columnName = string.Empty;

                foreach (string propertyName in targetProperties)
                {
                    if (classMap == null) // tag change
                    {
                        hashProperty.Add(propertyName, propertyName);
                        hashSourceProperty.Add(propertyName, propertyName);
                    }
                    else // export center
                    {
                        PnPPropertyPairCollection pairColl = classMap.PropertyPairCollection;
                        if (pairColl.Count != 0 && pairColl.Contains(propertyName))
                        {
                            PnPPropertyPair pair = pairColl[propertyName];
                            if (pair != null)
                            {
                                columnName = m_target.GetBoundPropertyName(propertyName);
                                //target
                                hashProperty.Add(propertyName, columnName);

                                //source
                                hashSourceProperty.Add(pair.ExternalPropertyName, propertyName);
                            }
                        }
                    }
                }
                // Maps each target row's UID values to that row's zero-based index; the comparer
                // makes two separate collections with the same values find the same entry.
                // Example: the row at index 3 with Tag "P-101" is stored as ["P-101"] → 3.
                Dictionary<StringCollection, int> hashAll;
                hashAll = new Dictionary<StringCollection, int>(scec);
                StringCollection hashKeys = new StringCollection();
                int sourceCount = 0;
                while (m_target.Next())
                {
                    foreach (string sPropertyName in targetUIDNames)
                    {
                        string stringValue = m_target[(string)hashProperty[sPropertyName]];

                        // Target UID values are replaced by their external value names where a
                        // value map exists, so they compare equal to the text the sheet holds.
                        if (classMap != null)
                        {
                            PnPValueMap valueMap = classMap.FindPairByClassPropertyName(sPropertyName).FindValueMapByName(stringValue);
                            if (valueMap != null) stringValue = valueMap.ExternalValueName;
                        }
                        hashKeys.Add(stringValue);
                    }

                    // When several target rows share the same UID values, only the first row's
                    // index is kept.
                    if (hashAll.ContainsKey(hashKeys) == false)
                        hashAll.Add(hashKeys, sourceCount);

                    // A fresh collection is needed because the one just added is now a dictionary
                    // key; clearing and reusing it would change that key's contents and hash.
                    hashKeys = new StringCollection();
                    // sourceCount counts target rows, so it always holds the index to be stored
                    // for the next target row.
                    sourceCount++;
                }

                while (m_source.Next())
                {
                    hashKeys = new StringCollection();
                    foreach (string propertyName in sourceUIDNames)
                    {
                        string stringValue = m_source[propertyName];
                        // An empty UID cell ends the key early, leaving it shorter than
                        // sourceUIDNames, so the count check below skips the whole row.
                        if (string.IsNullOrEmpty(stringValue))
                        {
                            // If one of the source cell is null, then don't change that row.
                            break;
                        }
                        hashKeys.Add(stringValue);
                    }

                    if (hashKeys.Count == sourceUIDNames.Count)
                    {
                        int nRow = 0;
                        if (hashAll.TryGetValue(hashKeys, out nRow))
                        {
                            // Only non-UID columns that map to a target property are compared; UID
                            // columns identify the row and are never reported as changes.
                            foreach (string sPropertyName in m_source.getPropertyNames())
                            {
                                if (!string.IsNullOrEmpty(sPropertyName) &&
                                    !sourceUIDNames.Contains(sPropertyName) &&
                                    hashSourceProperty.ContainsKey(sPropertyName))
                                {
                                    string sValue = (string)hashSourceProperty[sPropertyName];
                                    string sourceValue = m_source[sPropertyName];

                                    // compare the two value.
                                    object old = null;

                                    if (sourceValue != null)
                                    {
                                        // Reads the current target value of the mapped property at
                                        // the matched row index.
                                        old = m_target[sValue, nRow];

                                        if (classMap != null)
                                        {
                                            // Pairs that are missing or not used are skipped. The
                                            // sheet value is then translated back to an internal
                                            // value name: one match is taken directly; when
                                            // several internal names share the external value, the
                                            // one equal to the current target value is kept, so an
                                            // unchanged cell is not reported; when none match, the
                                            // raw sheet text stays.
                                            PnPPropertyPair pair = classMap.FindPairByExternalPropertyName(sPropertyName);
                                            if (pair == null || pair.Used == false)
                                                continue;
                                            List<PnPValueMap> valueMap = pair.FindValueMapByExternalName(sourceValue);
                                            if (valueMap.Count == 1)
                                                sourceValue = valueMap[0].Name;
                                            else
                                            {
                                                foreach (PnPValueMap tempValueMap in valueMap)
                                                {
                                                    if (old != null && string.Compare(tempValueMap.Name, old.ToString()) == 0)
                                                    {
                                                        sourceValue = old.ToString();
                                                        break;
                                                    }
                                                }
                                            }
                                        }


                                        // 1. see if the sourceValue has a different value compared with old
                                        // 2. see if the sourceValue is null but the old value is not blank.
                                        if (
                                            (sourceValue != null && old != null && 
                                            old.ToString() != sourceValue.ToString()
                                            ) ||
                                            (
                                            sourceValue != null && old == null)
                                            ||
                                            (sourceValue == null && old != null && old.ToString().Trim().Length != 0))
                                        {
                                            // A cell counts as changed when both values exist and
                                            // differ as ordinal, case-sensitive text, when only
                                            // the sheet has a value, or when the sheet value is
                                            // null and the target value is not blank. Keys whose
                                            // id is not positive are not recorded.
                                            MapCellKey key = m_target.MakeDiffKey(m_primaryKey, sValue, nRow);
                                            if (key.id > 0)
                                            {

                                                MapCellValue val;

                                                // Nulls are stored as empty strings, so the table
                                                // never holds null text.
                                                val.cellOldValue = old == null ? string.Empty : old.ToString();
                                                if (sourceValue == null)
                                                {
                                                    val.cellNewValue = string.Empty;
                                                }
                                                else
                                                {
                                                    val.cellNewValue = sourceValue;

                                                }
                                                val.excelFileName = m_source.FileName;
                                                // If another sheet row resolves to the same cell,
                                                // the later row's values replace the earlier ones.
                                                if (!dif.Contains(key))
                                                    dif.Add(key, val);
                                                else
                                                    dif[key] = val;

                                            }
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (SystemException)
            {
                throw;
            }
            // The table is empty when no matched cell differs or when one of the early checks
            // failed.
            return dif;
        }
    }
    #endregion
}
