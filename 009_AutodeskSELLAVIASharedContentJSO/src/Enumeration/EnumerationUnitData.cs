/*
 * An ordered list of data rows for one type and unit, kept in the order Add received them; Value
 * returns the live list, and IsNull is true while it holds no rows.
 */
using System.Collections;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration
{
    public class EnumerationUnitData
    {
        ArrayList m_unitData = new ArrayList();

        public void Add(EnumerationDataRow value)
        {
            m_unitData.Add(value);
        }

        public int Count
        {
            get
            {
                return m_unitData.Count;
            }
        }
        public ArrayList Value
        {
            get
            {
                return m_unitData;
            }
        }

        public bool IsNull
        {
            get
            {
                if (m_unitData == null || m_unitData.Count == 0)
                {
                    return true;
                }
                // Not null
                return false;
            }
        }
    }
}
