using System;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.IO;

using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects;
using System.Collections.Generic;
using System.Collections;
using System.Collections.Specialized;

namespace Autodesk.ZenlaTro.PartsRepository
{
    #region NominalDiameterMapComparer

    /// <summary>
    /// Provide comparer for the map so that enties may be looked uo with 
    /// a different instance of the class
    /// </summary>
    internal class NominalDiameterMapComparer : IEqualityComparer<NominalDiameter>
    {
        private static NominalDiameterMapComparer s_comp = null;
        #region IEqualityComparer<NominalDiameter> Members

        /// <summary>
        /// Equal only when the unit strings match exactly and the values are exactly equal. Unlike
        /// NominalDiameter.CompareTo, no alternative-unit match is tried here.
        /// </summary>
        public virtual bool Equals(NominalDiameter x, NominalDiameter y)
        {
            int unitcmp = String.Compare(x.Units, y.Units);
            if (unitcmp != 0)
                return false;
            if (x.Value != y.Value)
                return false;

            return true;
        }

        public virtual int GetHashCode(NominalDiameter x)
        {
            return x.GetHashCode();
        }

        #endregion

        /// <summary>
        /// Created lazily and shared by every map.
        /// </summary>
        public static NominalDiameterMapComparer Default
        {
            get
            {
                if (s_comp == null)
                    s_comp = new NominalDiameterMapComparer();
                return s_comp;
            }
        }
    }

    #endregion NominalDiameterMapComparer

    #region NominalDiameterMapEntry

    /// <summary>
    /// One entry of the nominal diameter map
    /// </summary>
    public class NominalDiameterMapEntry
    {
        /// <summary>
        /// One row of the map file: a diameter, its alternative in the other unit, display texts,
        /// id and scope.
        /// </summary>
        private NominalDiameter m_nd;
        private NominalDiameter m_altnd;
        private string m_display;
        private string m_altdisplay;
        private string m_userdisplay;
        private int m_id;
        private int m_scope;

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="nd">Nominal diameter</param>
        /// <param name="display">Display string of the nominal diameter</param>
        /// <param name="altnd">Alternative nominal diameter in the other unit</param>
        /// <param name="altdisplay">Display string of the alternative nominal diameter</param>
        /// <param name="userdisplay">User defined display string</param>
        /// <param name="ndid">Id of the nominal diameter</param>
        /// <param name="ndscope">Scope the entry applies to</param>
        public NominalDiameterMapEntry(NominalDiameter nd, string display, NominalDiameter altnd, string altdisplay, string userdisplay, int ndid, int ndscope)
        {
            m_nd = nd;
            m_altnd = altnd;
            m_display = display;
            m_altdisplay = altdisplay;
            m_userdisplay = userdisplay;
            m_id = ndid;
            m_scope = ndscope;
        }

        /// <summary>
        /// Nominal diameter
        /// </summary>
        public NominalDiameter ND
        {
            get
            {
                return m_nd;
            }
            set
            {
                m_nd = value;
            }
        }

        /// <summary>
        /// Alternative nominal diameter in the other unit
        /// </summary>
        public NominalDiameter AltND
        {
            get
            {
                return m_altnd;
            }
            set
            {
                m_altnd = value;
            }
        }

        /// <summary>
        /// Display string of the nominal diameter
        /// </summary>
        public string NDDisplay
        {
            get
            {
                return m_display;
            }
            set
            {
                m_display = value;
            }
        }

        /// <summary>
        /// Display string of the alternative nominal diameter
        /// </summary>
        public string AltNDDisplay
        {
            get
            {
                return m_altdisplay;
            }
            set
            {
                m_altdisplay = value;
            }
        }

        /// <summary>
        /// User defined display string
        /// </summary>
        public string UserDisplay
        {
            get
            {
                return m_userdisplay;
            }
            set
            {
                m_userdisplay = value;
            }
        }

        /// <summary>
        /// Id of the nominal diameter
        /// </summary>
        public int Id
        {
            get
            {
                return m_id;
            }
            set
            {
                m_id = value;
            }
        }

        /// <summary>
        /// Scope the entry applies to
        /// </summary>
        public int Scope
        {
            get
            {
                return m_scope;
            }
            set
            {
                m_scope = value;
            }
        }
    }

    #endregion NominalDiameterMapEntry

    #region NominalDiameterMap

    /// <summary>
    /// A map to convert from nominal diametersw to the 
    /// string diplayed in the user interface
    /// </summary>
    public class NominalDiameterMap : IEnumerable<NominalDiameterMapEntry>
    {
        /// <summary>
        /// Two indexes over the same entries, one by diameter and one by display text.
        /// </summary>
        private Dictionary<NominalDiameter, NominalDiameterMapEntry> m_nd2e;
        private Dictionary<string, NominalDiameterMapEntry> m_disp2e;

        /// <summary>
        /// s_maploaded separates "not tried yet" from "tried and failed", so a missing file is
        /// searched for only once.
        /// </summary>
        private static NominalDiameterMap s_map = null;
        private static bool s_maploaded = false;

        /// <summary>
        /// Loads the map from the specified file
        /// </summary>
        /// <param name="fname">Path to csv file containing the map.</param>
        public NominalDiameterMap(string fname)
        {
            m_nd2e = new Dictionary<NominalDiameter, NominalDiameterMapEntry>(NominalDiameterMapComparer.Default);
            m_disp2e = new Dictionary<string, NominalDiameterMapEntry>();

            LoadMap(fname);
        }

        /// <summary>
        /// load a nominal diameter map from a file
        /// </summary>
        /// <param name="fname">Name of file</param>
        public void LoadMap(string fname)
        {
            CsvReader r = new CsvReader(fname, false);
            try
            {
                r.Open();
                StringCollection cols = r.FieldNames;

                while (r.Next())
                {
                    double nominalsizevalue = 0;
                    string nominalsizeunit = string.Empty;
                    string nominalsizedisplay = string.Empty;
                        
                    double altnominalsizevalue = 0;
                    string altnominalsizeunit = string.Empty; 
                    string altnominalsizedisplay = string.Empty;
                    string userdisplay = string.Empty;
                    int scope = -1;
                    int ndid = 0;

                    // Rows without a parsable value or a unit are skipped. The value is parsed
                    // with the invariant culture, so "1.5" reads the same in every locale.
                    if (double.TryParse(r["NominalSizeValue"], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out nominalsizevalue) == false)
                        continue;

                    nominalsizeunit = Convert.ToString(r["NominalSizeUnit"]);
                    if (string.IsNullOrEmpty(nominalsizeunit))
                        continue;
                    nominalsizeunit = nominalsizeunit.Trim();

                    //the nominal diameter
                    NominalDiameter nd = new NominalDiameter(nominalsizeunit, nominalsizevalue);
                    nominalsizedisplay = Convert.ToString(r["NominalSizeDisplay"]);
                    nominalsizedisplay = nominalsizedisplay.Trim();
                    // An empty display falls back to value plus unit: 50 with "mm" gives "50mm".
                    if (string.IsNullOrEmpty(nominalsizedisplay))
                        nominalsizedisplay = nd.ToString();

                    //the alternative nominal diameter - in the other unit
                    double.TryParse(r["AlternativeSizeValue"], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out altnominalsizevalue);
                    altnominalsizeunit = Convert.ToString(r["AlternativeSizeUnit"]);
                    altnominalsizeunit = altnominalsizeunit.Trim();

                    //display string for the alternative nominal diameter
                    altnominalsizedisplay = Convert.ToString(r["AlternativeSizeDisplay"]);
                    altnominalsizedisplay = altnominalsizedisplay.Trim();

                    //a "custom" display string with "real world" unit
                    userdisplay = Convert.ToString(r["UserDefinedDisplay"]);
                    userdisplay = userdisplay.Trim();

                    //apply to which scope
                    int.TryParse(r["Scope"], out scope);
                    //some kind of id for the nd
                    int.TryParse(r["SizeId"], out ndid);

                    //add the entry
                    NominalDiameterMapEntry e = new NominalDiameterMapEntry(nd, nominalsizedisplay,
                        new NominalDiameter(altnominalsizeunit, altnominalsizevalue),
                        altnominalsizedisplay, userdisplay, ndid, scope);
                    AddEntry(e);
                }
            }
            catch
            {
                // Any failure becomes one PartRepositoryException. Entries added before the
                // failure stay in the map.
                throw new PartRepositoryException(ErrorStatus.InvalidNominalDiameterMapFile);
            }
            finally 
            {   if (r != null)
                    r.Close(); 
            }
        }

        /// <summary>
        /// Add a new entry to the map
        /// </summary>
        /// <param name="e"></param>
        public void AddEntry(NominalDiameterMapEntry e)
        {
            // The first entry wins for each key, and later duplicates are dropped silently. An
            // entry kept only under its display text is not counted by Count and not enumerated.
            if (false == m_nd2e.ContainsKey(e.ND))
                m_nd2e.Add(e.ND, e);

            if (false == m_disp2e.ContainsKey(e.NDDisplay))
                m_disp2e.Add(e.NDDisplay, e);
        }

        /// <summary>
        /// Get the map entry by nd
        /// </summary>
        /// <param name="nd">Nominal diameter</param>
        /// <returns>NominalDiameterMapEntry for the given nd or null if not found</returns>
        public NominalDiameterMapEntry GetByND(NominalDiameter nd)
        {
            NominalDiameterMapEntry entry = null;
            m_nd2e.TryGetValue(nd, out entry);
            return entry;
        }

        /// <summary>
        /// Get the map entry by nominal diameter in display format ("from the user"
        /// the display can be specified in the map file for 99% of the conversions).
        /// </summary>
        /// <param name="disp">Display string</param>
        /// <returns>NominalDiameterMapEntry for the given display or null if not found</returns>
        public NominalDiameterMapEntry GetByDisplay(string disp)
        {
            NominalDiameterMapEntry entry = null;
            // The lookup text is trimmed to match the trimmed display text stored on load.
            // Matching is case-sensitive.
            m_disp2e.TryGetValue(disp.Trim(), out entry);
            return entry;
        }

        /// <summary>
        /// Return how many entries are in the map
        /// </summary>
        public virtual int Count
        {
            get { return m_nd2e.Count; }
        }

        /// <summary>
        /// Returns an enumerator which iterates through all map entries
        /// </summary>
        /// <returns>Enumerator of NominalDiameterMapEntry objects</returns>
        public virtual IEnumerator<NominalDiameterMapEntry> GetEnumerator()
        {
            foreach (KeyValuePair<NominalDiameter, NominalDiameterMapEntry> pair in m_nd2e)
                yield return pair.Value;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>
        /// Return a map, loads the "NominalDiameterMap.csv" map file found from the assembly directory on success, or null.
        /// </summary>
        public static NominalDiameterMap DefaultMap
        {
            get
            {
                // Loading is tried once per process. After a failure s_map stays null and later
                // calls return null without retrying.
                if (!s_maploaded)
                {
                    string asspath = Assembly.GetExecutingAssembly().Location;
                    string asdir = Path.GetDirectoryName(asspath);

                    string ndmfile = PnPHelpers.FindFile("NominalDiameterMap.csv", asdir);
                    try
                    {
                        s_map = new NominalDiameterMap(ndmfile);
                    }
                    catch (Exception) //ignore any error, since this is not a fatal error - user can do something else
                    { }
                    s_maploaded = true;
                }
                return s_map;
            }
        }
    }

    #endregion NominalDiameterMap

    #region NominalSizeConverter

    /// <summary>
    /// convert nominal diameter for use by the property panel
    /// </summary>
    public class NominalSizeConverter : TypeConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string);
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Empty text gives an empty diameter with value 0, which IsNull reports as unset.
            string str = (string)value;
            if (string.IsNullOrEmpty(str))
                return new NominalDiameter();
            return NominalDiameter.FromDisplayString(null, str);
        }


        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
                return ((Autodesk.ZenlaTro.PartsRepository.NominalDiameter)value).ToDisplayString(null);
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    #endregion NominalSizeConverter

    #region NominalDiameter

    /// <summary>
    /// Provides the full nominal diameter information consisted of a value and a unit
    /// </summary>
    [Serializable()]
    [XmlType("ND", IncludeInSchema = false)]
    [TypeConverter(typeof(NominalSizeConverter))]
    public struct NominalDiameter : System.IComparable, System.IComparable<NominalDiameter>
    {
        /// <summary>
        /// Zero doubles as "no value".
        /// </summary>
        private const double NOMEASURE = 0.0;
        private const double InchToMm = 25.4;
        /// <summary>
        /// Example: 2 in * 25.4 = 50.8 mm.
        /// </summary>
        private const double MmToInch = 0.03937007874015748; /* 1/25.4 */

        /// <summary>
        /// Sie may be stored in metric or english measure. This are 
        /// the strings to be used for setting the Unit member.
        /// </summary>
        public static string Metric = "mm";

        public static string Imperial = "in";
        private static string ImperialShort = "\"";
        
        private double m_measure;
        private string m_unit;

        /// <summary>
        /// Cached value of this diameter in the other unit. 0 means it has not been looked up yet.
        /// </summary>
        private double m_altmeasure;

        /// <summary>
        /// convert a value from one unit to another
        /// </summary>
        /// <param name="fromUnit">Unit of orignal value</param>
        /// <param name="toUnit">optional target unit, if not same as fromUnit target unit will be calculated</param>
        /// <returns>scale factor</returns>
        public static double GetScale(Units fromUnit, Units toUnit)
        {
            double scale = 1.0;
            switch (fromUnit)
            {
                case Autodesk.ZenlaTro.PartsRepository.Units.Mm:
                    if (toUnit == Autodesk.ZenlaTro.PartsRepository.Units.Inch)
                        scale = MmToInch;
                    break;
                case Autodesk.ZenlaTro.PartsRepository.Units.Inch:
                default:
                    if (toUnit == Autodesk.ZenlaTro.PartsRepository.Units.Mm)
                        scale = InchToMm;
                    break;
            }
            return scale;
        }

        #region constructors

        /// <summary>
        /// create nd with nominal diameter (implicit) and value
        /// </summary>
        public NominalDiameter(double val)
		{
			// A bare value is taken as inches.
			m_unit = NominalDiameter.Imperial;
			m_measure = val;
            m_altmeasure = 0.0;
        }

        /// <summary>
        /// create nd with nominal diameter
        /// </summary>
        /// <param name="units">Units</param>
        /// <param name="val">Value</param>
        public NominalDiameter(string units, double val)
		{
			m_unit = units;
			m_measure = val;
            m_altmeasure = 0.0;
        }

        /// <summary>
        /// A pn&p row has a getter for NominalDiameter and a getter/setter for NominalUnit, 
        /// so the NominalDiameter can be easily constructed from a PnPRow as follows:
        /// NominalDiameter nd = new NominalDiameter(row);
        /// </summary>
        /// <param name="row">PnP row containing nominal diameter as "NominalDiameter" and unit as "NominalUnit".</param>
        public NominalDiameter(PnPRow row)
        {
			// A null value leaves 0 in, which IsNull reports. A null unit defaults to inches.
			m_unit = NominalDiameter.Imperial;
			m_measure = 0.0;
            m_altmeasure = 0;

            if (row.IsNull("NominalDiameter"))
				return;

            // The column must hold a double or the unboxing cast throws.
            double val = (double)row["NominalDiameter"];
            
            string unit = NominalDiameter.Imperial;
            if (!row.IsNull("NominalUnit"))
                unit = (string)row["NominalUnit"];
            m_unit = unit;
            m_measure = val;
        }

        /// <summary>
        /// A pn&p row has a getter for NominalDiameter and a getter/setter for NominalUnit, 
        /// so the NominalDiameter can be easily constructed from a PnPRow as follows:
        /// NominalDiameter nd = new NominalDiameter(row);
        /// </summary>
        /// <param name="vprop">Value property name.</param>
        /// <param name="uprop">Unit property name.</param>
        /// <param name="row">PnP row containing properties with above names.</param>
        public NominalDiameter(string vprop, string uprop, PnPRow row)
        {
            m_unit = NominalDiameter.Imperial;
            m_measure = 0.0;
            m_altmeasure = 0;

            if (row.IsNull(vprop))
                return;

            double val = (double)row[vprop];

            string unit = NominalDiameter.Imperial;
            if (!row.IsNull(uprop))
                unit = (string)row[uprop];
            m_unit = unit;
            m_measure = val;
        }

        /// <summary>
        /// Construct from ADO.NET DataRow, actually a helper for CSharpWrappers code.
        /// </summary>
        /// <param name="row">Row of a parts feature table</param>
        internal NominalDiameter(System.Data.DataRow row)
        {
            m_unit = NominalDiameter.Imperial;
            m_measure = 0.0;
            m_altmeasure = 0;

            if (row.IsNull("NominalDiameter"))
                return;

            double val = (double)row["NominalDiameter"];

            string unit = NominalDiameter.Imperial;
            if (false == row.IsNull("NominalUnit"))
                unit = (string)row["NominalUnit"];
            m_unit = unit;
            m_measure = val;
        }

        /// <summary>
        /// Make the data fit the underlying row, the new data will show up when execute is commited
        /// </summary>
        /// <param name="row">Row to fill with data</param>
        public void ToPnPRow(PnPRow row)
        {
            row["NominalDiameter"] = m_measure;
            row["NominalUnit"] = m_unit;
        }

        /// <summary>
        /// Make the data fit the underlying row, the new data will show up when execute is commited
        /// </summary>
        /// <param name="vprop">Value property name.</param>
        /// <param name="uprop">Unit property name.</param>
        /// <param name="row">Row to fill with data</param>
        public void ToPnPRow(string vprop, string uprop, PnPRow row)
        {
            row[vprop] = m_measure;
            row[uprop] = m_unit;
        }

        #endregion constructors

        /// <summary>
        /// Property to define/return nominal diameter with a string
        /// </summary>
        [XmlAttribute()]
        public string Units
        {
            set
            {
                m_unit = value;
            }
            get
            {
                return m_unit;
            }
        }

        /// <summary>
        /// Get/set unit via enum
        /// </summary>
        [XmlIgnore]
        public Units EUnits
        {
            set
            {
                // Values other than Mm and Inch leave the unit unchanged.
                switch (value)
                {
                    case Autodesk.ZenlaTro.PartsRepository.Units.Mm:
                        this.Units = NominalDiameter.Metric;
                        break;
                    case Autodesk.ZenlaTro.PartsRepository.Units.Inch:
                        this.Units = NominalDiameter.Imperial;
                        break;
                }
            }
            get
            {
                // Only the exact string "mm" (case-sensitive) maps to Mm. Everything else,
                // including "MM", maps to Inch.
                return (m_unit.CompareTo(NominalDiameter.Metric) == 0) ? 
                    Autodesk.ZenlaTro.PartsRepository.Units.Mm : Autodesk.ZenlaTro.PartsRepository.Units.Inch;
            }
        }

        /// <summary>
        /// Property to define/return nominal diameter with a value
        /// </summary>
        [XmlAttribute()]
        public double Value
        {
            set
            {
                m_measure = value;
            }
            get
            {
                return m_measure;
            }
        }

        /// <summary>
        /// Has this a value assigned
        /// </summary>
        [XmlIgnore]
        public bool IsNull                                                                    //Is the nominal diameter defined
        {
            get
            {
                // A real diameter of 0 cannot be told apart from an unset one.
                return (m_measure == NOMEASURE);
            }
        }

        /// <summary>
        /// IComparable.CompareTo
        /// </summary>
        /// <param name="other">Object to compare with</param>
        /// <returns>0 - equal, -1 - a &lt; b, 1 - a &gt; b</returns>
        public int CompareTo(Object other)
        {
            if (other.GetType() == typeof(NominalDiameter))
                return CompareTo((NominalDiameter)other);

            // Any object that is not a NominalDiameter compares as equal.
            return 0;
        }

        /// <summary>
        /// IComparable&lt;NominalDiameter&gt;.CompareTo
        /// </summary>
        /// <param name="other">Object to compare with</param>
        /// <returns>0 - equal, -1 - a &lt; b, 1 - a &gt; b</returns>
        public int CompareTo(NominalDiameter other)
        {         
            // When the units differ, other is swapped for its alternative from the default map if
            // that alternative is in this unit, so 2in and 50mm compare equal when the map pairs
            // them. Otherwise the order follows the unit strings, with "in" before "mm".
            int unitcmp = System.String.Compare(m_unit, other.m_unit);
            if (unitcmp != 0)
            {
                //is the other a perfect match but with different unit
                //check that with the alternative nd
                NominalDiameter anotherOther = other.GetAlternativeND(null);
                if (anotherOther.IsNull)
                    return unitcmp;

                //then compare this with the other that has different unit
                if (System.String.Compare(this.Units, anotherOther.Units) != 0)
                    return unitcmp;

                other = anotherOther;
            }

            if (m_measure < other.m_measure)
                return -1;
            else if (m_measure > other.m_measure)
                return 1;
            return 0;
        }

        /// <summary>
        /// Compare this with the specified object
        /// </summary>
        /// <param name="obj">Object to compare with</param>
        /// <returns>true if same, false otherwise</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (obj.GetType() == typeof(NominalDiameter))
                return (CompareTo((NominalDiameter)obj) == 0);

            return base.Equals(obj);
        }

        /// <summary>
        ///  Serves as a hash function for a particular type
        /// </summary>
        /// <returns>Hash</returns>
        public override int GetHashCode()
        {
            return m_measure.GetHashCode();
        }

        /// <summary>
        /// Provide a string representation of this
        /// </summary>
        /// <returns>string representation of this</returns>
        public override string ToString()
        {
            // Gives e.g. "50mm". The number is formatted with the current culture.
            return String.Format("{0}{1}", m_measure, m_unit);
        }

        /// <summary>
        /// Provide a string representation in user defined format
        /// </summary>
        /// <param name="ndmap">NominalDiameterMap to use or null</param>
        /// <returns>string representation of this</returns>
        public string ToDisplayString(NominalDiameterMap ndmap)
        {
            // The map's display text wins; otherwise ToString is used.
            NominalDiameterMapEntry en = GetNDMapEntry(ndmap);
            if (en == null)
                return ToString();
            return en.NDDisplay;
        }

        /// <summary>
        /// Provide a string representation in user defined format
        /// </summary>
        /// <param name="ndmap">NominalDiameterMap to use, pass null if not available or unwanted</param>
        /// <param name="targetUnit">To which unit should the display format be converted to.</param>
        /// <param name="bIncludeNativeString">If the alternative unit form differs from the native form, the converted display format of 
        /// the native form will be added in parantheses, otherwise it will not be added.</param>
        /// <returns>String representation of this ND</returns>
        public string ToDisplayString(NominalDiameterMap ndmap, Units targetUnit, bool bIncludeNativeString)
        {
            // Converts only when the target unit differs from the native one and the map knows an
            // alternative. The form is "<alternative> (<native>)" with the native part optional.
            if (targetUnit != Autodesk.ZenlaTro.PartsRepository.Units.None && EUnits != Autodesk.ZenlaTro.PartsRepository.Units.None && targetUnit != this.EUnits)
            {
                NominalDiameter nd = GetAlternativeND(ndmap);
                if (!nd.IsNull)
                {
                    string nativestring = ToDisplayString(ndmap);
                    if (bIncludeNativeString)
                        return String.Format("{0} ({1})", nd.ToDisplayString(ndmap), nativestring);
                    else
                        return nd.ToDisplayString(ndmap);
                }
            }
            return ToDisplayString(ndmap);
        }

        /// <summary>
        /// Interpret a display string.
        /// </summary>
        /// <param name="val">Display string</param>
        /// <param name="ndmap">Map to use for the interpretation or null, if the map is not
        /// available. If it can not correctly be interpreted by the map, the code
        /// will try to parse the string, assume the value and metric unit comes first and foremost
        /// is any unit is defined: "mm" must be the last symbols of the string. Then the string 
        /// can be changed to imperial with "in" or """.</param>
        /// <param name="nd">Nominal diameter interpretated from the string.</param>
        /// <returns>True if converted succesfully, false otherwise.</returns>
        public static bool TryParse(string val, NominalDiameterMap ndmap, out NominalDiameter nd)
        {
            // An exact display-text match in the map takes precedence over parsing.
            NominalDiameterMapEntry entry = GetNDMapEntry(ndmap, val);
            if (entry == null)
            {
                //look if we can find a (...) string  
                int beginBrace = val.IndexOf('(');
                if (beginBrace >= 0)
                {
                    int endBrace = val.IndexOf(')');
                    //a brace pair exists, but there is no other string
                    if (endBrace < (beginBrace + 2))
                    {
                        nd = new NominalDiameter();
                        return false;
                    }
                    //Take the string out of the braces an try to convert it
                    string strWithoutBraces = val.Substring(
                        beginBrace + 1, endBrace - beginBrace - 1);
                    return TryParse(strWithoutBraces, ndmap, out nd);
                }

                // Suffixes are checked as "in", then "\"", then "mm", ignoring case. No suffix
                // means metric: "4in" gives 4 in and "100" gives 100 mm.
                int pos = -1;
                string units = NominalDiameter.Metric;
                if (val.EndsWith(NominalDiameter.Imperial, StringComparison.OrdinalIgnoreCase))
                {
                    pos = val.Length - NominalDiameter.Imperial.Length;
                    units = NominalDiameter.Imperial;
                }
                else if (val.EndsWith(ImperialShort, StringComparison.OrdinalIgnoreCase))
                {
                    pos = val.Length - ImperialShort.Length;
                    units = NominalDiameter.Imperial;
                }
                else if (val.EndsWith(NominalDiameter.Metric, StringComparison.OrdinalIgnoreCase))
                {
                    pos = val.Length - NominalDiameter.Metric.Length;
                    units = NominalDiameter.Metric;
                }

                string strVal = val;
                if (pos >= 0)
                    strVal = val.Substring(0, pos);

                double dval = 0;
                // Parses with the current culture, unlike map loading. Whitespace before the unit
                // is allowed, as in "4 in".
                if (false == Double.TryParse(strVal, out dval))
                {
                    nd = new NominalDiameter();
                    return false;
                }

                nd = new NominalDiameter(units, dval);
            }
            else
                nd = entry.ND;

            return true;
        }

        /// <summary>
        /// Create a NominalDiameter from string in display format.
        /// </summary>
        /// <param name="ndmap">Use this map or null</param>
        /// <param name="disp">String provided by ToString under various conditions, see also TryParse</param>
        /// <returns>Converted ND</returns>
        public static NominalDiameter FromDisplayString(NominalDiameterMap ndmap, string disp)
        {
            NominalDiameter nd;
            if (!TryParse(disp, ndmap, out nd))
                throw new System.FormatException(String.Format("invalid ND format <{0}>", disp));
            return nd;
        }

        /// <summary>
        /// Sometime a nominal diameter specified in inch a perfectly match of a metric nominal diameter.
        /// This returns the alternative representation of a nominal diameter in the other nominal diameter unit for
        /// that matter. If the map does not know one of many unrelevant combinations - it will return an empty
        /// NominalDiameter object.
        /// </summary>
        /// <param name="ndmap">Nominal diameter map to use</param>
        /// <returns>Converted ND</returns>
        public NominalDiameter GetAlternativeND(NominalDiameterMap ndmap)
        {
            // With an explicit map, that map's AltND is returned directly and nothing is cached.
            // With no map, the default map is searched only when nothing is cached yet.
            if ((ndmap != null) || (m_altmeasure == 0))
            {
                NominalDiameterMapEntry entry = GetNDMapEntry(ndmap);
                if (entry == null)
                    return new NominalDiameter();

                if (ndmap != null)
                    return entry.AltND;

                // This is a struct, so the cache lives only in the variable the method was called
                // on.
                m_altmeasure = entry.AltND.Value;
            }

            //this saves the user a lot of search operation
            NominalDiameter cachedNd;

            // The result is in the other unit: anything not exactly "mm" maps to metric. The
            // result caches this value back, so 50mm with alternative 2 gives 2in, whose own
            // alternative is 50mm without a search.
            if (Units == NominalDiameter.Metric)
                cachedNd = new NominalDiameter(NominalDiameter.Imperial, m_altmeasure);
            else
                cachedNd = new NominalDiameter(NominalDiameter.Metric, m_altmeasure);

            cachedNd.m_altmeasure = m_measure;

            return cachedNd;
        }

        /// <summary>
        /// Returns the NominalDiameterMapEntry this belongs to.
        /// If no entry can be found, it will return null
        /// </summary>
        /// <param name="ndmap">NominalDiameterMap to use</param>
        /// <returns>Found entry or null</returns>
        public NominalDiameterMapEntry GetNDMapEntry(NominalDiameterMap ndmap)
        {
            // Null means the default map. The map can still be null when the default map failed to
            // load.
            if (ndmap == null)
                ndmap = NominalDiameterMap.DefaultMap;

            NominalDiameterMapEntry entry = null;
            if (ndmap != null)
                entry = ndmap.GetByND(this);
            return entry;
        }

        /// <summary>
        /// Get the V2 diameter mapping entry using the display or user display name.
        /// </summary>
        /// <param name="ndmap">NominalDiameterMap to use</param>
        /// <param name="display">Either display or user display name</param>
        /// <returns>The found entry or null</returns>
        internal static NominalDiameterMapEntry GetNDMapEntry(NominalDiameterMap ndmap, string display)
        {
            if (ndmap == null)
                ndmap = NominalDiameterMap.DefaultMap;

            NominalDiameterMapEntry entry = null;
            if (ndmap != null)
                entry = ndmap.GetByDisplay(display);
            return entry;
        }
    }	
    #endregion NominalDiameter

}
