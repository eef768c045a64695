/*
 * Logic nodes whose prepareBExpr walks the parsed filter with a FilterData and splits it into
 * port-qualified and unqualified conditions. Each child gets its own FilterData. AssignData shares
 * the parent's two lists with it, while QualifierState stays separate, so a child reports its
 * state back and any node it adds lands in the shared lists. An AND that is not inside another AND
 * adds its subtrees to the lists. An AND nested in another AND only reports its state. Below an OR
 * nothing is split.
 */
using System;
using Autodesk.ZenlaTro.DataObjects.Expression;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository
{
    internal class PartsAnd : PnPQryAnd
    {
        private PartsFilter m_filter;

        public PartsAnd(PartsFilter filter)
            : base()
        {
            m_filter = filter;
        }

        public override void prepareBExpr(Object o)
        {
            // rightdata is passed to Left and leftdata to Right. This means rightdata holds the
            // left child's state.
            FilterData data = o as FilterData;
            FilterData rightdata = new FilterData();
            rightdata.ProcessingAnd = true;
            rightdata.ProcessingOr = data.ProcessingOr;
            rightdata.AssignData(data);
            Left.prepareBExpr(rightdata);
            FilterData leftdata = new FilterData();
            leftdata.ProcessingAnd = true;
            leftdata.ProcessingOr = data.ProcessingOr;
            leftdata.AssignData(data);
            Right.prepareBExpr(leftdata);
            // The branches of an OR cannot be separated, so below an OR this node only reports
            // Qualified when either child is qualified, and NotQualified otherwise.
            if (data.ProcessingOr)
            {
                // Take into account that this node is descendant of OR node.
                // In this case only one of the child nodes replicates,
                // so if any of the children (or both) has NotQualified node ignore it.
                if (rightdata.QualifierState == NodeState.Qualfied || leftdata.QualifierState == NodeState.Qualfied)
                {
                    data.QualifierState = NodeState.Qualfied;
                }
                else
                {
                    data.QualifierState = NodeState.NotQualfied;
                }
                return;
            }

            // Both children are unqualified. A top-level AND adds itself as one unqualified node.
            // A nested AND reports NotQualified and leaves the placement to the enclosing AND.
            if (rightdata.QualifierState == NodeState.NotQualfied || rightdata.QualifierState == NodeState.None)
            {
                if (leftdata.QualifierState == NodeState.NotQualfied || leftdata.QualifierState == NodeState.None)
                {
                    if (!data.ProcessingAnd)
                    {
                        data.AddUnqualified(this);
                        data.QualifierState = NodeState.Decomposed;
                    }
                    else
                    {
                        data.QualifierState = NodeState.NotQualfied;
                    }
                    return;
                }
            }

            // Both children are qualified. The node is placed or reported in the same way, but on
            // the qualified side.
            if (rightdata.QualifierState == NodeState.Qualfied && leftdata.QualifierState == NodeState.Qualfied)
            {
                if (!data.ProcessingAnd)
                {
                    data.AddQualified(this);
                    data.QualifierState = NodeState.Decomposed;
                }
                else
                {
                    data.QualifierState = NodeState.Qualfied;
                }
                return;
            }

            // The left child is qualified and the right is not. For example, "S1.X=1 and Y=2" puts
            // Left in the qualified list and Right in the unqualified list. If Right is
            // Decomposed, its parts are already in the lists, so only Left is added.
            if (rightdata.QualifierState == NodeState.Qualfied)
            {
                data.AddQualified(Left);
                if (leftdata.QualifierState == NodeState.NotQualfied || leftdata.QualifierState == NodeState.None)
                {
                    data.AddUnqualified(Right);
                }
                data.QualifierState = NodeState.Decomposed;
                return;
            }

            if (leftdata.QualifierState == NodeState.Qualfied)
            {
                data.AddQualified(Right);
                if (rightdata.QualifierState == NodeState.NotQualfied || rightdata.QualifierState == NodeState.None)
                {
                    data.AddUnqualified(Left);
                }
                data.QualifierState = NodeState.Decomposed;
                return;
            }

            // The left child has already added its own parts. The right child is then added to the
            // list that matches its state.
            if (rightdata.QualifierState == NodeState.Decomposed)
            {
                if (leftdata.QualifierState == NodeState.NotQualfied || leftdata.QualifierState == NodeState.None)
                {
                    data.AddUnqualified(Right);
                }
                if (leftdata.QualifierState == NodeState.Qualfied)
                {
                    data.AddQualified(Right);
                }
                data.QualifierState = NodeState.Decomposed;
                return;
            }

            if (leftdata.QualifierState == NodeState.Decomposed)
            {
                if (rightdata.QualifierState == NodeState.NotQualfied || rightdata.QualifierState == NodeState.None)
                {
                    data.AddUnqualified(Left);
                }
                if (rightdata.QualifierState == NodeState.Qualfied)
                {
                    data.AddQualified(Left);
                }
                data.QualifierState = NodeState.Decomposed;
                return;
            }
            data.QualifierState = NodeState.Decomposed;
        }
    }
    internal class PartsOr : PnPQryOr
    {
        private PartsFilter m_filter;

        public PartsOr(PartsFilter filter)
            : base()
        {
            m_filter = filter;
        }

        /// <summary>
        /// Both children get ProcessingOr set, so an AND below them reports its state instead of
        /// adding to the lists. An OR never returns Decomposed, so the enclosing AND or
        /// DecomposeFilter places the whole OR as one node.
        /// </summary>
        public override void prepareBExpr(Object o)
        {
            FilterData data = o as FilterData;

            FilterData d1 = new FilterData();
            d1.ProcessingOr = true;
            d1.AssignData(data);
            Left.prepareBExpr(d1);
            FilterData d2 = new FilterData();
            d2.ProcessingOr = true;
            d2.AssignData(data);
            Right.prepareBExpr(d2);
            // OR nodes are not decomposed

            if (d1.QualifierState == NodeState.Qualfied || d2.QualifierState == NodeState.Qualfied)
            {
                data.QualifierState = NodeState.Qualfied;
            }
            else
            {
                data.QualifierState = NodeState.NotQualfied;
            }
        }
    }

    internal class PartsEq : PnPQryEq
    {
        private PartsFilter m_filter;

        public PartsEq(PartsFilter filter)
            : base()
        {
            m_filter = filter;
        }

        public override void prepareBExpr(Object o)
        {
            base.prepareBExpr(o);
        }
    }

}
