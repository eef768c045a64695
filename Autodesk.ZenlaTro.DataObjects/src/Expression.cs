/*
 * Turns SQL-like condition text into a tree of nodes that can render itself back as SQL and be
 * evaluated against a row. PnPQryParser first splits the text into tokens, each with its start
 * offset, then builds the tree by recursive descent, lowest precedence first: or, and, not,
 * comparisons, ||, primaries. Some nodes are created through a replaceable PnPQryProduction.
 * Parameters are collected as they are met. Evaluation runs through executeBExpr for conditions
 * and executeSExpr for values, and both treat CLR null and DBNull as SQL null. Syntax and
 * evaluation errors are thrown as PnPExpressionException, which carries a character offset.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Autodesk.ZenlaTro.DataObjects.Expression
{
    /// <summary>Node kinds; the eqnt* names are the same kinds under their other spelling.</summary>
    public enum EQryNodeType
    {
        EQryAnd, EQryOr, EQryNot, EQryEq, EQryCompare, EQryIsNull, EQryIn, EQryLike, EQryConcat, EQryFunction, EQryObjectRef, EQryLiteral, EQryParameter,
        /// <summary>
        /// Each eqnt* member equals the EQry* member it is assigned, so comparisons and switches
        /// treat the two names as one value.
        /// </summary>
        eqntAnd = EQryAnd, eqntOr = EQryOr, eqntEqual = EQryEq, eqntObject = EQryObjectRef, eqntConstant = EQryLiteral, eqntDistin = EQryParameter
    }

    public enum EQryError { EQrySyntaxError, EQryNameNotInCatalog, EXPRESSION_INVALID_PROPERTY_NAME, EXPRESSION_INVALID_FUNCTION_NAME, EXPRESSION_INVALID_FUNC_ARGUMENTS }

    [Serializable]
    public class PnPExpressionException : Exception
    {
        /// <summary>
        /// With only the error given, the message is the error's own name and the position is 0.
        /// </summary>
        public PnPExpressionException(EQryError error) : this(error, error.ToString(), 0) { }

        /// <summary>
        /// The error and the offset are appended to the text; for example EQrySyntaxError, "')'
        /// expected" and 7 give "')' expected (EQrySyntaxError at 7)".
        /// </summary>
        public PnPExpressionException(EQryError error, string message, int position) : base(message + " (" + error + " at " + position + ")") { }
    }

    /// <summary>An identifier; compared without regard to case.</summary>
    public class PnPIdent
    {
        /// <summary>
        /// A null body becomes empty, so an unset schema or name is an empty identifier rather than
        /// null.
        /// </summary>
        public PnPIdent(string body) { Body = body ?? string.Empty; }
        public string Body { get; private set; }
        public override bool Equals(object obj) => obj is PnPIdent o && string.Compare(Body, o.Body, true) == 0;
        /// <summary>
        /// Hashes the upper-cased body, so identifiers that differ only in case hash alike, as
        /// Equals requires.
        /// </summary>
        public override int GetHashCode() => Body.ToUpperInvariant().GetHashCode();
        public override string ToString() => Body;
    }

    /// <summary>A possibly qualified name: Schema.Name.</summary>
    public class PnPQryName
    {
        /// <summary>
        /// An empty Schema means the name is unqualified; PnPQryObjectRef then renders only the
        /// name.
        /// </summary>
        public PnPIdent Schema { get; set; } = new PnPIdent(null);
        public PnPIdent Name { get; set; } = new PnPIdent(null);
    }

    public abstract class PnPQryNode
    {
        public abstract EQryNodeType Type();

        /// <summary>SQL text of the node: the formatter's, or the default rendering when it gives null.</summary>
        public string ToSQLString(PnPSQLFormatter formatter) => formatter?.ToSQLString(this) ?? Render(formatter);

        /// <summary>
        /// Composite nodes hand the same formatter to their children's ToSQLString, so the
        /// formatter is offered every node of the tree.
        /// </summary>
        protected abstract string Render(PnPSQLFormatter f);

        /// <summary>
        /// Reports the node's value type through the ref argument; the base leaves it unchanged.
        /// </summary>
        public virtual void prepareSExpr(ref Type type, object p2) { }
        /// <summary>
        /// These two defaults call each other, so every node class must override at least one of
        /// them; each class here does.
        /// </summary>
        public virtual object executeSExpr(object obj) => executeBExpr(obj);
        public virtual void prepareBExpr(object o) { Type t = null; prepareSExpr(ref t, o); }
        public virtual bool executeBExpr(object obj) => Convert.ToBoolean(executeSExpr(obj));

        /// <summary>
        /// Both CLR null and DBNull count as SQL null; the parser turns the literal null into
        /// DBNull.
        /// </summary>
        internal static bool IsNull(object v) => v == null || v == DBNull.Value;

        /// <summary>Compares two values of possibly different types (numbers, strings, Guids, bools).</summary>
        internal static int CompareValues(object a, object b)
        {
            // The kind is chosen in order: a Guid on either side compares as Guids, then a string
            // on either side compares as text, and anything else compares as a double. So 5
            // against "10" compares "5" with "10" and is greater, while 5 against 10L is less.
            // true converts to 1. Values that Convert cannot turn into a double throw.
            if (a is Guid || b is Guid)
                return ToGuid(a).CompareTo(ToGuid(b));
            if (a is string || b is string)
                return string.Compare(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.OrdinalIgnoreCase);
            return Convert.ToDouble(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDouble(b, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// A non-Guid operand is converted to a string and parsed as a Guid; text that is not a
        /// Guid makes the constructor throw.
        /// </summary>
        private static Guid ToGuid(object v) => v is Guid g ? g : new Guid(Convert.ToString(v));
    }

    public abstract class PnPQryBinary : PnPQryNode
    {
        protected PnPQryNode m_pLeft;
        protected PnPQryNode m_pRight;
        public PnPQryNode Left { get => m_pLeft; set => m_pLeft = value; }
        public PnPQryNode Right { get => m_pRight; set => m_pRight = value; }

        /// <summary>
        /// Each side is prepared with its own fresh type variable, and the result type is bool;
        /// PnPQryConcat overrides this to report string.
        /// </summary>
        public override void prepareSExpr(ref Type type, object p2)
        {
            Type t = null;
            m_pLeft.prepareSExpr(ref t, p2);
            t = null;
            m_pRight.prepareSExpr(ref t, p2);
            type = typeof(bool);
        }

        public override void prepareBExpr(object o)
        {
            m_pLeft.prepareBExpr(o);
            m_pRight.prepareBExpr(o);
        }

        /// <summary>
        /// Every binary node adds its own parentheses, so a and b or c renders as ((a and b) or c)
        /// and the precedence survives the round trip.
        /// </summary>
        protected string Render(PnPSQLFormatter f, string op) => "(" + m_pLeft.ToSQLString(f) + " " + op + " " + m_pRight.ToSQLString(f) + ")";
    }

    public class PnPQryAnd : PnPQryBinary
    {
        public override EQryNodeType Type() => EQryNodeType.EQryAnd;
        protected override string Render(PnPSQLFormatter f) => Render(f, "and");
        /// <summary>
        /// Short-circuits: the right side is not evaluated when the left is false.
        /// </summary>
        public override bool executeBExpr(object obj) => m_pLeft.executeBExpr(obj) && m_pRight.executeBExpr(obj);
    }

    public class PnPQryOr : PnPQryBinary
    {
        public override EQryNodeType Type() => EQryNodeType.EQryOr;
        protected override string Render(PnPSQLFormatter f) => Render(f, "or");
        /// <summary>
        /// Short-circuits: the right side is not evaluated when the left is true.
        /// </summary>
        public override bool executeBExpr(object obj) => m_pLeft.executeBExpr(obj) || m_pRight.executeBExpr(obj);
    }

    /// <summary>A comparison: =, &lt;&gt;, &lt;, &gt;, &lt;=, &gt;= or like. A null operand never matches.</summary>
    public class PnPQryCompare : PnPQryBinary
    {
        public PnPQryCompare() : this("=") { }
        public PnPQryCompare(string op) { Operator = op; }
        public string Operator { get; set; }

        /// <summary>
        /// The parser stores != as &lt;&gt;, so only =, like and the four order operators reach
        /// here.
        /// </summary>
        public override EQryNodeType Type() => Operator == "=" ? EQryNodeType.EQryEq : Operator == "like" ? EQryNodeType.EQryLike : EQryNodeType.EQryCompare;
        protected override string Render(PnPSQLFormatter f) => Render(f, Operator);

        public override bool executeBExpr(object obj)
        {
            object a = m_pLeft.executeSExpr(obj), b = m_pRight.executeSExpr(obj);
            // A null operand gives false for every operator, including <> and like.
            if (IsNull(a) || IsNull(b)) return false;
            if (Operator == "like")
            {
                // Regex.Escape leaves % and _ untouched, so they become .* and . afterwards. For
                // example 'A_1%' becomes ^A.1.*$, which matches "ab1xyz" because case is ignored;
                // Singleline lets . match line breaks too.
                string re = "^" + System.Text.RegularExpressions.Regex.Escape(Convert.ToString(b)).Replace("%", ".*").Replace("_", ".") + "$";
                return System.Text.RegularExpressions.Regex.IsMatch(Convert.ToString(a), re, System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.Singleline);
            }
            int c = CompareValues(a, b);
            switch (Operator)
            {
                case "=": return c == 0;
                case "<>": return c != 0;
                case "<": return c < 0;
                case ">": return c > 0;
                case "<=": return c <= 0;
                // Covers >= and any other operator string.
                default: return c >= 0;
            }
        }
    }

    public class PnPQryEq : PnPQryCompare
    {
        public PnPQryEq() : base("=") { }
    }

    public class PnPQryConcat : PnPQryBinary
    {
        public override EQryNodeType Type() => EQryNodeType.EQryConcat;
        protected override string Render(PnPSQLFormatter f) => Render(f, "||");

        public override void prepareSExpr(ref Type type, object p2)
        {
            base.prepareSExpr(ref type, p2);
            type = typeof(string);
        }

        public override object executeSExpr(object o)
        {
            object a = m_pLeft.executeSExpr(o), b = m_pRight.executeSExpr(o);
            // A null on either side gives DBNull; otherwise both sides are joined as
            // invariant-culture text, so 'A' || 12 gives "A12".
            return IsNull(a) || IsNull(b) ? DBNull.Value : (object)(Convert.ToString(a, CultureInfo.InvariantCulture) + Convert.ToString(b, CultureInfo.InvariantCulture));
        }
    }

    public class PnPQryNot : PnPQryNode
    {
        public PnPQryNode Operand { get; set; }
        public override EQryNodeType Type() => EQryNodeType.EQryNot;
        protected override string Render(PnPSQLFormatter f) => "(not " + Operand.ToSQLString(f) + ")";
        public override void prepareBExpr(object o) => Operand.prepareBExpr(o);
        /// <summary>
        /// Because a comparison with a null operand returns false, not over such a comparison
        /// returns true.
        /// </summary>
        public override bool executeBExpr(object obj) => !Operand.executeBExpr(obj);
    }

    /// <summary>operand IS [NOT] NULL</summary>
    public class PnPQryIsNull : PnPQryNode
    {
        public PnPQryNode Operand { get; set; }
        public bool Negated { get; set; }
        public override EQryNodeType Type() => EQryNodeType.EQryIsNull;
        protected override string Render(PnPSQLFormatter f) => "(" + Operand.ToSQLString(f) + (Negated ? " is not null)" : " is null)");
        public override void prepareBExpr(object o) { Type t = null; Operand.prepareSExpr(ref t, o); }
        /// <summary>
        /// XOR with Negated: a null operand gives true for is null, and for is not null true !=
        /// true gives false.
        /// </summary>
        public override bool executeBExpr(object obj) => IsNull(Operand.executeSExpr(obj)) != Negated;
    }

    /// <summary>operand [NOT] IN (values)</summary>
    public class PnPQryIn : PnPQryNode
    {
        public PnPQryNode Operand { get; set; }
        public bool Negated { get; set; }
        public List<PnPQryNode> Values { get; } = new List<PnPQryNode>();
        public override EQryNodeType Type() => EQryNodeType.EQryIn;
        protected override string Render(PnPSQLFormatter f) => "(" + Operand.ToSQLString(f) + (Negated ? " not in (" : " in (") + string.Join(",", Values.Select(v => v.ToSQLString(f))) + "))";
        public override void prepareBExpr(object o) { Type t = null; Operand.prepareSExpr(ref t, o); }

        public override bool executeBExpr(object obj)
        {
            object a = Operand.executeSExpr(obj);
            if (IsNull(a)) return false;
            // A null operand gives false even when Negated, and null list values are skipped.
            // Otherwise a match is found with CompareValues, so 3 in (1, '3') is true because "3"
            // equals "3" as text; Negated inverts the result.
            return Values.Any(v => { object b = v.executeSExpr(obj); return !IsNull(b) && CompareValues(a, b) == 0; }) != Negated;
        }
    }

    public class PnPQryFunction : PnPQryNode
    {
        public PnPQryName Qualifier { get; set; } = new PnPQryName();
        public List<PnPQryNode> ArgumentList { get; set; } = new List<PnPQryNode>();
        public override EQryNodeType Type() => EQryNodeType.EQryFunction;
        /// <summary>
        /// Only the function name is rendered; any schema qualifier is dropped.
        /// </summary>
        protected override string Render(PnPSQLFormatter f) => Qualifier.Name.Body + "(" + string.Join(",", ArgumentList.Select(a => a.ToSQLString(f))) + ")";

        /// <summary>
        /// No function can be evaluated: every call throws, with the function name as its message.
        /// </summary>
        public override object executeSExpr(object obj) => throw new PnPExpressionException(EQryError.EXPRESSION_INVALID_FUNCTION_NAME, Qualifier.Name.Body, 0);
    }

    /// <summary>A column reference; evaluated against a PnPAbstractRow.</summary>
    public class PnPQryObjectRef : PnPQryNode
    {
        public PnPQryName Name { get; set; } = new PnPQryName();
        public override EQryNodeType Type() => EQryNodeType.EQryObjectRef;

        /// <summary>
        /// Each part is double-quoted with inner quotes doubled, and the schema appears only when
        /// it is non-empty; a name S1 and Col give "S1"."Col".
        /// </summary>
        protected override string Render(PnPSQLFormatter f) =>
            (string.IsNullOrEmpty(Name.Schema.Body) ? "" : Quote(Name.Schema.Body) + ".") + Quote(Name.Name.Body);

        private static string Quote(string s) => "\"" + s.Replace("\"", "\"\"") + "\"";

        /// <summary>
        /// Looks up the row by the bare name and ignores the schema; any input that is not a
        /// PnPAbstractRow yields DBNull.
        /// </summary>
        public override object executeSExpr(object obj) => obj is PnPAbstractRow r ? r[Name.Name.Body] : DBNull.Value;
    }

    public class PnPQryLiteral : PnPQryNode
    {
        public PnPQryLiteral() { }
        public PnPQryLiteral(object data) { Data = data; }
        public object Data { get; set; }
        public override EQryNodeType Type() => EQryNodeType.EQryLiteral;
        protected override string Render(PnPSQLFormatter f) => PnPDatabase.ToSQLLiteral(Data, true);
        /// <summary>
        /// Reports the runtime type of Data, so DBNull from the null literal gives typeof(DBNull)
        /// and a null Data gives null.
        /// </summary>
        public override void prepareSExpr(ref Type type, object p2) { type = Data?.GetType(); }
        public override object executeSExpr(object obj) => Data;
    }

    /// <summary>A :NAME parameter; rendered as @NAME, its value comes from the parameter set bound to it.</summary>
    public class PnPQryParameter : PnPQryNode
    {
        public string ParamName { get; set; }
        public PnPSelectFilterParameter Binding { get; set; }
        public override EQryNodeType Type() => EQryNodeType.EQryParameter;
        protected override string Render(PnPSQLFormatter f) => "@" + ParamName;
        /// <summary>
        /// An unbound parameter, or a binding with a null value, evaluates as SQL null.
        /// </summary>
        public override object executeSExpr(object obj) => Binding == null ? DBNull.Value : Binding.Value ?? DBNull.Value;
    }

    /// <summary>Creates the nodes the parser builds; derive to put own node classes in the tree.</summary>
    public class PnPQryProduction
    {
        /// <summary>
        /// Only these nodes come from the factory: a = comparison comes from makeEq, and other
        /// comparisons, not, is null, in, literals and parameters are created directly by the
        /// parser.
        /// </summary>
        public virtual PnPQryObjectRef makeObjectRef() => new PnPQryObjectRef();
        public virtual PnPQryConcat makeConcat() => new PnPQryConcat();
        public virtual PnPQryFunction makeFunction() => new PnPQryFunction();
        public virtual PnPQryAnd makeAnd() => new PnPQryAnd();
        public virtual PnPQryOr makeOr() => new PnPQryOr();
        public virtual PnPQryCompare makeEq() => new PnPQryEq();
    }

    /// <summary>
    /// Parses SQL-like conditions: or, and, not, = &lt;&gt; != &lt; &gt; &lt;= &gt;=, like, is [not] null,
    /// [not] in (...), || concatenation, function calls, names (qualified as S1.Name, "quoted" allowed),
    /// 'strings', numbers, {guids} or X'..' (16 bytes), true/false, null and :PARAMETERS (or @PARAMETERS).
    /// </summary>
    public class PnPQryParser
    {
        private PnPQryProduction m_prod = new PnPQryProduction();
        /// <summary>
        /// m_tok and m_pos are parallel lists, with m_pos[k] the start offset of token m_tok[k];
        /// m_i is the parser's cursor into them.
        /// </summary>
        private List<string> m_tok;
        private List<int> m_pos;
        private int m_i;

        /// <summary>
        /// Replaced on every parse; the list holds one node per occurrence in text order, so a name
        /// that is used twice gives two entries.
        /// </summary>
        public List<PnPQryParameter> Parameters { get; private set; } = new List<PnPQryParameter>();

        /// <summary>
        /// Passing null restores the default factory.
        /// </summary>
        public void SetProduction(PnPQryProduction production) { m_prod = production ?? new PnPQryProduction(); }

        /// <summary>
        /// Both entry points accept the same grammar.
        /// </summary>
        public PnPQryNode ParseCondition(string text) => Parse(text);
        public PnPQryNode ParseExpression(string text) => Parse(text);

        private PnPQryNode Parse(string text)
        {
            // Null text is parsed as empty, which then fails with "Unexpected end".
            Tokenize(text ?? string.Empty);
            m_i = 0;
            Parameters = new List<PnPQryParameter>();
            PnPQryNode n = ParseOr();
            // Input left after a full condition is a syntax error; "a = 1 2" fails at '2'.
            if (m_i < m_tok.Count) Fail("Unexpected '" + m_tok[m_i] + "'");
            return n;
        }

        /// <summary>
        /// Reports the current token's offset, the last token's offset when the input is used up,
        /// or 0 for input without tokens. For "a =" the cursor ends at 2 and the error is reported
        /// at offset 2, where "=" starts.
        /// </summary>
        private void Fail(string msg) => throw new PnPExpressionException(EQryError.EQrySyntaxError, msg, m_i < m_pos.Count ? m_pos[m_i] : m_pos.Count == 0 ? 0 : m_pos[m_pos.Count - 1]);

        private string Peek => m_i < m_tok.Count ? m_tok[m_i] : null;
        /// <summary>
        /// Compares the whole token without regard to case, so OR matches or but a name such as
        /// order does not.
        /// </summary>
        private bool IsKw(string kw) => Peek != null && string.Compare(Peek, kw, true) == 0;
        private bool Accept(string t) { if (IsKw(t)) { m_i++; return true; } return false; }
        private void Expect(string t) { if (!Accept(t)) Fail("'" + t + "' expected"); }

        private PnPQryNode ParseOr()
        {
            PnPQryNode l = ParseAnd();
            // Builds a left-leaning chain, so a or b or c becomes ((a or b) or c).
            while (Accept("or")) { PnPQryOr n = m_prod.makeOr(); n.Left = l; n.Right = ParseAnd(); l = n; }
            return l;
        }

        private PnPQryNode ParseAnd()
        {
            PnPQryNode l = ParseNot();
            while (Accept("and")) { PnPQryAnd n = m_prod.makeAnd(); n.Left = l; n.Right = ParseNot(); l = n; }
            return l;
        }

        /// <summary>
        /// not recurses on itself, so it binds tighter than and: not a and b is (not a) and b.
        /// </summary>
        private PnPQryNode ParseNot() => Accept("not") ? new PnPQryNot { Operand = ParseNot() } : ParseCompare();

        /// <summary>
        /// Tokens are compared whole, so the order here does not matter: "&lt;=" never matches
        /// "&lt;".
        /// </summary>
        private static readonly string[] s_ops = { "=", "<>", "!=", "<", ">", "<=", ">=", "like" };

        private PnPQryNode ParseCompare()
        {
            PnPQryNode l = ParseConcat();
            if (Accept("is"))
            {
                bool neg = Accept("not");
                Expect("null");
                return new PnPQryIsNull { Operand = l, Negated = neg };
            }
            // not here may only introduce in; a not = 1 fails with "'in' expected".
            bool not = Accept("not");
            if (Accept("in"))
            {
                PnPQryIn n = new PnPQryIn { Operand = l, Negated = not };
                Expect("(");
                // At least one value is needed, and each value is a || expression rather than a
                // full condition.
                do n.Values.Add(ParseConcat()); while (Accept(","));
                Expect(")");
                return n;
            }
            if (not) Fail("'in' expected");
            string op = s_ops.FirstOrDefault(IsKw);
            // Without an operator the operand stands alone, so a bare name or literal also parses
            // as a condition.
            if (op == null) return l;
            m_i++;
            // != is normalized to <>. Comparisons do not chain: in a < b < c the second < is left
            // over, and Parse fails on it.
            PnPQryCompare c = op == "=" ? m_prod.makeEq() : new PnPQryCompare(op == "!=" ? "<>" : op);
            c.Left = l;
            c.Right = ParseConcat();
            return c;
        }

        private PnPQryNode ParseConcat()
        {
            PnPQryNode l = ParsePrimary();
            while (Accept("||")) { PnPQryConcat n = m_prod.makeConcat(); n.Left = l; n.Right = ParsePrimary(); l = n; }
            return l;
        }

        private PnPQryNode ParsePrimary()
        {
            string t = Peek;
            if (t == null) Fail("Unexpected end");
            // The token is consumed before it is classified, so the error paths below see the
            // cursor past it.
            m_i++;
            if (t == "(")
            {
                PnPQryNode n = ParseOr();
                Expect(")");
                return n;
            }
            // Strips the outer quotes and turns doubled quotes into one, so 'it''s' gives it's.
            if (t[0] == '\'') return new PnPQryLiteral(t.Substring(1, t.Length - 2).Replace("''", "'"));
            // The braced token goes to the Guid constructor as it is, and that constructor accepts
            // the braced form.
            if (t[0] == '{') return new PnPQryLiteral(new Guid(t));
            if ((t[0] == 'X' || t[0] == 'x') && t.Length > 1 && t[1] == '\'')
            {
                // The byte count is (length - 3) / 2, taking hex pairs from offset 2; X'0A1B'
                // gives two bytes, 0x0A and 0x1B. Exactly 16 bytes become a Guid, and any other
                // count stays a byte array.
                byte[] b = Enumerable.Range(0, (t.Length - 3) / 2).Select(k => Convert.ToByte(t.Substring(2 + 2 * k, 2), 16)).ToArray();
                return new PnPQryLiteral(b.Length == 16 ? (object)new Guid(b) : b);
            }
            if (t[0] == ':' || t[0] == '@')
            {
                // The prefix is dropped and the rest of the name is kept as written.
                PnPQryParameter p = new PnPQryParameter { ParamName = t.Substring(1) };
                Parameters.Add(p);
                return p;
            }
            if (char.IsDigit(t[0]) || t[0] == '-' || t[0] == '.')
            {
                // Integers that fit are stored as int and larger ones as long, so -5 is an int and
                // 3000000000 a long. Text with a point or an exponent fails here and falls through
                // to double, for example 1.5e-3.
                if (long.TryParse(t, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long l))
                    return new PnPQryLiteral(l >= int.MinValue && l <= int.MaxValue ? (object)(int)l : l);
                if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return new PnPQryLiteral(d);
                Fail("Bad number '" + t + "'");
            }
            if (string.Compare(t, "null", true) == 0) return new PnPQryLiteral(DBNull.Value);
            if (string.Compare(t, "true", true) == 0 || string.Compare(t, "false", true) == 0) return new PnPQryLiteral(string.Compare(t, "true", true) == 0);
            // A name must start with a letter, an underscore, a double quote or a bracket.
            if (!(char.IsLetter(t[0]) || t[0] == '_' || t[0] == '"' || t[0] == '[')) Fail("Unexpected '" + t + "'");
            PnPQryName name = new PnPQryName { Name = Ident(t) };
            // Only one level of qualification is taken, so the first identifier becomes the
            // schema; in a.b.c the trailing .c is left over and fails.
            if (Accept("."))
            {
                name.Schema = name.Name;
                string t2 = Peek;
                if (t2 == null || !(char.IsLetter(t2[0]) || t2[0] == '_' || t2[0] == '"' || t2[0] == '[')) Fail("Name expected");
                m_i++;
                name.Name = Ident(t2);
            }
            // A name followed by ( is a function call, and an empty argument list is allowed.
            if (Accept("("))
            {
                PnPQryFunction fn = m_prod.makeFunction();
                fn.Qualifier = name;
                if (!Accept(")"))
                {
                    do fn.ArgumentList.Add(ParseConcat()); while (Accept(","));
                    Expect(")");
                }
                return fn;
            }
            PnPQryObjectRef r = m_prod.makeObjectRef();
            r.Name = name;
            return r;
        }

        /// <summary>
        /// A double-quoted name loses its quotes and has doubled quotes undone; a bracketed name
        /// loses only its brackets.
        /// </summary>
        private static PnPIdent Ident(string t) =>
            new PnPIdent(t[0] == '"' ? t.Substring(1, t.Length - 2).Replace("\"\"", "\"") : t[0] == '[' ? t.Substring(1, t.Length - 2) : t);

        /// <summary>
        /// Splits the text into quoted strings, X'..' blobs, [..] and {..} tokens, words and
        /// numbers, the operators &lt;&gt; &lt;= &gt;= != || and the single characters = &lt; &gt;
        /// ( ) , and . Whitespace separates tokens.
        /// </summary>
        private void Tokenize(string s)
        {
            m_tok = new List<string>();
            m_pos = new List<int>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                int st = i;
                // The blob runs to the next quote, with no escaping by doubled quotes.
                if ((c == 'X' || c == 'x') && i + 1 < s.Length && s[i + 1] == '\'')
                {
                    int e = s.IndexOf('\'', i + 2);
                    // On a bad token, its start is recorded and the cursor is set to point at it,
                    // so Fail reports that offset.
                    if (e < 0) { m_pos.Add(st); m_i = m_pos.Count - 1; Fail("Unterminated quote"); }
                    i = e + 1;
                }
                else if (c == '\'' || c == '"')
                {
                    i++;
                    while (true)
                    {
                        if (i >= s.Length) { m_pos.Add(st); m_i = m_pos.Count - 1; Fail("Unterminated quote"); }
                        // A doubled quote stays inside the token; 'it''s' is one token and is
                        // unescaped later.
                        if (s[i] == c) { if (i + 1 < s.Length && s[i + 1] == c) i += 2; else { i++; break; } }
                        else i++;
                    }
                }
                else if (c == '[' || c == '{')
                {
                    // The token runs to the first closing bracket or brace, with no nesting.
                    int e = s.IndexOf(c == '[' ? ']' : '}', i);
                    if (e < 0) { m_pos.Add(st); m_i = m_pos.Count - 1; Fail("Unterminated " + c); }
                    i = e + 1;
                }
                else if (char.IsLetterOrDigit(c) || c == '_' || c == ':' || c == '@' || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1]) && (m_tok.Count == 0 || !IsOperand(m_tok[m_tok.Count - 1]))))
                {
                    bool num = char.IsDigit(c) || c == '.';
                    i++;
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || (num && (s[i] == '.' || ((s[i] == '-' || s[i] == '+') && (s[i - 1] == 'e' || s[i - 1] == 'E')))))) i++;
                }
                else if (c == '-' && i + 1 < s.Length && char.IsDigit(s[i + 1]) && (m_tok.Count == 0 || !IsOperand(m_tok[m_tok.Count - 1])))
                {
                    i++;
                    while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                }
                else if (i + 1 < s.Length && new[] { "<>", "<=", ">=", "!=", "||" }.Contains(s.Substring(i, 2))) i += 2;
                else if ("=<>(),.".IndexOf(c) >= 0) i++;
                else { m_pos.Add(st); m_i = m_pos.Count - 1; Fail("Unexpected character '" + c + "'"); }
                m_tok.Add(s.Substring(st, i - st));
                m_pos.Add(st);
            }
        }

        /// <summary>
        /// Tells whether the last token ends an operand; after one, - and . are not read as the
        /// start of a number.
        /// </summary>
        private static bool IsOperand(string t) => t == ")" || char.IsLetterOrDigit(t[0]) || t[0] == '\'' || t[0] == '"' || t[0] == '_' || t[0] == ']' || t[0] == '}';
    }
}
