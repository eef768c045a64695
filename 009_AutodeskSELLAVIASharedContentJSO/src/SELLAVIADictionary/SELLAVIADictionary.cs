/*
 * Extends Dictionary with a list of keys in first-insertion order, which the new Keys property
 * returns in place of the base key collection. The indexer, both Add methods and the non-generic
 * IDictionary members record a key once, when it is first stored. Sort reorders only that list.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary
{
    [Serializable]
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SELLAVIADictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDictionary<TKey, TValue>, System.Collections.IDictionary
    {
        public SELLAVIADictionary() : base() { }
        /// <summary>
        /// Copies in baseDict's ordered Keys, so the copy keeps the source's insertion order.
        /// </summary>
        public SELLAVIADictionary(SELLAVIADictionary<TKey, TValue> baseDict) 
        { 
            foreach(TKey key in baseDict.Keys)
            {
                this[key] = baseDict[key];
            }
        }
        /// <summary>
        /// Nothing here removes entries from this list.
        /// </summary>
        private List<TKey> m_OrderedKeys = new List<TKey>();

        public System.Collections.ICollection oKeys { get {return Keys;} }
        public new System.Collections.ICollection Keys { get { return m_OrderedKeys; } }

        public new TValue this[TKey key]
        {
            // A missing key returns default(TValue) instead of throwing.
            get { TValue value; base.TryGetValue(key, out value); return value; }
            set { bool isNewKey = !base.ContainsKey(key); base[key] = value; if (isNewKey) m_OrderedKeys.Add(key); }
        }

        public new void Add(TKey key, TValue value) { base.Add(key, value); m_OrderedKeys.Add(key); }

        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) { Add(item.Key, item.Value); }

        object System.Collections.IDictionary.this[object key]
        {
            get { TValue value; return key is TKey && base.TryGetValue((TKey)key, out value) ? (object)value : null; }
            set { this[(TKey)key] = (TValue)value; }
        }

        void System.Collections.IDictionary.Add(object key, object value) { Add((TKey)key, (TValue)value); }

        public void Add(IDictionary<TKey, TValue> baseDict)
        {
            foreach (TKey key in baseDict.Keys)
            {
                this[key] = baseDict[key];
            }
        }

        public void Sort() { m_OrderedKeys.Sort(); }

    }
}
