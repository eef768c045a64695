// Stand-in for the CAD host's interop assembly: units of measure and parameters. Values are kept in database units
// (cm, rad); expressions are evaluated (numbers, parameter names, + - * / and brackets) in the parameter's own unit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Inventor
{
    public class UnitsOfMeasure
    {
        internal static readonly Dictionary<string, double> Length = new Dictionary<string, double> { ["cm"] = 1, ["mm"] = 0.1, ["m"] = 100, ["km"] = 1e5, ["micron"] = 1e-4, ["in"] = 2.54, ["ft"] = 30.48, ["mi"] = 160934.4, ["nauticalMile"] = 185200 };
        internal static readonly Dictionary<string, double> Angle = new Dictionary<string, double> { ["rad"] = 1, ["deg"] = Math.PI / 180, ["grad"] = Math.PI / 200 };
        static readonly Dictionary<UnitsTypeEnum, string> Names = new Dictionary<UnitsTypeEnum, string>
        {
            [UnitsTypeEnum.kMillimeterLengthUnits] = "mm", [UnitsTypeEnum.kCentimeterLengthUnits] = "cm", [UnitsTypeEnum.kKilometerLengthUnits] = "km",
            [UnitsTypeEnum.kMicrometerLengthUnits] = "micron", [UnitsTypeEnum.kInchLengthUnits] = "in", [UnitsTypeEnum.kFootLengthUnits] = "ft",
            [UnitsTypeEnum.kMileLengthUnits] = "mi", [UnitsTypeEnum.kNauticalMileLengthUnits] = "nauticalMile", [UnitsTypeEnum.kRadianAngleUnits] = "rad",
            [UnitsTypeEnum.kDegreeAngleUnits] = "deg", [UnitsTypeEnum.kGradianAngleUnits] = "grad", [UnitsTypeEnum.kBooleanUnits] = "Boolean",
            [UnitsTypeEnum.kTextUnits] = "Text", [UnitsTypeEnum.kUnitlessUnits] = "ul", [UnitsTypeEnum.kKilogramMassUnits] = "kg",
            [UnitsTypeEnum.kLbMassMassUnits] = "lbmass",
        };

        /// <summary>
        /// These units start fixed at cm, rad and kg in this stub, whereas in Inventor they come
        /// from the document's settings.
        /// </summary>
        public UnitsTypeEnum LengthUnits { get; set; } = UnitsTypeEnum.kCentimeterLengthUnits;
        public UnitsTypeEnum AngleUnits { get; set; } = UnitsTypeEnum.kRadianAngleUnits;
        public UnitsTypeEnum MassUnits { get; set; } = UnitsTypeEnum.kKilogramMassUnits;

        public string GetStringFromType(UnitsTypeEnum UnitsType) =>
            UnitsType == UnitsTypeEnum.kDefaultDisplayLengthUnits ? Names[LengthUnits] : Names.TryGetValue(UnitsType, out var s) ? s : throw new ArgumentException("unknown units " + UnitsType);

        /// <summary>
        /// The Expression argument is ignored and only length and angle specifiers map to database
        /// units, so another specifier such as lbmass comes back unchanged, whereas Inventor gives
        /// the database unit (kg for mass); ConvertUnits below likewise converts only length and
        /// angle and throws for mass.
        /// </summary>
        public string GetDatabaseUnitsFromExpression(string Expression, string UnitsSpecifier) =>
            Length.ContainsKey(UnitsSpecifier) ? "cm" : Angle.ContainsKey(UnitsSpecifier) ? "rad" : UnitsSpecifier;

        public double ConvertUnits(double Value, string InputUnits, string OutputUnits)
        {
            if (InputUnits == OutputUnits) return Value;
            foreach (var t in new[] { Length, Angle })
                if (t.ContainsKey(InputUnits) && t.ContainsKey(OutputUnits)) return Value * t[InputUnits] / t[OutputUnits];
            throw new ArgumentException($"cannot convert {InputUnits} to {OutputUnits}");
        }
    }

    public class ParametersEnumerator : Items<Parameter> { internal ParametersEnumerator(IEnumerable<Parameter> p) { List.AddRange(p); } }

    public class Parameter
    {
        internal Parameters Owner;
        string expression;
        public string Name { get; internal set; }
        public string Units { get; internal set; }
        /// <summary>
        /// Value and Name can be set only inside this stub, whereas Inventor lets callers set them.
        /// </summary>
        public object Value { get; internal set; }
        public string Comment { get; set; }
        public bool IsKey { get; set; }
        public ParametersEnumerator DrivenBy { get; private set; } = new ParametersEnumerator(new Parameter[0]);

        /// <summary>Setting evaluates the expression; a name that is not a parameter throws.</summary>
        public string Expression
        {
            get => expression;
            set
            {
                var uom = Owner.Units;
                if (Units == "Text") { Value = value.Trim('"'); expression = value; return; }
                if (Units == "Boolean") { Value = bool.Parse(value); expression = (bool)Value ? "True" : "False"; return; }
                var used = new List<Parameter>();
                var (Length, Angle) = (UnitsOfMeasure.Length, UnitsOfMeasure.Angle);
                // Unit words after a number are stripped, not converted: in an in parameter "10
                // mm" becomes 10 and is read as 10 in, while Inventor reads it as 10 mm.
                string text = Regex.Replace(value, @"\s+(" + string.Join("|", Length.Keys.Concat(Angle.Keys)) + @"|ul)\b", "");
                double v = new Eval(text, n =>
                {
                    var p = Owner.Find(n) ?? throw new ArgumentException("Unknown parameter " + n);
                    used.Add(p);
                    double pv = Convert.ToDouble(p.Value, CultureInfo.InvariantCulture);
                    string db = uom.GetDatabaseUnitsFromExpression(null, p.Units);
                    return db != uom.GetDatabaseUnitsFromExpression(null, Units) ? pv : uom.ConvertUnits(pv, db, Units);
                }).Run();
                Value = uom.ConvertUnits(v, Units, uom.GetDatabaseUnitsFromExpression(null, Units));
                DrivenBy = new ParametersEnumerator(used);
                expression = value;
            }
        }
    }

    public class UserParameter : Parameter { }

    public class ModelParameters : Items<Parameter> { }

    public class UserParameters : Items<UserParameter>
    {
        internal Parameters Owner;
        public UserParameter this[object Index] => Index is string s ? List.FirstOrDefault(p => p.Name == s) ?? throw new ArgumentException("No parameter named " + s) : At(Convert.ToInt32(Index));

        UserParameter New(string name, UnitsTypeEnum units)
        {
            if (Owner.Find(name) != null) throw new ArgumentException("Parameter name in use: " + name);
            return new UserParameter { Owner = Owner, Name = name, Units = Owner.Units.GetStringFromType(units) };
        }

        /// <summary>Value in database units; text is refused here (it goes through AddByExpression).</summary>
        public UserParameter AddByValue(string Name, object Value, UnitsTypeEnum UnitsSpecifier)
        {
            var p = New(Name, UnitsSpecifier);
            var uom = Owner.Units;
            if (p.Units == "Boolean") p.Expression = Convert.ToBoolean(Value).ToString();
            else if (Value is string || p.Units == "Text") throw new ArgumentException("Value does not fit the units " + p.Units);
            else
            {
                double db = Convert.ToDouble(Value, CultureInfo.InvariantCulture);
                p.Expression = uom.ConvertUnits(db, uom.GetDatabaseUnitsFromExpression(null, p.Units), p.Units).ToString("G15", CultureInfo.InvariantCulture) + " " + p.Units;
            }
            List.Add(p);
            return p;
        }

        public UserParameter AddByExpression(string Name, string Expression, UnitsTypeEnum UnitsSpecifier)
        {
            var p = New(Name, UnitsSpecifier);
            p.Expression = Expression;
            List.Add(p);
            return p;
        }
    }

    public class Parameters
    {
        internal UnitsOfMeasure Units;
        internal Parameters(UnitsOfMeasure units) { Units = units; UserParameters = new UserParameters { Owner = this }; }
        public UserParameters UserParameters { get; }
        public ModelParameters ModelParameters { get; } = new ModelParameters();
        internal Parameter Find(string name) => ModelParameters.List.Concat(UserParameters.List).FirstOrDefault(p => p.Name == name);
        /// <summary>
        /// Only names are looked up here, so an integer index finds nothing and throws, unlike
        /// Inventor's Parameters, which also take an index.
        /// </summary>
        public Parameter this[object Index] => Find(Index as string) ?? throw new ArgumentException("No parameter named " + Index);
    }

    /// <summary>Recursive-descent evaluation of + - * / ^, brackets, numbers and names.</summary>
    internal class Eval
    {
        readonly string s; int i; readonly Func<string, double> name;
        internal Eval(string s, Func<string, double> name) { this.s = s; this.name = name; }
        internal double Run() { double v = Sum(); Skip(); if (i < s.Length) throw new FormatException("Bad expression: " + s); return v; }
        void Skip() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }
        bool Eat(char c) { Skip(); if (i < s.Length && s[i] == c) { i++; return true; } return false; }
        double Sum() { double v = Prod(); for (; ; ) { if (Eat('+')) v += Prod(); else if (Eat('-')) v -= Prod(); else return v; } }
        double Prod() { double v = Pow(); for (; ; ) { if (Eat('*')) v *= Pow(); else if (Eat('/')) v /= Pow(); else return v; } }
        double Pow() { double v = Atom(); return Eat('^') ? Math.Pow(v, Pow()) : v; }
        double Atom()
        {
            if (Eat('-')) return -Atom();
            if (Eat('(')) { double v = Sum(); if (!Eat(')')) throw new FormatException("Missing ) in " + s); return v; }
            Skip();
            // Functions such as sqrt or sin are not supported in this stub: the name is passed to
            // the lookup as a parameter and throws as unknown.
            var m = Regex.Match(s.Substring(i), @"^(\d+(\.\d*)?([eE][-+]?\d+)?|\.\d+|[A-Za-z_]\w*)");
            if (!m.Success) throw new FormatException("Bad expression: " + s);
            i += m.Length;
            return char.IsLetter(m.Value[0]) || m.Value[0] == '_' ? name(m.Value) : double.Parse(m.Value, CultureInfo.InvariantCulture);
        }
    }
}
