/*
 * Turns a parts query into row views for a data view. GetRows runs SelectParts with the stored
 * part type, filters and sort order, and builds one view per part, keyed by PartId. Each view
 * holds the listed part properties, then the listed port properties of up to nPorts ports.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// Rows of a data view over the parts of a type: the part properties, then the port properties
    /// of the first nPorts ports as "S1.Name" and so on.
    /// </summary>
    internal class PartsRowSource : PnPRowSource
    {
        private PartsRepository m_rep;
        private string m_type;
        private StringCollection m_partprops;
        private StringCollection m_portprops;
        private string m_filter;
        private string m_portfilter;
        private List<PnPSortItem> m_orderBy;
        private int m_nPorts;

        public PartsRowSource(PartsRepository rep, string partType, StringCollection partprops, StringCollection portprops,
            string filter, string portfilter, List<PnPSortItem> orderBy, int nPorts)
        {
            m_rep = rep;
            m_type = partType;
            m_partprops = partprops;
            m_portprops = portprops;
            m_filter = filter;
            m_portfilter = portfilter;
            m_orderBy = orderBy;
            m_nPorts = nPorts;
        }

        public override IEnumerable<PnPRowView> GetRows()
        {
            // The iterator is deferred, so the query runs only when the rows are enumerated; the
            // using block disposes the results even if enumeration stops early.
            using (PartQueryResults res = m_rep.SelectParts(m_type, m_filter, m_portfilter, null, m_orderBy))
            {
                for (Part part = res.NextPart(); part != null; part = res.NextPart())
                {
                    PnPRowView view = new PnPRowView(part.PartId);
                    if (m_partprops != null)
                        foreach (string p in m_partprops)
                            view[p] = part[p];
                    // A null property list leaves that group of columns out.
                    if (m_portprops != null)
                        for (int i = 0; i < m_nPorts && i < part.Ports.Count; i++)
                            foreach (string p in m_portprops)
                                view[part.Ports[i].Name + "." + p] = part.Ports[i][p];
                    yield return view;
                }
            }
        }
    }
}
