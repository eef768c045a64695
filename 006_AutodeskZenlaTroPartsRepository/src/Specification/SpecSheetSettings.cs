/*
 * Defines the spec sheet settings part of a pipe specification and the serializer used for
 * specification-level operation events. SpecSheetSettings is written to and read from its package
 * part as XML and holds the class order, alias names, hidden names and wall thickness criteria.
 * SpecSheetClassOrder keeps category/class pairs in display order and compares or moves them
 * according to the grouping mode in the settings. Alias changes fire events through the owning
 * specification. SpecOperationSerializer stores each event's data under the event's opcode; when
 * deserialized with the specification as streaming context, it applies that operation to the
 * specification.
 */
using System;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Microsoft.Win32;
using Autodesk.ZenlaTro.PartsRepository.Catalog;
using Autodesk.ZenlaTro.Common;

namespace Autodesk.ZenlaTro.PartsRepository.Specification
{
	#region SpecOperationSerializer

	/// <summary>
	/// Binary-serializable operation record for the notes, branch table, part priorities and alias
	/// name sub-objects. The opcode decides which keys are written and how the data is applied.
	/// </summary>
	[Serializable]
	internal class SpecOperationSerializer : RepositoryOperationSerializer
	{
        /// <summary>
        /// Codes are grouped by hundreds: 1xx for notes, 2xx for the branch table, 3xx for part
        /// priorities and 4xx for alias names. The last digit is 0 for delete, 1 for create and 2
        /// for update; branch entries have no update code.
        /// </summary>
        internal class SpecOperationCodes
        {
            public const short CreateNote = 101;
            public const short UpdateNote = 102;
            public const short DeleteNote = 100;
            public const short CreateBranch = 201;
            public const short DeleteBranch = 200;
            public const short CreatePriorities = 301;
            public const short UpdatePriorities = 302;
            public const short DeletePriorities = 300;
            public const short CreateAlias = 401;
            public const short UpdateAlias = 402;
            public const short DeleteAlias = 400;
        }
		/// <summary>
		/// Deserialization applies the recorded operation to the PipePartSpecification passed as
		/// the streaming context, so reading an operation changes that specification. Any exception
		/// while applying it is swallowed, which can leave the specification partly changed.
		/// </summary>
		internal SpecOperationSerializer( SerializationInfo info, StreamingContext context ) : base(info, context )
		{
			try
			{
                if (this.m_opcode == SpecOperationCodes.DeleteNote ||
                        this.m_opcode == SpecOperationCodes.UpdateNote ||
                        this.m_opcode == SpecOperationCodes.CreateNote)
                {
                    //Note serialization
                    this.ToNoteData(info, context);
                }
                else if (this.m_opcode == SpecOperationCodes.DeleteBranch ||
                        this.m_opcode == SpecOperationCodes.CreateBranch)
                {
                    //Branch serialization
                    this.ToBranchData(info, context);
                }
                else if (this.m_opcode == SpecOperationCodes.DeletePriorities ||
                        this.m_opcode == SpecOperationCodes.CreatePriorities ||
                        this.m_opcode == SpecOperationCodes.UpdatePriorities)
                {
                    //Priorities serialization
                    this.ToPartPrioritesData(info, context);
                }
                else if (this.m_opcode == SpecOperationCodes.DeleteAlias ||
                        this.m_opcode == SpecOperationCodes.CreateAlias ||
                        this.m_opcode == SpecOperationCodes.UpdateAlias)
                {
                    //AliasName serialization
                    this.ToAliasNameData(info, context);
                }
			}
			catch( Exception )
			{
			}
		}

		/// <summary>
		/// Keeps the opcode and the affected object. Their data is written later by GetObjectData.
		/// </summary>
		internal SpecOperationSerializer( short opcode, object obj ) : base( opcode, obj )
		{}

		/// <summary>
		/// Base data is written first, then the keys for the opcode's group. Exceptions while
		/// writing those keys are swallowed, so a payload may hold only the base data.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData (info, context);
			try
			{
                if (this.OperationCode == SpecOperationCodes.DeleteNote ||
                        this.OperationCode == SpecOperationCodes.CreateNote ||
                        this.OperationCode == SpecOperationCodes.UpdateNote)
                {
                    //Note serialization
                    this.GetNoteData(info, context);
                }
                else if (this.OperationCode == SpecOperationCodes.DeleteBranch ||
                        this.OperationCode == SpecOperationCodes.CreateBranch)
                {
                    //Branch serialization
                    this.GetBranchData(info, context);
                }
                else if (this.OperationCode == SpecOperationCodes.DeletePriorities ||
                        this.OperationCode == SpecOperationCodes.CreatePriorities ||
                        this.OperationCode == SpecOperationCodes.UpdatePriorities)
                {
                    //Priorities serialization
                    this.GetPartPrioritesData(info, context);
                }
                else if (this.OperationCode == SpecOperationCodes.DeleteAlias ||
                        this.OperationCode == SpecOperationCodes.CreateAlias ||
                        this.OperationCode == SpecOperationCodes.UpdateAlias)
                {
                    //AliasName serialization
                    this.GetAliasNameData(info, context);
                }
			}
			catch( Exception )
			{
			}
		}

        #region Note to serialize/deserialize

        /// <summary>
        /// Writes the note name under $$N, and the text under $$V only for create and update, since
        /// a delete needs only the name.
        /// </summary>
        private void GetNoteData(
            SerializationInfo info, StreamingContext context)
        {
            GroupNote note = this.ObjectData as GroupNote;
            info.AddValue("$$N", note.Name);
            if (this.OperationCode == SpecOperationCodes.UpdateNote ||
                this.OperationCode == SpecOperationCodes.CreateNote)
            {
                info.AddValue("$$V", note.Note);
            }
        }

        /// <summary>
        /// Delete removes the note by name and create adds a new GroupNote. Update changes the text
        /// of an existing note and skips a note that is missing.
        /// </summary>
        private void ToNoteData(
            SerializationInfo info, StreamingContext context)
        {
            // The specification must arrive as context.Context; it is used without a null check.
            PipePartSpecification spec = context.Context as PipePartSpecification;
            if (this.OperationCode == SpecOperationCodes.DeleteNote)
            {
                string sGroupName = info.GetString("$$N");

                //Remove the note
                spec.Notes.Remove(sGroupName);
            }
            else if (this.OperationCode == SpecOperationCodes.CreateNote)
            {
                string sGroupName = info.GetString("$$N");
                string sValue = info.GetString("$$V");

                //Prepare the note
                GroupNote gnote =
                    new GroupNote(sGroupName, sValue);

                //Add the new note
                spec.Notes.Add(gnote);
            }
            else if (this.OperationCode == SpecOperationCodes.UpdateNote)
            {
                string sGroupName = info.GetString("$$N");
                string sValue = info.GetString("$$V");
                try
                {
                    //Get the note
                    GroupNote gnote = spec.Notes[sGroupName];

                    //And update the value locally
                    gnote.Note = sValue;
                }
                catch               // to be safer about user edit create/delete conflicts
                {
                }
            }
        }

        #endregion

        #region Branch to serialize/deserialize

        /// <summary>
        /// Writes the branch and header diameters. For create it also writes the count under $$C
        /// and each entry under $$0, $$1 and so on; for example, two entries give $$C=2, $$0 and
        /// $$1.
        /// </summary>
        private void GetBranchData(
            SerializationInfo info, StreamingContext context)
        {
            BranchTableItem branchHeaderItem = this.ObjectData as BranchTableItem;

            info.AddValue("$$B", branchHeaderItem.Branch,
                typeof(NominalDiameter));
            info.AddValue("$$H", branchHeaderItem.Header,
                typeof(NominalDiameter));
            if (this.OperationCode == SpecOperationCodes.CreateBranch)
            {
                info.AddValue("$$C", branchHeaderItem.Branches.Count);
                for (int i = 0; i < branchHeaderItem.Branches.Count; i++)
                {
                    string headerSize = branchHeaderItem.Branches[i];
                    info.AddValue(
                        String.Format("$${0}", i),
                        headerSize);
                }
            }
        }

        /// <summary>
        /// Reads both diameters first. Delete removes the item by header and branch; create
        /// rebuilds the item and its list from $$C and the indexed keys that GetBranchData wrote.
        /// </summary>
        private void ToBranchData(
            SerializationInfo info, StreamingContext context)
        {
            PipePartSpecification spec = context.Context as PipePartSpecification;
            NominalDiameter branchSize =
                (NominalDiameter)info.GetValue(
                    "$$B", typeof(NominalDiameter));
            NominalDiameter headerSize =
                (NominalDiameter)info.GetValue(
                    "$$H", typeof(NominalDiameter));

            if (this.OperationCode == SpecOperationCodes.DeleteBranch)
            {
                spec.BranchTable.Branches.Remove(headerSize, branchSize);
            }
            else if (this.OperationCode == SpecOperationCodes.CreateBranch)
            {
                int count = info.GetInt32("$$C");

                StringCollection sizesList = new StringCollection();
                for (int i = 0; i < count; i++)
                {
                    string headerSize2 = info.GetString(
                        String.Format("$${0}", i));
                    sizesList.Add(headerSize2);
                }
                // The constructor takes the header diameter first and the branch diameter second.
                BranchTableItem branchHeaderItem = new BranchTableItem(headerSize, branchSize);
                branchHeaderItem.Branches = sizesList;

                spec.BranchTable.Branches.Add(branchHeaderItem);
            }
        }

        #endregion

        #region PartPriorites to serialize/deserialize

        /// <summary>
        /// Writes the diameter under $$N and the part type under $$T. For create and update it also
        /// writes the use order count under $$C and, for each reference i, the family id under
        /// $$I{i}, the family name under $$N{i} and the part type under $$T{i}. $$N and $$N0 are
        /// different keys, so the indexed names do not clash with the diameter.
        /// </summary>
        private void GetPartPrioritesData(
            SerializationInfo info, StreamingContext context)
        {
            PartTypeUsePriority ptp = this.ObjectData as PartTypeUsePriority;

            info.AddValue("$$N", ptp.ND,
                typeof(NominalDiameter));
            info.AddValue("$$T", ptp.PartType,
                typeof(NominalDiameter));
            if (this.OperationCode == SpecOperationCodes.UpdatePriorities ||
                this.OperationCode == SpecOperationCodes.CreatePriorities)
            {
                info.AddValue("$$C",
                    ptp.PartFamilyUseOrder.Count);
                int index = 0;
                foreach (SpecPartReference partRef in ptp.PartFamilyUseOrder)
                {
                    info.AddValue(
                        String.Format("$$I{0}", index),
                        partRef.PartFamilyId);
                    info.AddValue(
                        String.Format("$$N{0}", index),
                        partRef.PartFamilyName);
                    info.AddValue(
                        String.Format("$$T{0}", index),
                        partRef.PartType);
                    index++;
                }
            }
        }

        /// <summary>
        /// Delete removes the entry for the part type and diameter. Create adds a new entry with
        /// the rebuilt order list. Update replaces the order of an existing entry and ignores a
        /// missing one.
        /// </summary>
        private void ToPartPrioritesData(
            SerializationInfo info, StreamingContext context)
        {
            PipePartSpecification spec = context.Context as PipePartSpecification;
            NominalDiameter nd =
                (NominalDiameter)info.GetValue(
                    "$$N", typeof(NominalDiameter));
            string sPartType = info.GetString("$$T");

            if (this.OperationCode == SpecOperationCodes.DeletePriorities)
            {
                spec.PartPriorities.PartUsePriorites.Remove(
                    sPartType, nd);
            }
            else if (this.OperationCode == SpecOperationCodes.UpdatePriorities ||
                this.OperationCode == SpecOperationCodes.CreatePriorities)
            {
                int count = info.GetInt32("$$C");

                ArrayList orderList = new ArrayList();
                for (int i = 0; i < count; i++)
                {
                    string partId = info.GetString(
                        String.Format("$$I{0}", i));
                    string partName = info.GetString(
                        String.Format("$$N{0}", i));
                    string partType2 = info.GetString(
                        String.Format("$$T{0}", i));

                    SpecPartReference partRef = new SpecPartReference(
                        partType2, partName, partId);

                    orderList.Add(partRef);
                }

                if (this.OperationCode == SpecOperationCodes.CreatePriorities)
                {
                    PartTypeUsePriority priority =
                        new PartTypeUsePriority(
                        sPartType, nd);
                    priority.PartFamilyUseOrder = orderList;
                    spec.PartPriorities.PartUsePriorites.Add(priority);
                }
                else
                {
                    try
                    {
                        PartTypeUsePriority priority =
                            spec.PartPriorities.PartUsePriorites[sPartType, nd];
                        priority.PartFamilyUseOrder = orderList;
                    }
					catch
					{
					}
                }
            }
        }

        #endregion

        #region AliasName to serialize/deserialize

        /// <summary>
        /// Writes the alias name under $$N and, for create and update, the alias text under $$A.
        /// </summary>
        private void GetAliasNameData(
            SerializationInfo info, StreamingContext context)
        {
            AliasName alias = this.ObjectData as AliasName;
            info.AddValue("$$N", alias.Name);
            if (this.OperationCode == SpecOperationCodes.UpdateAlias ||
                this.OperationCode == SpecOperationCodes.CreateAlias)
            {
                info.AddValue("$$A", alias.Alias);
            }
        }

        /// <summary>
        /// Works like ToNoteData, but on the alias names of the spec sheet settings.
        /// </summary>
        private void ToAliasNameData(
            SerializationInfo info, StreamingContext context)
        {
            PipePartSpecification spec = context.Context as PipePartSpecification;
            if (this.OperationCode == SpecOperationCodes.DeleteAlias)
            {
                string sAliasName = info.GetString("$$N");

                //Remove the alias name
                spec.SpecSettings.AliasNames.Remove(sAliasName);
            }
            else if (this.OperationCode == SpecOperationCodes.CreateAlias)
            {
                string sAliasName = info.GetString("$$N");
                string sAlias = info.GetString("$$A");

                //Prepare the alias name
                AliasName alias =
                    new AliasName(sAliasName, sAlias);

                //Add the new alias name
                spec.SpecSettings.AliasNames.Add(alias);
            }
            else if (this.OperationCode == SpecOperationCodes.UpdateAlias)
            {
                string sAliasName = info.GetString("$$N");
                string sAlias = info.GetString("$$A");
                try
                {
                    //Get the spec sheet alias name
                    AliasName alias = spec.SpecSettings.AliasNames[sAliasName];

                    //And update the alias locally
                    alias.Alias = sAlias;
                }
                catch               // to be safer about user edit create/delete conflicts
                {
                }
            }
        }

        #endregion
    }
	#endregion

    #region SpecSheetSettings
    /// <summary>
    /// Xml Serializable object which defines settings for the SpecSheetView.
    /// </summary>
    [Serializable]
    [XmlType( "SpecSheetSettings", IncludeInSchema = false )]
    public class SpecSheetSettings : SpecificationPackagePart
    {
        private bool m_bDisplayColumnHeaders;
        /// <summary>
        /// Grouping mode that SpecSheetClassOrder reads: 0 makes it ignore categories and 1 makes
        /// it ignore classes. Other values use both.
        /// </summary>
        private int m_SpecSheetGrouping;
        private Units m_SpecSheetUnits;
        private SpecSheetClassOrder m_ClassOrder;
        private SpecSheetAliasNames m_AliasNames;
        private SpecSheetHiddenNames m_HiddenNames;
        private BranchTableEditorSettings m_branchTableEditorSettings;
        private WallThicknessCriteria m_WallThicknessCriteria;

        /// <summary>
        /// The default delimiter comes from the localized resources until a loaded or copied value
        /// replaces it.
        /// </summary>
        private string m_RangeDelimiter = LocalResources.IDS_SPECSHEETSETTING_DELIMITER;
        private PipePartSpecification m_spec;
        /// <summary>
        /// One XmlSerializer per type, created on first use and then reused.
        /// </summary>
        private static XmlSerializer s_serializer;

        public string RangeDelimiter
        {
            get
            {
                return m_RangeDelimiter;
            }
            set
            {
                m_RangeDelimiter = value;
            }
        }
        public bool DisplayHeaders
        {
            get
            {
                return m_bDisplayColumnHeaders;
            }
            set
            {
                m_bDisplayColumnHeaders = value;
            }
        }
        public int SpecSheetGrouping
        {
            get
            {
                return m_SpecSheetGrouping;
            }
            set
            {
                m_SpecSheetGrouping = value;
            }
        }
        public Units SpecSheetUnits
        {
            get
            {
                return m_SpecSheetUnits;
            }
            set
            {
                m_SpecSheetUnits = value;
            }
        }
        public SpecSheetClassOrder ClassOrder
        {
            get
            {
                return m_ClassOrder;
            }
        }
        public SpecSheetAliasNames AliasNames
        {
            get
            {
                return m_AliasNames;
            }
        }
        public SpecSheetHiddenNames HiddenNames
        {
            get
            {
                return m_HiddenNames;
            }
        }
        /// <summary>
        /// Gets or sets the BranchTable Editor Settings
        /// </summary>
        public BranchTableEditorSettings BranchTableEditorSettings
        {
            // Created lazily, so the getter never returns null, even after CopyFrom has copied a
            // null field.
            get
            {
                if (m_branchTableEditorSettings == null)
                {
                    m_branchTableEditorSettings = new BranchTableEditorSettings();
                }
                return m_branchTableEditorSettings;
            }
            set
            {
                m_branchTableEditorSettings = value;
            }
        }
        public WallThicknessCriteria WallThicknessMatchProperties
        {
            get
            {
                return m_WallThicknessCriteria;
            }
        }

        private string m_LongDescPartSizeStyle = string.Empty;
        private string m_LongDescPartFamilyStyle = string.Empty;

        public string LongDescPartSizeStyle
        {
            get
            {
                return m_LongDescPartSizeStyle;
            }
            set
            {
                m_LongDescPartSizeStyle = value;
            }
        }

        public string LongDescPartFamilyStyle
        {
            get
            {
                return m_LongDescPartFamilyStyle;
            }
            set
            {
                m_LongDescPartFamilyStyle = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of class SpecSheetSettings
        /// </summary>
        public SpecSheetSettings()
        {
            m_spec = null;
            Construct();
        }

        /// <summary>
        /// Initializes a new instance of class SpecSheetSettings
        /// </summary>
        public SpecSheetSettings(PipePartSpecification spec)
        {
            // The specification given here is handed to every collection that Construct creates,
            // so alias changes fire events through it.
            m_spec = spec;
            Construct();
        }

        /// <summary>
        /// Get the specification object to which this SpecSheetSetting belongs
        /// </summary>
        [XmlIgnore]
        public PipePartSpecification Specification
        {
            get
            {
                return m_spec;
            }
            internal set
            {
                m_spec = value;
            }
        }

        /// <summary>
        /// The parameterless constructor, which XmlSerializer needs, passes null here. Collections
        /// created during deserialization therefore fire no events until FromStream gives them the
        /// specification.
        /// </summary>
        private void Construct()
        {
            m_ClassOrder = new SpecSheetClassOrder(m_spec);
            m_AliasNames = new SpecSheetAliasNames(m_spec);
            m_HiddenNames = new SpecSheetHiddenNames(m_spec);
            m_WallThicknessCriteria = new WallThicknessCriteria(m_spec);
        }

        #region Accept/Reject Changes

        /// <summary>
        /// Commit changes to the spec sheet settings by saving them through the specification
        /// </summary>
        public void AcceptChanges()
        {
            // Saves only this part of the package, through the owning specification, so m_spec
            // must be set.
            m_spec.SaveSpecSheetSettings();
        }

        /// <summary>
        /// Reject changes to the spec sheet settings by reloading them through the specification
        /// </summary>
        public void RejectChanges()
        {
            // Reloads only this part. A failure in the specification's loader is swallowed there
            // and leaves the current values in place.
            m_spec.LoadSpecSheetSettings();
        }

        #endregion

        #region Utility Functions

        /// <summary>
        /// The class order, alias, hidden and wall thickness collections are shared by reference
        /// with other and not copied.
        /// </summary>
        internal void CopyFrom(SpecSheetSettings other)
        {
            this.m_RangeDelimiter = other.RangeDelimiter;
            this.m_bDisplayColumnHeaders = other.DisplayHeaders;
            this.m_SpecSheetGrouping = other.SpecSheetGrouping;
            this.m_SpecSheetUnits = other.SpecSheetUnits;

            this.m_ClassOrder = other.ClassOrder;
            this.m_AliasNames = other.AliasNames;
            this.m_HiddenNames = other.HiddenNames;
            this.m_WallThicknessCriteria = other.WallThicknessMatchProperties;

            this.m_LongDescPartFamilyStyle = other.LongDescPartFamilyStyle;
            this.m_LongDescPartSizeStyle = other.LongDescPartSizeStyle;
            
            // The private field is copied rather than the property, so a null value stays null
            // until the getter next creates one.
            this.m_branchTableEditorSettings = other.m_branchTableEditorSettings;
        }

        #endregion

        #region Xml file serialization/de-serialization functions

        /// <summary>
        /// The writer is closed after serializing, which also closes the file.
        /// </summary>
        public void ToXmlFile(string filename)
        {
            System.IO.StreamWriter sw = new System.IO.StreamWriter(filename);
            this.ToXmlStreamWriter(sw);
            sw.Close();
        }

        /// <summary>
        /// The writer is not closed, so the caller's stream is left open.
        /// </summary>
        public void ToXmlStream(System.IO.Stream stream)
        {
            System.IO.StreamWriter sw = new System.IO.StreamWriter(stream);
            this.ToXmlStreamWriter(sw);
        }

        public void ToXmlStreamWriter(System.IO.StreamWriter writer)
        {
            if (s_serializer == null)
            {
                s_serializer = new XmlSerializer(typeof(SpecSheetSettings));
            }

            s_serializer.Serialize(writer, this);
        }

        public static SpecSheetSettings FromXmlFile(string filename)
        {
            System.IO.StreamReader sr = new System.IO.StreamReader(filename);
            SpecSheetSettings settings = null;
            try
            {
                settings = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return settings;
        }

        public static SpecSheetSettings FromXmlStream(System.IO.Stream stream)
        {
            System.IO.StreamReader sr = new System.IO.StreamReader(stream);
            SpecSheetSettings settings = null;
            try
            {
                settings = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return settings;
        }

        /// <summary>
        /// Any deserialization error returns a default instance with no specification instead of
        /// throwing.
        /// </summary>
        public static SpecSheetSettings FromXmlStreamReader(System.IO.StreamReader reader)
        {
            if (s_serializer == null)
            {
                s_serializer = new XmlSerializer(typeof(SpecSheetSettings));
            }

            try
            {
                SpecSheetSettings settings = (SpecSheetSettings)
                    s_serializer.Deserialize(reader);

                return settings;
            }
            catch (Exception )
            {
                return new SpecSheetSettings();
            }
        }

        #endregion

        #region Common Cms Stream Serializing Operations

        public void ToStream(System.IO.Stream stream)
        {
            this.ToXmlStream(stream);
        }

        /// <summary>
        /// The deserialized object's values and collections are copied in, and each collection is
        /// then pointed at this object's specification, because they were created without one. The
        /// order matters: CopyFrom replaces the very collection references these assignments
        /// target. The reader in FromXmlStream closes the given stream.
        /// </summary>
        public void FromStream(System.IO.Stream stream)
        {
            this.CopyFrom(FromXmlStream(stream));

            AliasNames.Specification = m_spec;
            ClassOrder.Specification = m_spec;
            HiddenNames.Specification = m_spec;
            WallThicknessMatchProperties.Specification = m_spec;
        }
        #endregion
    }

    #endregion

    #region SpecSheetClassOrder
    /// <summary>
    /// Class to store and manage the order in which the classes must be displayed in the
    /// SpecSheet.
    /// </summary>
    [Serializable]
    [XmlType( "SpecSheetClassOrder", IncludeInSchema = false )]
    public class SpecSheetClassOrder : ICollection<SpecSheetClassOrderItem>
    {
        /// <summary>
        /// Owner specification. CompareCategories, CompareClasses and the two-argument MoveUp and
        /// MoveDown read its grouping mode, so it must be set before they are called.
        /// </summary>
        private PipePartSpecification m_spec;
        private static XmlSerializer s_serializer;

        #region ICollection<SpecSheetClassOrderItem> Members

        /// <summary>
        /// Removes all entities in m_Items
        /// </summary>
        public virtual void Clear()
        {
            m_Items.Clear();
        }

        /// <summary>
        /// Adds item to m_Items ArrayList
        /// </summary>
        /// <param name="Item">object to set</param>
        public virtual void Add(SpecSheetClassOrderItem Item)
        {
            m_Items.Add(Item);
        }

        /// <summary>
        /// Check if an item exists in Contains
        /// </summary>
        /// <param name="Item">object to test</param>
        /// <returns>true if exists, otherwise false</returns>
        public virtual bool
            Contains(SpecSheetClassOrderItem Item)
        {
            // Items are equal when their Key and Value text match, not when they are the same
            // object. IndexOf and Remove use the same rule.
            foreach (SpecSheetClassOrderItem item in m_Items)
            {
                if (item.Key == Item.Key && item.Value == Item.Value)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the index of the first pair whose Key and Value match, or -1 if there is none.
        /// </summary>
        public int IndexOf(SpecSheetClassOrderItem Item)
        {
            for (int i = 0; i < Count; i++)
            {
                SpecSheetClassOrderItem order = m_Items[i] as SpecSheetClassOrderItem;
                if (order != null)
                {
                    if (order.Key == Item.Key && order.Value == Item.Value)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Copy values from current ClassOrder to target array
        /// </summary>
        /// <param name="arr">target array</param>
        /// <param name="startAt">at which index to start copying</param>
        public virtual void CopyTo(SpecSheetClassOrderItem[] arr,
                                    int startAt)
        {
            // Rejects a null array, a negative start, a start at or past the array's end, and a
            // count that would run past it.
            if (arr == null)
                throw (new ArgumentNullException());
            if (startAt < 0)
                throw (new ArgumentOutOfRangeException());
            if (arr.Rank != 1 || startAt >= arr.Length ||
                Count + startAt > arr.Length)
                throw (new ArgumentException());
            for (int index = 0; index < Count; index++)
            {
                arr[startAt + index] = this[index];
            }
        }

        /// <summary>
        /// Remove an item from m_Items
        /// </summary>
        /// <param name="Item">object to remove</param>
        /// <returns>true if removed else false</returns>
        public virtual bool Remove(SpecSheetClassOrderItem Item)
        {
            // Removing while counting downward visits every item, so all duplicates go; the
            // method always returns true.
            for (int i = Count - 1; i >= 0; i--)
            {
                SpecSheetClassOrderItem columninfo = m_Items[i] as SpecSheetClassOrderItem;
                if (columninfo != null)
                {
                    if (columninfo.Key == Item.Key && columninfo.Value == Item.Value)
                    {
                        m_Items.Remove(columninfo);
                    }
                }
            }
            return true;
        }

        public virtual int Count
        {
            get
            {
                return m_Items.Count;
            }
        }

        public virtual bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        #endregion

        #region IEnumerable<SpecSheetClassOrderItem> Members

        /// <summary>
        /// Iterates by index, so changing the list during a loop does not throw but can skip or
        /// repeat items.
        /// </summary>
        public virtual IEnumerator<SpecSheetClassOrderItem> GetEnumerator()
        {
            for (int i = 0; i < Count; i++)
                yield return this[i];
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

        public virtual SpecSheetClassOrderItem this[int index]
        {
            get
            {
                // A bad index throws IndexOutOfRangeException.
                if (index < 0 || index >= this.Count)
                    throw (new IndexOutOfRangeException());

                return (SpecSheetClassOrderItem)m_Items[index];
            }
        }

        /// <summary>
        /// Holds SpecSheetClassOrderItem objects in display order. Key is the category and Value
        /// the class, as MoveUp builds them.
        /// </summary>
        private ArrayList m_Items = new ArrayList();
        /// <summary>
        /// Initializes a new instance of class SpecSheetClassOrder
        /// </summary>
        public SpecSheetClassOrder()
        {
            m_spec = null;
        }

        /// <summary>
        /// Initializes a new instance of class SpecSheetClassOrder
        /// </summary>
        public SpecSheetClassOrder(PipePartSpecification spec)
        {
            m_spec = spec;
        }

        /// <summary>
        /// Get the specification object to which this ClassOrder belongs
        /// </summary>
        [XmlIgnore]
        public PipePartSpecification Specification
        {
            get
            {
                return m_spec;
            }
            internal set
            {
                m_spec = value;
            }
        }

        #region Utiltiy Functions

        /// <summary>
        /// The item objects are shared with other, not copied.
        /// </summary>
        internal void CopyFrom(SpecSheetClassOrder other)
        {
            this.Clear();
            foreach (SpecSheetClassOrderItem item in other)
            {
                m_Items.Add(item);
            }
        }

        /// <summary>
        /// Compares order of two categories
        /// </summary>
        /// <param name="Category1">First Category to be compared</param>
        /// <param name="Category2">Second Category to be compared</param>
        /// <returns></returns>
        public int CompareCategories(string Category1, string Category2)
        {
            // With grouping 0 both arguments become "Dummy", so only an entry keyed "Dummy" can
            // give an order.
            if (m_spec.SpecSettings.SpecSheetGrouping == 0)
            {
                // the if we are grouping by category then the
                // category becomes a dummy since we don't evaluate categories
                Category1 = "Dummy";
                Category2 = "Dummy";
            }
            // set the index of the two arguments to -1
            int ind1 = -1; int ind2 = -1;
            // For each matching key, the index of that item's first Key/Value match is taken, so
            // the last matching entry wins. If neither category is listed, text comparison
            // decides; if only one is, the missing one counts as -1. Example: [(P,a),(V,b),(V,c)]
            // gives P=0 and V=2, result -2, so P sorts first; an unlisted category against V gives
            // -1-2=-3 and sorts before it.
            foreach (SpecSheetClassOrderItem item in this)
            {
                if (item.Key == Category1)
                {
                    ind1 = this.IndexOf(item);
                }
                if (item.Key == Category2)
                {
                    ind2 = this.IndexOf(item);
                }
            }
            if (ind1 == -1 && ind2 == -1)
            {
                // if we did not set the two categories then
                // return what string.compare says
                return string.Compare(Category1, Category2);
            }
            else
            {
                // return the index of category1 - the index of category2
                // this will be positive if cat2 comes first, negative if
                // cat1 comes first and zero if the categories are the same
                return ind1 - ind2;
            }
        }

        /// <summary>
        /// Compares order of two classes within a category
        /// </summary>
        /// <param name="CategoryName"></param>
        /// <param name="ClassName1"></param>
        /// <param name="ClassName2"></param>
        /// <returns></returns>
        public int CompareClasses(string CategoryName,
            string ClassName1, string ClassName2)
        {
            // Grouping 0 looks classes up under the category "Dummy". Grouping 1 turns both class
            // names into "Dummy", so two listed classes compare equal.
            if (m_spec.SpecSettings.SpecSheetGrouping == 0)
            {
                // just make CategoryName meaningless we are not
                // using it here
                CategoryName = "Dummy";
            }
            else 
				if (m_spec.SpecSettings.SpecSheetGrouping == 1)
			{
				// ungrouped, make them meaningless
				ClassName1 = "Dummy";
				ClassName2 = "Dummy";
            }

            // set the index of the two arguments to -1
            int ind1 = -1; int ind2 = -1;
            foreach (SpecSheetClassOrderItem item in this)
            {
                if (item.Key == CategoryName)
                {
                    if (item.Value == ClassName1) {
                        ind1 = this.IndexOf(item);
                    }
                    if (item.Value == ClassName2) {
                        ind2 = this.IndexOf(item);
                    }
                    // Don't break. There may be duplicates, and the index
                    // is set to the last instance found.
                }
            }

            // Both classes must be listed under the category, or text comparison decides. Example:
            // under category V in [(V,b),(V,c)], comparing b with c gives 0-1=-1.
            if (ind1 == -1 || ind2 == -1)
            {
                // if we did not set the two classes then
                // return what string.compare says
                return string.Compare(ClassName1, ClassName2);
            }
            else
            {
                // return the index of item1 - the index of item2
                // this will be positive if itme2 comes first, negative if
                // item1 comes first and zero if the items are the same
                return ind1 - ind2;
            }
        }

        /// <summary>
        /// Move the specified order one position UP
        /// </summary>
        public void MoveUp(string Category, string Class)
        {
            // The pair is adjusted for the grouping mode the same way CompareClasses adjusts it,
            // so the item that moves is the one those comparisons look up.
            if (m_spec.SpecSettings.SpecSheetGrouping == 0)
            {
                // the if we are grouping by category then the
                // category becomes a dummy since we don't evaluate categories
                Category = "Dummy";
            }
            if (m_spec.SpecSettings.SpecSheetGrouping == 1)
            {
                // we are ungrouped, so we only move individual items
                Class = "Dummy";
            }
            SpecSheetClassOrderItem rowItem =
                new SpecSheetClassOrderItem(Category, Class);
            Move(rowItem, true);
        }

        /// <summary>
        /// Move the specified order one position DOWN
        /// </summary>
        public void MoveDown(string Category, string Class)
        {
            if (m_spec.SpecSettings.SpecSheetGrouping == 0)
            {
                // the if we are grouping by category then the
                // category becomes a dummy since we don't evaluate categories
                Category = "Dummy";
            }
            if (m_spec.SpecSettings.SpecSheetGrouping == 1)
            {
                // we are ungrouped, so we only move individual items
                Class = "Dummy";
            }
            SpecSheetClassOrderItem rowItem =
                new SpecSheetClassOrderItem(Category, Class);
            Move(rowItem, false);
        }

        /// <summary>
        /// Moves every entry of the category as a block past the neighbouring category.
        /// </summary>
        public void MoveUp(string CategoryName)
        {
            Move(CategoryName, true);
        }

        public void MoveDown(string CategoryName)
        {
            Move(CategoryName, false);
        }

        /// <summary>
        /// Swaps only with a neighbour in the same category, so a class never leaves its category.
        /// Example: in [(A,x),(A,y),(B,z)], moving (A,y) up removes it and inserts it at 0, giving
        /// [(A,y),(A,x),(B,z)]; moving it down does nothing because (B,z) has another key. Remove
        /// drops every duplicate of the pair before the single insert.
        /// </summary>
        private void Move(SpecSheetClassOrderItem RowCategoryClass,
            bool bMoveUp)
        {
            int iIndex = IndexOf(RowCategoryClass);

            if (iIndex == -1)
                return;

            if (bMoveUp && iIndex == 0)
                return;

            if (!bMoveUp && iIndex == m_Items.Count - 1)
                return;

            if (bMoveUp)
            {
                iIndex--;
            }
            else
            {
                iIndex++;
            }
            SpecSheetClassOrderItem order = this[iIndex];

            if (order.Key == RowCategoryClass.Key)
            {
                Remove(RowCategoryClass);
                m_Items.Insert(iIndex, RowCategoryClass);
            }
        }

        /// <summary>
        /// Moves all entries of CategoryName past the category next to its first entry (up) or its
        /// last entry (down). A category that is already at the top or bottom, or is not in the
        /// list, stays where it is.
        /// </summary>
        private void Move(string CategoryName, bool bMoveUp)
        {
            int start = -1;
            int end = -1;

            //Find start and end for given categoryname
            for (var i = 0; i < this.Count; i++)
            {
                var item = this[i];
                if (item.Key == CategoryName)
                {
                    if (start == -1)
                        start = i;

                    end = i;
                }
            }

            //At the first item & asked to move up -> skip
            if (bMoveUp)
            {
                if (start <= 0)
                    return;
            }
            else
            {
                if (end >= this.Count - 1)   //Last item & asked to move down -> skip
                    return;
            }

            //-> Shift all items from "start" to "end" (categoryname)
            ArrayList moveitems = new ArrayList();
            string key;
            // Moving up: the entries are collected from the end, so inserting each one at the same
            // index puts them back in their original order, just before the first entry of the
            // preceding category. Example: [(A,1),(B,1),(B,2)] with B moved up gives
            // [(B,1),(B,2),(A,1)].
            if (bMoveUp)
            {
                key = ((SpecSheetClassOrderItem)this.m_Items[start - 1]).Key;

                for (var i = this.Count - 1; i >= 0; i--)
                {
                    var item = this[i];
                    if (item.Key == CategoryName)
                    {
                        moveitems.Add(item);
                        this.Remove(item);
                    }
                }

                int index = -1;
                for (var i = 0; i < this.m_Items.Count; i++)
                {
                    var item = this[i];
                    if (item.Key == key)
                    {
                        index = i;
                        break;
                    }
                }

                for (var i = 0; i < moveitems.Count; i++)
                {
                    SpecSheetClassOrderItem classorder = (SpecSheetClassOrderItem)moveitems[i];
                    m_Items.Insert(index, classorder);
                }
            }
            else
            {
                // Moving down: the removed entries are inserted after the last entry of the
                // following category, again in reverse collection order so their order is kept.
                // Example: [(A,1),(A,2),(B,1)] with A moved down gives [(B,1),(A,1),(A,2)].
                key = this[end + 1].Key;

                ArrayList fromEndToStart = new ArrayList();
                for (var i = this.Count - 1; i >= 0; i--)
                {
                    var item = this[i];
                    if (item.Key == CategoryName)
                    {
                        fromEndToStart.Add(item);
                        this.m_Items.Remove(item);
                    }
                }

                int index = -1;
                for (var i = 0; i < this.Count; i++)
                {
                    var item = this[i];
                    if (item.Key == key)
                    {
                        index = i;
                    }
                }

                for (var i = 0; i < fromEndToStart.Count; i++)
                {
                    SpecSheetClassOrderItem classorder = (SpecSheetClassOrderItem)fromEndToStart[i];
                    m_Items.Insert(index + 1, classorder);
                }
            }
        }
        #endregion

        #region Xml file serialization/de-serialization functions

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
                s_serializer = new XmlSerializer(typeof(SpecSheetClassOrder));
            }

            s_serializer.Serialize(writer, this);
        }

        public static SpecSheetClassOrder FromXmlFile(string filename)
        {
            StreamReader sr = new StreamReader(filename);
            SpecSheetClassOrder exceptions = null;
            try
            {
                exceptions = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return exceptions;
        }

        public static SpecSheetClassOrder FromXmlStream(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);
            SpecSheetClassOrder exceptions = null;
            try
            {
                exceptions = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return exceptions;
        }

        /// <summary>
        /// Unlike SpecSheetSettings, this lets deserialization errors reach the caller.
        /// </summary>
        public static SpecSheetClassOrder FromXmlStreamReader(StreamReader reader)
        {
            if (s_serializer == null)
            {
                s_serializer = new XmlSerializer(typeof(SpecSheetClassOrder));
            }

            SpecSheetClassOrder exceptions = (SpecSheetClassOrder)
                s_serializer.Deserialize(reader);

            return exceptions;
        }
        #endregion
	}
	#endregion

    #region SpecSheetClassOrderItem
    /// <summary>
    /// Class to store an individual category/class entry of the class order
    /// </summary>
    [Serializable]
    [XmlType( "SpecSheetClassOrderItem", IncludeInSchema = false )]
    public class SpecSheetClassOrderItem
    {
        /// <summary>
        /// Category of the entry. In grouping 0, MoveUp, MoveDown and the compare methods look up
        /// "Dummy" here instead of the real category.
        /// </summary>
        private string m_Key = string.Empty;
        /// <summary>
        /// Class of the entry. In grouping 1 the lookups use "Dummy" here instead of the real
        /// class.
        /// </summary>
        private string m_Value = string.Empty;
        private PipePartSpecification m_spec;
        private static XmlSerializer s_serializer;

        public string Key
        {
            get
            {
                return m_Key;
            }
            set
            {
                m_Key = value;
            }
        }
        public string Value
        {
            get
            {
                return m_Value;
            }
            set
            {
                m_Value = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of class SpecSheetClassOrderItem
        /// </summary>
        public SpecSheetClassOrderItem()
        {
            m_spec = null;
        }

        /// <summary>
        /// Initializes a new instance of class SpecSheetClassOrderItem
        /// </summary>
        public SpecSheetClassOrderItem(PipePartSpecification spec)
        {
            m_spec = spec;
        }

        /// <summary>
        /// Initializes a new instance of class SpecSheetClassOrderItem
        /// </summary>
        public SpecSheetClassOrderItem(string Key, string Value)
        {
            m_Key = Key;
            m_Value = Value;
        }

        /// <summary>
        /// Get the specification object to which this ClassOrderItem belongs
        /// </summary>
        [XmlIgnore]
        public PipePartSpecification Specification
        {
            get
            {
                return m_spec;
            }
            internal set
            {
                m_spec = value;
            }
        }

        #region Utility Functions

        /// <summary>
        /// Only the key and value are copied; the specification link is left as it was.
        /// </summary>
        internal void CopyFrom(SpecSheetClassOrderItem other)
        {
            this.Key = other.Key;
            this.Value = other.Value;
        }

        #endregion

        #region Xml file serialization/de-serialization functions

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
                s_serializer = new XmlSerializer(typeof(SpecSheetClassOrderItem));
            }

            s_serializer.Serialize(writer, this);
        }

        public static SpecSheetClassOrderItem FromXmlFile(string filename)
        {
            StreamReader sr = new StreamReader(filename);
            SpecSheetClassOrderItem exceptions = null;
            try
            {
                exceptions = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return exceptions;
        }

        public static SpecSheetClassOrderItem FromXmlStream(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);
            SpecSheetClassOrderItem exceptions = null;
            try
            {
                exceptions = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return exceptions;
        }

        public static SpecSheetClassOrderItem FromXmlStreamReader(StreamReader reader)
        {
            if (s_serializer == null)
            {
                s_serializer = new XmlSerializer(typeof(SpecSheetClassOrderItem));
            }

            SpecSheetClassOrderItem exceptions = (SpecSheetClassOrderItem)
                s_serializer.Deserialize(reader);

            return exceptions;
        }
        #endregion
    }
    #endregion

    #region SpecSheetAliasNames

    /// <summary>
    /// Collection of the alias names of the spec sheet, serializable to and from Xml.
    /// </summary>
    [Serializable]
    [XmlType("SpecSheetAliasNames", IncludeInSchema = false)]
    public class SpecSheetAliasNames : PnPGenericNamedCollection<AliasName>
    {
        /// <summary>
        /// Owner specification. While it is null, adds and removes fire no events, which keeps XML
        /// deserialization silent.
        /// </summary>
        private PipePartSpecification m_spec;
        private static XmlSerializer s_serializer;

        public SpecSheetAliasNames()
        {
            m_spec = null;
        }

        public SpecSheetAliasNames(PipePartSpecification spec)
        {
            m_spec = spec;
        }

        /// <summary>
        /// Get the specification object to which this AliasNames belongs
        /// </summary>
        public PipePartSpecification Specification
        {
            get
            {
                return m_spec;
            }
            internal set
            {
                m_spec = value;
            }
        }

        /// <summary>
        /// Add a AliasName without regard to existing duplicates.
        /// </summary>
        /// <param name="Alias">Alias with new values.</param>
        public void AddNewAlias(AliasName Alias)
        {
            // Replaces any alias with the same name. With a specification set, this fires a remove
            // event if an alias existed, then an add event.
            this.Remove(Alias.Name);
            this.Add(Alias);
        }

        public bool HasAlias(string ClassName)
        {
            if (Contains(ClassName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Falls back to the class name itself, so a class with no alias shows under its own name.
        /// Example: with (Pipe, Tube) listed, GetAlias("Pipe") is "Tube" and GetAlias("Elbow") is
        /// "Elbow".
        /// </summary>
        public string GetAlias(string ClassName)
        {
            foreach (AliasName item in this)
            {
                if (item.Name == ClassName)
                {
                    return item.Alias;
                }
            }
            return ClassName;
        }

        /// <summary>
        /// Returns false, with no event, when the name is absent. The item is fetched before
        /// removal because the event needs its data. The recorded code is CreateAlias, whose replay
        /// in ToAliasNameData adds the alias back.
        /// </summary>
        public override bool Remove(string name)
        {
            if (!this.Contains(name))
            {
                return false;
            }

            // Save the old item for the serializer
            AliasName alias = this[name];

            bool removed = base.Remove(name);

            if (m_spec != null && removed)
            {
                m_spec.FireAliasNameOperationOccurred(
                    SpecOperationSerializer.SpecOperationCodes.CreateAlias, alias);
            }

            return removed;
        }

        /// <summary>
        /// Records the same inverse code as Remove(string), and only when the base removal
        /// succeeded.
        /// </summary>
        public override bool Remove(AliasName item)
        {
            bool removed = base.Remove(item);
            if (removed && m_spec != null)
            {
                m_spec.FireAliasNameOperationOccurred(
                    SpecOperationSerializer.SpecOperationCodes.CreateAlias, item);
            }
            return removed;
        }

        /// <summary>
        /// Records DeleteAlias, whose replay removes this alias again. The event fires on every add
        /// while a specification is set, including the adds made by CopyFrom.
        /// </summary>
        public override void Add(AliasName alias)
        {
            base.Add(alias);
            if (m_spec != null)
            {
                m_spec.FireAliasNameOperationOccurred(
                    SpecOperationSerializer.SpecOperationCodes.DeleteAlias, alias);
            }
        }

        #region Utility Functions

        /// <summary>
        /// Each entry is copied into a new AliasName, so the items are not shared with other.
        /// </summary>
        internal void CopyFrom(SpecSheetAliasNames other)
        {
            this.Clear();
            foreach (AliasName item in other)
            {
                this.Add(new AliasName(item.Name, item.Alias));
            }
        }

        #endregion

        #region Xml file serialization/de-serialization functions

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
                s_serializer = new XmlSerializer(typeof(SpecSheetAliasNames));
            }

            s_serializer.Serialize(writer, this);
        }

        public static SpecSheetAliasNames FromXmlFile(string filename)
        {
            StreamReader sr = new StreamReader(filename);
            SpecSheetAliasNames exceptions = null;
            try
            {
                exceptions = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return exceptions;
        }

        public static SpecSheetAliasNames FromXmlStream(Stream stream)
        {
            StreamReader sr = new StreamReader(stream);
            SpecSheetAliasNames exceptions = null;
            try
            {
                exceptions = FromXmlStreamReader(sr);
            }
            finally
            {
                sr.Close();
            }
            return exceptions;
        }

        public static SpecSheetAliasNames FromXmlStreamReader(StreamReader reader)
        {
            if (s_serializer == null)
            {
                s_serializer = new XmlSerializer(typeof(SpecSheetAliasNames));
            }

            SpecSheetAliasNames exceptions = (SpecSheetAliasNames)
                s_serializer.Deserialize(reader);

            return exceptions;
        }
        #endregion
    }

    #endregion

    #region AliasName

    /// <summary>
    /// One alias entry: Name holds the class name and Alias the text shown in its place on the spec
    /// sheet.
    /// </summary>
    [Serializable]
	[XmlType("AliasName", IncludeInSchema = false)]
    public class AliasName : PnPCollectionItem
    {
        private string m_AliasName = string.Empty;

        public string Alias
        {
            get
            {
                return m_AliasName;
            }
            set
            {
                // The event fires before the assignment, and FireSpecificationOperationOccurred
                // serializes at once. The payload therefore carries the old alias, and replaying
                // UpdateAlias restores it.
                if (Specification != null)
                {
                    Specification.FireAliasNameOperationOccurred(
                        SpecOperationSerializer.SpecOperationCodes.UpdateAlias, this);
                }
                m_AliasName = value;
            }
        }
        [XmlIgnore]
        public PipePartSpecification Specification
        {
            get
            {
                // The owner link comes from the collection the item belongs to. An item outside a
                // SpecSheetAliasNames has no specification and fires no events.
                SpecSheetAliasNames theCollection = Owner as SpecSheetAliasNames;

                return theCollection == null ? null : theCollection.Specification;
            }
        }

        /// <summary>
        /// Initializes a new instance of class AliasName
        /// </summary>
        public AliasName()
        {}

        /// <summary>
        /// Initializes a new instance of class AliasName
        /// </summary>
        public AliasName(string ClassName, string Alias)
        {
            // The field is set directly, bypassing the Alias setter, so building an item fires no
            // event.
            this.Name = ClassName;
            m_AliasName = Alias;
        }
    }
    #endregion
}
