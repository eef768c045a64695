using System;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects.Expression;

namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// Use a formula to delivercustomized property of a part
    /// </summary>
    public class LongDescriptionFormula : PnPCollectionItem
    {
        /// <summary>
        /// Prepared expression tree. It is null until Prepare succeeds.
        /// </summary>
        private PnPQryNode m_node;
        private string m_formulatext;
        
        /// <summary>
        /// constructor
        /// </summary>
        public LongDescriptionFormula()
        {
            m_node = null;
        }

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="name">parttype</param>
        /// <param name="formulatext">source of the formula</param>
        public LongDescriptionFormula(string name, string formulatext)
            : base(name)
        {
            m_formulatext = formulatext;
            m_node = null;
        }

        /// <summary>
        /// formula source
        /// </summary>
        public string FormulaText
        {
            get
            {
                return m_formulatext;
            }
            set
            {
                m_formulatext = value;
            }
        }

        /// <summary>
        /// Parse the formula text.
        /// </summary>
        /// <returns>The expression (PnPQryNode) or null if it failed to parse.</returns>
        public PnPQryNode ParseFormula()
        {
            PnPQryParser parser = new PnPQryParser();
            return parser.ParseExpression(FormulaText);
        }

        /// <summary>
        /// Prepare the formula, the formula will be prepared automatically if 
        /// you don't call this before you call execute
        /// </summary>
        /// <param name="prep">Parts repository</param>
        public void Prepare(PartsRepository prep)
        {
            PnPQryParser parser = new PnPQryParser();
            parser.SetProduction(new LongDescriptionFormulaProduction(this, prep));
            PnPQryNode node = parser.ParseExpression(FormulaText);
            Type type = null;
            node.prepareSExpr(ref type, null);
            m_node = node;
        }

        /// <summary>
        /// Apply the formula on a given part, the formula will be
        /// applied on the principal port. Make sure at least one port
        /// is added to the part before calling execute. 
        /// </summary>
        /// <param name="part">Part to operate with </param>
        /// <returns>String returned by the formula text, empty string on error</returns>
        public string Execute(Part part)
        {
            // Preparation uses the repository of the first part executed. Later calls reuse the
            // same tree.
            if (null == m_node)
                Prepare(part.Repository);

            object obj = m_node.executeSExpr(part);
            // Both null and DBNull map to an empty string.
            if ((obj == null) || (obj == DBNull.Value))
                return String.Empty;
            
            return Convert.ToString(obj);
        }
    }
}
