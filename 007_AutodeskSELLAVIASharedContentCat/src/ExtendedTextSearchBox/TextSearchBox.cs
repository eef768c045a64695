/*
 * Turns a WPF TextBox into a search field with a placeholder label, a clear icon and three
 * drop-down popups: earlier searches, a checkable list of sections, and match options. Each
 * popup's list box is rebuilt whenever the control's render size changes, and the current
 * selection is carried over through the matching list properties. When a popup is shown, its
 * pending *Update flag is applied. When it is hidden, the list box state is copied back into
 * PreviousItems, Sections or MatchOption/MatchOptionChecked. PopupHide is the shared close path
 * for clicks, mouse leaves and text edits. Enter, losing focus or clearing through the icon raise
 * the bubbling Search event, which carries the keyword plus the stored sections and match options.
 */
using System.Windows.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Controls.Primitives;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;


namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.ExtendedTextSearchBox
{
    /// <summary>
    /// The template is expected to supply the borders PART_SearchIconBorder,
    /// PART_SearchOptionBorder, PART_SpecifySearchType and PART_PreviousItem, and the images
    /// SearchOption and SpecifySearchType. OnApplyTemplate looks up each one and skips any that are
    /// missing.
    /// </summary>
    public class TextSearchBox : System.Windows.Controls.TextBox
    {
        // ===========================================
        // Dependency properties for labeled text box
        // ===========================================
        public static DependencyProperty LabelTextProperty =
            DependencyProperty.Register("LabelText", typeof(string), typeof(TextSearchBox));

        /// <summary>
        /// Placeholder text. OnGotFocus empties it while there is no text, and OnLostFocus and the
        /// icon clear set it back to the IDS_SEARCH_LABEL resource.
        /// </summary>
        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        // ===================================================
        // Dependency properties for labeled text box's color
        // ===================================================
        public static DependencyProperty LabelTextColorProperty =
            DependencyProperty.Register("LabelTextColor", typeof(Brush), typeof(TextSearchBox));

        public Brush LabelTextColor
        {

            get { return (Brush)GetValue(LabelTextColorProperty); }
            set { SetValue(LabelTextColorProperty, value); }
        }

        // ===========================================
        // Dependency properties for mouse left button
        // ===========================================
        private static readonly DependencyPropertyKey IsMouseLeftButtonDownPropertyKey =
            DependencyProperty.RegisterReadOnly("IsMouseLeftButtonDown", typeof(Boolean), typeof(TextSearchBox),
            new PropertyMetadata());
        /// <summary>
        /// The read-only key is private, so only this class can change the flag.
        /// </summary>
        public static readonly DependencyProperty IsMouseLeftButtonDownProperty =
            IsMouseLeftButtonDownPropertyKey.DependencyProperty;
        /// <summary>
        /// Set on a left press over the search icon border and cleared on release or leave. Because
        /// of this, a release only clears the text when the press also began on the icon.
        /// </summary>
        public Boolean IsMouseLeftButtonDown
        {
            get { return (Boolean)GetValue(IsMouseLeftButtonDownProperty); }
            private set { SetValue(IsMouseLeftButtonDownPropertyKey, value); }
        }

        // ==================================
        // Dependency properties for events
        // ==================================
        public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent(
            "Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TextSearchBox));
        /// <summary>
        /// CLR wrapper over the bubbling SearchEvent. RaiseSearchEvent raises it with a
        /// SearchEventArgs, so handlers cast the args to read Keyword, Sections and match options.
        /// </summary>
        public event RoutedEventHandler OnSearch
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        // =======================================
        // Dependency properties for has text item
        // =======================================
        private static readonly DependencyPropertyKey HasTextPropertyKey =
            DependencyProperty.RegisterReadOnly("HasText", typeof(Boolean), typeof(TextSearchBox),
            new PropertyMetadata());
        public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;
        /// <summary>
        /// Recomputed in OnTextChanged as Text.Length != 0. Outside the class it can only be read,
        /// and Update copies it from another instance.
        /// </summary>
        public Boolean HasText
        {
            get { return (Boolean)GetValue(HasTextProperty); }
            private set { SetValue(HasTextPropertyKey, value); }
        }


        static TextSearchBox()
        {
            // Makes WPF look up the default style keyed by this type instead of TextBox's style.
            // The named template parts that OnApplyTemplate wires up come from that style.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TextSearchBox), new FrameworkPropertyMetadata(typeof(TextSearchBox)));
        }

        // =======================================================
        // Members and function for the previous items popup init
        // =======================================================
        private Popup m_PreviousItemsPopup = new Popup();
        /// <summary>
        /// Assigned through the out parameter of BuildPopup, so it stays null until the first
        /// render-size change builds the popup.
        /// </summary>
        ExtendedListBox m_listPreviousItem = null;
        /// <summary>
        /// Dirty flag: when true, the next show rebuilds the list box from PreviousItems instead of
        /// keeping its current entries.
        /// </summary>
        bool m_PreviousItemsUpdate = false;
        List<string> m_PreviousItems = null;
        private ExtendedListBox PreviousItemListBox
        {
            get { return m_listPreviousItem; }
            set { m_listPreviousItem = value; }
        }

        private void BuildPreviousItemsPopup()
        {
            // PreviousItems is evaluated as an argument before BuildPopup runs. That reads the old
            // list box, so the history survives the rebuild even though BuildPopup nulls
            // m_listPreviousItem through the out parameter first.
            BuildPopup(m_PreviousItemsPopup, true, out m_listPreviousItem,
                TextSearchBox.PopupStyles.ListBoxStyle, PreviousItems,
                PreviousItem_MouseLeave, PreviousItem_SelectionChanged);
        }
        /// <summary>
        /// Runs only when the dirty flag is set. It refills the list with plain strings and drops
        /// repeats, so ["a","b","a"] becomes a, b.
        /// </summary>
        private void UpdatePreviousItemsPopup()
        {
            if (PreviousItemsUpdate)
            {
                // PreviousItems is read while the flag is still true, so its getter returns the
                // list set from outside rather than the items about to be cleared.
                PreviousItemListBox.Items.Clear();
                if (PreviousItems != null)
                {
                    foreach (string item in PreviousItems)
                    {
                        if (!PreviousItemListBox.Items.Contains(item))
                        {
                            PreviousItemListBox.Items.Add(item);
                        }
                    }
                }
                PreviousItemsUpdate = false;
            }
        }
        public bool PreviousItemsUpdate
        {
            get { return m_PreviousItemsUpdate; }
            set { m_PreviousItemsUpdate = value; }
        }


        /// <summary>
        /// Snapshots the history list box into PreviousItems. Entries can be ListBoxItem wrappers
        /// from AddToListbox or plain strings added by RaiseSearchEvent or
        /// UpdatePreviousItemsPopup. The cast fails for strings, and the catch falls back to
        /// ToString.
        /// </summary>
        private void StorePreviousItems()
        {
            if (PreviousItemListBox != null)
            {
                PreviousItems = new List<string>();
                foreach (var obj in PreviousItemListBox.Items)
                {
                    string item;
                    try
                    {
                        item = ((System.Windows.Controls.ListBoxItem)obj).Content.ToString();
                    }
                    catch (InvalidCastException ex)
                    {
                        item = obj.ToString();
                    }
                    PreviousItems.Add(item);
                }
            }
        }
        /// <summary>
        /// While the data is not dirty, or nothing is cached, every read builds a fresh list from
        /// the list box. While dirty, it returns the value assigned from outside so
        /// UpdatePreviousItemsPopup can apply it. It is null when no list box and no cache exist.
        /// </summary>
        public List<string> PreviousItems
        {
            get
            {
                if (PreviousItemsUpdate == false || m_PreviousItems==null)
                {
                    if (PreviousItemListBox != null)
                    {
                        m_PreviousItems = new List<string>();
                        foreach (object obj in PreviousItemListBox.Items)
                        {
                            var listItem = obj as System.Windows.Controls.ListBoxItem;
                            m_PreviousItems.Add(listItem != null ? listItem.Content.ToString() : obj.ToString());
                        }
                    }
                }
                return m_PreviousItems;
            }
            set { m_PreviousItems = value; }
        }

        /// <summary>
        /// Picks the first selected history entry and copies its text into the box, unwrapping
        /// ListBoxItem content the same way StorePreviousItems does.
        /// </summary>
        private void PreviousItem_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object obj = PreviousItemListBox.SelectedItems[0];

            string str;
            try
            {
                str = ((System.Windows.Controls.ListBoxItem)obj).Content.ToString();
            }
            catch (InvalidCastException ex)
            {
                str = obj.ToString();
            }

            // Setting Text runs OnTextChanged and its PopupHide. That path skips a popup under the
            // mouse, which is the case right after clicking an entry, so the popup is closed
            // explicitly next.
            Text = str;
            HidePreviousItemsPopup();
            Focus();
            // Places the caret after the recalled text.
            SelectionStart = Text.Length;
        }

        /// <summary>
        /// PopupHide first closes and stores the other popups, then any pending refresh is applied
        /// before the list box is set as the popup child.
        /// </summary>
        private void ShowPreviousItemsPopup(UIElement item)
        {
            PopupHide();
            UpdatePreviousItemsPopup();
            ShowPopup(m_PreviousItemsPopup, item);
        }
        private void HidePreviousItemsPopup()
        {
            // Storing happens only for an open popup, so closing an already closed popup does not
            // overwrite PreviousItems.
            if (m_PreviousItemsPopup.IsOpen)
            {
                StorePreviousItems();
                HidePopup(m_PreviousItemsPopup);
            }
        }

        private void PreviousItem_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Wired to PART_PreviousItem. An empty history opens nothing.
            if (PreviousItemListBox.Items.Count != 0)
            {
                ShowPreviousItemsPopup(PreviousItemListBox);
            }
        }

        private void PreviousItem_MouseLeave(object sender, MouseEventArgs e)
        {
            HidePreviousItemsPopup();
        }

        //--------------------------------------//
        //--- SECTION_SEARCH_IMPLEMENTATION ----//
        //--------------------------------------//

        // =============================================
        // Members and function for the sections popup
        // =============================================
        private Popup m_SectionPopup = new Popup();
        ExtendedListBox m_SectionListBox = null;
        bool m_SectionsUpdate = false;
        /// <summary>
        /// Cached names of the selected sections. Its getter has the same dirty-flag rules as
        /// PreviousItems.
        /// </summary>
        List<string> m_sections = null;
        /// <summary>
        /// When false, BuildPopup creates no section list box, and OnApplyTemplate neither wires
        /// the section icon nor gives its image a size.
        /// </summary>
        bool m_showSectionButton = true;
        private ExtendedListBox SectionListBox
        {
            get { return m_SectionListBox; }
            set { m_SectionListBox = value; }
        }

        /// <summary>
        /// Reference selection that Section_SelectionChanged compares against to set
        /// HasChangedSection.
        /// </summary>
        List<string> m_BaseSelection = null;
        List<string> m_DefaultSelection = null;
        /// <summary>
        /// Tooltip texts keyed by the displayed item text.
        /// </summary>
        public Dictionary<string, string> SectionsListTooltips;
        PopupStyles m_sectionsStyle = TextSearchBox.PopupStyles.CheckBoxStyle;

        /// <summary>
        /// Pre-selects the current Sections, which are read from the old list box before the
        /// rebuild; otherwise it uses BaseSelection, otherwise nothing. SectionsList becomes the
        /// main item list, and no extra leading list is passed.
        /// </summary>
        private void BuildSectionPopup()
        {
            List<string> preselected;
            if (Sections != null)
            {
                preselected = new List<string>(Sections);
            }
            else
            {
                preselected = BaseSelection != null ?
                new List<string>(BaseSelection) : new List<string>();
            }
            BuildPopup(m_SectionPopup, ShowSectionButton, out m_SectionListBox,
                SectionsStyle, SectionsList,
                Section_MouseLeave, Section_SelectionChanged, null,
                preselected, SectionsListTooltips);
        }

        /// <summary>
        /// Wraps each string in a ListBoxItem. Null, empty or "--"-prefixed strings are shown as
        /// "---". In checkbox mode, the other items are tagged "CB". An item starts selected when
        /// it is in preSelected and not in prevUnchecked: preSelected [A,B] with prevUnchecked [B]
        /// selects only A.
        /// </summary>
        private void AddToListbox(ExtendedListBox eListBox, List<string> lItems = null,
            bool isCheckBox = false, List<string> preSelected = null, List<string> prevUnchecked = null,
            Dictionary<string, string> sectionsListTooltips = null)
        {
            foreach (string item in lItems)
            {
                string str = string.Empty;
                var itemContent = new System.Windows.Controls.ListBoxItem();
                str = item;

                if (String.IsNullOrEmpty(item) || item.StartsWith("--"))
                {
                    str = "---";
                }
                else if (isCheckBox)
                {
                    itemContent.Tag = "CB";
                }

                itemContent.Content = str;

                if (preSelected != null && preSelected.Contains(item))
                {
                    if (prevUnchecked == null || 
                        !prevUnchecked.Contains(item))
                    {
                        itemContent.IsSelected = true;
                    }
                }
                // The tooltip lookup uses the displayed text, so every separator shares the "---"
                // key.
                if (sectionsListTooltips != null && sectionsListTooltips.ContainsKey(str))
                {
                    itemContent.ToolTip = sectionsListTooltips[str];
                }

                // In checkbox-style lists, each item's own Selected/Unselected events feed the
                // right-click tracking that listOption_ContextMenuOpening uses to undo a toggle.
                if (eListBox.ExtendedStyle == ExtendedListBox.ItemStyles.CheckBoxStyle)
                {
                    itemContent.Unselected += new RoutedEventHandler(ListBoxItem_SelectionChanged);
                    itemContent.Selected += new RoutedEventHandler(ListBoxItem_SelectionChanged);
                }

                eListBox.Items.Add(itemContent);
            }
        }
        /// <summary>
        /// When SectionsList was replaced, this rebuilds the items and resets the selection.
        /// Otherwise it only re-ticks the existing items to match Sections, for example after
        /// Update copied them in. It does nothing unless SectionsUpdate is set.
        /// </summary>
        private void UpdateSectionsPopup()
        {
            if (SectionsUpdate == true)
            {
                if (UpdateSectionContent == true)
                {
                    // Clearing Sections makes the PreviousUncheckedSectionItems getter skip its
                    // recomputation below. It then returns only the stored value, such as one
                    // copied by Update.
                    Sections = null;
                    BaseSelection = new List<string>(SectionsList);
                    // The BaseSelection getter recomputes on every read, so this is
                    // DefaultSelection when set, else the whole list. For example, SectionsList
                    // [A,B,C] with DefaultSelection [A] pre-selects only A.
                    var itemsSelection = new List<string>(BaseSelection);

                    SectionListBox.Items.Clear();
                    AddToListbox(SectionListBox, SectionsList, true, itemsSelection, PreviousUncheckedSectionItems, SectionsListTooltips);
                    // The exclusions apply to this one rebuild only.
                    PreviousUncheckedSectionItems = null;
                }
                else
                {
                    foreach (System.Windows.Controls.ListBoxItem item in SectionListBox.Items)
                    {
                        bool check = false;
                        string itemDescription = item.Content.ToString();

                        // SectionsUpdate is still true here, so Sections returns the stored list
                        // rather than reading the list box being changed.
                        if (Sections != null && Sections.Contains(itemDescription))
                        {
                            check = true;
                        }
                        item.IsSelected = check;
                    }
                }
                SectionsUpdate = false;
                UpdateSectionContent = false;
            }
        }
        public bool SectionsUpdate
        {
            get { return m_SectionsUpdate; }
            set { m_SectionsUpdate = value; }
        }
        /// <summary>
        /// Copies the texts of the selected list box items into Sections and, when args are given,
        /// attaches the same list to the search event.
        /// </summary>
        private void StoreSections(SearchEventArgs args = null)
        {
            if (SectionListBox != null)
            {
                Sections = new List<string>();
                foreach (System.Windows.Controls.ListBoxItem item in SectionListBox.SelectedItems)
                {
                    Sections.Add(item.Content.ToString());
                }
                if (args != null)
                {
                    args.Sections = Sections;
                }
            }
        }
        /// <summary>
        /// Same caching rules as PreviousItems, but it reads only the selected items. It is null
        /// until a section list box exists or a value is assigned.
        /// </summary>
        public List<string> Sections
        {
            get
            {
                if (SectionsUpdate == false || m_sections == null)
                {
                    if (SectionListBox != null)
                    {
                        m_sections = new List<string>();
                        foreach (System.Windows.Controls.ListBoxItem item in SectionListBox.SelectedItems)
                        {
                            m_sections.Add(item.Content.ToString());
                        }
                    }
                }
                return m_sections;
            }
            set { m_sections = value; }
        }

        /// <summary>
        /// While SectionsList is non-null, every read replaces the stored value with a copy of
        /// DefaultSelection, or of all of SectionsList. A value assigned here is therefore only
        /// returned while SectionsList is null.
        /// </summary>
        public List<string> BaseSelection
        {
            get
            {
                if (SectionsList != null)
                {
                    if (m_DefaultSelection != null)
                        m_BaseSelection = new List<string>(m_DefaultSelection);
                    else
                        m_BaseSelection = new List<string>(SectionsList);
                }
                return m_BaseSelection;
            }
            set { m_BaseSelection = value; }
        }

        public List<string> DefaultSelection
        {
            get { return m_DefaultSelection; }
            set { m_DefaultSelection = value; }
        }

        /// <summary>
        /// Uses the field m_BaseSelection, which holds the value last computed by the BaseSelection
        /// getter. Order is ignored: base [A,B] with selection [B,A] gives false, while selection
        /// [A,C] has the same count but C is missing, so it gives true.
        /// </summary>
        private void Section_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var isDifferentFromBase = false;
            if (SectionListBox.SelectedItems.Count != m_BaseSelection.Count)
            {
                isDifferentFromBase = true;
            }
            else
            {
                foreach (System.Windows.Controls.ListBoxItem item in SectionListBox.SelectedItems)
                {
                    if (!m_BaseSelection.Contains(item.Content.ToString()))
                    {
                        isDifferentFromBase = true;
                        break;
                    }
                }
            }
            HasChangedSection = isDifferentFromBase;
        }

        private void ShowSectionPopup(UIElement item)
        {
            PopupHide();
            UpdateSectionsPopup();
            ShowPopup(m_SectionPopup, item);
        }
        private void HideSectionPopup()
        {
            // Stays open while the list's context menu is up, so the Select All, Unselect All and
            // Switch commands still act on the open list.
            if (m_SectionPopup.IsOpen && !m_IsContextMenuOpening)
            {
                StoreSections();
                HidePopup(m_SectionPopup);
            }
        }

        public bool ShowSectionButton
        {
            get { return m_showSectionButton; }
            set { m_showSectionButton = value; }
        }

        // ========================================
        // Dependency properties for sections list
        // ========================================
        public static DependencyProperty SectionsListProperty =
            DependencyProperty.Register("SectionsList", typeof(List<string>), typeof(TextSearchBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// Assigning through this setter marks the next section popup show to rebuild its items. A
        /// binding or a direct SetValue bypasses the CLR setter and leaves the flags unchanged.
        /// </summary>
        public List<string> SectionsList
        {
            get
            {
                return (List<string>)GetValue(SectionsListProperty);
            }
            set
            {
                var oldValue = PreviousUncheckedSectionItems;
                SetValue(SectionsListProperty, value);
                UpdateSectionContent = true;
                SectionsUpdate = true;
            }
        }

        List<string> m_PreviousUncheckedSectionItems = null;
        /// <summary>
        /// Only when Sections is non-empty and its count differs from BaseSelection's, it appends
        /// each base item missing from Sections to the stored list, without clearing it first. For
        /// example, base [A,B,C] with Sections [A] adds B and C.
        /// </summary>
        public List<string> PreviousUncheckedSectionItems
        {
            get
            {
                if (Sections != null && Sections.Count > 0 && Sections.Count != BaseSelection.Count)
                {
                    foreach (string item in BaseSelection)
                    {
                        if (!Sections.Contains(item))
                        {
                            if (m_PreviousUncheckedSectionItems == null)
                            {
                                m_PreviousUncheckedSectionItems = new List<string>();
                            }
                            m_PreviousUncheckedSectionItems.Add(item);
                        }
                    }
                }
                return m_PreviousUncheckedSectionItems;
            }
            set { m_PreviousUncheckedSectionItems = value; }
        }

        /// <summary>
        /// Set by the SectionsList setter and cleared by UpdateSectionsPopup. It chooses between a
        /// full rebuild and a simple re-tick.
        /// </summary>
        bool UpdateSectionContent = false;

        // ==================================
        // Dependency properties for sections
        // ==================================
        public PopupStyles SectionsStyle
        {
            get { return m_sectionsStyle; }
            set { m_sectionsStyle = value; }
        }

        private void Section_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when there is no section list or it is empty.
            if (SectionsList == null)
            {
                return;
            }
            if (SectionsList.Count != 0)
            {
                ShowSectionPopup(SectionListBox);
            }
        }

        private void Section_MouseLeave(object sender, MouseEventArgs e)
        {
            HideSectionPopup();
        }

        // =========================================================
        // Dependency properties for has section changed item
        // ========================================================= 
        private static readonly DependencyPropertyKey HasSectionPropertyKey =
            DependencyProperty.RegisterReadOnly("HasChangedSection", typeof(Boolean), typeof(TextSearchBox),
            new PropertyMetadata());
        public static readonly DependencyProperty HasSectionProperty = HasSectionPropertyKey.DependencyProperty;
        /// <summary>
        /// Recomputed on each selection change in the section list, and copied from another
        /// instance by Update.
        /// </summary>
        public Boolean HasChangedSection
        {
            get { return (Boolean)GetValue(HasSectionProperty); }
            private set { SetValue(HasSectionPropertyKey, value); }
        }

        // ==================================================
        // Members and function for the match options popup
        // ==================================================
        private Popup m_MatchOptionPopup = new Popup();
        ExtendedListBox m_MatchOptionsListBox = null;
        bool m_MatchOptionUpdate = false;
        /// <summary>
        /// Checkbox state of each base option, keyed by integer position.
        /// </summary>
        Dictionary<int, bool> m_MatchOptionChecked = null;
        /// <summary>
        /// Index into MatchOptionsList of the chosen option. It is read through MatchOption, which
        /// defaults it on first use.
        /// </summary>
        int m_MatchOptionSelected;
        bool m_isMatchOptionIndexInit;
        bool m_ShowMatchOptionButton = true;

        private ExtendedListBox MatchOptionsListBox
        {
            get { return m_MatchOptionsListBox; }
            set { m_MatchOptionsListBox = value; }
        }

        /// <summary>
        /// The list box holds the base options, then a separator, then MatchOptionsList. Option i
        /// of MatchOptionsList therefore sits at index otps.Count + i: with two base options,
        /// otps.Count is 3 and MatchOption 1 maps to SelectedIndex 4.
        /// </summary>
        private void BuildMatchOptionPopup()
        {
            var otps = new List<string>(SearchOptions.BaseOptions);
            // The null entry is rendered by AddToListbox as the "---" separator between the two
            // groups.
            otps.Add(null);
            if (MatchOptionsListBox != null)
            {
                // Converts the old list box's selected index back into a MatchOptionsList index
                // before the list box is replaced.
                MatchOption = MatchOptionsListBox.SelectedIndex -
                    otps.Count;
            }
            BuildPopup(m_MatchOptionPopup, ShowMatchOptionButton, out m_MatchOptionsListBox,
                OptionsStyle, MatchOptionsList,
                MatchOption_MouseLeave, null, otps);
            if (MatchOptionsListBox != null)
            {
                MatchOptionsListBox.SelectedIndex = MatchOption +
                    otps.Count;
            }
        }
        /// <summary>
        /// Re-ticks base options from MatchOptionChecked, looked up by their position in
        /// SearchOptions.BaseOptions, and ticks only the list option whose index equals
        /// MatchOption. Separators end up unticked.
        /// </summary>
        private void UpdateMatchOptionsPopup()
        {
            if (MatchOptionUpdate == true)
            {
                foreach (System.Windows.Controls.ListBoxItem item in MatchOptionsListBox.Items)
                {
                    bool check = false;
                    string itemDescription = item.Content.ToString();

                    if (SearchOptions.BaseOptions.Contains(itemDescription))
                    {
                        check = MatchOptionChecked[SearchOptions.BaseOptions.FindIndex(a => a == itemDescription)];
                    }
                    else if (MatchOptionsList.Contains(itemDescription) && MatchOption ==
                        MatchOptionsList.FindIndex(a => a == itemDescription))
                    {
                        check = true;
                    }
                    item.IsSelected = check;
                }
                MatchOptionUpdate = false;
            }
        }
        public bool MatchOptionUpdate
        {
            get { return m_MatchOptionUpdate; }
            set { m_MatchOptionUpdate = value; }
        }
        /// <summary>
        /// Resets every base-option flag to false, then walks a snapshot of the selection. A list
        /// option sets MatchOption, and if several are selected the last one wins. If none is
        /// selected, MatchOption keeps its previous value. Any other text marks its base option as
        /// checked.
        /// </summary>
        private void StoreMatchOptions(SearchEventArgs args = null)
        {
            if (MatchOptionsListBox != null)
            {
                ResetMatchOptionChecked();
                var list = MatchOptionsListBox.SelectedItems.Cast<object>().ToList();
                foreach (object item in list)
                {
                    if (item.GetType() == typeof(string))
                    {
                        MatchOption = MatchOptionsList.FindIndex(a => a == item.ToString());
                    }
                    else
                    {
                        System.Windows.Controls.ListBoxItem itemCont = (System.Windows.Controls.ListBoxItem)item;
                        string itemText = itemCont.Content.ToString();
                        if (MatchOptionsList.Contains(itemText))
                        {
                            MatchOption = MatchOptionsList.FindIndex(a => a == itemText);
                        }
                        else
                        {
                            MatchOptionChecked[SearchOptions.BaseOptions.FindIndex(a => a == itemText)] = itemCont.IsSelected;
                        }
                    }
                }

                if (args != null)
                {
                    args.MatchOption = MatchOption;
                    args.MatchOptionChecked = MatchOptionChecked;
                }
            }
        }

        /// <summary>
        /// Nulls the dictionary and reads the getter so a fresh all-false dictionary is built at
        /// once. A dictionary handed out earlier, for example in SearchEventArgs, keeps its old
        /// values.
        /// </summary>
        public void ResetMatchOptionChecked()
        {
            MatchOptionChecked = null;
            var check = MatchOptionChecked;
        }
        /// <summary>
        /// Built on first read with one false entry for each base option that is neither empty nor
        /// "--"-prefixed, using consecutive keys: ["X","--","Y"] gives keys 0 and 1.
        /// </summary>
        public Dictionary<int, bool> MatchOptionChecked
        {
            get
            {
                if (m_MatchOptionChecked == null)
                {
                    m_MatchOptionChecked = new Dictionary<int, bool>();
                    int ind = 0;
                    foreach (string option in SearchOptions.BaseOptions)
                    {
                        if (!String.IsNullOrEmpty(option) && !option.StartsWith("--"))
                        {
                            m_MatchOptionChecked[ind] = false;
                            ind++;
                        }
                    }
                }
                return m_MatchOptionChecked;
            }
            set { m_MatchOptionChecked = value; }
        }

        /// <summary>
        /// The first read with no prior assignment sets SearchOptions.BaseIndex through the setter.
        /// Any assignment marks the value as initialised.
        /// </summary>
        public int MatchOption
        {
            get
            {
                if (!m_isMatchOptionIndexInit)
                {
                    MatchOption = SearchOptions.BaseIndex;
                }
                return m_MatchOptionSelected;
            }
            set
            {
                m_MatchOptionSelected = value;
                m_isMatchOptionIndexInit = true;
            }
        }

        private void ShowMatchOptionPopup(UIElement item)
        {
            PopupHide();
            UpdateMatchOptionsPopup();
            ShowPopup(m_MatchOptionPopup, item);
        }
        private void HideMatchOptionPopup()
        {
            // Like the other popups, the state is stored only when the popup is actually open.
            if (m_MatchOptionPopup.IsOpen)
            {
                StoreMatchOptions();

                HidePopup(m_MatchOptionPopup);
            }
        }

        public bool ShowMatchOptionButton
        {
            get { return m_ShowMatchOptionButton; }
            set { m_ShowMatchOptionButton = value; }
        }

        // ==========================================
        // Dependency properties for match sections
        // ==========================================
        bool isMatchOptionsInit = false;
        public static DependencyProperty OptionsListProperty =
            DependencyProperty.Register("MatchOptionsList", typeof(List<string>), typeof(TextSearchBox), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// The first read through this property, with no earlier assignment through its setter,
        /// stores SearchOptions.Options in the dependency property. A value set by binding or
        /// SetValue alone would be replaced by that first read.
        /// </summary>
        public List<string> MatchOptionsList
        {
            get
            {
                if (!isMatchOptionsInit)
                {
                    MatchOptionsList = SearchOptions.Options;
                }
                return (List<string>)GetValue(OptionsListProperty);
            }
            set
            {
                SetValue(OptionsListProperty, value);
                isMatchOptionsInit = true;
            }
        }

        bool isMatchOptionsStyleInit = false;
        PopupStyles m_MatchOptionsStyle = TextSearchBox.PopupStyles.MixedRadioCheckBoxStyle;

        /// <summary>
        /// Defaults to MixedRadioCheckBoxStyle, so the match options are not tagged "CB" and get no
        /// context menu.
        /// </summary>
        public PopupStyles OptionsStyle
        {
            get
            {
                if (!isMatchOptionsStyleInit)
                {
                    OptionsStyle = TextSearchBox.PopupStyles.MixedRadioCheckBoxStyle;
                }
                return m_MatchOptionsStyle;
            }
            set
            {
                m_MatchOptionsStyle = value;
                isMatchOptionsStyleInit = true;
            }
        }

        // ==========================================
        // Dependency properties for match options
        // ==========================================
        private void MatchOption_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Does nothing when the options list is null or empty.
            if (MatchOptionsList == null)
            {
                return;
            }
            if (MatchOptionsList.Count != 0)
            {
                ShowMatchOptionPopup(MatchOptionsListBox);
            }
        }

        private void MatchOption_MouseLeave(object sender, MouseEventArgs e)
        {
            HideMatchOptionPopup();
        }

        // =========================================================
        // Member and functions for all the popups and listbox initialization
        // =========================================================

        private void BuildPopup(Popup workPopup, bool optionButton,
            out ExtendedListBox listOption, PopupStyles optionsStyle,
            List<string> optList, MouseEventHandler listMouseLeave,
            SelectionChangedEventHandler selectionChanged, List<string> secOptList = null,
            List<string> preSelected = null, Dictionary<string,string> sectionsListTooltips=null)
        {
            // listOption aliases the caller's field, so that field is null from here on and stays
            // null when optionButton is false.
            listOption = null;
            workPopup.PopupAnimation = PopupAnimation.Fade;
            workPopup.Placement = PlacementMode.Relative;
            workPopup.PlacementTarget = this;
            // The popup is anchored 10 units in from the left and just below the box. A 300 by 24
            // box gives a popup 280 wide with a maximum height of 360. The popup is rebuilt on
            // each resize, so these values follow the control's size.
            workPopup.PlacementRectangle = new Rect(10, ActualHeight, 30, 30);
            workPopup.Width = ActualWidth - 20;
            workPopup.MaxHeight = ActualHeight * 15;

            if (optionButton)
            {
                // The style is converted by its integer value, so the members of PopupStyles and
                // ExtendedListBox.ItemStyles must stay in the same order.
                listOption = new ExtendedListBox(
                    (ExtendedListBox.ItemStyles)((int)optionsStyle));
                listOption.Items.Clear();

                // The secondary list is added first and always in checkbox mode.
                // BuildMatchOptionPopup's index arithmetic relies on this order.
                if (secOptList != null)
                {
                    AddToListbox(listOption, secOptList, true, preSelected, null, sectionsListTooltips);
                }
                if (optList != null)
                {
                    // Main items get checkbox tagging only for CheckBoxStyle. preSelected applies
                    // to both groups.
                    AddToListbox(listOption, optList, optionsStyle ==
                        TextSearchBox.PopupStyles.CheckBoxStyle, preSelected);
                }

                listOption.Width = workPopup.Width;
                listOption.MouseLeave += new MouseEventHandler(listMouseLeave);

                // Only checkbox-style lists get the Select All, Unselect All and Switch menu. The
                // array is indexed by ContextMenuItemNames so the Items[(int)...] lookups in the
                // opening and closing handlers find the right MenuItem.
                if (optionsStyle == TextSearchBox.PopupStyles.CheckBoxStyle)
                {
                    var menuItems = new System.Windows.Controls.MenuItem[3];
                    menuItems[(int)ContextMenuItemNames.MenuItem_SelectAll] = new System.Windows.Controls.MenuItem();
                    menuItems[(int)ContextMenuItemNames.MenuItem_SelectAll].Name = "MenuItem_SelectAll";
                    menuItems[(int)ContextMenuItemNames.MenuItem_SelectAll].Header = Properties.Resources.IDS_SEARCH_RCLICK_SelectAll;
                    menuItems[(int)ContextMenuItemNames.MenuItem_SelectAll].Click += new RoutedEventHandler(SelectAll_MenuItem_Click);

                    menuItems[(int)ContextMenuItemNames.MenuItem_UnselectAll] = new System.Windows.Controls.MenuItem();
                    menuItems[(int)ContextMenuItemNames.MenuItem_UnselectAll].Name = "MenuItem_UnselectAll";
                    menuItems[(int)ContextMenuItemNames.MenuItem_UnselectAll].Header = Properties.Resources.IDS_SEARCH_RCLICK_UnselectAll;
                    menuItems[(int)ContextMenuItemNames.MenuItem_UnselectAll].Click += new RoutedEventHandler(UnselectAll_MenuItem_Click);

                    menuItems[(int)ContextMenuItemNames.MenuItem_SwitchSelection] = new System.Windows.Controls.MenuItem();
                    menuItems[(int)ContextMenuItemNames.MenuItem_SwitchSelection].Name = "MenuItem_SwitchSelection";
                    menuItems[(int)ContextMenuItemNames.MenuItem_SwitchSelection].Header = Properties.Resources.IDS_SEARCH_RCLICK_SwitchSelection;
                    menuItems[(int)ContextMenuItemNames.MenuItem_SwitchSelection].Click += new RoutedEventHandler(SwitchSelection_MenuItem_Click);

                    var contextMenu = new System.Windows.Controls.ContextMenu();
                    contextMenu.ItemsSource = menuItems;
                    listOption.ContextMenu = contextMenu;
                    listOption.ContextMenuOpening += listOption_ContextMenuOpening;
                    listOption.ContextMenuClosing += listOption_ContextMenuClosing;
                    // Both the preview and the bubbling right-button events set the flag, so it is
                    // raised even if the list box handles the bubbling event.
                    listOption.MouseRightButtonDown += listOption_RightMousButtonAction;
                    listOption.PreviewMouseRightButtonDown += listOption_RightMousButtonAction;
                }

                // The match options popup passes no handler, so its selection changes trigger
                // nothing until the popup is hidden.
                if (selectionChanged != null)
                {
                    listOption.SelectionChanged += new SelectionChangedEventHandler(selectionChanged);
                }
            }
        }

        bool m_listOption_RightMousButtonAction = false;
        System.Windows.Controls.ListBoxItem m_LastChangedItem;
        /// <summary>
        /// True from the moment the context menu opens until it closes or a command runs.
        /// HideSectionPopup checks it.
        /// </summary>
        bool m_IsContextMenuOpening = false;

        void listOption_RightMousButtonAction(object sender, MouseButtonEventArgs e)
        {
            m_listOption_RightMousButtonAction = true;
        }

        /// <summary>
        /// Records only the first item toggle that follows a right press, then clears the flag.
        /// </summary>
        void ListBoxItem_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (m_listOption_RightMousButtonAction)
            {
                m_LastChangedItem = sender as System.Windows.Controls.ListBoxItem;
                m_listOption_RightMousButtonAction = false;
            }
        }

        ExtendedListBox m_listOption = null;
        /// <summary>
        /// If the right-click that opened the menu flipped an item, that flip is reversed first.
        /// Select All is disabled when everything is selected, which includes an empty list where 0
        /// equals 0; the early return keeps Unselect All enabled. Unselect All is disabled when
        /// nothing is selected.
        /// </summary>
        void listOption_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            m_listOption = (ExtendedListBox)sender;
            if (m_LastChangedItem != null)
            {
                m_LastChangedItem.IsSelected = !m_LastChangedItem.IsSelected;
            }
            m_IsContextMenuOpening = true;
            m_listOption_RightMousButtonAction = false;
            m_LastChangedItem = null;
            if (m_listOption.SelectedItems.Count == m_listOption.Items.Count)
            {
                ((System.Windows.Controls.MenuItem)m_listOption.ContextMenu.Items[(int)ContextMenuItemNames.MenuItem_SelectAll]).IsEnabled = false;
                return;
            }
            if (m_listOption.SelectedItems.Count == 0)
            {
                ((System.Windows.Controls.MenuItem)m_listOption.ContextMenu.Items[(int)ContextMenuItemNames.MenuItem_UnselectAll]).IsEnabled = false;
            }
        }

        void listOption_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            ((System.Windows.Controls.MenuItem)m_listOption.ContextMenu.Items[(int)ContextMenuItemNames.MenuItem_SelectAll]).IsEnabled = true;
            ((System.Windows.Controls.MenuItem)m_listOption.ContextMenu.Items[(int)ContextMenuItemNames.MenuItem_UnselectAll]).IsEnabled = true;
            m_IsContextMenuOpening = false;
            m_listOption = null;
        }

        /// <summary>
        /// The values double as indexes into the context menu's items.
        /// </summary>
        private enum ContextMenuItemNames
        {
            MenuItem_SelectAll,
            MenuItem_UnselectAll,
            MenuItem_SwitchSelection
        }

        /// <summary>
        /// Clears the flag so a later mouse leave can close the section popup. Each IsSelected
        /// change also raises the list box's SelectionChanged, which keeps HasChangedSection
        /// current.
        /// </summary>
        void SelectAll_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            m_IsContextMenuOpening = false;
            if (m_listOption != null)
            {
                foreach (System.Windows.Controls.ListBoxItem item in m_listOption.Items)
                {
                    item.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Same as Select All, but deselects every item.
        /// </summary>
        void UnselectAll_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            m_IsContextMenuOpening = false;
            if (m_listOption != null)
            {
                foreach (System.Windows.Controls.ListBoxItem item in m_listOption.Items)
                {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Inverts each item individually, so selected [A] in [A,B,C] becomes [B,C].
        /// </summary>
        void SwitchSelection_MenuItem_Click(object sender, RoutedEventArgs e)
        {
            m_IsContextMenuOpening = false;
            if (m_listOption != null)
            {
                foreach (System.Windows.Controls.ListBoxItem item in m_listOption.Items)
                {
                    item.IsSelected = !item.IsSelected;
                }
            }
        }

        /// <summary>
        /// StaysOpen is true, so outside clicks do not close the popup. Closing is left to
        /// PopupHide and the list's MouseLeave handler.
        /// </summary>
        private void ShowPopup(Popup workPopup, UIElement item)
        {
            workPopup.StaysOpen = true;
            workPopup.Child = item;
            workPopup.IsOpen = true;
        }

        private void HidePopup(Popup workPopup)
        {
            workPopup.IsOpen = false;
        }

        /// <summary>
        /// Cast by integer value to ExtendedListBox.ItemStyles in BuildPopup.
        /// </summary>
        public enum PopupStyles
        {
            ListBoxStyle,
            CheckBoxStyle,
            RadioBoxStyle,
            MixedRadioCheckBoxStyle
        }

        /// <summary>
        /// Copies text, history, sections and match option state from another box and raises the
        /// dirty flags, so each popup resynchronises on its next show. A null reference does
        /// nothing.
        /// </summary>
        public void Update(TextSearchBox reference = null)
        {
            if (reference != null)
            {
                // Search section
                Text = reference.Text;
                HasText = reference.HasText;
                PreviousItems = reference.PreviousItems;
                PreviousItemsUpdate = true;

                // Sections item
                ShowSectionButton = reference.ShowSectionButton;
                // Read from the reference and stored before the SectionsList setter requests a
                // rebuild, so those sections stay unticked in the rebuilt list.
                PreviousUncheckedSectionItems = reference.PreviousUncheckedSectionItems;
                SectionsList = reference.SectionsList;
                // Assigned after SectionsList, so the rebuild clears it again when the section
                // popup is next shown.
                Sections = reference.Sections;
                BaseSelection = reference.BaseSelection;
                HasChangedSection = reference.HasChangedSection;
                SectionsUpdate = true;

                //Match options items
                ShowMatchOptionButton = reference.ShowMatchOptionButton;
                MatchOption = reference.MatchOption;
                MatchOptionChecked = reference.MatchOptionChecked;
                MatchOptionUpdate = true;
            }
        }

        //=================================
        //--- BOILERPLATE_IMPLEMENTATION ---
        //=================================

        // Override the OnApplyTemplate method
        // Wire-up the mouse click event for the Search-Icon border.
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The search-box-wide MouseLeave closes any popup that is not under the mouse.
            MouseLeave += new MouseEventHandler(ExtendedSearchTextBox_MouseLeave);

            Border searchIconBorder = this.GetTemplateChild("PART_SearchIconBorder") as Border;
            if (searchIconBorder != null)
            {
                searchIconBorder.MouseLeftButtonDown += new MouseButtonEventHandler(IconBorder_MouseLeftButtonDown);
                searchIconBorder.MouseLeftButtonUp += new MouseButtonEventHandler(IconBorder_MouseLeftButtonUp);
                searchIconBorder.MouseLeave += new MouseEventHandler(IconBorder_MouseLeave);
                searchIconBorder.MouseDown += new MouseButtonEventHandler(SearchIcon_MouseDown);
            }
            // Each option image gets size 15 when its button is enabled and size 0 otherwise. The
            // flags are read only when the template is applied.
            int searchImageSize_MatchOption = 0;
            if (ShowMatchOptionButton)
            {
                searchIconBorder = this.GetTemplateChild("PART_SearchOptionBorder") as Border;
                if(searchIconBorder != null){
                    searchIconBorder.MouseDown += new MouseButtonEventHandler(MatchOption_MouseDown);
                }
                searchImageSize_MatchOption = 15;
            }
            Image searchImage = this.GetTemplateChild("SearchOption") as Image;
            if (searchImage != null)
            {
                searchImage.Width =
                searchImage.Height = searchImageSize_MatchOption;
            }
            
            int searchImageSize_Section = 0;
            if(ShowSectionButton){
                searchIconBorder = this.GetTemplateChild("PART_SpecifySearchType") as Border;
                if (searchIconBorder != null)
                {
                    searchIconBorder.MouseDown += new MouseButtonEventHandler(Section_MouseDown);
                }
                searchImageSize_Section = 15;
            }
            searchImage = this.GetTemplateChild("SpecifySearchType") as Image;
            if (searchImage != null)
            {
                searchImage.Width =
                searchImage.Height = 
                searchImageSize_Section;
            }

            searchIconBorder = this.GetTemplateChild("PART_PreviousItem") as Border;
            if (searchIconBorder != null)
            {
                searchIconBorder.MouseDown += new MouseButtonEventHandler(PreviousItem_MouseDown);
            }
        }

        // Override the OnMouseDown method
        // Hide pop-up on mouse down
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            // Clicks that start on an Image, such as the option icons, leave the popups alone so
            // the icon handlers can open them. Any other click closes popups not under the mouse.
            var clickType = e.OriginalSource.GetType();
            if (clickType != typeof(Image))
            {
                PopupHide();
            }
        }

        private void ExtendedSearchTextBox_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            PopupHide();
        }

        /// <summary>
        /// Called by clicks, mouse leaves and text changes. It skips any popup under the mouse, and
        /// each Hide method stores its state before closing.
        /// </summary>
        private void PopupHide()
        {
            if (!m_PreviousItemsPopup.IsMouseOver)
            {
                HidePreviousItemsPopup();
            }
            if (!m_SectionPopup.IsMouseOver)
            {
                HideSectionPopup();
            }
            if (!m_MatchOptionPopup.IsMouseOver)
            {
                HideMatchOptionPopup();
            }
        }

        private void IconBorder_MouseLeftButtonDown(Object obj, MouseButtonEventArgs e)
        {
            IsMouseLeftButtonDown = true;
        }
        private void IconBorder_MouseLeftButtonUp(Object obj, MouseButtonEventArgs e)
        {
            // Guarded by IsMouseLeftButtonDown, so a drag that ends on the icon does not clear the
            // text.
            if (!IsMouseLeftButtonDown)
            {
                // The mouse button was initially pressed on something else, prior to going
                // over the search-icon border.  Ignore such mouse-up events.
                return;
            }

            // Clear the text if the search-icon has been clicked and we have what is meant to be a search string.
            if (HasText)
            {
                // Emptying Text runs OnTextChanged, which sets HasText to false, and the Search
                // event then carries a null Keyword.
                Text = String.Empty;
                LabelText = Properties.Resources.IDS_SEARCH_LABEL;
                RaiseSearchEvent();
            }

            IsMouseLeftButtonDown = false;
        }

        private void IconBorder_MouseLeave(Object obj, MouseEventArgs e)
        {
            IsMouseLeftButtonDown = false;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Returning before base.OnKeyDown keeps the TextBox's own handling of Escape and Enter
            // from running.
            if (e.Key == Key.Escape)
            {
                // Clear the text
                Text = String.Empty;
                // Do not raise the search event
                return;
            }
            // Key.Enter and Key.Return share a value, so either test matches the same key.
            if (e.Key == Key.Enter || e.Key == Key.Return)
            {
                // Raise the search event
                RaiseSearchEvent();
                return;
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Recreates all three popups so their width and height match the new size. This is also
        /// where the list boxes are first created, so they are null before the first layout.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            
            BuildSectionPopup();
            BuildMatchOptionPopup();
            BuildPreviousItemsPopup();
        }


        /// <summary>
        /// Leaving the box restores the placeholder when it is empty, lets the history popup close
        /// on outside clicks, and raises a search. A non-empty text is therefore also added to the
        /// history.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            if (!HasText)
            {
                LabelText = Properties.Resources.IDS_SEARCH_LABEL;
            }

            m_PreviousItemsPopup.StaysOpen = false;
            RaiseSearchEvent();
        }

        /// <summary>
        /// The history popup stays open while the box has focus.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            if (!HasText)
            {
                LabelText = String.Empty;
            }
            m_PreviousItemsPopup.StaysOpen = true;
        }

        private void SearchIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            PopupHide();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            // HasText is updated before PopupHide, and before anything reacting to the text change
            // reads it.
            HasText = Text.Length != 0;
            PopupHide();
        }

        /// <summary>
        /// Empty text raises the event with only a null Keyword: no history entry, sections or
        /// match options are attached. Otherwise Text is appended to the history list as a plain
        /// string when no equal entry exists, and the current section and match option selections
        /// are stored into the event args before raising it.
        /// </summary>
        private void RaiseSearchEvent()
        {
            SearchEventArgs searchEventArgs = new SearchEventArgs(SearchEvent);

            if (String.IsNullOrEmpty(this.Text))
            {
                searchEventArgs.Keyword = null;
                RaiseEvent(searchEventArgs);
                return;
            }

            // Add search string to the prediction list
            if (!PreviousItemListBox.Items.Contains(Text))
            {
                PreviousItemListBox.Items.Add(Text); StorePreviousItems();
            }
            searchEventArgs.Keyword = Text;
            StoreSections(searchEventArgs);
            StoreMatchOptions(searchEventArgs);
            RaiseEvent(searchEventArgs);
        }
    }
}
