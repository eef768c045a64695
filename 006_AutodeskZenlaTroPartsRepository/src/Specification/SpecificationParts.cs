using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Xml.Serialization;
using Autodesk.ZenlaTro.Common;
using Autodesk.ZenlaTro.DataObjects;

namespace Autodesk.ZenlaTro.PartsRepository.Specification
{
    /// <summary>
    /// An object stored as an XML part of the specification package.
    /// </summary>
    public interface SpecificationPackagePart
    {
        void ToStream(Stream stream);
        void FromStream(Stream stream);
    }

    public enum DisplayLegendNotesType
    {
        None,
        Text
    }

    public enum DisplayBranchCellsStyle
    {
        Symbol,
        Color
    }

    /// <summary>
    /// A part of a specification; CatalogId names the catalog it was taken from.
    /// </summary>
    public class SpecPart : Part
    {
        public SpecPart(PipePartSpecification spec, PnPRow row)
            : base(spec, row)
        {
        }

        public SpecPart(PipePartSpecification spec, int partid)
            : base(spec, partid)
        {
        }

        public string CatalogId
        {
            // A null value reads as an empty string.
            get { return Convert.ToString(this[PipePartSpecification.PropCatalogId]); }
            set { this[PipePartSpecification.PropCatalogId] = value; }
        }
    }

    /// <summary>
    /// Names a part family of a part type; an empty family id means any family of the type.
    /// </summary>
    [Serializable]
    public class SpecPartReference
    {
        public SpecPartReference()
        {
        }

        public SpecPartReference(string type, string familyName, string familyId)
        {
            PartType = type;
            PartFamilyName = familyName;
            PartFamilyId = familyId;
        }

        public string PartType { get; set; }
        public string PartFamilyName { get; set; }
        public string PartFamilyId { get; set; }
    }

    internal static class SpecXml
    {
        internal static void Write(XmlSerializer ser, Stream stream, object obj)
        {
            // The writer is flushed but not disposed, because disposing a StreamWriter also closes
            // the caller's stream.
            StreamWriter writer = new StreamWriter(stream);
            ser.Serialize(writer, obj);
            writer.Flush();
        }

        internal static object Read(XmlSerializer ser, Stream stream)
        {
            // Disposing the reader also closes the stream, so the stream cannot be used after
            // reading.
            using (StreamReader reader = new StreamReader(stream))
                return ser.Deserialize(reader);
        }
    }

    #region Branch table

    /// <summary>
    /// The branch symbols (names) allowed for one header and branch size.
    /// </summary>
    [Serializable]
    public class BranchTableItem : ICloneable
    {
        public BranchTableItem()
        {
            // Branches is never null after construction, including when XmlSerializer uses this
            // constructor.
            Branches = new StringCollection();
        }

        public BranchTableItem(NominalDiameter header, NominalDiameter branch)
            : this()
        {
            Header = header;
            Branch = branch;
        }

        public NominalDiameter Header { get; set; }
        public NominalDiameter Branch { get; set; }
        public StringCollection Branches { get; set; }

        public object Clone()
        {
            BranchTableItem item = new BranchTableItem(Header, Branch);
            foreach (string s in Branches)
                item.Branches.Add(s);
            return item;
        }
    }

    /// <summary>
    /// Items found by a key and a size. Adding and removing tell Changed, which fires the inverse
    /// operation on the specification.
    /// </summary>
    [Serializable]
    public abstract class SpecSizeCollection<TItem, TKey> : Collection<TItem>
    {
        protected abstract bool Matches(TItem item, TKey key, NominalDiameter nd);

        protected abstract void Changed(TItem item, bool added);

        private int IndexOf(TKey key, NominalDiameter nd)
        {
            for (int i = 0; i < Count; i++)
                if (Matches(this[i], key, nd))
                    return i;
            return -1;
        }

        public bool Contains(TKey key, NominalDiameter nd)
        {
            return IndexOf(key, nd) >= 0;
        }

        public TItem this[TKey key, NominalDiameter nd]
        {
            // A key and size with no match give index -1, and the base indexer throws
            // ArgumentOutOfRangeException.
            get { return this[IndexOf(key, nd)]; }
        }

        public bool Remove(TKey key, NominalDiameter nd)
        {
            int i = IndexOf(key, nd);
            if (i < 0)
                return false;
            RemoveAt(i);
            return true;
        }

        /// <summary>
        /// Every Add or Insert goes through here, and Changed runs after the item is stored.
        /// Replacing an item by index or calling Clear does not call Changed.
        /// </summary>
        protected override void InsertItem(int index, TItem item)
        {
            base.InsertItem(index, item);
            Changed(item, true);
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before removal so Changed can receive it.
            TItem item = this[index];
            base.RemoveItem(index);
            Changed(item, false);
        }
    }

    /// <summary>
    /// Branch table entries by header and branch size.
    /// </summary>
    [Serializable]
    public class BranchTable : SpecSizeCollection<BranchTableItem, NominalDiameter>
    {
        private SpecBranchTable m_owner;

        public BranchTable()
        {
        }

        public BranchTable(SpecBranchTable owner)
        {
            m_owner = owner;
        }

        protected override bool Matches(BranchTableItem item, NominalDiameter header, NominalDiameter branch)
        {
            return item.Header.CompareTo(header) == 0 && item.Branch.CompareTo(branch) == 0;
        }

        protected override void Changed(BranchTableItem item, bool added)
        {
            // Each change records its inverse operation: an add records DeleteBranch and a removal
            // records CreateBranch. A table built without an owner, as XmlSerializer builds it,
            // records nothing.
            if (m_owner != null && m_owner.Specification != null)
                m_owner.Specification.FireBranchTableOperationOccurred(added ? SpecOperationSerializer.SpecOperationCodes.DeleteBranch : SpecOperationSerializer.SpecOperationCodes.CreateBranch, item);
        }
    }

    /// <summary>
    /// Refers to the part a branch symbol is made of.
    /// </summary>
    [Serializable]
    public class BranchPartReference
    {
        public BranchPartReference()
        {
        }

        public BranchPartReference(SpecPartReference partref)
        {
            PartReference = partref;
        }

        public SpecPartReference PartReference { get; set; }
    }

    /// <summary>
    /// A named branch connection: the parts (in order) that make it.
    /// </summary>
    [Serializable]
    public class BranchSymbol : ICloneable
    {
        public BranchSymbol()
        {
            BranchPartReferences = new ArrayList();
        }

        public BranchSymbol(string name)
            : this()
        {
            Name = name;
        }

        public string Name { get; set; }

        [XmlArrayItem(typeof(BranchPartReference))]
        public ArrayList BranchPartReferences { get; set; }

        public object Clone()
        {
            BranchSymbol bs = new BranchSymbol(Name);
            foreach (BranchPartReference r in BranchPartReferences)
                bs.BranchPartReferences.Add(new BranchPartReference(new SpecPartReference(r.PartReference.PartType, r.PartReference.PartFamilyName, r.PartReference.PartFamilyId)));
            return bs;
        }
    }

    [Serializable]
    public class BranchSymbols : Collection<BranchSymbol>
    {
        private SpecBranchTable m_owner;

        public BranchSymbols()
        {
        }

        public BranchSymbols(SpecBranchTable owner)
        {
            m_owner = owner;
        }

        public bool Contains(string name)
        {
            foreach (BranchSymbol bs in this)
                if (string.Compare(bs.Name, name, true) == 0)
                    return true;
            return false;
        }

        public BranchSymbol this[string name]
        {
            get
            {
                foreach (BranchSymbol bs in this)
                    if (string.Compare(bs.Name, name, true) == 0)
                        return bs;
                // Unlike Contains, a missing name throws ArgumentException. Names are compared
                // without case, and the first match wins.
                throw new ArgumentException(name);
            }
        }
    }

    /// <summary>
    /// The parts found for one branch symbol.
    /// </summary>
    public class BranchParts
    {
        public BranchParts(string name, ArrayList parts)
        {
            Name = name;
            Parts = parts;
        }

        public string Name { get; private set; }
        public ArrayList Parts { get; private set; }
    }

    public class BranchTableQueryResults
    {
        private ArrayList m_branches = new ArrayList();

        public BranchTableQueryResults(NominalDiameter header, NominalDiameter branch)
        {
            Header = header;
            Branch = branch;
        }

        public NominalDiameter Header { get; private set; }
        public NominalDiameter Branch { get; private set; }

        public BranchParts[] Branches
        {
            // A new array is built on each call, so changing it does not change the results.
            get { return (BranchParts[])m_branches.ToArray(typeof(BranchParts)); }
        }

        public void Add(BranchParts parts)
        {
            m_branches.Add(parts);
        }
    }

    #endregion

    #region Part use priorities

    /// <summary>
    /// The order in which the families of a part type are used at one size.
    /// </summary>
    [Serializable]
    public class PartTypeUsePriority
    {
        private ArrayList m_order = new ArrayList();

        public PartTypeUsePriority()
        {
        }

        public PartTypeUsePriority(string partType, NominalDiameter nd)
        {
            PartType = partType;
            ND = nd;
        }

        [XmlIgnore]
        internal PartUsePriorityCollection Owner { get; set; }

        public string PartType { get; set; }
        public NominalDiameter ND { get; set; }

        /// <summary>
        /// SpecPartReference items; setting a new order fires the operation that restores the old one.
        /// </summary>
        [XmlArrayItem(typeof(SpecPartReference))]
        public ArrayList PartFamilyUseOrder
        {
            get { return m_order; }
            set
            {
                // The operation fires before the assignment, while this item still holds the old
                // order it must restore.
                if (Owner != null)
                    Owner.Fire(SpecOperationSerializer.SpecOperationCodes.UpdatePriorities, this);
                m_order = value;
            }
        }

        internal int Rank(PnPRow row)
        {
            // A null family id matches only a reference whose PartFamilyId is also null. Rows of
            // unlisted families rank int.MaxValue and fall after all listed families.
            string famid = row.IsNull(PartsRepository.PartFamilyGuid) ? null : row[PartsRepository.PartFamilyGuid].ToString();
            for (int i = 0; i < m_order.Count; i++)
                if (string.Compare(((SpecPartReference)m_order[i]).PartFamilyId, famid, true) == 0)
                    return i;
            return int.MaxValue;
        }

        /// <summary>
        /// Sorts rows by the use order of their family; rows of unlisted families come last, each
        /// group by row id.
        /// </summary>
        public void Sort(PnPRow[] rows)
        {
            Array.Sort(rows, (a, b) =>
            {
                int c = Rank(a).CompareTo(Rank(b));
                // Array.Sort is not stable, so ties are broken by RowId to keep the order
                // repeatable. With the order [F2, F1], F2 rows come first, then F1 rows, then the
                // rest, each group by RowId.
                return c != 0 ? c : a.RowId.CompareTo(b.RowId);
            });
        }

        internal PartTypeUsePriority Clone()
        {
            // Owner is not copied; the clone is attached when it is added to a collection.
            PartTypeUsePriority p = new PartTypeUsePriority(PartType, ND);
            foreach (SpecPartReference r in m_order)
                p.m_order.Add(new SpecPartReference(r.PartType, r.PartFamilyName, r.PartFamilyId));
            return p;
        }
    }

    [Serializable]
    public class PartUsePriorityCollection : SpecSizeCollection<PartTypeUsePriority, string>
    {
        private PartUsePriorities m_owner;

        public PartUsePriorityCollection()
        {
        }

        public PartUsePriorityCollection(PartUsePriorities owner)
        {
            m_owner = owner;
        }

        protected override bool Matches(PartTypeUsePriority item, string type, NominalDiameter nd)
        {
            return string.Compare(item.PartType, type, true) == 0 && item.ND.CompareTo(nd) == 0;
        }

        internal void Fire(short opcode, PartTypeUsePriority item)
        {
            if (m_owner != null && m_owner.Specification != null)
                m_owner.Specification.FirePartUsePrioritiesOperationOccurred(opcode, item);
        }

        protected override void Changed(PartTypeUsePriority item, bool added)
        {
            // Owner is set or cleared before the inverse operation fires: an add records
            // DeletePriorities and a removal records CreatePriorities.
            item.Owner = added ? this : null;
            Fire(added ? SpecOperationSerializer.SpecOperationCodes.DeletePriorities : SpecOperationSerializer.SpecOperationCodes.CreatePriorities, item);
        }
    }

    /// <summary>
    /// The part use priorities package part of a specification.
    /// </summary>
    [Serializable]
    [XmlType("PartUsePriorities", IncludeInSchema = false)]
    public class PartUsePriorities : SpecificationPackagePart
    {
        private static XmlSerializer s_serializer;
        private PipePartSpecification m_spec;
        private PartUsePriorityCollection m_priorities;

        /// <summary>
        /// XmlSerializer uses this constructor, so the instance has no specification and fires no
        /// operations.
        /// </summary>
        public PartUsePriorities()
            : this(null)
        {
        }

        public PartUsePriorities(PipePartSpecification spec)
        {
            m_spec = spec;
            m_priorities = new PartUsePriorityCollection(this);
        }

        [XmlIgnore]
        public PipePartSpecification Specification
        {
            get { return m_spec; }
        }

        public PartUsePriorityCollection PartUsePriorites
        {
            get { return m_priorities; }
        }

        internal void CopyFrom(PartUsePriorities other)
        {
            // Clear fires nothing. Each added clone fires DeletePriorities when a specification is
            // attached.
            m_priorities.Clear();
            foreach (PartTypeUsePriority p in other.PartUsePriorites)
                m_priorities.Add(p.Clone());
        }

        private static XmlSerializer Serializer
        {
            get { return s_serializer ?? (s_serializer = new XmlSerializer(typeof(PartUsePriorities))); }
        }

        public void ToStream(Stream stream)
        {
            SpecXml.Write(Serializer, stream, this);
        }

        public void FromStream(Stream stream)
        {
            // The data is read into a new object and copied in, so this instance keeps its
            // specification and the owner links of its collection.
            CopyFrom((PartUsePriorities)SpecXml.Read(Serializer, stream));
        }
    }

    #endregion

    #region Notes

    /// <summary>
    /// A note of a group of the spec sheet; changing the text fires the operation that restores it.
    /// </summary>
    [Serializable]
    public class GroupNote : PnPCollectionItem
    {
        private string m_note = string.Empty;

        public GroupNote()
        {
        }

        public GroupNote(string name, string note)
            : base(name)
        {
            m_note = note;
        }

        public string Note
        {
            get { return m_note; }
            set
            {
                // Owner is set by the collection's Add. The operation fires only for a note in a
                // SpecNotes with a specification, and it fires before the change so it carries the
                // old text.
                SpecNotes notes = Owner as SpecNotes;
                if (notes != null && notes.Specification != null)
                    notes.Specification.FireNotesOperationOccurred(SpecOperationSerializer.SpecOperationCodes.UpdateNote, this);
                m_note = value;
            }
        }
    }

    /// <summary>
    /// The notes package part of a specification.
    /// </summary>
    [Serializable]
    [XmlType("SpecNotes", IncludeInSchema = false)]
    public class SpecNotes : PnPGenericNamedCollection<GroupNote>, SpecificationPackagePart
    {
        private static XmlSerializer s_serializer;
        private PipePartSpecification m_spec;

        public SpecNotes()
        {
        }

        public SpecNotes(PipePartSpecification spec)
        {
            m_spec = spec;
        }

        [XmlIgnore]
        public PipePartSpecification Specification
        {
            get { return m_spec; }
        }

        public override void Add(GroupNote note)
        {
            // A duplicate name throws before the operation fires, so a rejected note records
            // nothing.
            base.Add(note);
            if (m_spec != null)
                m_spec.FireNotesOperationOccurred(SpecOperationSerializer.SpecOperationCodes.DeleteNote, note);
        }

        public override bool Remove(string name)
        {
            // The note is fetched before removal so the CreateNote operation can carry it.
            // Removing by item instead of by name fires nothing.
            GroupNote note = this[name];
            bool removed = base.Remove(name);
            if (removed && m_spec != null)
                m_spec.FireNotesOperationOccurred(SpecOperationSerializer.SpecOperationCodes.CreateNote, note);
            return removed;
        }

        internal void CopyFrom(SpecNotes other)
        {
            // The base Clear fires nothing, but each Add records DeleteNote. New GroupNote objects
            // are added so the notes of the other collection keep their Owner.
            Clear();
            foreach (GroupNote n in other)
                Add(new GroupNote(n.Name, n.Note));
        }

        private static XmlSerializer Serializer
        {
            get { return s_serializer ?? (s_serializer = new XmlSerializer(typeof(SpecNotes))); }
        }

        public void ToStream(Stream stream)
        {
            SpecXml.Write(Serializer, stream, this);
        }

        public void FromStream(Stream stream)
        {
            CopyFrom((SpecNotes)SpecXml.Read(Serializer, stream));
        }
    }

    #endregion
}
