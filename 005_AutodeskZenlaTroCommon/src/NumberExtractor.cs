/*
 * Parses a trimmed string as a non-negative decimal only when it is plain digits with at most one
 * point, such as "12", "12." or ".5". Signs, exponents, group separators and inner spaces make it
 * fail, and the result is then 0.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Autodesk.ZenlaTro.Common
{
    public static class NumberExtractor
    {
        public static bool GetDoubleValue(out double result, string text)
        {
            result = 0;

            if (text == null)
                return false;

            string extracted = null;
            string source = text.Trim();

            if (!ExtractDouble(out extracted, source))
                return false;

            if (string.IsNullOrEmpty(extracted))
                return false;

            // TryParse uses the invariant culture, so the point is always read as the decimal separator.
            return double.TryParse(extracted, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out result);
        }

        private static bool ExtractDouble(out string extracted, string text)
        {
            extracted = null;
            foreach (Regex exRegex in s_extractDoubleRegexes)
            {
                Match match = exRegex.Match(text);
                if (match.Success)
                {
                    GroupCollection groups = match.Groups;
                    if (groups[0].Success && groups[1].Success)
                    {
                        extracted = groups[1].Value;
                        break;
                    }
                }
            }

            return (extracted != null);
        }

        /// <summary>
        /// The patterns are tried in order, and each captures the whole text as group 1. \d also
        /// matches non-ASCII digits, which pass here but then fail TryParse.
        /// </summary>
        private static Regex[] s_extractDoubleRegexes =
        {
            new Regex(@"^(\d+)$", RegexOptions.Compiled),
            new Regex(@"^(\d+\.\d*)$", RegexOptions.Compiled),
            new Regex(@"^(\d*\.\d+)$", RegexOptions.Compiled)
        };
    }
}
