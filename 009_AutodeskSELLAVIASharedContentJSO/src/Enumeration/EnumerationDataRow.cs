/*
 * One row of enumeration data, keyed by column name; Add replaces any cell already under that key,
 * and the indexer throws KeyNotFoundException for an unknown name.
 */
using System.Collections.Generic;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration
{
    public class EnumerationDataRow
    {
        Dictionary<string, EnumerationDataCell> m_dataLine;

        public EnumerationDataRow()
        {
            m_dataLine = new Dictionary<string,EnumerationDataCell>();
        }

        public void Add(string key, EnumerationDataCell value)
        {
            m_dataLine[key] = value;
        }

        public EnumerationDataCell this[string name]
        {
            get
            {
                return m_dataLine[name];
            }
        }
    }
}
