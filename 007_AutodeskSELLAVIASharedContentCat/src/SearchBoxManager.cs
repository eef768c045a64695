/*
 * Builds and caches the property names offered in a text search box's checkbox popup, and filters
 * part families against the keyword that box raises. ExtendedTextSearchBoxInitialize collects
 * names from every class of a category or from a single class schema, caches them under a category
 * or category|class key, and attaches the search handler. OnSearchBase then stores the keyword,
 * the ticked sections and the match options, and MatchSearchValue reads them for each family. For
 * a non-empty keyword, OnSearchBase must run before MatchSearchValue, since the match helpers
 * dereference SearchOpt.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.ExtendedTextSearchBox;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Keeps state across calls (the last key, the per-key caches, and the last control and
    /// handler), so one instance is meant to serve successive selections.
    /// </summary>
    internal class SearchBoxManager
    {
        #region Private member variables
        /// <summary>
        /// Key of the last popup built, either a category name or "category|class"; a call
        /// producing the same key leaves the popup sections untouched.
        /// </summary>
        private string m_PreviousChkValue = string.Empty;
        /// <summary>
        /// Handler captured on the first initialize call; it is attached to every later control,
        /// and handlers passed on later calls are ignored.
        /// </summary>
        private RoutedEventHandler m_lastRoutedEvent;
        private string m_SearchStringValue = string.Empty;
        /// <summary>
        /// Three caches keyed like m_PreviousChkValue: the sorted property names, the string-typed
        /// names preselected by default, and name-to-tooltip text. All three are written together
        /// for a key.
        /// </summary>
        private Dictionary<string, List<string>> m_UsedMatchColumns;
        private Dictionary<string, List<string>> m_UsedMatchColumnsDefault;
        private Dictionary<string, Dictionary<string, string>> m_UsedMatchColumnTooltips;
        private TextSearchBox m_lastSearchBoxDefinition;
        #endregion Private member variables

        #region Methods
        public void ExtendedTextSearchBoxInitialize(TextSearchBox searchBoxControl, PartClassContext item, RoutedEventHandler eventHandler)
        {
            // The first control gets the checkbox popup style; later ones take their settings from
            // the previously initialized control through Update.
            if (LastSearchBoxDefinition == null)
            {
                searchBoxControl.SectionsStyle = TextSearchBox.PopupStyles.CheckBoxStyle;
            }
            else
            {
                searchBoxControl.Update(m_lastSearchBoxDefinition);
            }

            // Without a class item the popup covers the whole selected category of the current
            // template; with one it covers that class only, and the class's own category replaces
            // the template's.
            string chkValue = CurrentCatalogTemplate.Template.SelectedCategory.Name;
            string className = null;
            bool isChkCategory = true;

            if (item != null)
            {
                className = item.ClassSchema.Name;
                chkValue = item.ClassSchema.PartCategory.Name;
                isChkCategory = false;
            }

            // Generate the checkbox popup contents
            string checkBoxValue = null;
            if (string.IsNullOrEmpty(className))
            {
                checkBoxValue = chkValue;
            }
            else
            {
                // Example: category "A" with class "B" gives the key "A|B", so a class and its
                // whole category "A" are cached under different keys.
                checkBoxValue = string.Format("{0}|{1}", chkValue, className);
            }

            // Rebuilding is skipped only when the key equals the previous call's key; any other
            // key reads the cache or walks the schema.
            if (string.IsNullOrEmpty(m_PreviousChkValue) || !m_PreviousChkValue.Equals(checkBoxValue))
            {
                List<string> matchColumns = new List<string>();
                List<string> baseColumns = new List<string>();
                Dictionary<string, string> matchColumnTooltips = new Dictionary<string, string>();

                // A key not yet cached makes the lookup throw; the empty catch leaves the fresh
                // empty lists in place, which sends the code into the schema walk below.
                try
                {
                    if (m_UsedMatchColumns != null)
                    {
                        matchColumns = m_UsedMatchColumns[checkBoxValue];
                        baseColumns = m_UsedMatchColumnsDefault[checkBoxValue];
                        matchColumnTooltips = m_UsedMatchColumnTooltips[checkBoxValue];
                    }
                }
                catch (Exception)
                {
                }

                // A cache hit returns a non-empty list and skips the schema walk.
                if (matchColumns == null || matchColumns.Count == 0)
                {
                    if (isChkCategory)
                    {
                        // Every class in the category adds into the same collections; baseColumns
                        // is passed in and handed back through out as the same list, so the
                        // default selection accumulates across classes.
                        foreach (string current in PropertiesLists.ComponentList(chkValue))
                        {
                            GetClassMatchColumns(current, matchColumns, baseColumns, matchColumnTooltips, out baseColumns);
                        }
                    }
                    else
                    {
                        GetClassMatchColumns(item.ClassSchema, matchColumns, baseColumns, matchColumnTooltips, out baseColumns);
                    }

                    // The key is recorded here after a schema walk, and below for a cache hit.
                    m_PreviousChkValue = checkBoxValue;           
                    
                    if (matchColumns != null)
                    {
                        // Only the popup names are sorted, and before caching, so a cache hit
                        // returns an already sorted list; the default selection keeps schema
                        // order.
                        matchColumns.Sort();

                        if (m_UsedMatchColumns == null)
                        {
                            m_UsedMatchColumns = new Dictionary<string, List<string>>();
                        }
                        m_UsedMatchColumns[checkBoxValue] = matchColumns;

                        if (m_UsedMatchColumnsDefault == null)
                        {
                            m_UsedMatchColumnsDefault = new Dictionary<string, List<string>>();
                        }
                        m_UsedMatchColumnsDefault[checkBoxValue] = baseColumns;

                        if (m_UsedMatchColumnTooltips == null)
                        {
                            m_UsedMatchColumnTooltips = new Dictionary<string, Dictionary<string, string>>();
                        }
                        m_UsedMatchColumnTooltips[checkBoxValue] = matchColumnTooltips;
                    }
                }

                m_PreviousChkValue = checkBoxValue;

                if (baseColumns != null)
                {
                    searchBoxControl.DefaultSelection = baseColumns;
                }

                searchBoxControl.SectionsListTooltips = matchColumnTooltips;
                searchBoxControl.SectionsList = matchColumns;
            }

            if (m_lastRoutedEvent == null)
            {
                m_lastRoutedEvent = eventHandler;
            }
            // Removing before adding keeps the handler attached only once when the same control is
            // initialized again.
            searchBoxControl.OnSearch -= m_lastRoutedEvent;
            searchBoxControl.OnSearch += m_lastRoutedEvent;

            // Stored so the next call can copy this control's settings into the next control it is
            // given.
            LastSearchBoxDefinition = searchBoxControl;
        }

        /// <summary>
        /// Looks the class schema up by name in the current schema set and delegates to the schema
        /// overload.
        /// </summary>
        private List<string> GetClassMatchColumns(string className, List<string> matchColumns, List<string> baseColumns, Dictionary<string, string> matchColumnTooltips, out List<string> defaultSelection)
        {
            PartClassSchema schemaItem = SchemaUtils.ActualSchema[className];
            return GetClassMatchColumns(schemaItem, matchColumns, baseColumns, matchColumnTooltips, out defaultSelection);
        }

        /// <summary>
        /// Adds the class's property names, then its port definition's names, to the caller's
        /// collections in place. String-typed properties join the default selection, and each new
        /// name gets its long description as tooltip, or its own name when that is empty.
        /// </summary>
        private List<string> GetClassMatchColumns(PartClassSchema itemSchema, List<string> matchColumns, List<string> baseColumns, Dictionary<string, string> matchColumnTooltips, out List<string> defaultSelection)
        {
            // Build the double checkbox popup contents
            if (matchColumns == null)
            {
                matchColumns = new List<string>();
            }
            if (baseColumns != null)
            {
                // This function can be called multiple times per category (once per class definition). We keep adding field names
                // If this is a subsequent call, we start with the existing default selection as the base to add new ones to.
                defaultSelection = baseColumns;
            }
            else
            {
                // This is the first or only call for the class definition. Start with an empty list of default selections.
                defaultSelection = new List<string>();
            }
            foreach (KeyValuePair<string, PropertyDescription> current in itemSchema.Properties)
            {
                // A name already present keeps the tooltip and default-selection decision from the
                // first class or schema that added it.
                if (!matchColumns.Contains(current.Key))
                {
                    matchColumns.Add(current.Key);
                    if (current.Value.FieldType.Equals(JSONUtils.HelperUtils.kTypeString))
                    {
                        defaultSelection.Add(current.Key);
                    }

                    // Show the custom description as tooltip when hovering over the names in the item in the drop-down list
                    matchColumnTooltips[current.Key] = string.IsNullOrEmpty(current.Value.LongDescription) ? current.Key : current.Value.LongDescription;
                }
            }
            // Port properties come from the schema named by PortDefinitionName, so port fields
            // appear in the same flat list as class fields.
            foreach (KeyValuePair<string, PropertyDescription> current2 in SchemaUtils.ActualSchema[itemSchema.PortDefinitionName].Properties)
            {
                if (!matchColumns.Contains(current2.Key))
                {
                    matchColumns.Add(current2.Key);
                    if (current2.Value.FieldType.Equals(JSONUtils.HelperUtils.kTypeString))
                    {
                        defaultSelection.Add(current2.Key);
                    }

                    // Show the custom description as tooltip when hovering over the names in the item in the drop-down list
                    matchColumnTooltips[current2.Key] = string.IsNullOrEmpty(current2.Value.LongDescription) ? current2.Key : current2.Value.LongDescription;
                }
            }

            return matchColumns;
        }

        // Saved for later use to create searchbox control on subsequent selections
        public TextSearchBox LastSearchBoxDefinition
        {
            get { return m_lastSearchBoxDefinition; }
            set { m_lastSearchBoxDefinition = value; }
        }

        #region Search

        /// <summary>
        /// Tests one value against the keyword. A null or empty value returns NotMatch, which
        /// MatchResult treats as a miss in both modes, so empty values never end a search. Requires
        /// SearchOpt to be set.
        /// </summary>
        private bool MatchValue(string chkValue)
        {
            bool result = SearchOpt.NotMatch ? true : false;
            if (!string.IsNullOrEmpty(chkValue))
            {
                result = SearchOpt.Match(chkValue);
            }
            return result;
        }

        /// <summary>
        /// Tells whether a match value should stop the search: the value itself normally, its
        /// inverse when NotMatch is set. Callers leave their loops when this is true.
        /// </summary>
        private bool MatchResult(bool matchResult)
        {
            if (SearchOpt.NotMatch)
            {
                return !matchResult;
            }
            return matchResult;
        }

        public bool MatchSearchValue(PartFamilyTemplate family)
        {
            // Starting value, which is also the result when no ticked section is found on the
            // family: true under NotMatch, false otherwise or when no options are set.
            bool match = SearchOpt != null && SearchOpt.NotMatch ? true : false;
            // An empty keyword, and further down an empty section list, let every family pass.
            if (string.IsNullOrEmpty(SearchStringValue))
            {
                match = true;
            }
            else
            {
                if (SearchSections != null && SearchSections.Count > 0)
                {
                    // Sections not held in the family's optional properties are gathered here and
                    // searched afterwards in the family's JSON.
                    List<string> sectionsList = new List<string>();
                    string value = string.Empty;
                    FamilyOptionalProperties props = family.OptionalProperties;


                    foreach (string key in SearchSections)
                    {
                        // Optional properties are tried first: family-level values, then port
                        // values, where a port property is recognized only by the first port's
                        // property names before every port is tested.
                        if (props.FamilyProps.ContainsKey(key))
                        {
                            value = props.FamilyProps[key].ToString();
                            match = MatchValue(value);
                            if (MatchResult(match))
                            {
                                break;
                            }
                        }
                        else if (props.PortProps != null && props.PortProps.Count > 0 &&
                            props.PortProps[0].PortPropertyNames.Contains(key))
                        {
                            foreach (PortProperty portprop in props.PortProps)
                            {
                                value = portprop[key].ToString();
                                match = MatchValue(value);
                                if (MatchResult(match))
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            sectionsList.Add(key);
                        }

                        // Leaves the section loop once a value settles the search, so the
                        // remaining sections are not read.
                        if (MatchResult(match))
                        {
                            break;
                        }
                    }

                    // The JSON is read only when no optional-property value settled the search and
                    // some sections were left over.
                    if (!MatchResult(match))
                    {
                        JSONPartFamily thisFamily = family.FamilyJSON;
                        if (!JSONPartFamily.IsNullOrEmpty(thisFamily) && sectionsList.Count > 0)
                        {
                            foreach (string key in sectionsList)
                            {
                                // Match text from any properties at the family
                                // level, part level or port level.
                                if (thisFamily.Properties.ContainsKey(key))
                                {
                                    value = thisFamily.GetPropertyValue<string>(key, null);
                                    // When the family yields no string value for this section, the
                                    // next section is tried.
                                    if (value == null)
                                    {
                                        continue;
                                    }
                                    match = MatchValue(value.ToString());
                                    if (MatchResult(match))
                                    {
                                        break; // found a matching value
                                    }
                                }

                                // Part record level
                                else if (thisFamily.PartRecords != null)
                                {
                                    // A key absent at family level is looked for in each part
                                    // record, then, when the record lacks it, in that record's
                                    // ports.
                                    foreach (JSONPartRecord thisRecord in thisFamily.PartRecords)
                                    {
                                        if (thisRecord.Properties.ContainsKey(key))
                                        {
                                            value = thisRecord.GetPropertyValue<string>(key, null);
                                            if (value == null)
                                            {
                                                // This continue moves to the next part record, not
                                                // to the next section.
                                                continue;
                                            }
                                            match = MatchValue(value.ToString());
                                            if (MatchResult(match))
                                            {
                                                break; // found a matching value
                                            }
                                        }

                                        // Port level
                                        else if (thisRecord.Ports != null)
                                        {
                                            foreach (var thisPort in thisRecord.Ports)
                                            {
                                                // The port scan stops at the first port without the
                                                // property, so ports after it are not checked for
                                                // this record.
                                                if (!thisPort.Properties.ContainsKey(key))
                                                {
                                                    break;
                                                }

                                                value = thisPort.GetPropertyValue<string>(key, null);
                                                if (value != null)
                                                {
                                                    // The port has the searched property
                                                    match = MatchValue(value.ToString());
                                                    if (MatchResult(match))
                                                    {
                                                        break; // found a matching value
                                                    }
                                                }
                                            }
                                        }

                                        // Leaves the record loop once a part settled the search;
                                        // the check after it then leaves the section loop.
                                        if (MatchResult(match))
                                        {
                                            break; // found a matching part
                                        }
                                    }
                                }

                                if (MatchResult(match))
                                {
                                    break; // found a matching value
                                }
                            }
                        }
                    }
                }
                else
                {
                    match = true;
                }
            }

            // The raw value from the last test is returned; under NotMatch it is not passed
            // through MatchResult here.
            return match;
        }

        /// <summary>
        /// Null whenever the keyword is empty; OnSearchBase keeps it in step with
        /// SearchStringValue.
        /// </summary>
        public SearchOptions SearchOpt { get; set; }

        public string SearchStringValue
        {
            get { return m_SearchStringValue; }
            set { m_SearchStringValue = value; }
        }

        /// <summary>
        /// Property names ticked in the popup; null or empty means every family passes a non-empty
        /// keyword.
        /// </summary>
        public List<string> SearchSections { get; set; }

        /// <summary>
        /// Copies the search box's event data into this manager for later MatchSearchValue calls.
        /// The args must be a SearchEventArgs; the first MatchOptionChecked entry is read as the
        /// not-match flag, and an empty keyword clears the options instead of building them.
        /// </summary>
        public void OnSearchBase(RoutedEventArgs routedEvent)
        {
            SearchEventArgs search = routedEvent as SearchEventArgs;
            SearchSections = search.Sections;
            SearchStringValue = search.Keyword;

            if (string.IsNullOrEmpty(SearchStringValue))
            {
                SearchOpt = null;
            }
            else
            {
                bool notMatch = search.MatchOptionChecked[0];
                int matchOption = search.MatchOption;
                SearchOpt = new SearchOptions();
                SearchOpt.SetCheck(SearchStringValue, matchOption, notMatch);
            }

            // Marks the routed event handled so it stops routing to further handlers.
            routedEvent.Handled = true;
        }
        #endregion Search
        #endregion Methods
    }
}
