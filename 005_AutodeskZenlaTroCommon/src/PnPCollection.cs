/*
 * Gives named items an ordered, case-insensitive collection. Items record the collection as their
 * Owner: Add sets it, and Remove and Clear reset it to null. Names stay unique without regard to
 * case, so a lookup by name finds at most one item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Autodesk.ZenlaTro.Common
{
    /// <summary>
    /// Named item that knows the collection it was added to.
    /// </summary>
    [Serializable]
    public class PnPCollectionItem : IPnPCollectionItem
    {
        string m_name;

        public PnPCollectionItem() { }

        public PnPCollectionItem(string name) { m_name = name; }

        public virtual string Name { get { return m_name; } set { m_name = value; } }

        /// <summary>
        /// A back-reference to the collection; it is kept out of XML, and Add sets it again when
        /// the collection is loaded.
        /// </summary>
        [XmlIgnore]
        public object Owner { get; set; }
    }

    /// <summary>
    /// Ordered collection of named items; names are looked up without regard to case, like
    /// PnPClassMapCollection. XmlSerializer fills it through Add.
    /// </summary>
    [Serializable]
    public class PnPGenericNamedCollection<T> : PnPAbstractCollection<T>, IEnumerable<T> where T : PnPCollectionItem
    {
        List<T> m_items = new List<T>();

        public int Count { get { return m_items.Count; } }

        public T this[int idx] { get { return m_items[idx]; } }

        /// <summary>
        /// A linear search that returns null when no name matches.
        /// </summary>
        public T this[string name] { get { return m_items.Find(i => string.Compare(i.Name, name, true) == 0); } }

        public bool Contains(string name) { return this[name] != null; }

        public virtual void Add(T item)
        {
            // "Pipe" followed by "PIPE" throws, because the names compare as equal.
            if (Contains(item.Name))
                throw new ArgumentException("Name already exists");
            m_items.Add(item);
            item.Owner = this;
        }

        public virtual bool Remove(string name)
        {
            T item = this[name];
            // Owner is reset only when the item was actually removed.
            if (item == null || !m_items.Remove(item))
                return false;
            item.Owner = null;
            return true;
        }

        public virtual bool Remove(T item)
        {
            if (!m_items.Remove(item))
                return false;
            item.Owner = null;
            return true;
        }

        public void Clear()
        {
            // Every item is detached before the list is emptied, so no item keeps pointing at this
            // collection.
            foreach (T item in m_items) item.Owner = null;
            m_items.Clear();
        }

        public IEnumerator<T> GetEnumerator() { return m_items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
