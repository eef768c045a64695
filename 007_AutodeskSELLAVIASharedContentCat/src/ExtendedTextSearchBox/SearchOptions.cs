/*
 * Turns a search keyword and a match mode into a Regex and applies it to text, inverting the
 * result for the "does not" modes. GetCheck builds the pattern and reports inversion through an
 * out flag. An instance stores that pair through SetCheck, and Match then tests strings against
 * it. SetCheck must run before Match, or Match returns false for every input.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.ExtendedTextSearchBox
{
    public class SearchOptions
    {
        
        // public enum

        public enum BaseOptionsSet
        {
            IDS_SEARCHOPTION_MatchCase = 0
        }

        /// <summary>
        /// Values run 0 to 7 in the same order as the Options list, so an index into that list can
        /// be cast straight to this enum.
        /// </summary>
        public enum OptionsSet
        {
            IDS_SEARCHOPTION_Contains,
            IDS_SEARCHOPTION_DoesNotContain,
            IDS_SEARCHOPTION_Equals,
            IDS_SEARCHOPTION_DoesNotEqual,
            IDS_SEARCHOPTION_BeginsWith,
            IDS_SEARCHOPTION_DoesNotBeginWith,
            IDS_SEARCHOPTION_EndsWith,
            IDS_SEARCHOPTION_DoesNotEndWith
        }

        // static things

        public static List<string> BaseOptions = new List<string>()
        {
            Resources.IDS_SEARCHOPTION_MatchCase
        };

        public static List<string> Options = new List<string>()
        {
            Resources.IDS_SEARCHOPTION_Contains,
            Resources.IDS_SEARCHOPTION_DoesNotContain,
            Resources.IDS_SEARCHOPTION_Equals,
            Resources.IDS_SEARCHOPTION_DoesNotEqual,
            Resources.IDS_SEARCHOPTION_BeginsWith,
            Resources.IDS_SEARCHOPTION_DoesNotBeginWith,
            Resources.IDS_SEARCHOPTION_EndsWith,
            Resources.IDS_SEARCHOPTION_DoesNotEndWith
        };

        public static int BaseIndex = 0;

        /// <summary>
        /// The keyword is inserted into the pattern unescaped, so it is matched as a regex and not
        /// as literal text.
        /// </summary>
        public static Regex GetCheck(string matchValue, OptionsSet sOption, bool matchCase, out bool notMatch)
        {
            Regex regexObj = null;

            // The keyword is matched case-insensitively unless matchCase is set.
            RegexOptions option = matchCase ? RegexOptions.None : RegexOptions.IgnoreCase;

            notMatch = false;

            // A null or empty keyword yields a null Regex and notMatch false.
            if (!string.IsNullOrEmpty(matchValue))
            {
                try
                {
                    // This pattern is only returned when sOption is outside the enum range,
                    // because the switch below replaces it for every defined value.
                    regexObj = new Regex(string.Format("_200\\.|{0}|_32\\.", matchValue), option);
                    // Each pair of cases shares one pattern, and the "does not" member of the pair
                    // only sets notMatch. With Multiline, ^ and $ match at line breaks, so Equals
                    // "abc" matches "x\nabc".
                    switch (sOption)
                    {
                        case OptionsSet.IDS_SEARCHOPTION_Contains:
                        case OptionsSet.IDS_SEARCHOPTION_DoesNotContain:
                            regexObj = new Regex(string.Format("{0}", matchValue), option | RegexOptions.Multiline);
                            if (sOption == OptionsSet.IDS_SEARCHOPTION_DoesNotContain)
                            {
                                notMatch = true;
                            }
                            break;
                        case OptionsSet.IDS_SEARCHOPTION_Equals:
                        case OptionsSet.IDS_SEARCHOPTION_DoesNotEqual:
                            regexObj = new Regex(string.Format("^{0}$", matchValue), option | RegexOptions.Multiline);
                            if (sOption == OptionsSet.IDS_SEARCHOPTION_DoesNotEqual)
                            {
                                notMatch = true;
                            }
                            break;
                        case OptionsSet.IDS_SEARCHOPTION_BeginsWith:
                        case OptionsSet.IDS_SEARCHOPTION_DoesNotBeginWith:
                            // For example, "abc" with BeginsWith gives the pattern "^abc", which
                            // matches "abcdef" but not "xabc".
                            regexObj = new Regex(string.Format("^{0}", matchValue), option | RegexOptions.Multiline);
                            if (sOption == OptionsSet.IDS_SEARCHOPTION_DoesNotBeginWith)
                            {
                                notMatch = true;
                            }
                            break;
                        case OptionsSet.IDS_SEARCHOPTION_EndsWith:
                        case OptionsSet.IDS_SEARCHOPTION_DoesNotEndWith:
                            regexObj = new Regex(string.Format("{0}$", matchValue), option | RegexOptions.Multiline);
                            if (sOption == OptionsSet.IDS_SEARCHOPTION_DoesNotEndWith)
                            {
                                notMatch = true;
                            }
                            break;
                        default:
                            break;
                    }
                }
                catch (System.ArgumentException)
                {
                }
            }
            return regexObj;
        }
        // private member variables
        
        Regex m_regexObj;
        bool m_notMatch;

        // method

        public void SetCheck(string matchValue, int sOption, bool matchCase = false)
        {
            // The int is cast unchecked, so a value outside 0 to 7 reaches the default branch of
            // GetCheck.
            m_regexObj = GetCheck(matchValue, (OptionsSet)sOption, matchCase, out m_notMatch);
        }

        public void SetCheck(string matchValue, OptionsSet sOption, bool matchCase = false)
        {
            m_regexObj = GetCheck(matchValue, sOption, matchCase, out m_notMatch);
        }

        public Regex SetCheck(string matchValue, OptionsSet sOption, bool matchCase, out bool notMatch)
        {
            m_regexObj = GetCheck(matchValue, sOption, matchCase, out notMatch);
            // Stores the flag on the instance as the other overloads do, so Match honours it.
            this.NotMatch = notMatch;
            return m_regexObj;
        }
       
        #region Properties

        public bool NotMatch
        {
            get { return m_notMatch; }
            set { m_notMatch = value; }
        }

        /// <summary>
        /// Returns whether toCheck satisfies the stored check, with the result inverted for the
        /// "does not" options.
        /// </summary>
        public bool Match(string toCheck)
        {
            // This start value is chosen so that the final inversion turns it into false. With no
            // regex, or after a caught exception, Match returns false whether NotMatch is true or
            // false.
            bool result = NotMatch ? true : false;

            if (m_regexObj != null)
            {
                try
                {
                    // A null toCheck throws ArgumentNullException, which is an ArgumentException,
                    // so it is caught and the method returns false.
                    result = m_regexObj.IsMatch(toCheck);
                }
                catch (System.ArgumentException)
                {
                }
            }
            // For example, with DoesNotContain "abc", the text "xabcx" matches the pattern, so the
            // method returns false.
            return NotMatch ? !result : result;
        }
        #endregion
    }
}
