/*
 * Keeps a static table, keyed by size type and then unit string, of numeric format patterns
 * derived from sample display strings. NominalDiameter.ToString uses these patterns to choose
 * decimals for metric sizes. NominalDiameterMap clears the table and then fills it while loading
 * rows, so the first sample seen for each type and unit sets the pattern.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter
{
    public static class NominalDiameterDefaultDisplay
    {
        // default nominaldiameter display formatting
        private static Dictionary<string, Dictionary<string, string>> m_defFormat = new Dictionary<string, Dictionary<string, string>>();

        public static string Get(string nomUnit, string type = "Default")
        {
            if (string.IsNullOrEmpty(type)) type = "Default";

            try
            {
                // A missing type or unit, or a null unit, gives null instead of an exception.
                return m_defFormat[type][nomUnit];
            }
            catch (KeyNotFoundException) { }
            catch (System.ArgumentNullException) { }
            return null;
        }

        public static string Set(string nomUnit, string nomDisplay, string type = "Default", bool onlyFirst = true)
        {
            string currentVal = null;

            if (string.IsNullOrEmpty(nomUnit)) return null;
            if (string.IsNullOrEmpty(type)) type = "Default";

            if (onlyFirst)
            {
                // With onlyFirst, an existing non-empty pattern is kept and returned, and the new
                // sample is ignored.
                if (m_defFormat.ContainsKey(type) && m_defFormat[type].ContainsKey(nomUnit))
                {
                    currentVal = m_defFormat[type][nomUnit];
                    if (!string.IsNullOrEmpty(currentVal)) return currentVal;
                }
            }

            if (string.IsNullOrEmpty(nomDisplay)) return null;

            Dictionary<string, string> dd = null;
            try
            {
                dd = m_defFormat[type];
            }
            catch (KeyNotFoundException)
            {
                m_defFormat[type] = dd = new Dictionary<string, string>();
            }

            currentVal = nomDisplay;

            // Each numeric piece of the sample becomes a pattern: digits turn into 0, then a
            // leading run of zeros is cut to one. Example: 150.5x100 splits into 150.5, which
            // becomes 000.0 and then 0.0, and 100, which becomes 000 and then 0. The stored
            // pattern 0.0x0 later gives one decimal for width and none for height; fli works as in
            // ToString.
            string[] nd2p = currentVal.Split(NominalDiameter.m_dispValueSplitChars);
            int fi = 0;
            int fli = 0;
            foreach (string x in nd2p)
            {
                string r = System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(x, "\\d", "0"),
                                                            "^([^\\d.,]*0)0+", "$1");
                int pidx = currentVal.IndexOf(x, fli);
                currentVal = currentVal.Substring(0, pidx) + r + currentVal.Substring(pidx + x.Length);
                fli = (currentVal.Substring(0, pidx) + r).Length - 1;
                ++fi;
            }

            m_defFormat[type][nomUnit] = currentVal;
            return currentVal;
        }

        public static void Clear()
        {
            // Removes every type and unit, so ToString falls back to its built-in patterns until
            // Set runs again.
            m_defFormat.Clear();
        }
    }
}
