/*
 * Carries the parameters of one search through WPF routed-event routing: the keyword, the sections
 * to search, the index of the chosen match option and a map of option indexes to checked states.
 * The checked-state map is built lazily from SearchOptions.BaseOptions the first time it is read,
 * unless a caller has set one.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.ExtendedTextSearchBox
{
    public class SearchEventArgs : RoutedEventArgs
    {
        // properties

        public string Keyword
        {
            get { return m_keyword; }
            set { m_keyword = value; }
        }
        string m_keyword = string.Empty;

        public List<string> Sections
        {
            get
            {
                return m_sections;
            }
            set
            {
                m_sections = value;
            }
        }
        private List<string> m_sections = new List<string>();

        public int MatchOption
        {
            get { return m_option; }
            set { m_option = value; }
        }
        int m_option;

        /// <summary>
        /// On first read this fills a dictionary with key 0, 1, 2 and so on for each BaseOptions
        /// entry that is non-empty and does not start with "--", all unchecked, so skipped entries
        /// leave no gaps in the keys.
        /// </summary>
        public Dictionary<int, bool> MatchOptionChecked
        {
            get
            {
                if(m_optionChecked == null)
                {
                    m_optionChecked = new Dictionary<int, bool>();
                    int i = 0;
                    foreach (string x in SearchOptions.BaseOptions)
                    {
                        if (!string.IsNullOrEmpty(x) && !x.StartsWith("--"))
                        {
                            // This goes through the property, but m_optionChecked is already
                            // assigned above, so the getter returns it without rebuilding.
                            MatchOptionChecked[i] = false;
                            i++;
                        }
                    }
                }
                return m_optionChecked;
            }
            set
            {
                m_optionChecked = value;
            }
        }
        Dictionary<int, bool> m_optionChecked;

        // construction

        public SearchEventArgs()
            : base()
        {

        }

        public SearchEventArgs(System.Windows.RoutedEvent routedEvent)
            : base(routedEvent)
        {

        }

    }

}
