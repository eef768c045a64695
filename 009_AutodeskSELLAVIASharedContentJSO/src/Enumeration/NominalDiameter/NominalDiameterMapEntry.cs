/*
 * Holds one entry of a nominal-diameter map: a primary diameter and an alternate diameter, each
 * with its own display text, tagged with a type string. An entry built from a diameter alone uses
 * it as both primary and alternate and takes its texts from that diameter's ToString and Type. The
 * Ext display properties join the type and a display text as "type|display" through getExtDisplay.
 * Entries sort and test equal field by field, type first, and GetHashCode mixes the same five
 * fields.
 */
using System;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter
{
    public class NominalDiameterMapEntry : IComparable,  IComparable<NominalDiameterMapEntry>
    {
        private NominalDiameter m_nd;
        private NominalDiameter m_altnd;

        private string m_display;
        private string m_altdisplay;

        private string m_type;

        public NominalDiameterMapEntry(NominalDiameter nd)
        {
            m_nd = nd;
            m_altnd = nd;
            m_display = nd.ToString();
            m_altdisplay = m_display;
            m_type = nd.Type.ToString();
        }

        public NominalDiameterMapEntry(NominalDiameter nd, string display, NominalDiameter altnd, string altdisplay, string type = "Default")
        {
            m_nd = nd;
            m_altnd = altnd;
            m_display = display;
            m_altdisplay = altdisplay;
            // Null or empty type becomes "Default", so this constructor never leaves Type empty,
            // though the Type setter can still set any value.
            m_type = (string.IsNullOrEmpty(type) ? "Default" : type);
        }

        public NominalDiameter ND
        {
            get { return m_nd; }
            set { m_nd = value; }
        }

        public NominalDiameter AltND
        {
            get { return m_altnd; }
            set
            {
                m_altnd = value;

                // Setting a null alternate keeps the previous AltNDDisplay unchanged instead of
                // clearing it.
                if (!m_altnd.IsNull)
                {
                    m_altdisplay = m_altnd.ToString();
                }
            }
        }

        public string NDDisplay
        {
            get { return m_display; }
            set { m_display = value; }
        }

        public string AltNDDisplay
        {
            get { return m_altdisplay;}
            set { m_altdisplay = value; }
        }

        public string Type
        {
            get { return m_type; }
            set { m_type = value; }
        }

        public string ExtNDDisplay
        {
            get { return getExtDisplay(Type, NDDisplay); }
        }

        public string ExtAltNDDisplay
        {
            get { return getExtDisplay(Type, AltNDDisplay); }
        }

        public static string getExtDisplay(string type, string odispl)
        {
            if (string.IsNullOrEmpty(type))
            {
                type = string.Empty;
            }

            if (string.IsNullOrEmpty(odispl))
            {
                odispl = string.Empty;
            }

            // Null or empty parts become empty strings, so type "Default" with a null display
            // gives "Default|".
            return string.Format("{0}|{1}", type, odispl);
        }

        #region IComparable Members
        public int CompareTo(object other)
        {
            if (other == null) return -1;
            // The check needs the exact type: null, other types and subclasses all compare as -1.
            if(other.GetType() == typeof(NominalDiameterMapEntry))
                return CompareTo((NominalDiameterMapEntry)other);
            return -1;
        }
        #endregion

        #region IComparable<NominalDiameterMapEntry> Members
        public int CompareTo(NominalDiameterMapEntry other)
        {
            if (other == null) return -1;

            // Keys are type, primary diameter, primary text, alternate diameter and alternate
            // text, and the first nonzero result decides. string.Compare is culture-sensitive and
            // orders null before any string.
            int res = string.Compare(Type, other.Type);
            if (res != 0) return res;

            res = ND.CompareTo(other.ND);
            if (res != 0) return res;

            res = string.Compare(NDDisplay, other.NDDisplay);
            if (res != 0) return res;

            res = AltND.CompareTo(other.AltND);
            if (res != 0) return res;

            res = string.Compare(AltNDDisplay, other.AltNDDisplay);

            return res;
        }

        public override bool Equals(object other)
        {
            if (other == null) return false;
            if (other.GetType() == typeof(NominalDiameterMapEntry))
                return (CompareTo((NominalDiameterMapEntry)other) == 0);
            // Objects of any other type fall back to reference equality.
            return base.Equals(other);
        }
        #endregion

        public override int GetHashCode()
        {
            // XOR of the same five fields that CompareTo uses, with null strings hashed as empty
            // strings.
            return m_nd.GetHashCode() ^
                m_altnd.GetHashCode() ^
                (m_display ?? string.Empty).GetHashCode() ^
                (m_altdisplay ?? string.Empty).GetHashCode() ^
                (m_type ?? string.Empty).GetHashCode();
        }
    }
}
