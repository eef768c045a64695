/*
 * Translates a filter node to SQL only when it compares the NominalDiameter column with a string
 * literal. The literal is parsed as a nominal diameter, and the SQL matches either that value and
 * unit or, when one exists, the alternative diameter in the other unit. Every other node gives
 * null.
 */
using System;
using System.Text;

using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.DataObjects.Expression;

namespace Autodesk.ZenlaTro.PartsRepository
{
    internal class PartsFilterFormater : PnPSQLFormatter
    {
        public PartsFilterFormater()
        {
        }

        /// <summary>
        /// Transforms query elements to SQL  Parts filters are handled in a special way.
        /// Only filters by ND are translated to SQL. Expressions of the flavor
        /// "Eq(ObjectRef(NomD),Literal(-1,"mm"))" are translated to SQL 
        /// ((NomD=-1 and NomUnit="mm") or (NomD=1 and NomUnit="in")).
        /// </summary>
        /// <param name="node"></param>
        /// <returns>The SQL equivalent of the input qualification tree element</returns>
        public override string ToSQLString(PnPQryNode node)
        {
            // Only equality nodes are handled. AND, OR and every other node type return null from
            // this method.
            if (node.Type() == EQryNodeType.EQryEq)
            {
                PnPQryEq eqnode = node as PnPQryEq;
                // Only ND(and NomUnit) are supported, others will be ignored.
                bool bobjrefleft = true;
                // One side must be a column reference and the other a literal, in either order.
                // Otherwise the result is null.
                if (!((eqnode.Left.Type() == EQryNodeType.EQryObjectRef &&
                    eqnode.Right.Type() == EQryNodeType.EQryLiteral) ||
                    (eqnode.Right.Type() == EQryNodeType.EQryObjectRef &&
                    eqnode.Left.Type() == EQryNodeType.EQryLiteral)))
                {
                    return null;
                }
                string schema = String.Empty;
                // Finds the column reference and remembers its side, so the literal is taken from
                // the opposite side.
                PnPQryObjectRef objref = eqnode.Left as PnPQryObjectRef;
                if (objref == null)
                {
                    objref = eqnode.Right as PnPQryObjectRef;
                    bobjrefleft = false;
                }
                // The column name is compared with CompareIdentifiers. A comparison on any column
                // other than NominalDiameter returns null.
                if (objref == null || 
                    PnPDatabase.CompareIdentifiers(objref.Name.Name.Body, "NominalDiameter") != 0)
                {
                    return null;
                }
                // A schema qualifier, such as a port qualifier, prefixes both generated column
                // names.
                schema = objref.Name.Schema.Body;
                object valobj = null;
                if (bobjrefleft)
                {
                    PnPQryLiteral literal = eqnode.Right as PnPQryLiteral;
                    if (literal == null)
                    {
                        return null;
                    }
                    valobj = literal.Data;
                }
                else
                {
                    PnPQryLiteral literal = eqnode.Left as PnPQryLiteral;
                    if (literal == null)
                    {
                        return null;
                    }
                    valobj = literal.Data;
                }

                // The literal's data must be a string. A literal with any other data type returns
                // null.
                string val = valobj as string;
                if (val == null)
                {
                    return null;
                }

                NominalDiameter numval;
                // A string that does not parse as a nominal diameter returns null.
                if (!NominalDiameter.TryParse(val, null, out numval))
                {
                    return null;
                }
                // The alternative diameter in the other unit. When it is null, only the first
                // value-and-unit pair is written.
                NominalDiameter altnoval = numval.GetAlternativeND(null);
                string valname = "NominalDiameter";
                string unitname = "NominalUnit";
                string cvalname, cunitname;
                if (String.IsNullOrEmpty(schema))
                {
                    cvalname = valname;
                    cunitname = unitname;
                }
                else
                {
                    cvalname = schema + "." + valname;
                    cunitname = schema + "." + unitname;
                }

                StringBuilder sb = new StringBuilder(256);
                sb.Append("(");
                // For an empty schema, the output is "(NominalDiameter=<value> and
                // NominalUnit=<unit>)" with an optional " or ..." pair. It relies on SQL AND
                // binding tighter than OR to keep each pair together inside the outer parentheses.
                sb.Append(String.Format("{0}={1} and {2}={3}", cvalname, PnPDatabase.ToSQLLiteral(numval.Value),
                                                                cunitname, PnPDatabase.ToSQLLiteral(numval.Units)));
                if (!altnoval.IsNull)
                {
                    sb.Append(String.Format(" or {0}={1} and {2}={3}", cvalname, PnPDatabase.ToSQLLiteral(altnoval.Value),
                                                                       cunitname, PnPDatabase.ToSQLLiteral(altnoval.Units)));
                }
                sb.Append(")");
                return sb.ToString();
            }
            return null;
        }
    }
}
