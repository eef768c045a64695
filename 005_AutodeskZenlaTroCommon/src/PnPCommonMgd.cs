/*
 * Holds the mapping model as a named PnPMap that owns a PnPClassMapCollection, and reads and
 * writes both as XML through XmlSerializer. PnPMap looks up class maps, ignoring case, by class
 * name, by external object name, or by both. The collection keeps an ordered list for index access
 * and a case-insensitive name dictionary for lookup, and Add and Remove update both together so
 * they stay in step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.ComponentModel;

namespace Autodesk.ZenlaTro.Common
{
    #region PnPMap Class
    /// <summary>
    /// Root of the mapping model: a name, a description, a default XML file path and the class
    /// maps. XmlSerializer uses the parameterless constructor, which starts with an empty
    /// collection.
    /// </summary>
    [Serializable]
    public class PnPMap : PnPCollectionItem
    {
        PnPClassMapCollection m_classPropertyMaps = null;
        string m_description = null;
        string m_xmlFileName = null;

        // default constructor
        public PnPMap()
        {
            m_classPropertyMaps = new PnPClassMapCollection();
            m_classPropertyMaps.Clear();
        }

        /// <summary>
        /// Stores the given collection itself, so later changes made through mapColl show up in
        /// this map.
        /// </summary>
        public PnPMap(PnPClassMapCollection mapColl, string name, string desc, string fileName)
            : base(name)
        {
            m_classPropertyMaps = mapColl;
            m_description = desc;
            m_xmlFileName = fileName;
        }

        /// <summary>
        /// Returns the first map whose class name and external object name both match, ignoring
        /// case, or null. An ArgumentException during the scan is swallowed and also yields null.
        /// </summary>
        public PnPClassMap FindClassPropertyMap(string className, string extObjName)
        {
            PnPClassMap foundMap = null;
            try
            {
                foreach (PnPClassMap testMap in m_classPropertyMaps)
                {
                    if (string.Compare(testMap.Name, className, true) == 0)
                    {
                        if (string.Compare(testMap.ExternalObjectName, extObjName, true) == 0)
                        {
                            foundMap = testMap;
                            break;
                        }
                    }
                }
                return foundMap;
            }
             catch(ArgumentException) { }
            return foundMap;
        }
        /// <summary>
        /// Returns the first map whose Name matches, ignoring case, or null; it scans the list
        /// instead of using the collection's dictionary, and an ArgumentException is swallowed as
        /// above.
        /// </summary>
        public PnPClassMap FindClassPropertyMapByClassName(string name)
        {
            try
            {
            foreach (PnPClassMap testMap in m_classPropertyMaps)
            {
                if (string.Compare(testMap.Name, name, true) == 0)
                    return testMap;
            }
            }
            catch(ArgumentException) {}
            return null;
        }
        /// <summary>
        /// Collects every map with a matching external object name, ignoring case, in collection
        /// order. The list is empty when none match, and holds the matches found so far if an
        /// ArgumentException stops the scan.
        /// </summary>
        public List<PnPClassMap> FindClassPropertyMapByExternalObjectName(string extObjName)
        {
            List<PnPClassMap> foundClassMaps = new List<PnPClassMap>();
            foundClassMaps.Clear();
            try
            {
                foreach (PnPClassMap testMap in m_classPropertyMaps)
                {
                    if (string.Compare(testMap.ExternalObjectName, extObjName, true) == 0)
                        foundClassMaps.Add(testMap);
                }
                return foundClassMaps;
            }
            catch (ArgumentException) { }
            return foundClassMaps;
        }

        /// <summary>
        /// Writes to XmlFileName, the path given at construction or set later.
        /// </summary>
        public void ToXmlFile()
        {
            ToXmlFile(m_xmlFileName);
        }

        /// <summary>
        /// Creates the target directory first when it is missing; an existing file is overwritten
        /// because StreamWriter(path) truncates it. Exceptions are rethrown to the caller.
        /// </summary>
        public void ToXmlFile(string filename)
        {
            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(filename)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));
                }
                StreamWriter writer = new StreamWriter(filename);
                ToXmlStreamWriter(writer);
                writer.Close();
            }
            catch (SystemException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// The writer wraps the caller's stream and is not closed here, so the caller's stream
        /// stays open.
        /// </summary>
        public void ToXmlStream(Stream stream)
        {
            StreamWriter writer = new StreamWriter(stream);
            ToXmlStreamWriter(writer);
        }

        public void ToXmlStreamWriter(StreamWriter writer)
        {
            // Uses the shared s_serializer declared at the end of the class.
            s_serializer.Serialize(writer, this);
        }

        /// <summary>
        /// Opens the file, deserializes it, and closes the reader on both success and failure; the
        /// failure is rethrown.
        /// </summary>
        public static PnPMap FromXmlFile(string filename)
        {
            StreamReader textReader = new StreamReader(filename);
            PnPMap newMap = null;
            try
            {
                newMap = FromXmlStreamReader(textReader);
            }
            catch (Exception e)
            {
                textReader.Close();
                throw e;
            }
            textReader.Close();
            return newMap;
        }

        /// <summary>
        /// Closing the StreamReader also closes the caller's stream, so the stream cannot be reused
        /// after this call.
        /// </summary>
        public static PnPMap FromXmlStream(Stream stream)
        {
            StreamReader textReader = new StreamReader(stream);
            PnPMap newMap = null;
            try
            {
                newMap = FromXmlStreamReader(textReader);
            }
            catch (Exception e)
            {
                textReader.Close();
                throw e;
            }
            textReader.Close();

            return newMap;
        }

        /// <summary>
        /// XmlSerializer reports malformed XML as an InvalidOperationException.
        /// </summary>
        public static PnPMap FromXmlStreamReader(StreamReader reader)
        {
            PnPMap newMap = (PnPMap)(s_serializer.Deserialize(reader));
            return newMap;
        }

        /// <summary>
        /// The setter replaces the collection reference, and the finders use whichever collection
        /// is set at the time of the call.
        /// </summary>
        public PnPClassMapCollection ClassPropertyMaps
        {
            get
            {
                return m_classPropertyMaps;
            }
            set
            {
                m_classPropertyMaps = value;
            }
        }
        public string Description
        {
            get
            {
                return m_description;
            }
            set
            {
                m_description = value;
            }
        }
        public string XmlFileName
        {
            get
            {
                return m_xmlFileName;
            }
            set
            {
                m_xmlFileName = value;
            }
        }
        /// <summary>
        /// One serializer for PnPMap is built once and shared by all instances; the static
        /// initializer runs before the class is first used.
        /// </summary>
        static XmlSerializer s_serializer = new XmlSerializer(typeof(PnPMap));
    }
    #endregion
    #region PnPClassMapCollection Class
    /// <summary>
    /// Ordered collection of class maps whose names are unique, ignoring case. XmlSerializer fills
    /// it through Add when reading XML, so a file with two maps whose names differ only by case
    /// fails to load.
    /// </summary>
    [Serializable]
    public class PnPClassMapCollection : ICollection<PnPClassMap>, IEnumerable<PnPClassMap>
    {
        /// <summary>
        /// m_items keeps insertion order for the int indexer and enumeration; m_itemMap gives
        /// case-insensitive lookup by name. Both must hold the same items at all times.
        /// </summary>
        ArrayList m_items = null;
        Dictionary<string, PnPClassMap> m_itemMap = null;

        public PnPClassMapCollection()
        {
            m_items = new ArrayList();
            m_itemMap = new Dictionary<string, PnPClassMap>(StringComparer.InvariantCultureIgnoreCase);
            m_items.Clear();
            m_itemMap.Clear();
        }
        public virtual int Count { get { return m_items.Count; } }

        /// <summary>
        /// Rejects a duplicate name, ignoring case, before touching either store, so a failed Add
        /// leaves the collection unchanged. The item is keyed by its Name at the time it is added.
        /// </summary>
        public virtual void Add(PnPClassMap item)
        {
            if (m_itemMap.ContainsKey(item.Name))
                throw new Exception("Name already exists");
            m_items.Add(item);
            m_itemMap.Add(item.Name, item);
        }

        public virtual bool IsReadOnly { get { return false; } }

        /// <summary>
        /// Matches by item equality in the list, not by name; Contains(string) checks names
        /// instead.
        /// </summary>
        public virtual bool Contains(PnPClassMap item)
        {
            return m_items.Contains(item);
        }

        public bool Contains(string name)
        {
            return m_itemMap.ContainsKey(name);
        }
        /// <summary>
        /// Removes the first item until the count reaches zero, so both stores are emptied through
        /// Remove.
        /// </summary>
        public virtual void Clear() { while (Count > 0) Remove(this[0]); }
        /// <summary>
        /// The dictionary entry is removed under the item's current Name, so this relies on the
        /// name being the one it was added with.
        /// </summary>
        public virtual bool Remove(PnPClassMap item)
        {
            if (!Contains(item))
                return false;
            m_items.Remove(item);
            m_itemMap.Remove(item.Name);
            return true;
        }

        /// <summary>
        /// Resolves the name through the dictionary first, so a name that differs only by case
        /// still removes the stored item.
        /// </summary>
        public virtual bool Remove(string name)
        {
            if (!Contains(name))
                return false;
            PnPClassMap pcm = this[name];
            m_items.Remove(pcm);
            m_itemMap.Remove(pcm.Name);
            return true;
        }
        public virtual IEnumerator<PnPClassMap> GetEnumerator() { return new PnPClassMapEnumerator(this); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }

        public virtual PnPClassMap this[int index]
        {
            get { return (PnPClassMap)m_items[index]; }
        }
        /// <summary>
        /// Throws KeyNotFoundException when no item has the name; check Contains(string) first.
        /// </summary>
        public virtual PnPClassMap this[string name]
        {
            get { return m_itemMap[name]; }
        }
        /// <summary>
        /// Requires a one-dimensional array with room for every item from startAt on; e.g. 3 items,
        /// startAt 2 and length 4 give 5 &gt; 4 and throw ArgumentException. startAt must also be
        /// below the array length, even when the collection is empty.
        /// </summary>
        public virtual void CopyTo(PnPClassMap[] arr, int startAt)
        {
            if (arr == null)
            {
                throw new ArgumentNullException();
            }
            if (startAt < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            if ((arr.Rank != 1) || (startAt >= arr.Length) || ((Count + startAt) > arr.Length))
            {
                throw new ArgumentException();
            }
            for (int i = 0; i < Count; i++)
            {
                arr[startAt + i] = this[i];
            }
        }

        /// <summary>
        /// Unlike PnPMap.ToXmlFile, this does not create a missing directory.
        /// </summary>
        public void ToXmlFile(string filename)
        {
            StreamWriter writer = new StreamWriter(filename);
            ToXmlStreamWriter(writer);
            writer.Close();
        }

        public void ToXmlStream(Stream stream)
        {
            StreamWriter writer = new StreamWriter(stream);
            ToXmlStreamWriter(writer);
        }

        public void ToXmlStreamWriter(StreamWriter writer)
        {
            // A new serializer is built on each call instead of a shared one.
            XmlSerializer s = new XmlSerializer(typeof(PnPClassMapCollection));
            s.Serialize(writer, this);
        }

        public static PnPClassMapCollection FromXmlFile(string filename)
        {
            StreamReader textReader = new StreamReader(filename);
            PnPClassMapCollection newMaps = null;
            try
            {
                newMaps = FromXmlStreamReader(textReader);
            }
            catch (Exception e)
            {
                textReader.Close();
                throw e;
            }
            textReader.Close();
            return newMaps;
        }

        /// <summary>
        /// Closing the StreamReader also closes the caller's stream.
        /// </summary>
        public static PnPClassMapCollection FromXmlStream(Stream stream)
        {
            StreamReader textReader = new StreamReader(stream);
            PnPClassMapCollection newMaps = null;
            try
            {
                newMaps = FromXmlStreamReader(textReader);
            }
            catch (Exception e)
            {
                textReader.Close();
                throw e;
            }
            textReader.Close();

            return newMaps;
        }

        public static PnPClassMapCollection FromXmlStreamReader(StreamReader reader)
        {
            XmlSerializer s = new XmlSerializer(typeof(PnPClassMapCollection));
            PnPClassMapCollection newMaps = (PnPClassMapCollection)s.Deserialize(reader);
            return newMaps;
        }
    }
    #endregion
}
