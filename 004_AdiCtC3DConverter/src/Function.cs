/*
 * Turns formula text of the form =:NAME(args) into a Function object and evaluates it to a
 * CaMgdContentValue. GetFunction matches the name and argument list with pattern, creates the
 * matching subclass, and splits the arguments into Operand entries. The Where prefix of each
 * operand chooses the source: @Port: reads connection points, other operands mostly read the
 * part's own properties, and Quote and Map read XML nodes. Callers supply the data through Accept
 * before evaluating. Accept(CaMgdPart) sets the part that Yield() reads, Accept(XmlNode, ...) sets
 * the node and synonym tables that Quote and Map read, and Yield(Model.Part) takes its part as an
 * argument. Max/Min, Sum/Mean and Diff/MeanDiff each share one loop and differ only in an
 * overridden Compare or ProcessResult.
 */
using Autodesk.Aec.Content;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using AdiCtC3DConverter.Model;

namespace AdiCtC3DConverter
{
    /// <summary>
    /// Base of the formula function classes; GetFunction creates a new instance for each call, so
    /// the fields below belong to a single formula.
    /// </summary>
    public abstract class Function
    {
        #region Properities
        /// <summary>
        /// Part read by Yield(); it stays null until Accept(CaMgdPart) runs, so that call must come
        /// before Yield().
        /// </summary>
        internal CaMgdPart part;
        internal XmlNode curNode;

        /// <summary>
        /// Material table read by Map for Material; the material text is lower-cased before lookup,
        /// so the keys must be lower case to match.
        /// </summary>
        internal Dictionary<String, String> materialSynonyms;
        /// <summary>
        /// Joint end type table read by Map for PortEndType; the text is used as the key exactly as
        /// read.
        /// </summary>
        internal Dictionary<String, String> jointEndTypeSynonyms;
        
        /// <summary>
        /// Arguments in the order they appear in the formula; Diff and Join depend on this order.
        /// </summary>
        internal List<Operand> Operands { get; set; }
        #endregion

        /// <summary>
        /// Evaluates against the CaMgdPart given to Accept.
        /// </summary>
        public abstract CaMgdContentValue Yield();

        /// <summary>
        /// Evaluates against the given Model.Part, looking properties up by name in its
        /// ModelProperties or ConnectionPoints lists.
        /// </summary>
        public abstract CaMgdContentValue Yield(AdiCtC3DConverter.Model.Part part);

        #region Constructor
        /// <summary>
        /// Internal, so only types in this assembly can derive; Operands starts empty so
        /// GetFunction can append to it.
        /// </summary>
        internal Function()
        {
            Operands = new List<Operand>();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Only stores the part; a later call replaces it for every following Yield().
        /// </summary>
        public void Accept(CaMgdPart part)
        {
            this.part = part;
        }

        /// <summary>
        /// Both synonym tables default to null and Map reads them without a check, so formulas
        /// using MAP need them passed here.
        /// </summary>
        public virtual void Accept(XmlNode curNode, Dictionary<String, String> materialSynonyms = null, Dictionary<String, String> jointEndTypeSynonyms = null)
        {
            // A null node is rejected here instead of failing later inside Quote or Map.
            if (curNode == null)
            {
                throw new NullReferenceException();
            }
            

            this.curNode = curNode;
            this.materialSynonyms = materialSynonyms;
            this.jointEndTypeSynonyms = jointEndTypeSynonyms;
        }

        public static Function GetFunction(string fomular)
        {
            Function func = null;

            // IgnoreCase lets =:sum(...) match, and the name is upper-cased below so the switch
            // sees SUM. The lazy argument group stops at the first ')', so nested parentheses cut
            // the list short.
            var match = Regex.Match(fomular, pattern, RegexOptions.IgnoreCase);
           
            if (match.Success)
            {
                string funcName = match.Groups["Func"].Value.ToUpper();

                if (string.IsNullOrEmpty(funcName)) return func;

                var property = match.Groups["Properties"].Value;

                // These eleven cases cover the names the pattern admits.
                switch (funcName)
                {
                    case "MIN":
                        func = new Min();
                        break;
                    case "MAX":
                        func = new Max();
                        break;
                    case "SUM":
                        func = new Sum();
                        break;
                    case "DIFF":
                        func = new Diff();
                        break;
                    case "MEAN":
                        func = new Mean();
                        break;
                    case "MEANDIFF":
                        func = new MeanDiff();
                        break;
                    case "ANY":
                        func = new Any();
                        break;
                    case "JOIN":
                        Join join = new Join();
                        // A quoted separator such as JOIN('-', A, B) is taken from the first
                        // quoted run. That run is removed before the property scan below, so
                        // JOIN('x', A) yields operand A only.
                        match = Regex.Match(property, joinerPattern, RegexOptions.IgnoreCase);

                        if (match.Success)
                        {
                            join.Seperator = match.Groups["Seperator"].Value;
                            property = property.Remove(match.Index, match.Length);
                        }
                        func = join;
                        break;
                    // Same separator handling as JOIN.
                    case "JOINDIFF":
                        JoinDiff joinDiff = new JoinDiff();
                        match = Regex.Match(property, joinerPattern, RegexOptions.IgnoreCase);
                        if (match.Success)
                        {
                            joinDiff.Seperator = match.Groups["Seperator"].Value;
                            property = property.Remove(match.Index, match.Length);
                        }
                        func = joinDiff;
                        break;
                    case "QUOTE":
                        func = new Quote();
                        break;
                    case "MAP":
                        func = new Map();
                        break;
                    default: break;
                }

                // Each run of word characters becomes an operand, with an optional @Port:, @Root:
                // or @Parent: prefix, and commas and spaces are skipped. Digits also match, so
                // MAX(Length, 0) yields an operand named 0.
                var matches = Regex.Matches(property, propertyPattern, RegexOptions.IgnoreCase);
                foreach (Match m in matches)
                {
                    // Where is an empty string, not null, when no prefix is present, because the
                    // last alternative of the prefix group is empty.
                    func.Operands.Add(new Operand
                    {
                        Where = m.Groups["Where"].Value,
                        Property = m.Groups["Property"].Value
                    });
                }
            }

            return func;
        }
        #endregion

        /// <summary>
        /// MEAN is tried before MEANDIFF and JOIN before JOINDIFF. When the shorter name is not
        /// followed by '(', the engine backtracks and tries the longer one, so both forms are
        /// found.
        /// </summary>
        internal static string pattern = @"=:(?<Func>MIN|MAX|SUM|MEAN|DIFF|MEANDIFF|JOIN|ANY|JOINDIFF|QUOTE|MAP)\s?\((?<Properties>.*?)\)";
        /// <summary>
        /// Property names are limited to word characters, so XPath steps, slashes or dots cannot
        /// appear in an operand.
        /// </summary>
        internal static string propertyPattern = @"(?<Where>@Port:|@Root:|@Parent:|)(?<Property>[\w_]+)";
        /// <summary>
        /// Either quote character may open or close the separator, and the lazy .+? ends it at the
        /// first quote after at least one character.
        /// </summary>
        internal static string joinerPattern = @"['""](?<Seperator>.+?)['""]";
    }

    /// <summary>
    /// Returns the value of the first operand without conversion.
    /// </summary>
    public class Any : Function
    {
        public Any() : base() { }

        public override CaMgdContentValue Yield()
        {
            var op = this.Operands[0];

            return op.Where == "@Port:" ? 
                base.part.ConnectionPoints[0][op.Property] : 
                (CaMgdContentValue)base.part[op.Property];
        }

        public override CaMgdContentValue Yield(AdiCtC3DConverter.Model.Part part)
        {
            var op = this.Operands[0];

            // List.Find returns the first property with that name, and its raw text is wrapped as
            // the result.
            if (op.Where == "@Port:")
            {
                Model.Property property = part.ConnectionPoints[0].Properties.Find(p => p.Name == op.Property);
                return new CaMgdContentValue(property.Value);
            }
            else
            {
                Model.Property property = part.ModelProperties.Find(p => p.Name == op.Property);
                return new CaMgdContentValue(property.Value);
            }
        }
    }

    /// <summary>
    /// Concatenates operand values as text, separated by Seperator or, when none is set, by a
    /// single space.
    /// </summary>
    public class Join : Function
    {
        #region Properities
        /// <summary>
        /// Set by GetFunction from a quoted argument; it stays null otherwise, which selects a
        /// space.
        /// </summary>
        internal string Seperator { set; get; }
        #endregion

        public Join() : base() { }

        public override CaMgdContentValue Yield()
        {
            var values = new List<String>();

            // A single @Port: operand gathers the property from every connection point, so
            // JOIN('x', @Port:Size) over ports 50 and 80 gives "50x80". With several operands,
            // each @Port: operand reads only the first connection point.
            if (Operands.Count == 1)
            {
                var op = Operands[0];

                if (op.Where == "@Port:")
                {
                    foreach (var cp in base.part.ConnectionPoints)
                    {
                        values.Add(cp[op.Property].AsString());
                    }
                }
                else
                {
                    values.Add(base.part[op.Property].AsString());
                }
            }
            else
            {
                foreach (var op in Operands)
                {
                    if (op.Where == "@Port:")
                    {
                        values.Add(base.part.ConnectionPoints[0][op.Property].AsString());
                    }
                    else
                    {
                        values.Add(base.part[op.Property].AsString());
                    }
                }
            }

            return new CaMgdContentValue(string.Join(string.IsNullOrEmpty(Seperator) ? " " : Seperator, values));
        }

        public override CaMgdContentValue Yield(AdiCtC3DConverter.Model.Part part)
        {
            var values = new List<String>();

            if (Operands.Count == 1)
            {
                var op = Operands[0];

                if (op.Where == "@Port:")
                {
                    // Connection points without the property are skipped, so no empty entry or
                    // doubled separator appears.
                    foreach (var cp in part.ConnectionPoints)
                    {
                        Model.Property property = cp.Properties.Find(p => p.Name == op.Property);
                        if (property != null)
                            values.Add(property.Value);
                    }
                }
                else
                {
                    Model.Property property = part.ModelProperties.Find(p => p.Name == op.Property);
                    if (property != null)
                        values.Add(property.Value);
                }
            }
            else
            {
                foreach (var op in Operands)
                {
                    if (op.Where == "@Port:")
                    {
                        Model.Property property = part.ConnectionPoints[0].Properties.Find(p => p.Name == op.Property);
                        if (property != null)
                            values.Add(property.Value);
                    }
                    else
                    {
                        Model.Property property = part.ModelProperties.Find(p => p.Name == op.Property);
                        if (property != null)
                            values.Add(property.Value);
                    }
                }
            }

            return new CaMgdContentValue(string.Join(string.IsNullOrEmpty(Seperator) ? " " : Seperator, values));
        }
    }

    /// <summary>
    /// Lists the distinct numeric values of one port property from largest to smallest, so ports
    /// 100, 50, 100 give "100 50". The class is its own comparer for the SortedSet.
    /// </summary>
    public class JoinDiff : Join, IComparer<double>
    {
        public JoinDiff() : base() { }

        public override CaMgdContentValue Yield()
        {
            // Only the first operand is used.
            var op = Operands[0];
            // Passing this makes the set order values by Compare below, which also decides which
            // values count as duplicates.
            var sortedValues = new SortedSet<double>(this);

            if (op.Where == "@Port:")
            {
                foreach (var cp in base.part.ConnectionPoints)
                {
                    var result = cp[op.Property];
                    // Invalid port values are left out instead of being counted as 0.
                    if (result.IsValid())
                    {
                        sortedValues.Add(result.AsReal());
                    }
                }
            }
            else
            {
                // Without @Port:, the part's value is returned as is, with no sorting or joining.
                return base.part[op.Property];
            }

            // As in Join, a null or empty separator falls back to a single space.
            return new CaMgdContentValue(string.Join<double>(string.IsNullOrEmpty(Seperator) ? " " : Seperator, sortedValues));
        }

        public override CaMgdContentValue Yield(AdiCtC3DConverter.Model.Part part)
        {
            var op = Operands[0];
            var sortedValues = new SortedSet<double>(this);

            if (op.Where == "@Port:")
            {
                foreach (var cp in part.ConnectionPoints)
                {
                    Model.Property property = cp.Properties.Find(p => p.Name == op.Property);
                    if (property != null)
                    {
                        double value = 0;
                        // As in Max, Sum and Diff, text that is not numeric counts as 0.
                        Double.TryParse(property.Value, out value);
                        sortedValues.Add(value);
                    }
                }
            }
            else
            {
                // As in Yield(), a non-port operand returns the raw property text.
                Model.Property property = part.ModelProperties.Find(p => p.Name == op.Property);
                return new CaMgdContentValue(property.Value);
            }

            return new CaMgdContentValue(string.Join<double>(string.IsNullOrEmpty(Seperator) ? " " : Seperator, sortedValues));
        }


        /// <summary>
        /// Puts larger values first. When l is not greater than r but lies within 0.000001 of it, 0
        /// is returned and SortedSet keeps only one of the two.
        /// </summary>
        public int Compare(double l, double r)
        {
            if (l > r) return -1;
            if (Math.Abs(l - r) < 0.000001) return 0;
            return 1;
        }
    }

    /// <summary>
    /// Finds the largest operand value by sorting with Compare and taking the first element; Min
    /// reuses this by reversing Compare.
    /// </summary>
    public class Max : Function
    {
        public Max() : base() { }

        public override CaMgdContentValue Yield()
        {
            var list = new List<double>();

            foreach (var op in this.Operands)
            {
                if (op.Where == "@Port:")
                {
                    // @Port: reads only the first connection point, unlike Sum and Join.
                    list.Add(base.part.ConnectionPoints[0][op.Property].AsReal());
                }
                else
                {
                    list.Add(base.part[op.Property].AsReal());
                }
            }
            // Compare puts larger values first, so 3, 9, 5 sort to 9, 5, 3 and list[0] is the
            // maximum. The list must hold at least one value.
            list.Sort(Compare);

            return new CaMgdContentValue(list[0]);
        }

        public override CaMgdContentValue Yield(AdiCtC3DConverter.Model.Part part)
        {
            var list = new List<double>();

            foreach (var op in this.Operands)
            {
                if (op.Where == "@Port:")
                {
                    // An absent property is skipped rather than added as 0.
                    Model.Property property = part.ConnectionPoints[0].Properties.Find(p => p.Name == op.Property);
                    if (property != null)
                    {
                        double value = 0;
                        Double.TryParse(property.Value, out value);
                        list.Add(value);
                    }
                }
                else
                {
                    Model.Property property = part.ModelProperties.Find(p => p.Name == op.Property);
                    if (property != null)
                    {
                        double value = 0;
                        Double.TryParse(property.Value, out value);
                        list.Add(value);
                    }
                }
            }
            // Same ordering as Yield(). If no property is found, the list is empty and list[0]
            // throws ArgumentOutOfRangeException.
            list.Sort(Compare);

            return new CaMgdContentValue(list[0]);
        }

        /// <summary>
        /// Descending order, returning -1 when l is larger; it is virtual so Min can reverse it.
        /// </summary>
        internal virtual int Compare(double l, double r)
        {
            if (l > r) return -1;
            if (Math.Abs(l - r) < 0.000001) return 0;
            return 1;
        }
    }

    public class Min : Max
    {
        public Min() : base() { }
        /// <summary>
        /// Ascending order, so list[0] in Max's Yield becomes the smallest value; 3, 9, 5 sort to
        /// 3, 5, 9.
        /// </summary>
        internal override int Compare(double l, double r)
        {
            if (l < r) return -1;
            if (Math.Abs(l - r) < 0.000001) return 0;
            return 1;
        }
    }

    /// <summary>
    /// Adds operand values through Calc and passes the total and count to ProcessResult, which Mean
    /// overrides to average.
    /// </summary>
    public class Sum : Function
    {
        public Sum() : base() { }

        public override CaMgdContentValue Yield()
        {
            double result = 0;
            int count = 0;

            // A @Port: operand contributes one value per connection point, so SUM(@Port:Length)
            // over three ports adds three values.
            foreach (var op in this.Operands)
            {
                if (op.Where == "@Port:")
                {
                    foreach (var cp in base.part.ConnectionPoints)
                    {
                        // A null value skips both the addition and the count.
                        if (!cp[op.Property].IsNull())
                        {
                            result = Calc(cp[op.Property].AsReal(), result);
                            // Null values are not counted. For example, port values 4, null and 8
                            // give sum 12 and count 2, so Mean gives 6.
                            count++;
                        }
                    }
                }
                else
                {
                    if (!(base.part[op.Property].IsNull()))
                    {
                        result = Calc(base.part[op.Property].AsReal(), result);
                        count++;
                    }
                }
            }

            return new CaMgdContentValue(ProcessResult(result, count));
        }

        public override CaMgdContentValue Yield(AdiCtC3DConverter.Model.Part part)
        {
            double result = 0;
            int count = 0;

            foreach (var op in this.Operands)
            {
                if (op.Where == "@Port:")
                {
                    foreach (var cp in part.ConnectionPoints)
                    {
                        // Every property found is counted, even when its text does not parse and
                        // adds 0. For example, "3" and "abc" give sum 3 and count 2, so Mean gives
                        // 1.5.
                        Model.Property property = cp.Properties.Find(p => p.Name == op.Property);
                        if (property != null)
                        {
                            double value = 0;
                            Double.TryParse(property.Value, out value);
                            result = Calc(value, result);
                            count++;
                        }
                    }
                }
                else
                {
                    Model.Property property = part.ModelProperties.Find(p => p.Name == op.Property);
                    if (property != null)
                    {
                        double value = 0;
                        Double.TryParse(property.Value, out value);
                        result = Calc(value, result);
                        count++;
                    }
                }
            }

            return new CaMgdContentValue(ProcessResult(result, count));
        }

        /// <summary>
        /// Adds d to the running total; it is virtual so the step can be replaced.
        /// </summary>
        internal virtual double Calc(double d, double result)
        {
            return result + d;
        }

        /// <summary>
        /// Returns the total unchanged for Sum; count is used only by overrides.
        /// </summary>
        internal virtual double ProcessResult(double result, int count)
        {
            return result;
        }
    }

    /// <summary>
    /// Divides Sum's total by the number of values counted.
    /// </summary>
    public class Mean : Sum
    {
        public Mean() : base() { }

        internal override double ProcessResult(double result, int count)
        {
            // When nothing was counted, the result is 0 instead of the NaN that 0.0 / 0 would
            // give.
            if (count == 0) return 0;

            return result / (double)count;
        }
    }

    /// <summary>
    /// Subtracts each later operand from the first, so 10, 3, 2 gives 10 - 3 - 2 = 5, and then
    /// applies ProcessResult.
    /// </summary>
    public class Diff : Function
    {
        public Diff() : base() { }

        public override CaMgdContentValue Yield()
        {
            var list = new List<double>();

            foreach (var op in this.Operands)
            {
                if (op.Where == "@Port:")
                {
                    // Port operands read the first connection point. An invalid value is added as
                    // 0, so later operands keep their place in the subtraction.
                    var result = base.part.ConnectionPoints[0][op.Property];
                    list.Add(result.IsValid() ? result.AsReal() : 0);
                }
                else
                {
                    var result = base.part[op.Property];
                    list.Add(result.IsValid() ? result.AsReal() : 0);
                }
            }

            // Fewer than two operands give 0, not the single value.
            if (list.Count < 2) return new CaMgdContentValue(0);

            var sum = list[0];
            for (int i = 1; i < list.Count; i++)
            {
                sum -= list[i];
            }

            // ProcessResult receives the number of operands, not the number of valid values.
            return new CaMgdContentValue(ProcessResult(sum, list.Count));
        }

        public override CaMgdContentValue Yield(AdiCtC3DConverter.Model.Part part)
        {
            var list = new List<double>();

            foreach (var op in this.Operands)
            {
                if (op.Where == "@Port:")
                {
                    Model.Property property = part.ConnectionPoints[0].Properties.Find(p => p.Name == op.Property);
                    if (property != null)
                    {
                        double value = 0;
                        Double.TryParse(property.Value, out value);
                        list.Add(value);
                    }
                    else
                        list.Add(0);
                }
                else
                {
                    Model.Property property = part.ModelProperties.Find(p => p.Name == op.Property);
                    if (property != null)
                    {
                        double value = 0;
                        Double.TryParse(property.Value, out value);
                        list.Add(value);
                    }
                    else
                        list.Add(0);
                }
            }

            // A missing property counts as 0, so it still occupies its place in the
            // subtraction order.
            if (list.Count < 2) return new CaMgdContentValue(0);

            var sum = list[0];
            for (int i = 1; i < list.Count; i++)
            {
                sum -= list[i];
            }

            return new CaMgdContentValue(ProcessResult(sum, list.Count));
        }

        /// <summary>
        /// Returns the difference unchanged for Diff; MeanDiff overrides it.
        /// </summary>
        internal virtual double ProcessResult(double result, int count)
        {
            return result;
        }
    }

    /// <summary>
    /// Divides the size of the difference by the operand count; for 2 and 8, 2 - 8 = -6 and |-6| /
    /// 2 = 3.
    /// </summary>
    public class MeanDiff : Diff
    {
        public MeanDiff() : base() { }

        internal override double ProcessResult(double result, int count)
        {
            // Diff.Yield calls this only with a count of two or more.
            if (count == 0) return 0;

            return (Math.Abs(result)) / (double)count;
        }
    }

    /// <summary>
    /// Reads a single text value and rewrites the characters listed in _map.
    /// </summary>
    public class Quote : Function
    {
        /// <summary>
        /// Each listed character becomes "_", except the double quote, which becomes "in", so 2"
        /// P/E becomes 2in P_E. No replacement text contains a key, so the order in which the
        /// dictionary is walked does not change the result.
        /// </summary>
        private static Dictionary<String, String> _map = new Dictionary<String, String>
        {
            { "<", "_"  },
            { ">", "_"  },
            { "/", "_"  },
            { "\\", "_"  },
            { "\"", "in" },
            { ":", "_"  },
            { ";", "_"  },
            { "=", "_"  },
            { "|", "_"  },
            { ",", "_"  },
            { "*", "_"  },
            { "?", "_"  },
            { "`", "_"  }
        };

        public override CaMgdContentValue Yield()
        {
            // Any other operand count throws, including none.
            if (this.Operands.Count != 1)
            {
                throw new ArgumentException("Quote() accepts exactly one argument");
            }
            var op = this.Operands[0];
            var prop = op.Property;
            string text = null;

            // @Root: reads the part, @Port: its first connection point, @Parent: a child of
            // curNode's parent, and no prefix a child of curNode.
            if (op.Where == "@Root:")
            {
                var result = base.part[prop];
                text = result.IsValid() ? result.AsString() : null;
            }
            else if (op.Where == "@Port:")
            {
                var result = base.part.ConnectionPoints[0][prop];
                text = result.IsValid() ? result.AsString() : null;
            }
            else if (op.Where == "@Parent:")
            {
                // The property name is used as an XPath, which for a plain word selects the first
                // child element of that name; a missing element leaves text null.
                var refInfo = this.curNode.ParentNode.SelectSingleNode(prop);
                text = (refInfo != null) ? refInfo.InnerText : null;
            }
            else if (String.IsNullOrEmpty(op.Where))
            {
                var refInfo = this.curNode.SelectSingleNode(prop);
                text = (refInfo != null) ? refInfo.InnerText : null;
            }

            // Null or empty text skips the replacements and is returned as a null or empty value.
            if ( !String.IsNullOrEmpty( text))
            {
                foreach( KeyValuePair<String, String> pair in _map)
                {
                    text = text.Replace(pair.Key, pair.Value);
                }
            }

            return new CaMgdContentValue(text);
        }

        public override CaMgdContentValue Yield(AdiCtC3DConverter.Model.Part part)
        {
            if (this.Operands.Count != 1)
            {
                throw new ArgumentException("Quote() accepts exactly one argument");
            }
            var op = this.Operands[0];
            var prop = op.Property;
            string text = null;

            if (op.Where == "@Root:")
            {
                Model.Property property = part.ModelProperties.Find(p => p.Name == op.Property);
                if (property != null)
                    text = property.Value;
            }
            else if (op.Where == "@Port:")
            {
                Model.Property property = part.ConnectionPoints[0].Properties.Find( p => p.Name == op.Property);
                if (property != null)
                    text = property.Value;
            }
            else if (op.Where == "@Parent:")
            {
                var refInfo = this.curNode.ParentNode.SelectSingleNode(prop);
                text = (refInfo != null) ? refInfo.InnerText : null;
            }
            else if (String.IsNullOrEmpty(op.Where))
            {
                var refInfo = this.curNode.SelectSingleNode(prop);
                text = (refInfo != null) ? refInfo.InnerText : null;
            }

            if (!String.IsNullOrEmpty(text))
            {
                foreach (KeyValuePair<String, String> pair in _map)
                {
                    text = text.Replace(pair.Key, pair.Value);
                }
            }

            return new CaMgdContentValue(text);
        }
    }

    public class Map : Function
    {
        public override CaMgdContentValue Yield()
        {
            if (this.Operands.Count != 1)
            {
                throw new ArgumentException("Map() accepts exactly one argument");
            }
            var op = this.Operands[0];
            var prop = op.Property;
            string text = null;

            // A prefix other than @Root: gives a null value without reading anything.
            if(op.Where != "@Root:")
            {
                return new CaMgdContentValue(text);
            }

            switch (prop)
            {
                case "Material":
                    // Throws if materialSynonyms was not passed to Accept; a parent without a
                    // Material element counts as an unknown material.
                    string materialType = this.curNode.ParentNode.SelectSingleNode(prop)?.InnerText ?? String.Empty;
                    // Unmatched materials map to "1".
                    if (!this.materialSynonyms.TryGetValue(materialType.ToLower(), out text))
                    {
                        text = "1";
                    }
                    break;
                case "PortEndType":
                    // Read from curNode itself, not its parent. A node without this child throws
                    // NullReferenceException, and an unmatched type is returned as read.
                    string jointEndType = this.curNode.SelectSingleNode(prop).InnerText;
                    if (!this.jointEndTypeSynonyms.TryGetValue(jointEndType, out text))
                    {
                        text = jointEndType;
                    }
                    break;
                default:
                    return new CaMgdContentValue(text);
            }
            return new CaMgdContentValue(text);
        }

        /// <summary>
        /// Performs the same lookups as Yield(), from curNode and the synonym tables set by Accept.
        /// </summary>
        public override CaMgdContentValue Yield(AdiCtC3DConverter.Model.Part part)
        {
            if (this.Operands.Count != 1)
            {
                throw new ArgumentException("Map() accepts exactly one argument");
            }
            var op = this.Operands[0];
            var prop = op.Property;
            string text = null;

            if (op.Where != "@Root:")
            {
                return new CaMgdContentValue(text);
            }

            switch (prop)
            {
                case "Material":
                    string materialType = this.curNode.ParentNode.SelectSingleNode(prop)?.InnerText ?? String.Empty;
                    if (!this.materialSynonyms.TryGetValue(materialType.ToLower(), out text))
                    {
                        text = "1";
                    }
                    break;
                case "PortEndType":
                    string jointEndType = this.curNode.SelectSingleNode(prop).InnerText;
                    if (!this.jointEndTypeSynonyms.TryGetValue(jointEndType, out text))
                    {
                        text = jointEndType;
                    }
                    break;
                default:
                    return new CaMgdContentValue(text);
            }
            return new CaMgdContentValue(text);
        }
    }
}
