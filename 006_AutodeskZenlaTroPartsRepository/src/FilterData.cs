using System;
using System.Collections;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// Internal filter data to be shared between parts tree nodes.
    /// The user's input logical expression is splitted into Qualified by Port expression
    /// and all other - unqualified.
    /// Qualified expression is used for independently filtering by ports;
    /// unqualified condition is used for the return back RDBMS direct or indirect filtering.
    /// </summary>
    internal class FilterData
    {

        /// <summary>
        /// Shared state for one parse. Children work on copies that share the two node lists, so
        /// every level adds into the same collections.
        /// </summary>
        public PartsRepository Repository;
        public string PartClass;
        public NodeState QualifierState;
        public bool ProcessingOr;
        public bool ProcessingAnd;
        // This is collection of nodes does not contain a port qualifier
        // It can be used against queried parts database tables.
        // It is a collection if several parts tables are really used in the expression.
        private ArrayList m_unqualified;
        // This is collection of nodes which contains some port qualifier
        // It can be used against queried ports database table.
        private ArrayList m_qualified;

        public FilterData()
        {
            QualifierState = NodeState.None;
            ProcessingOr = false;
            ProcessingAnd = false;
            m_unqualified = new ArrayList();
            m_qualified = new ArrayList();
            Repository = null;
            PartClass = String.Empty;
        }
        /// <summary>
        /// The copy shares the node lists instead of cloning them, so any additions show up in both
        /// objects.
        /// </summary>
        public FilterData(FilterData other)
        {
            QualifierState = other.QualifierState;
            ProcessingOr = other.ProcessingOr;
            ProcessingAnd = other.ProcessingAnd;
            // USE SAME LISTS
            m_unqualified = other.m_unqualified;
            m_qualified = other.m_qualified;
            Repository = other.Repository;
            PartClass = other.PartClass;
        }
        /// <summary>
        /// Unlike the copy constructor, this leaves QualifierState and the processing flags
        /// untouched.
        /// </summary>
        public void AssignData(FilterData other)
        {
            // USE SAME LISTS
            m_unqualified = other.m_unqualified;
            m_qualified = other.m_qualified;
            Repository = other.Repository;
            PartClass = other.PartClass;
        }
        public void AddQualified(Autodesk.ZenlaTro.DataObjects.Expression.PnPQryNode n)
        {
            if (n != null)
            {
                m_qualified.Add(n);
            }
        }
        public void AddUnqualified(Autodesk.ZenlaTro.DataObjects.Expression.PnPQryNode n)
        {
            if (n != null)
            {
                m_unqualified.Add(n);
            }
        }

        public Autodesk.ZenlaTro.DataObjects.Expression.PnPQryNode QualifiedCondition
        {
            get
            {
                return CombineNodes(m_qualified);
            }
        }

        public Autodesk.ZenlaTro.DataObjects.Expression.PnPQryNode UnqualifiedCondition
        {
            get
            {
                return CombineNodes(m_unqualified);
            }
        }

        /// <summary>
        /// Splits filterStr into port-qualified and unqualified conditions. An empty filter leaves
        /// both lists empty.
        /// </summary>
        public void DecomposeFilter(PartsRepository rep, string classname, string filterStr)
        {
            m_qualified.Clear();
            m_unqualified.Clear();
            Repository = rep;
            PartClass = classname;
            if (!String.IsNullOrEmpty(filterStr))
            {
                Autodesk.ZenlaTro.DataObjects.Expression.PnPQryParser qparser = new Autodesk.ZenlaTro.DataObjects.Expression.PnPQryParser();
                qparser.SetProduction(new PartsFilterProduction(null));
                Autodesk.ZenlaTro.DataObjects.Expression.PnPQryNode root = qparser.ParseCondition(filterStr);
                root.prepareBExpr(this);
                // When nothing was split off, the whole tree goes to one list, chosen by the state
                // at the root.
                if (m_qualified.Count == 0 && m_unqualified.Count == 0)
                {
                    // Either this is query by port or there is only one table in query
                    if (QualifierState == NodeState.Qualfied)
                    {
                        m_qualified.Add(root);
                    }
                    else
                    {
                        m_unqualified.Add(root);
                    }
                }
            }
        }
        /// <summary>
        /// Joins nodes left-deep with AND: [a,b,c] becomes And(And(a,b),c). An empty list gives
        /// null.
        /// </summary>
        internal Autodesk.ZenlaTro.DataObjects.Expression.PnPQryNode CombineNodes(ArrayList nodes)
        {
            Autodesk.ZenlaTro.DataObjects.Expression.PnPQryNode comp = null;
            foreach (Autodesk.ZenlaTro.DataObjects.Expression.PnPQryNode n in nodes)
            {
                if (comp == null)
                {
                    comp = n;
                }
                else
                {
                    Autodesk.ZenlaTro.DataObjects.Expression.PnPQryAnd andnode = new Autodesk.ZenlaTro.DataObjects.Expression.PnPQryAnd();
                    andnode.Left = comp;
                    andnode.Right = n;
                    comp = andnode;
                }
            }
            return comp;
        }

    }

}
