/*
 * Defines the tree nodes that LongDescriptionFormula.Prepare gets from the parser once it installs
 * LongDescriptionFormulaProduction: property references, string concatenation and a three-argument
 * function. Prepare walks the tree once with prepareSExpr, which resolves every property name
 * against the repository and checks the function's name and argument count. Execute then passes a
 * Part to executeSExpr on the root, and each node turns that part into a value. A missing part,
 * port or value yields DBNull or an empty string, never an exception, during execution.
 */
using System;
using System.Text;
using Autodesk.ZenlaTro.DataObjects.Expression;
using System.Xml.Serialization;
using Autodesk.ZenlaTro.Common;

namespace Autodesk.ZenlaTro.PartsRepository
{
    #region LongDescriptionFormulaProduction

    internal class LongDescriptionFormulaProduction : PnPQryProduction
    {
        private LongDescriptionFormula m_formula;
        private PartsRepository m_rep;
        /// <summary>
        /// Holds the formula and repository so every property reference it creates can look up
        /// names under the formula's part type.
        /// </summary>
        public LongDescriptionFormulaProduction(LongDescriptionFormula formula, PartsRepository rep)
        {
            m_formula = formula;
            m_rep = rep;
        }

        public override PnPQryObjectRef makeObjectRef()
        {
            return new LongDescriptionPropertyReference(m_formula, m_rep);
        }

        public override PnPQryConcat makeConcat()
        {
            return new LongDescriptionConcat();
        }


        public override PnPQryFunction makeFunction()
        {
            return new LongDescriptionFunction();
        }
    };

    #endregion LongDescriptionFormulaProduction

    #region LongDescriptionPropertyReference

    internal class LongDescriptionPropertyReference : PnPQryObjectRef
    {
        private LongDescriptionFormula m_formula;
        private PartsRepository m_rep;
        private string m_name;
        private bool m_bPort;

        public LongDescriptionPropertyReference(LongDescriptionFormula formula, PartsRepository rep)
        {
            m_formula = formula;
            m_rep = rep;
            m_bPort = false;
            m_name = string.Empty;
        }

        /// <summary>
        /// Tries the name as a part property first, then as a port property; exceptions from either
        /// lookup are swallowed, so a lookup that throws counts as not found.
        /// </summary>
        public override void prepareSExpr(ref Type type, Object p2)
        {
            type = null;
            m_bPort = false;
            string name = base.Name.Name.Body;

            try
            {
                // m_formula.Name is the part type the formula was added for, not the formula text.
                PartProperty pp = m_rep.GetPartProperty(m_formula.Name, name, false);
                if (pp != null)
                {
                    type = pp.Type;
                    m_bPort = false;
                }
            }
            catch
            { 
            }

            if (type == null)
            {
                try
                {
                    PartProperty pport = m_rep.GetPortProperty(m_formula.Name, name);
                    if (pport != null)
                    {
                        type = pport.Type;
                        // Records that the value must later be read from the principal port
                        // instead of the part.
                        m_bPort = true;
                    }
                }
                catch
                { 
                }
            }

            // A name known to neither lookup fails the whole Prepare call.
            if (type == null)
                throw new PnPExpressionException(EQryError.EXPRESSION_INVALID_PROPERTY_NAME, "Property name does not exist.", 0);

            // The name is stored only after a lookup succeeded, so executeSExpr never reads an
            // unresolved name.
            m_name = name;
        }

        public override object executeSExpr(object obj)
        {
            Part p1 = obj as Part;

            // Anything other than a Part, including null, yields DBNull.
            if (p1 == null)
                return DBNull.Value;

            if (!m_bPort)
                return p1[m_name];

            // A part with no principal port yields DBNull for port properties.
            Port port = p1.GetPrincipalPort();
            if (port == null)
                return DBNull.Value;

            return port[m_name];
        }
    }

    #endregion LongDescriptionPropertyReference

    #region LongDescriptionConcat

    internal class LongDescriptionConcat : PnPQryConcat
    {
        public LongDescriptionConcat() : base()
        {}

        /// <summary>
        /// Both operands are prepared so their property names are resolved; their types are ignored
        /// because the result is always a string.
        /// </summary>
        public override void prepareSExpr(ref Type type, Object p2)
        {
            Type l_type = null;
            Type r_type = null;

            m_pLeft.prepareSExpr(ref l_type, p2);
            m_pRight.prepareSExpr(ref r_type, p2);
            type = typeof(string);
        }

        public override Object executeSExpr(Object o)
        {
            // A null operand counts as empty text, so "A" joined with a null right side gives "A".
            Object p1 = m_pLeft.executeSExpr(o);
            if (p1 == null)
                p1 = string.Empty;

            Object p2 = m_pRight.executeSExpr(o);
            if (p2 == null)
                p2 = string.Empty;

            return Convert.ToString(p1) + Convert.ToString(p2);
        }
    }

    #endregion LongDescriptionConcat

    #region LongDescriptionFunction

    internal class LongDescriptionFunction : PnPQryFunction
    {
        public LongDescriptionFunction() : base()
        {}

        public override void prepareSExpr(ref Type type, Object p2)
        {
            string name = base.Qualifier.Name.Body;

            // The name must match LDITem, ignoring case.
            if (string.Compare(name, "LDITem", true) != 0 )
                throw new PnPExpressionException(EQryError.EXPRESSION_INVALID_FUNCTION_NAME);

            int ncount = 0;
            if (base.ArgumentList != null)
                ncount = base.ArgumentList.Count;

            if (ncount != 3)
                throw new PnPExpressionException(EQryError.EXPRESSION_INVALID_FUNC_ARGUMENTS);

            //  STEP Preprocess all arguments
            for (int i = 0; i < ncount; i++)
            {
                PnPQryNode nd = base.ArgumentList[i] as PnPQryNode;
                if (null == nd)
                    throw new Exception();

                Type arg_type = null;
                nd.prepareSExpr(ref arg_type, p2);
            }
        }

        public override object executeSExpr(object o)
        {
            //  STEP Get all the arguments
            StringBuilder out_str = new StringBuilder(256);

            // The middle argument is evaluated first; when it is empty the call returns empty
            // without evaluating the outer two. With "(", "4" and ")" the result is "(4)"; with an
            // empty middle value it is "" and not "()".
            string strBraces = ExecuteArg(base.ArgumentList[1] as PnPQryNode, o);  //  BRACES
            if (string.IsNullOrEmpty(strBraces) == true)
                return string.Empty;

            string strArg1 = ExecuteArg(base.ArgumentList[0] as PnPQryNode, o);
            string strArg2 = ExecuteArg(base.ArgumentList[2] as PnPQryNode, o);

            out_str.Append(strArg1);
            out_str.Append(strBraces);
            out_str.Append(strArg2);

            return out_str.ToString();
        }

        /// <summary>
        /// A null node or a null or DBNull result becomes an empty string.
        /// </summary>
        private string ExecuteArg(PnPQryNode n, object o)
        {
            string str = string.Empty;
            if (n != null)
            {
                Object obj = n.executeSExpr(o);
                if (obj != null && obj != DBNull.Value)
                    str = obj.ToString();
            }
            return str;
        }
    }

    #endregion LongDescriptionFunction
}
