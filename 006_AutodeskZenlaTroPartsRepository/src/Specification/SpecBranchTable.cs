/*
 * Keeps a pipe specification's branch table, which lists the branch symbols allowed for each pair
 * of header and branch sizes, and resolves each symbol into concrete parts from the specification.
 * SpecBranchTable owns a BranchSymbols collection and a BranchTable collection, both created with
 * the table as owner. SelectBranches finds the item for a size pair and passes each listed symbol
 * to SelectBranchSymbolParts. That method sizes each part reference relative to the first reducing
 * reference. SelectPartByPartReference then queries the specification in up to three passes and
 * keeps the first part whose ports fit the branch size. The collection classes and the table each
 * serialize to XML through a static XmlSerializer per type, created on first use; the file also
 * defines event opcodes and a comparer that orders PnPRow objects by RowId.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects;
using Autodesk.ZenlaTro.PartsRepository;
using Autodesk.ZenlaTro.PartsRepository.Specification;

namespace Autodesk.ZenlaTro.PartsRepository.Specification
{
	#region SpecSheetHiddenNames

    /// <summary>
    /// SpecSheetHiddenNamess
    /// </summary>
    [Serializable]
    [XmlType("SpecSheetHiddenNames", IncludeInSchema=false)]
    public class SpecSheetHiddenNames : System.Collections.ArrayList
    {

        /// <summary>
        /// Owning specification; the parameterless constructor, which XmlSerializer needs, leaves
        /// it null until the internal setter assigns it.
        /// </summary>
        private PipePartSpecification m_spec;

        /// <summary>
        /// One serializer per class, shared by all instances; whichever of ToXmlStreamWriter or
        /// FromXmlStreamReader runs first creates it, and later calls reuse it.
        /// </summary>
        private static System.Xml.Serialization.XmlSerializer s_serializer = null;

        public SpecSheetHiddenNames() : base()
        {
            m_spec = null;
        }

        public SpecSheetHiddenNames(PipePartSpecification spec) : base()
        {
            m_spec = spec;
        }

        [XmlIgnore]
        public PipePartSpecification Specification
        {
            get { return m_spec; }
            internal set { m_spec = value; }
        }

        /// <summary>
        /// Replaces this list's entries with the other list's entries; the specification reference
        /// is not copied. The foreach casts each element to string, so a non-string element throws
        /// InvalidCastException after Clear has already emptied this list.
        /// </summary>
        internal void CopyFrom(SpecSheetHiddenNames other)
        {
            this.Clear();

            foreach (string note in other)
            {
                this.Add(note); 
            }
        }

        #region serialization

        /// <summary>
        /// Creates or overwrites the file; closing the writer flushes the serialized text to disk.
        /// </summary>
        public void ToXmlFile(string filename)
        {
            StreamWriter sw = new StreamWriter(filename);
            this.ToXmlStreamWriter(sw);
            sw.Close();
        }

        /// <summary>
        /// The caller's stream is wrapped but not closed here, so it stays open for the caller to
        /// use.
        /// </summary>
        public void ToXmlStream(Stream stream)
        {
            StreamWriter sw = new StreamWriter(stream);
            this.ToXmlStreamWriter(sw);
        }

        public void ToXmlStreamWriter(StreamWriter writer)
        {
            if (s_serializer == null)
            {
                s_serializer = new XmlSerializer(typeof(SpecSheetHiddenNames));
            }

            s_serializer.Serialize(writer, this);
        }

        /// <summary>
        /// The reader is closed in the finally block, so the file handle is released even when
        /// deserialization throws; the exception still reaches the caller.
        /// </summary>
        public static SpecSheetHiddenNames FromXmlFile(string filename)
        {
            StreamReader sr = new StreamReader(filename);
            SpecSheetHiddenNames obj = null;
            try
            {
                obj = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return obj;
        }

        /// <summary>
        /// Closing the StreamReader also closes the stream passed in, so the caller cannot read
        /// from or rewind that stream afterwards.
        /// </summary>
        public static SpecSheetHiddenNames FromXmlStream(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);
            SpecSheetHiddenNames obj = null;
            try
            {
                obj = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return obj;
        }

        /// <summary>
        /// The root element must match this type's XML name, or Deserialize throws
        /// InvalidOperationException.
        /// </summary>
        public static SpecSheetHiddenNames FromXmlStreamReader(StreamReader reader)
        {
            if (s_serializer == null)
            {
                s_serializer = new XmlSerializer(typeof(SpecSheetHiddenNames));
            }

             return (SpecSheetHiddenNames) s_serializer.Deserialize(reader);
        }

        #endregion

    }

	#endregion

	#region BranchTableEditorSettings

    /// <summary>
    /// BranchTableEditorSettings
    /// </summary>
    [Serializable]
    [XmlType("BranchTableEditorSettings", IncludeInSchema=false)]
    public class BranchTableEditorSettings
    {
        private string m_specFullName = string.Empty;
        /// <summary>
        /// The axis titles default to "Header" and "Branch", the two size dimensions that each
        /// branch table item is keyed by.
        /// </summary>
        private string m_strHorizontalAxisTitle = "Header";
        private string m_strVerticalAxisTitle = "Branch";
        private string m_strLegendNotes = string.Empty;
        /// <summary>
        /// No initializer, so this starts at the enum's zero value until the property is set;
        /// m_eDisplayBranchCellsStyle below works the same way.
        /// </summary>
        private DisplayLegendNotesType m_eDisplayLegendNotesType;

		private bool m_bDisplayCellShaded = false;

        private bool m_bHideLegend = false;
        private DisplayBranchCellsStyle m_eDisplayBranchCellsStyle;

        public bool IsDisplayCellShaded
        {
            get { return m_bDisplayCellShaded; }
            set { m_bDisplayCellShaded = value; }
        }


        public string HorizontalAxisTitle
        {
            get { return m_strHorizontalAxisTitle; }
            set { m_strHorizontalAxisTitle = value; }
        }

        public string VerticalAxisTitle
        {
            get { return m_strVerticalAxisTitle; }
            set { m_strVerticalAxisTitle = value; }
        }

        public string LegendNotes
        {
            get { return m_strLegendNotes; }
            set { m_strLegendNotes = value; }
        }

        public DisplayLegendNotesType DisplayLegendNotesType
        {
            get { return m_eDisplayLegendNotesType; }
            set { m_eDisplayLegendNotesType = value; }
        }

        public DisplayBranchCellsStyle DisplayBranchCellsStyle
        {
            get { return m_eDisplayBranchCellsStyle; }
            set { m_eDisplayBranchCellsStyle = value; }
        }
    }

	#endregion

	#region WallThicknessCriteria

    /// <summary>
    /// WallThicknessCriterias
    /// </summary>
    [Serializable]
    [XmlType("WallThicknessCriteria", IncludeInSchema = false)]
    public class WallThicknessCriteria : System.Collections.ArrayList
    {

        /// <summary>
        /// Same ownership rule as SpecSheetHiddenNames: null after the parameterless constructor,
        /// which deserialization uses, until the internal setter assigns it.
        /// </summary>
        private PipePartSpecification m_spec;

        /// <summary>
        /// This static field is separate from the one in SpecSheetHiddenNames, because each
        /// serializer is built for its own root type.
        /// </summary>
        private static System.Xml.Serialization.XmlSerializer s_serializer = null;

        public WallThicknessCriteria()
            : base()
        {
            m_spec = null;
        }

        public WallThicknessCriteria(PipePartSpecification spec)
            : base()
        {
            m_spec = spec;
        }

        [XmlIgnore]
        public PipePartSpecification Specification
        {
            get { return m_spec; }
            internal set { m_spec = value; }
        }

        /// <summary>
        /// Entries are copied as strings, so this collection expects string elements; the owning
        /// specification is left unchanged.
        /// </summary>
        internal void CopyFrom(WallThicknessCriteria other)
        {
            this.Clear();

            foreach (string note in other)
            {
                this.Add(note);
            }
        }

        #region serialization

        public void ToXmlFile(string filename)
        {
            StreamWriter sw = new StreamWriter(filename);
            this.ToXmlStreamWriter(sw);
            sw.Close();
        }

        public void ToXmlStream(Stream stream)
        {
            // The stream is left open, as in the other ToXmlStream methods.
            StreamWriter sw = new StreamWriter(stream);
            this.ToXmlStreamWriter(sw);
        }

        public void ToXmlStreamWriter(StreamWriter writer)
        {
            if (s_serializer == null)
            {
                s_serializer = new XmlSerializer(typeof(WallThicknessCriteria));
            }

            s_serializer.Serialize(writer, this);
        }

        public static WallThicknessCriteria FromXmlFile(string filename)
        {
            StreamReader sr = new StreamReader(filename);
            WallThicknessCriteria obj = null;
            try
            {
                obj = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return obj;
        }

        /// <summary>
        /// Closes the given stream through its reader, even if deserialization fails.
        /// </summary>
        public static WallThicknessCriteria FromXmlStream(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);
            WallThicknessCriteria obj = null;
            try
            {
                obj = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return obj;
        }

        public static WallThicknessCriteria FromXmlStreamReader(StreamReader reader)
        {
            if (s_serializer == null)
            {
                s_serializer = new XmlSerializer(typeof(WallThicknessCriteria));
            }

            return (WallThicknessCriteria)s_serializer.Deserialize(reader);
        }

        #endregion

    }

	#endregion

	#region SpecBranchTable

    /// <summary>
    /// Branch table specification.
    /// </summary>
    [Serializable]
    [XmlType("SpecificationBranchTable", IncludeInSchema=false)]
    public class SpecBranchTable : SpecificationPackagePart
    {

        /// <summary>
        /// Supplies part types, use priorities, the database and save/load; selection, Purge,
        /// AcceptChanges and RejectChanges all dereference it, so they need an instance built with
        /// a specification.
        /// </summary>
        private PipePartSpecification m_spec;

        /// <summary>
        /// Both collections are created in each constructor with this table as their owner, so
        /// neither collection is ever null.
        /// </summary>
        private BranchSymbols m_bsymbols;
        private BranchTable m_btable;

        private static System.Xml.Serialization.XmlSerializer s_serializer = null;

        public SpecBranchTable()
        {
            m_spec = null;
            m_bsymbols = new BranchSymbols(this);
            m_btable = new BranchTable(this);
        }

        public SpecBranchTable(PipePartSpecification spec)
        {
            m_spec = spec;
            m_bsymbols = new BranchSymbols(this);
            m_btable = new BranchTable(this);
        }

        public BranchSymbols BranchSymbols
        {
            get { return m_bsymbols; }
        }

        public BranchTable Branches
        {
            get { return m_btable; }
        }

        [XmlIgnore]
        public PipePartSpecification Specification
        {
            get { return m_spec; }
        }

        /// <summary>
        /// True when at least one allowed symbol for the size pair resolves to a complete list of
        /// parts; no alternative specification is consulted.
        /// </summary>
        public bool IsValidBranch(NominalDiameter header, NominalDiameter branch)
        {
            BranchTableQueryResults results = SelectBranches(header, branch, null);
            if (results != null && results.Branches.Length > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Select the branch based on the criteria defined in the parameters.
        /// </summary>
        /// <param name="header"></param>
        /// <param name="branch"></param>
        /// <returns></returns>
        public BranchTableQueryResults SelectBranches(NominalDiameter header, NominalDiameter branch, PipePartSpecification alternativeSpec)
        {
            // The result is created first, so every early exit returns an empty result that still
            // carries the two sizes, not null.
            BranchTableQueryResults result = new BranchTableQueryResults(header, branch);

            // We don't support branch size greater than header size
            if (header.CompareTo(branch) < 0)
            {
                return result;
            }

            if (this.Branches.Contains(header, branch) == false)
            {
                return result;
            }

            BranchTableItem bti = this.Branches[header, branch];

            // Results follow the order of the symbol names stored in the item, and names that are
            // not defined in BranchSymbols are skipped.
            foreach (string name in bti.Branches)
            {
                // If the branch table does not contain the branch symbol, we will not continue any further.
                if (this.BranchSymbols.Contains(name))
                {
                    // An exception while resolving one symbol drops only that symbol; the
                    // remaining names are still tried.
                    try
                    {
                        BranchSymbol bs = this.BranchSymbols[name];
                        // Null means at least one reference of the symbol could not be resolved,
                        // so the symbol is left out of the result.
                        ArrayList parts = SelectBranchSymbolParts(bs, header, branch, alternativeSpec); 
                        if (parts != null)
                        {
                            BranchParts bps = new BranchParts(name, parts);
                            result.Add(bps);
                        }
                    }
                    catch { }
                }
            }

            return result;
        }

        /// <summary>
        /// Resolves each part reference of a symbol to a part, in two passes. The first pass finds
        /// the index of the first reducing reference. The second pass sizes references before it at
        /// header/header, the reducer itself at header/branch, and those after it at branch/branch.
        /// For refs [pipe, reducer, tee] with header 6 and branch 4: pipe 6/6, reducer 6/4, tee
        /// 4/4. With no reducer, the index stays 0 and every reference is sized branch/branch.
        /// </summary>
        private ArrayList SelectBranchSymbolParts(BranchSymbol bs, NominalDiameter header, NominalDiameter branch, PipePartSpecification alternativeSpec)
        {
            ArrayList list = null;
            int iReducingIndex = 0;
            bool isReducingPart = false;

            // The loop stops at the first reducing reference, so any later reducer is resolved at
            // branch/branch size like other trailing parts.
            for (int i = 0; i < bs.BranchPartReferences.Count; i++)
            {
                BranchPartReference pref = bs.BranchPartReferences[i] as BranchPartReference;
                // An element that is not a BranchPartReference makes the whole symbol unusable.
                if (pref == null)
                {
                    return null;
                }

                // Find the reducer
                if (IsReducingPartReference(pref))
                {
                    iReducingIndex = i;
                    isReducingPart = true;
                    break;
                }
            }

            for (int i = 0; i < bs.BranchPartReferences.Count; i++)
            {
                BranchPartReference pref = bs.BranchPartReferences[i] as BranchPartReference;
                if (pref == null)
                {
                    return null;
                }

                AbstractPart part = null;
                // The three index tests below are mutually exclusive, so each reference receives
                // exactly one lookup.
                if (i == iReducingIndex)
                {
                    if (isReducingPart == false)
                    {
                        part = SelectPartByPartReference(pref.PartReference, branch, branch, alternativeSpec);
                    }
                    else
                    {
                        part = SelectPartByPartReference(pref.PartReference, header, branch, alternativeSpec);
                    }
                }
                if (i < iReducingIndex)
                {
                    part = SelectPartByPartReference(pref.PartReference, header, header, alternativeSpec);
                }
                if (i > iReducingIndex)
                {
                    part = SelectPartByPartReference(pref.PartReference, branch, branch, alternativeSpec);
                }

                // A symbol with no references never enters this branch, so the list stays null and
                // the symbol is treated as unresolved.
                if (part != null)
                {
                    if (list == null)
                    {
                        list = new ArrayList();
                    }

                    list.Add(part);
                }
                else
                {
                    // Any reference that fails discards the parts collected so far; a symbol is
                    // accepted only when every reference resolves.
                    list = null;
                    // There is no parts available as defined by the branch table of current spec, remove all the existing parts and exit
                    break;
                }
            }

            return list;
        }

        /// <summary>
        /// With no family id, asks whether the part type as a whole is reducing; otherwise asks
        /// about that specific family of the type.
        /// </summary>
        private bool IsReducingPartReference(BranchPartReference pref)
        {
            if (string.IsNullOrEmpty(pref.PartReference.PartFamilyId) == true)
            {
                return m_spec.IsReducingPart(pref.PartReference.PartType);
            }
            else
            {
                return m_spec.IsReducingPartFamily(pref.PartReference.PartType, pref.PartReference.PartFamilyId);
            }
        }

        /// <summary>
        /// Finds one part for a reference at the given sizes. A part type unknown to the
        /// specification yields a PartTypeReference, which counts as resolved. Otherwise up to
        /// three query passes run until a part is found. Pass 0 queries the explicit family, else
        /// the first family in the use priority for the type and header size, else all parts of the
        /// type at that size. Pass 1 runs only if a priority family was used and queries the other
        /// families. The last pass queries the alternative specification.
        /// </summary>
        private AbstractPart SelectPartByPartReference(SpecPartReference bpref, NominalDiameter header, NominalDiameter branch, PipePartSpecification alternativeSpec)
        {
            PartQueryResults results = null;

            if (m_spec.PartTypeExists(bpref.PartType) == false)
            {
                return new PartTypeReference(bpref.PartType);
            }

            // Null implies that no part found
            Part part = null;

            bool found = false;
            SpecPartReference spr = null;

            // The loop condition ends the search as soon as a pass finds a part, so later passes
            // run only after earlier ones fail.
            for (int i = 0; (i < 3) && (part == null); i++)
            {
                try
                {
                    if (i == 0)
                    {
                        if (string.IsNullOrEmpty(bpref.PartFamilyId))
                        {
                            found = false;
                            // found is set only in this branch, so a reference with an explicit
                            // family id skips pass 1 and goes straight to the alternative
                            // specification.
                            if (m_spec.PartPriorities.PartUsePriorites.Contains(bpref.PartType, header))
                            {
                                PartTypeUsePriority x = m_spec.PartPriorities.PartUsePriorites[bpref.PartType, header];
                                if (x.PartFamilyUseOrder.Count > 0)
                                {
                                    found = true;
                                    spr = (SpecPartReference)x.PartFamilyUseOrder[0];
                                }
                            }

                            if (found)
                            {
                                results = m_spec.SelectPartByFamilyGuidNominalDiameter(bpref.PartType, spr.PartFamilyId, header);
                            }
                            else
                            {
                                results = m_spec.SelectParts(bpref.PartType, header);
                            }
                        }
                        else
                        {
                            results = m_spec.SelectPartByFamilyGuidNominalDiameter(bpref.PartType, bpref.PartFamilyId, header);
                        }
                    }
                    else if (found && (i == 1))
                    {
                        // The 2nd iteration will check for the other priority use item
                        string filter = string.Format("{0} <> {1} and ({2}=:NDV and {3}=:NDU or {4}=:ANDV and {5}=:ANDU)"
                            , "PartFamilyId"
                            , PnPDatabase.ToSQLLiteral(new Guid(spr.PartFamilyId))
                            , "NominalDiameter"
                            , "NominalUnit"
                            , "NominalDiameter"
                            , "NominalUnit");

                        PnPTable pnt = m_spec.Database.Tables[bpref.PartType];
                        PnPSelectFilter filterObject = null;

                        using (filterObject = pnt.PrepareFilter(filter))
                        {
                            // Parameter types and string lengths are declared before any values
                            // are assigned.
                            filterObject.Parameters["NDV"].ParamType = typeof(double);
                            filterObject.Parameters["NDU"].ParamType = typeof(string);
                            filterObject.Parameters["NDU"].Length = 255;
                            filterObject.Parameters["ANDV"].ParamType = typeof(double);
                            filterObject.Parameters["ANDU"].ParamType = typeof(string);
                            filterObject.Parameters["ANDU"].Length = 255;

                            // Check for the other families to see if the overriden NDs are applicable
                            NominalDiameter anotherND = header.GetAlternativeND(null);

                            filterObject.Parameters["NDV"].Value = header.Value;
                            filterObject.Parameters["NDU"].Value = header.Units;
                            // Without an alternative size, the header fills both halves of the
                            // or-clause, so the filter matches only the header size.
                            if (anotherND.IsNull)
                            {
                                anotherND = header;
                            }
                            filterObject.Parameters["ANDV"].Value = anotherND.Value;
                            filterObject.Parameters["ANDU"].Value = anotherND.Units;

                            results = m_spec.SelectParts(filterObject, null);
                        }
                    }
                    else
                    {
                        if (alternativeSpec != null)
                        {
                            results = alternativeSpec.SelectParts(bpref.PartType, header);
                            // The extra increment, plus the loop's own, pushes i past 2, so the
                            // alternative specification is queried at most once.
                            i++;
                        }
                        else
                        {
                            // Without an alternative specification, the search ends with part
                            // still null.
                            break;
                        }
                    }

                    // Scans the query results in order and keeps the first part that fits; running
                    // out of results leaves part null so the next pass can try.
                    do
                    {
                        part = results.NextPart();
                        if (part == null)
                        {
                            break;
                        }

                        // A single-port part fits only if that port equals the branch size.
                        if (part.Ports.Count == 1)
                        {
                            if (part.Ports[0].NominalDiameter.CompareTo(branch) == 0)
                            {
                                break;
                            }
                        }
                        else
                        {
                            // Check for matching port
                            bool matched = false;
                            // Port 0 is skipped as the header end; the part fits if any later port
                            // equals the branch size. A tee with ports [6,6,4] fits header 6,
                            // branch 4 through port 2.
                            for (int iInner = 1; iInner < part.Ports.Count; iInner++)
                            {
                                Port port = part.Ports[iInner];
                                if (port.NominalDiameter.CompareTo(branch) == 0)
                                {
                                    matched = true;
                                    break;
                                }
                            }

                            // For Concentric reducer the 2nd port may have the same size (port 0 could be touchup for large end)
                            if (matched && (header.CompareTo(branch) == 0))
                            {
                                for (int iInner = 1; iInner < part.Ports.Count; iInner++)
                                {
                                    Port port = part.Ports[iInner];
                                    if (port.NominalDiameter.CompareTo(branch) != 0)
                                    {
                                        matched = false;
                                        break;
                                    }
                                }
                            }

                            if (matched)
                            {
                                break;
                            }
                        }
                    } while (part != null);
                }
                finally
                {
                    // Each pass disposes its own query results, including passes left early
                    // through break.
                    if (results != null)
                    {
                        results.Dispose();
                    }
                }
            }

            return part;
        }

        /// <summary>
        /// Removes each table item whose header or branch size is not among the specification's
        /// nominal sizes. The dictionary acts only as a set of sizes, and its values are unused. A
        /// duplicate size from GetNominalSizes makes Add throw ArgumentException.
        /// </summary>
        public void Purge()
        {
            NominalDiameter[] specNds = this.m_spec.GetNominalSizes();
            Dictionary<NominalDiameter, int> sizes = new Dictionary<NominalDiameter, int>();
            foreach (NominalDiameter nd in specNds)
            {
                sizes.Add(nd, 0);
            }

            // The items are copied into an array first, so removals happen outside any enumeration
            // of the live collection.
            BranchTableItem[] items = new BranchTableItem[this.Branches.Count];
            this.Branches.CopyTo(items, 0);
            foreach (BranchTableItem item in items)
            {
                if(!sizes.ContainsKey(item.Header) || !sizes.ContainsKey(item.Branch))
                {
                    this.Branches.Remove(item.Header, item.Branch);
                }
            }
        }

        public void AcceptChanges()
        {
            // Saving goes through the owning specification, not this object.
            m_spec.SaveBranchTable();
        }

        public void RejectChanges()
        {
            // Asks the specification to load its branch table again.
            m_spec.LoadBranchTable();
        }

        /// <summary>
        /// Clears both collections and refills them with clones of the other table's symbols and
        /// items, so the two tables do not share those objects. The owning specification stays
        /// unchanged.
        /// </summary>
        internal void CopyFrom(SpecBranchTable other)
        {
            this.m_bsymbols.Clear();
            this.m_btable.Clear();

            foreach (BranchSymbol bs in other.BranchSymbols)
            {
                this.BranchSymbols.Add((BranchSymbol)bs.Clone());
            }

            foreach (BranchTableItem bti in other.Branches)
            {
                this.Branches.Add((BranchTableItem)bti.Clone());
            }
        }

        #region serialization

        public void ToXmlFile(string filename)
        {
            StreamWriter sw = new StreamWriter(filename);
            this.ToXmlStreamWriter(sw);
            sw.Close();
        }

        public void ToXmlStream(Stream stream)
        {
            StreamWriter sw = new StreamWriter(stream);
            this.ToXmlStreamWriter(sw);
        }

        public void ToXmlStreamWriter(StreamWriter writer)
        {
            if (s_serializer == null)
            {
                s_serializer = new XmlSerializer(typeof(SpecBranchTable));
            }

            s_serializer.Serialize(writer, this);
        }

        public static SpecBranchTable FromXmlFile(string filename)
        {
            StreamReader sr = new StreamReader(filename);
            SpecBranchTable obj = null;
            try
            {
                obj = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return obj;
        }

        public static SpecBranchTable FromXmlStream(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);
            SpecBranchTable obj = null;
            try
            {
                obj = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return obj;
        }

        public static SpecBranchTable FromXmlStreamReader(StreamReader reader)
        {
            if (s_serializer == null)
            {
                s_serializer = new XmlSerializer(typeof(SpecBranchTable));
            }

            return (SpecBranchTable) s_serializer.Deserialize(reader);
        }

        public void ToStream(System.IO.Stream stream)
        {
            // Leaves the stream open after writing.
            this.ToXmlStream(stream);
        }

        public void FromStream(System.IO.Stream stream)
        {
            // Deserializes into a temporary table and copies its contents in, so this instance
            // keeps its owner and its collections keep this table as owner; the stream is closed
            // afterwards.
            this.CopyFrom(SpecBranchTable.FromXmlStream(stream));
        }

        #endregion

    }

	#endregion

	#region PipeSpecOperationOccurredEventArgs

    /// <summary>
    /// Pipe Spec Event Args
    /// </summary>
    public class PipeSpecOperationOccurredEventArgs : RepositoryOperationOccurredEventArgs
    {
        /// <summary>
        /// Opcodes are grouped by hundreds: 1xx notes, 2xx branches, 3xx part-use priorities, 4xx
        /// alias names. The last digit marks added (0), removed (1) or updating (2).
        /// </summary>
        public const Int16 NotesAdded = 100;
        public const Int16 NotesRemoved = 101;
        public const Int16 NotesUpdating = 102;

        public const Int16 BranchAdded = 200;
        public const Int16 BranchRemoved = 201;

        public const Int16 PartUsePrioritiesAdded = 300;
        public const Int16 PartUsePrioritiesRemoved = 301;
        public const Int16 PartUsePrioritiesUpdating = 302;

        public const Int16 AliasNameAdded = 400;
        public const Int16 AliasNameRemoved = 401;
        public const Int16 AliasNameUpdating = 402;

        internal PipeSpecOperationOccurredEventArgs(Int16 opcode, byte[] buffer, object obj)
            : base(opcode, buffer, obj)
        {

        }
    }

	#endregion
	
	#region RowIdComparer
 
    /// <summary>
    /// RowIdComparer
    /// </summary>
    internal class RowIdComparer : System.Collections.IComparer
    {
        /// <summary>
        /// Lazily created single instance; the private constructor leaves Default as the only way
        /// to get one.
        /// </summary>
        private static RowIdComparer m_default = null;

        private RowIdComparer()
            : base()
        {
            
        }

        /// <summary>
        /// Returns 0, meaning equal, when either argument is not a PnPRow; otherwise the RowId
        /// difference gives ascending order. RowIds 7 and 3 give 4, so row 7 sorts after row 3.
        /// </summary>
        public virtual int Compare(object x, object y)
        {
            PnPRow rowA = x as PnPRow;

            if ((object)rowA == null)
            {
                return 0;
            }

            PnPRow rowB = y as PnPRow;

            if ((object)rowB == null)
            {
                return 0;
            }

            return rowA.RowId - rowB.RowId;
        }

        public static RowIdComparer Default
        {
            get
            {
                if (m_default == null)
                {
                    m_default = new RowIdComparer();
                }
                return m_default;
            }
        }

    }

	#endregion

}
