/*
 * Holds a from/to size limit for a part family: a unit, two display strings, a size type and a
 * custom-size flag. The two display strings are turned lazily into nominal diameter map entries
 * from the parent family's JSON list. The selection getters look up or create an entry on first
 * read. The setters write the display string back, raise change notifications for the dependent
 * lists and validity, and ask the parent to update its part records. The template held in
 * m_pfamTempl parses display strings, while Parent supplies the lists and range switch and is
 * dereferenced unchecked outside IsValidSizeRange.
 */
namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter;
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    /*  FamilySizeRange implements size limitations for costumized sizes of a part family
     */
    [Serializable]
    public class FamilySizeRange : DataContextBase
    {
        //  backing field for public properties
        private string m_DisplaySizeFrom = null;
        private string m_DisplaySizeTo = null;
		/// <summary>
		/// Not serialized to XML, so it must be reassigned after loading; the constructors never
		/// set it.
		/// </summary>
		[XmlIgnore]
        public PartFamilyTemplate Parent = null;

        //  private backing fields
        private PartFamilyTemplate  m_pfamTempl = null;
        /// <summary>
        /// Caches filled on first read of SelectedSizeFrom/SelectedSizeTo and replaced only through
        /// their setters.
        /// </summary>
        private NominalDiameterMapEntry m_selectedSizeFrom = null;
        private NominalDiameterMapEntry m_selectedSizeTo = null;

        /*  Inventor unit will usually match default .ipn unit
         *  then store unit "cm" or "mm" too
         */
        public string   Unit { get; set; }

        //  the user selected display size
        /* easy notify for dependent properties
         * old sizes must remain valid for correct size validation!
         * 
         * NOTE: when switching from mm/cm to in, these strings have to be converted
         *
         *  use fraction display e.g. "1 5/8", "5/8", "1 1/4" or "1/4", 
         *  decimal display is used if another string represenation is found, e.g. "3.347";
         */
        public string   DisplaySizeFrom
        {
            get { return m_DisplaySizeFrom; }
            set { m_DisplaySizeFrom = value; }
        }

        public string DisplaySizeTo 
        { 
            get { return m_DisplaySizeTo; }
            set { m_DisplaySizeTo = value; }
        }
        public bool     BUseCustomSize { get; set; }
        public string   SizeType  { get; set; }

        /// <summary>
        /// Takes the current catalog family with empty sizes and a null size type; XmlSerializer
        /// needs this parameterless form and then fills the properties.
        /// </summary>
        public FamilySizeRange() 
        {
            InitFamilySizeRange(CurrentCatalogTemplate.CurrentFamily, string.Empty, string.Empty, string.Empty, null, false);
        }

        /// <summary>
        /// Unit and SizeType are copied from the template, and both sizes start empty.
        /// </summary>
        public FamilySizeRange(PartFamilyTemplate pfamTempl = null) 
        {
            InitFamilySizeRange(pfamTempl, pfamTempl.Unit, string.Empty, string.Empty, pfamTempl.SizeType, false);
        }

        /// <summary>
        /// Copies only the reference's strings and flag, not its cached selections, so those are
        /// resolved again from the display strings.
        /// </summary>
        public FamilySizeRange(PartFamilyTemplate pfamTempl, FamilySizeRange reference)
        {
            InitFamilySizeRange(pfamTempl, reference.Unit, reference.DisplaySizeFrom, reference.DisplaySizeTo, reference.SizeType,
                                reference.BUseCustomSize);           
        }

        public FamilySizeRange(PartFamilyTemplate pfamTempl, string unit, string displaySizeFrom, string displaySizeTo, bool useCustomSize) 
        {
            // Leaves SizeType null; FindNominalDiameterMapEntry then falls back to the template's
            // size type, but IsValidSizeRange passes the null on to parsing.
            InitFamilySizeRange(pfamTempl, unit, displaySizeFrom, displaySizeTo, null, useCustomSize);
        }

        public FamilySizeRange(PartFamilyTemplate pfamTempl, string unit, string displaySizeFrom, string displaySizeTo, string sizeType, bool useCustomSize)
        {
            InitFamilySizeRange(pfamTempl, unit, displaySizeFrom, displaySizeTo, sizeType, useCustomSize);
        }

        private void InitFamilySizeRange(PartFamilyTemplate pfamTempl, string unit, string displaySizeFrom, string displaySizeTo, string sizeType, bool useCustomSize)
        {
            Unit = unit;
            DisplaySizeFrom = displaySizeFrom;
            DisplaySizeTo = displaySizeTo;
            SizeType = sizeType;
            BUseCustomSize = useCustomSize;
            m_pfamTempl = pfamTempl;
        }

        [XmlIgnore]
        public PartFamilyTemplate PFamTemplate
        {
            get { return m_pfamTempl; }
            set { m_pfamTempl = value; }
        }

        [XmlIgnore]
        public  bool IsValidSizeRange
        {
            get 
            {
                // Checks run in order and the first failure wins, e.g. Unit "cm" yields false even
                // with valid sizes.
                if (Parent == null) return false;
                if (Unit                            != "mm" && Unit != "in") return false;
                if (Parent.UseSizeRange             == false) return false;
                if (string.IsNullOrEmpty(DisplaySizeFrom) || string.IsNullOrEmpty(DisplaySizeTo)) return false;
                // Parsing goes through m_pfamTempl, not Parent.
                NominalDiameter from = m_pfamTempl.FromSizeDisplayString(DisplaySizeFrom, SizeType, false);
                NominalDiameter to   = m_pfamTempl.FromSizeDisplayString(DisplaySizeTo, SizeType, false);
                if (from.IsNull || to.IsNull) return false;
                // Equal sizes pass; From "1/2" with To "1/4" fails because 0.5 > 0.25.
                if (from.Value > to.Value) return false;
                return true;
            }
        }

        [XmlIgnore]
        public List<NominalDiameterMapEntry> NominalDiametersFrom
        {
            get { return Parent.FamilyJSON.NominalDiameters; }
        }

        [XmlIgnore]
        public List<NominalDiameterMapEntry> NominalDiametersTo
        {
            get
            {
                // With no From selection, every diameter is offered.
                if (SelectedSizeFrom == null) return(Parent.FamilyJSON.NominalDiameters);
                NominalDiameter     nd = SelectedSizeFrom.ND;
                // Keeps entries at or above From so To cannot be chosen below it; reading
                // SelectedSizeFrom above may itself trigger the lazy lookup.
                return ( Parent.FamilyJSON.NominalDiameters.FindAll(e => ( e.ND.CompareTo(nd) >= 0 ) ));
            }
        }

        [XmlIgnore]
        public NominalDiameterMapEntry  SelectedSizeFrom
        {
            get
            {
                // Resolves only when nothing is cached, display text exists and the parent uses
                // size ranges.
                if (m_selectedSizeFrom == null && !String.IsNullOrEmpty(DisplaySizeFrom) && Parent.UseSizeRange == true)
                { 
                    bool    extendedList;
                    m_selectedSizeFrom = this.FindNominalDiameterMapEntry(DisplaySizeFrom, SizeType, out extendedList);
                    // A newly created entry means the offered list changed, so bound views are
                    // told to refresh it.
                    if (extendedList == true) 
                        NotifyPropertyChanged("NominalDiametersFrom");
                } 
                return m_selectedSizeFrom;
            }
            set 
            {
                // Reference equality stops repeated notifications and record updates when the same
                // entry is set again.
                if (m_selectedSizeFrom == value) return;

                m_selectedSizeFrom = value;
                // Clearing stores an empty string, so the getter will not resolve it again.
                DisplaySizeFrom = value != null ? value.NDDisplay  : String.Empty;
                // NominalDiametersTo depends on From, so it is announced alongside the validity
                // flag.
                NotifyPropertyChanged("SelectedSizeFrom", "DisplaySizeFrom", "NominalDiametersTo", "IsValidSizeRange");
                // Clearing a size leaves the part records untouched.
                if (value != null)
                    Parent.ChangePartRecordsRange();    // update all part records to this new range
            }
        }

        [XmlIgnore]
        public NominalDiameterMapEntry  SelectedSizeTo
        {
            get
            {
                // Same lazy resolution as SelectedSizeFrom, for the upper limit.
                if (m_selectedSizeTo == null && !String.IsNullOrEmpty(DisplaySizeTo) && Parent.UseSizeRange == true)
                { 
                    bool    extendedList;
                    m_selectedSizeTo = FindNominalDiameterMapEntry(DisplaySizeTo, SizeType, out extendedList);
                    if (extendedList == true) 
                        NotifyPropertyChanged("NominalDiametersTo");
                } 
                return m_selectedSizeTo;
            }
            set 
            {
                if (m_selectedSizeTo == value) return;

                m_selectedSizeTo = value;
                // Null clears the display text to empty, as in SelectedSizeFrom.
                DisplaySizeTo = value != null ? value.NDDisplay : String.Empty;
                NotifyPropertyChanged("SelectedSizeTo", "DisplaySizeTo", "NominalDiametersFrom", "IsValidSizeRange");
                if (value != null)
                    Parent.ChangePartRecordsRange();    // update all part records to this new range
            }
        }

        #region ###########################    NOMINALDIAMETERMAPENTRY/NOMINALDIAMETER    ############################################
        // called when new string added in SelectedSizeFrom/To,  first use of 1/4 for instance
        public NominalDiameterMapEntry      FindNominalDiameterMapEntry(string displayName, string SizeType, out bool addedEntry)
        {
            addedEntry      = false;
            // Uses the given size type or, if null, the template's.
            NominalDiameter nd = m_pfamTempl.FromSizeDisplayString(displayName, SizeType ?? m_pfamTempl.SizeType, false);
            List<NominalDiameterMapEntry> mapList = Parent.FamilyJSON.NominalDiameters;
            // Matching is on the exact display string, so "0.25" does not find an entry shown as
            // "1/4".
            NominalDiameterMapEntry selSize = mapList.Find(x => x.NDDisplay == displayName);    // exact match

            if (selSize != null) return selSize;                                // OK as is
            
            // open end size, add a new map entry mapping nd to DisplayString in SizeType             
            selSize = new NominalDiameterMapEntry(nd, displayName, nd, displayName, SizeType ?? m_pfamTempl.SizeType);
            // Instead the current family's default size map receives an entry built from the
            // diameter alone.
            CurrentCatalogTemplate.CurrentFamily.DefaultSizeMap.AddEntry(new NominalDiameterMapEntry(nd), SizeType ?? m_pfamTempl.SizeType);
            // Signals the calling getters to raise a list change notification.
            addedEntry = true;
            return (selSize);
        }

        #endregion

    }
}
