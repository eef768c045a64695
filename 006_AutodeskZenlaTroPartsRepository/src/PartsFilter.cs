/*
 * Turns a query on a part class into prepared database filters and runs them to give a
 * PartQueryResults. Prepare parses and expands the filter text, splits it into a condition that
 * runs as SQL on the part table and one that must be checked on each built Part, and prepares an
 * optional filter on the port table. Execute calls Prepare, collects the matching port row ids,
 * selects the part rows and hands both, with the leftover condition, to PartQueryResultsSingle.
 * Dispose releases the two prepared filters, and a later Execute prepares them again.
 */
using System;
using System.Collections.Generic;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataObjects.Expression;

namespace Autodesk.ZenlaTro.PartsRepository
{
    internal class PartsFilter:IDisposable
    {
        private PartsRepository m_repository;
        private string m_classname;
        private string m_sqlStr;
        private string m_expandedSqlStr;
        private string m_portSql;//When non-empty, this should be a clause applied to PortTable of the repository.
        private List<PnPSortItem> m_orderBy;

        private PnPSelectFilter m_selectFilter;
        private PnPSelectFilter m_sportFilter;
        private PnPQryNode m_partCond;
        private PnPQryNode m_commonCond;

        //The following hints are used to make queries more efficient
        private Dictionary<int, object> m_hints;

        public PartsFilter(PartsRepository rep, string classname, string filter, string portfilter, List<PnPSortItem> orderBy)
        {
            m_repository=rep;
            m_classname=classname;
            m_sqlStr = filter;
            m_portSql = portfilter;
            m_partCond = null;
            m_commonCond = null;
            m_selectFilter=null;
            m_sportFilter=null;
            m_orderBy = orderBy;

            m_hints =null;
        }

        public virtual void Dispose()
        {
            if (m_selectFilter != null)
            {
                m_selectFilter.Dispose();
                m_selectFilter = null;
            }
            if (m_sportFilter != null)
            {
                m_sportFilter.Dispose();
                m_sportFilter = null;
            }
        }

        public PartsRepository Repository
        {
            get
            {
                return m_repository;
            }
        }
        public string Filter
        {
            get
            {
                return m_sqlStr;
            }
        }
        public string PortFilter
        {
            get
            {
                return m_portSql;
            }
        }
        private string ExpandedFilter
        {
            get
            {
                return m_expandedSqlStr;
            }
        }

        public void Prepare()
        {
            // A prepared select filter means Prepare already succeeded, so repeated calls do
            // nothing until Dispose clears it.
            if (m_selectFilter != null)
            {
                return;
            }
            try
            {
                PnPTable parttable = m_repository.GetPartTable(m_classname);

                //prepare partfilter
                m_partCond = null;
                m_commonCond = null;
                if (string.IsNullOrEmpty(m_sqlStr))
                {
                    m_expandedSqlStr=m_sqlStr;
                }
                else
                {
                    PnPQryParser pqp = new PnPQryParser();
                    PnPQryNode pqn = pqp.ParseCondition(m_sqlStr);
                    // A non-empty filter is parsed and rewritten through PartsFilterFormater, and
                    // it is this expanded text, not the original, that is decomposed below; a null
                    // or empty filter is passed on unchanged.
                    m_expandedSqlStr = pqn.ToSQLString(new PartsFilterFormater());
                }

                FilterData fdata = new FilterData();
                fdata.DecomposeFilter(Repository, m_classname, m_expandedSqlStr);
                // The unqualified condition becomes the SQL text of PartFilter for the part table,
                // while the qualified one is kept for per-part evaluation in
                // PartQueryResultsSingle.
                m_partCond = fdata.UnqualifiedCondition;
                m_commonCond = fdata.QualifiedCondition;

                // PartFilter reads m_partCond, so this call must come after the decomposition
                // above.
                m_selectFilter = parttable.PrepareFilter(PartFilter, m_orderBy);

                if (!string.IsNullOrEmpty(m_portSql))
                {
                    m_sportFilter = Repository.GetPortTable().PrepareFilter(m_portSql, null);
                }
            }
            catch
            {
                // On any failure both prepared filters are released and nulled, so the next
                // Prepare starts over instead of returning early on a half-built state.
                if (m_selectFilter != null)
                {
                    m_selectFilter.Dispose();
                    m_selectFilter = null;
                }
                if (m_sportFilter != null)
                {
                    m_sportFilter.Dispose();
                    m_sportFilter = null;
                }
                throw;
            }
        }

        public PartQueryResults Execute()
        {
            return Execute((PnPRowIdArray)null);
        }

        public PartQueryResults Execute(PnPRowIdArray rowids)
        {
            Prepare();

            // This stays null only when no port filter was given, so PartQueryResultsSingle keeps
            // every row; a port filter that matches nothing gives an empty set and no part.
            Dictionary<int, int> portIds = null;
            if (m_sportFilter != null)
            {
                PnPRow[] prows = m_sportFilter.Execute(null,false);
                portIds = new Dictionary<int, int>();
                foreach (PnPRow prow in prows)
                {
                    // Only the row ids matter here; the dictionary serves as a set for the
                    // ContainsKey test in PartQueryResultsSingle.
                    portIds.Add(prow.RowId,0);
                }
            }

            PnPRow[] rows = m_repository.SelectPartRows(m_selectFilter, rowids, m_hints);

            return new PartQueryResultsSingle(rows, portIds, m_commonCond, m_repository);
        }

        public string PartFilter
        {
            get
            {
                if (m_partCond != null)
                {
                    // With no unqualified condition an empty string is returned, and Prepare
                    // passes that as the filter text to PrepareFilter.
                    return m_partCond.ToSQLString(null);
                }
                return string.Empty;
            }
        }
        public string CommonFilter
        {
            get
            {
                if (m_commonCond != null)
                {
                    return m_commonCond.ToSQLString(null);
                }
                return string.Empty;
            }
        }

        internal object GetHint(int hid)
        {
            object o = null;
            // A missing map and a missing id both give null, so a stored null and an unset hint
            // look the same to callers.
            if (m_hints != null && m_hints.TryGetValue(hid,out o))
            {
                return o;
            }
            return null;
        }

        internal void SetHint(int hid, object hval)
        {
            // The hint map is created on first use and passed to every part row selection in
            // Execute; setting an existing id replaces its value.
            if (m_hints == null)
            {
                m_hints = new Dictionary<int, object>();
            }
            m_hints[hid] = hval;
        }
    }
}
