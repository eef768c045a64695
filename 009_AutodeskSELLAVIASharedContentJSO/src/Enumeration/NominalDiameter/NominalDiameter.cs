/*
 * Represents a nominal size as a value type that holds a diameter or width, an optional height, a
 * unit string and a type, and converts it to and from display text. Parsing first asks a
 * NominalDiameterMap, or the static default map, for an entry whose display text matches, and
 * reads numbers and a unit suffix itself only when there is none. Display works the other way
 * round: it prefers the map entry's text and otherwise formats through patterns registered in
 * NominalDiameterDefaultDisplay. Comparison orders by type, then unit, then measure and height
 * within a small tolerance, and switches to the alternative-unit size when the units differ. That
 * alternative is looked up in a map and cached in the struct itself.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter
{
    /// <summary>
    /// Serialized to XML under the name ND, with Units, Value, Height and Type written as
    /// attributes and EUnits and IsNull left out.
    /// </summary>
    [Serializable]
    [XmlTypeAttribute("ND", IncludeInSchema = false)]
    public struct NominalDiameter : IComparable, IComparable<NominalDiameter>
    {
        /// <summary>
        /// Returns the factor that converts a length from fromUnit to toUnit: Inch to Mm gives
        /// 25.4, Mm to Inch gives 1/25.4 (about 0.03937), and every other pair, including same-unit
        /// pairs, gives 1.0. An Undefined or unknown fromUnit falls through the default label into
        /// the Inch branch, so Undefined to Mm also yields 25.4.
        /// </summary>
        public static double GetScale(Units fromUnit, Units toUnit)
        {
            double scale = 1.0;
            switch (fromUnit)
            {
                default:
                case global::Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.Units.Inch:
                    switch (toUnit)
                    {
                        case global::Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.Units.Mm:
                            scale = InchToMm;
                            break;
                    }
                    break;
                case global::Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.Units.Mm:
                    switch (toUnit)
                    {
                        case global::Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.Units.Inch:
                            scale = MmToInch;
                            break;
                    }
                    break;
            }
            return scale;
        }

        /// <summary>
        /// Tolerance CompareTo uses for measure and height, so 2.00005 and 2.0 compare equal.
        /// </summary>
        private const double eps = 0.0001;
        public const string Metric = "mm";
        public const string Imperial = "in";
        private const string ImperialShort = "\"";

        /// <summary>
        /// Zero marks an absent measure, height or cached alternative; a size whose measure is
        /// exactly this value counts as null and formats as empty text.
        /// </summary>
        private const double NOMEASURE = 0.0;
        /// <summary>
        /// Separators between width and height in display text, shared by ToString, TryParse and
        /// NominalDiameterDefaultDisplay.Set so all three split text the same way.
        /// </summary>
        public static char[] m_dispValueSplitChars = new char[] { 'x', 'X', '*' };

        private const double InchToMm = 25.4;
        private const double MmToInch = 1 / InchToMm;
        //--------------------------------------------------------------------------------
        private double m_measure;
        private double m_height;
        private string m_unit;
        private string m_type;

        /// <summary>
        /// Filled in by GetAlternativeND from a map entry; zero means nothing is cached, and
        /// because this is a struct, only the instance the method ran on keeps the value.
        /// </summary>
        private double m_altmeasure;    // cached alternative ND value

        /// <summary>
        /// A bare number is taken as inches, with no height and type Default.
        /// </summary>
        public NominalDiameter(double val)
        {
            m_unit = Imperial;
            m_measure = val;
            m_height = NOMEASURE;
            m_type = "Default";
            m_altmeasure = NOMEASURE;
        }

        /// <summary>
        /// An empty or null type becomes Default; units are stored as given, so strings other than
        /// mm and in are kept and later format through the generic branch of ToString.
        /// </summary>
        public NominalDiameter(string units, double dval, double wval = NOMEASURE, string type = "Default")
        {
            m_unit = units;
            m_measure = dval;
            m_height = wval;
            m_type = string.IsNullOrEmpty(type) ? "Default" : type;
            m_altmeasure = NOMEASURE;
        }

        //--------------------------------------------------------------------------------
        [XmlAttribute]
        public string Units
        {
            get { return m_unit; }
            set { m_unit = value; }
        }

        [XmlIgnore]
        public Units EUnits
        {
            get
            {
                // Only the exact strings mm and in map to a known unit; null or any other text
                // yields Undefined.
                if (m_unit == null) return global::Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.Units.Undefined;
                if (m_unit.CompareTo(NominalDiameter.Metric) == 0)
                    return global::Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.Units.Mm;
                if (m_unit.CompareTo(NominalDiameter.Imperial) == 0)
                    return global::Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.Units.Inch;

                return global::Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.Units.Undefined;
            }
            set
            {
                // Undefined or any other enum value sets the unit string to null.
                switch (value)
                {
                    case global::Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.Units.Mm:
                        Units = NominalDiameter.Metric;
                        break;
                    case global::Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.Units.Inch:
                        Units = NominalDiameter.Imperial;
                        break;
                    default:
                        Units = null;
                        break;
                }
            }
        }

        [XmlAttribute]
        public double Value
        {
            get { return m_measure; }
            set { m_measure = value; }
        }

        [XmlAttribute]
        public double Height
        {
            get { return m_height; }
            set { m_height = value; }
        }

        [XmlAttribute]
        public string Type
        {
            // Empty types read back as Default, so CompareTo, which reads this property, never
            // sees an empty type.
            get { if (string.IsNullOrEmpty(m_type)) m_type = "Default"; return m_type; }
            set { m_type = value; if (string.IsNullOrEmpty(value)) { m_type = "Default"; } }
        }

        [XmlIgnore]
        public bool IsNull
        {
            // True only when the measure is exactly zero; height is not considered.
            get { return m_measure == NominalDiameter.NOMEASURE; }
        }

        //--------------------------------------------------------------------------------

        public Int32 CompareTo(Object other)
        {
            // Null or an object of another type sorts before this size.
            if (other == null) return 1;
            if (other.GetType() != typeof(NominalDiameter)) return 1;

            return this.CompareTo((NominalDiameter)other);
        }

        public Int32 CompareTo(NominalDiameter other)
        {
            Int32 scmp;
            double vcmp;

            // Order is type first, then unit, then measure, then height.
            scmp = string.Compare(Type, other.Type);
            if (scmp != 0) return scmp;

            // Null units compare as empty text. When the units differ, the other size is swapped
            // for its alternative, taken from the cache or the default map because no map is
            // passed here; if it has none, the unit strings decide.
            scmp = string.Compare((m_unit ?? string.Empty), (other.m_unit ?? string.Empty));
            if (scmp != 0)
            {
                NominalDiameter otonat = other.GetAlternativeND(null);
                if (otonat.IsNull) return scmp;
                other = otonat;
            }

            // Example: 2.00005 against 2.0 gives a difference below eps, so the heights decide;
            // with equal heights the result is 0, otherwise it is the sign of the height
            // difference.
            vcmp = m_measure - other.m_measure;
            if (Math.Abs(vcmp) < eps)
            {
                vcmp = m_height - other.m_height;
                if (Math.Abs(vcmp) < eps)
                {
                    return 0;
                }
            }

            return Math.Sign(vcmp);
        }

        public override bool Equals(Object other)
        {
            if (other == null) return false;
            // Objects of another type go to the base value-type comparison instead of CompareTo.
            if (other.GetType() != typeof(NominalDiameter)) return base.Equals(other);

            return this.CompareTo((NominalDiameter)other) == 0;
        }

        public static bool operator ==(NominalDiameter a, NominalDiameter b) { return a.Equals(b); }

        public static bool operator !=(NominalDiameter a, NominalDiameter b) { return !a.Equals(b); }

        public override int GetHashCode()
        {
            // Measure and height are truncated to whole numbers before hashing, so 1.5 and 1.9
            // hash alike; type and unit use their raw fields, with null hashed as empty text.
            return ((int)m_measure).GetHashCode() ^ ((int)m_height).GetHashCode() ^ (m_type ?? string.Empty).GetHashCode() ^ (m_unit ?? string.Empty).GetHashCode();
        }

        public override string ToString()
        {
            string fmt = null;

            // The pattern registered for this unit and type, if any, sets the decimals in the
            // metric branch.
            if (NominalDiameterDefaultDisplay.Get(m_unit, m_type) != null) fmt = NominalDiameterDefaultDisplay.Get(m_unit, m_type);

            // A null size prints as empty text before any unit handling.
            if (m_measure == NOMEASURE) return string.Empty;

            if (m_unit == Metric)
            {
                if (m_height > NOMEASURE)
                {
                    // fix format to have right number of decimals
                    if (string.IsNullOrEmpty(fmt)) fmt = "0.00x0.00";
                    // Each numeric piece of the pattern is wrapped as an indexed format item.
                    // Trace with the default 0.00x0.00: the first piece becomes {0,0:0.00}, and
                    // fli moves past it so that IndexOf finds the second 0.00 after that
                    // replacement rather than inside it, giving {0,0:0.00}x{1,0:0.00}. With width
                    // 200 and height 100 this prints 200.00x100.00 in the current culture.
                    string[] vals = fmt.Split(m_dispValueSplitChars);
                    int fi = 0;
                    int fli = 0;
                    foreach (string x in vals)
                    {
                        string r = string.Format("{0}{1},0:{2}{3}", '{', fi, x, '}');
                        int pidx = fmt.IndexOf(x, fli);
                        fmt = fmt.Substring(0, pidx) + r + fmt.Substring(pidx + x.Length);
                        fli = (fmt.Substring(0, pidx) + r).Length - 1;
                        ++fi;
                    }

                    return string.Format(fmt, m_measure, m_height);
                }
                else
                {
                    // fix format to have right number of decimals
                    if (string.IsNullOrEmpty(fmt)) fmt = "0.00";
                    // Wraps the pattern as {0,0:pattern}, so pattern 0.00 turns 15 into 15.00.
                    return string.Format(string.Format("{0}0,0:{1}{2}", '{', fmt, '}'), m_measure);
                }
            }
            else if (m_unit == Imperial)
            {
                if (m_height > NOMEASURE)
                {
                    // Inch sizes ignore the registered pattern: each number goes through
                    // HelperUtils.DecimalToFraction and is followed by a double quote.
                    return string.Format("{0}x{1}", HelperUtils.DecimalToFraction(m_measure) + '\"', HelperUtils.DecimalToFraction(m_height) + '\"');
                }
                return HelperUtils.DecimalToFraction(m_measure) + '\"';
            }
            else
            {
                if (m_height > NOMEASURE)
                {
                    // Any other unit string is appended unchanged after each number, so 10 by 5
                    // with unit cm prints 10cmx5cm.
                    return string.Format("{0}{2}x{1}{2}", m_measure, m_height, m_unit);
                }
                return string.Format("{0}{1}", m_measure, m_unit);
            }
        }

        /// <summary>display value that possibly uses override from defaults or passed in NominalDiameter Map </summary>
        public string ToDisplayString(NominalDiameterMap ndmap)
        {
            // A null map falls back to the default map; when no entry matches this size, the
            // computed ToString text is used.
            NominalDiameterMapEntry mapEntry = GetNDMapEntry(ndmap);

            if (mapEntry == null) return ToString();

            return mapEntry.NDDisplay;
        }

        /// <summary>display value that possibly uses override from defaults or passed in NominalDiameter Map </summary>
        public string ToDisplayString(NominalDiameterMap ndmap, Units targetUnit, bool bIncludeNativeString)
        {
            // Conversion is tried only when both units are known and differ. With
            // bIncludeNativeString the result is the alternative text followed by the native text
            // in parentheses; when no alternative exists, the native text is returned alone.
            if (targetUnit != global::Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.Units.Undefined && EUnits != global::Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.Units.Undefined && targetUnit != EUnits)
            {
                NominalDiameter alt = GetAlternativeND(ndmap);
                if (!alt.IsNull)
                {
                    string altstr = alt.ToDisplayString(ndmap);
                    if (bIncludeNativeString)
                    {
                        return string.Format("{0} ({1})", altstr, ToDisplayString(ndmap));
                    }
                    return altstr;
                }

            }
            return ToDisplayString(ndmap);
        }

        public static bool TryParse(string val, NominalDiameterMap ndmap, out NominalDiameter nd, string type = "Default", bool mustMatch = false)
        {
            if (string.IsNullOrEmpty(type)) type = "Default";

            // A map entry whose display text matches val for this type wins over parsing, so
            // listed sizes return their mapped ND exactly.
            NominalDiameterMapEntry e = GetNDMapEntry(ndmap, val, type);

            if (e == null && !mustMatch)
            {
                // try to parse the value here
                // val is either:
                // "val" or "valx val" such as "1.5x2"
                // they must match exactly with the size, either 1 number for circular or 2 for rectangular DUCT

                // units are mm or " (quote) might be separated by a space or just attached to the number
                // a value inside parens is parsed on its own

                int k = val.IndexOf('(');
                // Only the text inside the first parentheses is parsed, recursively, so 50 (2")
                // resolves from 2". A missing closing parenthesis, one placed before the opening
                // one, or empty parentheses make the parse fail.
                if (k >= 0)
                {
                    // reduce to values inside parens
                    int ke = val.IndexOf(')');
                    if (ke < k + 2)
                    {
                        nd = new NominalDiameter();
                        return false;
                    }
                    string s2p = val.Substring(k + 1, ke - k - 1);
                    return TryParse(s2p, ndmap, out nd, type, mustMatch);
                }

                int params2p = -1;
                // Without a recognised suffix the value is taken as millimetres. Suffixes are
                // matched case-insensitively at the very end: in or a double quote mean inches and
                // mm means millimetres, so 1.5x2in is read as 1.5x2 in inches.
                string units = Metric;
                if (val.EndsWith(NominalDiameter.Imperial, StringComparison.OrdinalIgnoreCase))
                {
                    params2p = val.Length - NominalDiameter.Imperial.Length;
                    units = NominalDiameter.Imperial;
                }
                else if (val.EndsWith("\"", StringComparison.OrdinalIgnoreCase))
                {
                    params2p = val.Length - "\"".Length;
                    units = NominalDiameter.Imperial;
                }
                else if (val.EndsWith(NominalDiameter.Metric, StringComparison.OrdinalIgnoreCase))
                {
                    params2p = val.Length - NominalDiameter.Metric.Length;
                    units = NominalDiameter.Metric;
                }

                string ndparams = val;
                if (params2p >= 0) ndparams = val.Substring(0, params2p);

                // now split into two params (x or X or *)
                double width = 0, height = 0;
                string[] nd2p = ndparams.Split(m_dispValueSplitChars);
                // The first number is required and is read with the invariant culture, so the
                // period is the decimal point and 1,500 reads as 1500; anything after a second
                // separator is ignored.
                if (!double.TryParse(nd2p[0], NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out width))
                {
                    nd = new NominalDiameter();
                    return false;
                }
                // The second number is optional; if it does not parse, TryParse sets height to 0,
                // which gives a circular size.
                if (nd2p.Length > 1) double.TryParse(nd2p[1], NumberStyles.Float | NumberStyles.AllowThousands | NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out height);

                nd = new NominalDiameter(units, width, height, type);

                return true;
            }
            else if (e == null & mustMatch)
            {
                nd = new NominalDiameter();
                return false;
            }

            // Reached only when a map entry was found.
            nd = e.ND;
            return true;
        }

        /// <summary> returns a ND object matching the nominal display string </summary>
        public static NominalDiameter FromDisplayString(NominalDiameterMap ndmap, string disp, string type = "Default", bool mustMatch = false)
        {
            if (string.IsNullOrEmpty(type)) type = "Default";
            NominalDiameter nd = new NominalDiameter();

            if (!string.IsNullOrEmpty(disp))
            {
                // Empty input and every parse failure both yield a null ND (IsNull true). The
                // FormatException is caught right here, so callers get no exception from a failed
                // parse and must test IsNull.
                if (!TryParse(disp, ndmap, out nd, type, mustMatch))
                {
                    // parsing failed
                    try
                    {
                        if (!mustMatch) throw new FormatException(string.Format("invalid ND format <{0}>", disp));
                    }
                    catch (FormatException)
                    {
                        NominalDiameter result = new NominalDiameter();
                        return result;
                    }
                }
            }

            return nd;
        }

        public NominalDiameter GetAlternativeND(NominalDiameterMap ndmap = null)
        {
            NominalDiameter nd = new NominalDiameter();
            // With no map passed and an alternative already cached, the opposite unit is built
            // from the cache without a lookup: a mm size gives an inch size and anything else
            // gives a mm size, with the height dropped. The result caches this size's measure, so
            // converting back also needs no map.
            if (ndmap == null && m_altmeasure != NOMEASURE)
            {
                if (this.Units == Metric)
                {
                    nd = new NominalDiameter(Imperial, m_altmeasure, NOMEASURE);
                }
                else
                {
                    nd = new NominalDiameter(Metric, m_altmeasure, NOMEASURE);
                }
                nd.m_altmeasure = m_measure;
            }
            else
            {
                // Otherwise the given or default map is consulted; a miss returns a null ND, and a
                // hit caches the alternative's value in this struct before returning the entry's
                // AltND.
                NominalDiameterMapEntry e = GetNDMapEntry(ndmap);
                if (e == null) return nd;

                m_altmeasure = (double)e.AltND.Value;

                return e.AltND;
            }
            return nd;
        }

        public NominalDiameterMapEntry GetNDMapEntry(NominalDiameterMap ndmap)
        {
            // Falls back to the default map, which is null when no schema supplies a size
            // enumeration; null is then returned.
            if (ndmap == null) ndmap = NominalDiameterMap.DefaultMap;

            NominalDiameterMapEntry entry = null;
            if (ndmap != null)
            {
                entry = ndmap.GetByND(this);
            }
            return entry;
        }

        /// <summary>
        /// Display-text lookup used by TryParse, with the same fallback to the default map and an
        /// empty type treated as Default.
        /// </summary>
        internal static NominalDiameterMapEntry GetNDMapEntry(NominalDiameterMap ndmap, string display, string type = "Default")
        {
            if (string.IsNullOrEmpty(type)) type = "Default";
            if (ndmap == null) ndmap = NominalDiameterMap.DefaultMap;

            NominalDiameterMapEntry entry = null;
            if (ndmap != null)
            {
                entry = ndmap.GetByDisplay(display, type);
            }
            return entry;
        }
    }
}
