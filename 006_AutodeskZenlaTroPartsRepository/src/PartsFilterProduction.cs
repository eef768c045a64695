/*
 * Passed to PnPQryParser through SetProduction, so the parser creates the parts-specific nodes for
 * column references, AND, OR and equality. Each of these nodes receives this production's filter,
 * which FilterData.DecomposeFilter passes as null.
 */
using Autodesk.ZenlaTro.DataObjects.Expression;

namespace Autodesk.ZenlaTro.PartsRepository
{
    internal class PartsFilterProduction : PnPQryProduction
    {
        private PartsFilter m_filter;

        public PartsFilterProduction(PartsFilter filter)
            : base()
        {
            m_filter = filter;
        }

        public override PnPQryObjectRef makeObjectRef()
        {
            return new PartsObjectRef(m_filter);
        }
        public override PnPQryAnd makeAnd()
        {
            return new PartsAnd(m_filter);
        }
        public override PnPQryOr makeOr()
        {
            return new PartsOr(m_filter);
        }
        public override PnPQryCompare makeEq()
        {
            return new PartsEq(m_filter);
        }
    }
}
