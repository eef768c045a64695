using System.Collections.Generic;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models; //SerializableDictionary for crawler
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.XLSXWrapper
{
    /// <summary>
    /// A class for represents the column enumeration for a part type
    /// </summary>
    public class ICPSCExcelSheetEnumeration
    {
        /// <summary>
        /// Holds the list values allowed in one column together with maps between their long and
        /// short descriptions.
        /// </summary>
        List<string> m_Enums;
        Dictionary<string, string> m_EnumLongDesc;
        Dictionary<string, string> m_EnumShortDesc;
        int m_Count;
        string m_catalogUnit;
        SerializableDictionary m_BlockDict;
        EnumerationDeclaration m_EnumDict;

        /// <summary>
        /// This property stores Row number for the enumeration.
        /// </summary>
        public int EnumSheetRow { get; set; }

        /// <summary>
        /// This property gets the column name that have a enumeration value.
        /// </summary>
        public string ColumnName { get; set; }

        public ICPSCExcelSheetEnumeration() { }

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="columnName">Column Name</param>
        /// <param name="blockDict">A dictionary</param>
        public ICPSCExcelSheetEnumeration(string columnName, SerializableDictionary blockDict, string catalogUnit = null)
        {
            m_catalogUnit = catalogUnit;
            this.ColumnName = columnName;
            this.BlockDict = blockDict;
            //Row index not available in 2014, setting initial value to -1;
            this.EnumSheetRow = -1;
        }

        /// <summary>
        /// This property gets and sets the dictionary.
        /// </summary>
        public SerializableDictionary BlockDict
        {
            get { return m_BlockDict; }
            set
            {
                // Setting the block dictionary rebuilds the list and both maps, dropping values
                // taken from an earlier source.
                m_BlockDict = value;
                m_Enums = new List<string>();
                m_EnumLongDesc = new Dictionary<string, string>();
                m_EnumShortDesc = new Dictionary<string, string>();
                HelperUtils.GetBlockLongdescription(m_BlockDict, out m_Enums, out m_EnumLongDesc, out m_EnumShortDesc);
                m_Count = m_Enums.Count;
            }
        }

        /// <summary>
        /// Class Constructor
        /// </summary>
        /// <param name="columnName">Column Name</param>
        /// <param name="enumDef">An enumeration declaration</param>
        public ICPSCExcelSheetEnumeration(string columnName, EnumerationDeclaration enumDef, string catalogUnit = null)
        {
            m_catalogUnit = catalogUnit;
            this.ColumnName = columnName;
            this.EnumDict = enumDef;
            //Row index not available in 2014, setting initial value to -1;
            this.EnumSheetRow = -1;
        }

        /// <summary>
        /// This property gets and sets the dictionary.
        /// </summary>
        public EnumerationDeclaration EnumDict
        {
            get { return m_EnumDict; }
            set
            {
                m_EnumDict = value;
                m_Enums = new List<string>();
                m_EnumLongDesc = new Dictionary<string, string>();
                m_EnumShortDesc = new Dictionary<string, string>();
                string result = null;
                string tooltip = null;
                // The last result column and the last tooltip column found win; a column flagged
                // as both counts only as the result.
                foreach (KeyValuePair<string, BaseEnumerationDefinition> kv in m_EnumDict.EnumerationDefintion())
                {
                    if (kv.Value.isResult)
                        result = kv.Key;
                    else if (kv.Value.isToolTip)
                        tooltip = kv.Key;
                }

                // The catalogue unit falls back to the template unit, and once filled in it is
                // kept for later sets.
                if (string.IsNullOrEmpty(m_catalogUnit))
                    m_catalogUnit = CurrentCatalogTemplate.Template.Settings.Unit;

                // Values come from the current family's size type and the chosen unit, so the list
                // depends on whichever family is current at the time of the set.
                EnumerationUnitData unitData = m_EnumDict[CurrentCatalogTemplate.CurrentFamily.SizeType, m_catalogUnit];
                for (int i = 0; i < unitData.Count; i++)
                {
                    EnumerationDataRow editRow = unitData.Value[i] as EnumerationDataRow;

                    // If no result column is flagged, result stays null and this lookup is made
                    // with a null key.
                    string shortDesc = editRow[result].Value.ToString();
                    string longDesc = editRow[result].Value.ToString();
                    // Without a tooltip column the long and short descriptions are the same text.
                    if (!string.IsNullOrEmpty(tooltip))
                        longDesc = editRow[tooltip].Value.ToString();

                    // A repeated description overwrites the earlier map entry, but the list still
                    // gets the duplicate, so Count can exceed the number of distinct keys.
                    m_EnumLongDesc[longDesc] = shortDesc;
                    m_EnumShortDesc[shortDesc] = longDesc;
                    m_Enums.Add(longDesc);
                }
                m_Count = m_Enums.Count;
            }
        }

        /// <summary>
        /// This property gets the block dictionary
        /// </summary>
        public List<string> Blocks
        {
            get { return m_Enums; }
        }

        /// <summary>
        /// This property gets a dictionary for block long description.
        /// </summary>
        public Dictionary<string, string> BlockLongDesc
        {
            get { return m_EnumLongDesc; }
        }

        /// <summary>
        /// This method gets the list of enum.
        /// </summary>
        public List<string> Enums
        {
            get { return m_Enums; }
        }

        /// <summary>
        /// This method gets the value of enum
        /// </summary>
        public Dictionary<string, string> EnumLongDesc
        {
            get { return m_EnumLongDesc; }
        }

        /// <summary>
        /// This method gets the enum description.
        /// </summary>
        /// <param name="name">enum id</param>
        public string this[string name]
        {
            get
            {
                if (m_EnumShortDesc != null)
                {
                    // An unknown short description throws KeyNotFoundException rather than
                    // returning null.
                    return m_EnumShortDesc[name];
                }
                return null;
            }
        }

        /// <summary>
        /// This method gets the count of enum.
        /// </summary>
        public int Count
        {
            get { return m_Count; }
        }
    }
}
