/*
 * ACItem keeps a content item's properties in the string-keyed m_props dictionary, seeded with
 * every name in m_itemPropNames, and its typed properties read and write through GetPropertyValue
 * and SetPropertyValue. ACItemDictionary wraps such a property dictionary together with the nested
 * dictionary stored under kEmbeddedData and presents both as one flat dictionary. Lookups check
 * top-level properties first and embedded data second. Adding, clearing and removing by key touch
 * only embedded data.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily
{
	public class ACItem : SELLAVIABaseJSON
	{
		public const string kGlobalName = "GlobalName";
		public const string kLocalName = "LocalName";
		public const string kLocalDescription = "LocalDescription";
		public const string kUri = "Uri";
		public const string kGalleryImage = "GalleryImage";
		public const string kContentDomain = "ContentDomain";
		public const string kContentType = "ContentType";
		public const string kCompatibleStandards = "CompatibleStandards";
		public const string kKeywords = "Keywords";
		public const string kAciSchemaVersion = "AciSchemaVersion";
		public const string kLengthUnit = "LengthUnit";
		public const string kReferences = "References";
		public const string kEmbeddedData = "EmbeddedData";
		public const string kItems = "Items";

		public const string kBridgePartCategory = "Bridge";

		public const string kGeometryParamGroups = "GeometryParamGroups";
		public const string kGeometryParamDetails = "GeometryParamDetails";

		/// <summary>
		/// Each known name first gets a null entry so the key exists before any value is set. Then
		/// the defaults are filled in: schema version "1.0", content type "Parts", an empty
		/// standards list, a keyword list holding only "Undefined", an empty references list and an
		/// empty embedded-data dictionary.
		/// </summary>
		public ACItem()
		{
			m_props = new Dictionary<string, object>();
			foreach (string name in m_itemPropNames)
				m_props.Add(name, null);

			m_props[kAciSchemaVersion] = "1.0";
			m_props[kContentType] = "Parts";
			m_props[kCompatibleStandards] = new List<string>();
			List<string> keywords = new List<string>();
			keywords.Add("Undefined");
			m_props[kKeywords] = keywords;
			m_props[kReferences] = new ArrayList();
			m_props[kEmbeddedData] = new Dictionary<string, object>();
		}

		public string GlobalName { //required
			get { return GetPropertyValue<string>(kGlobalName); }
			set { SetPropertyValue<string>(kGlobalName, value); }
		}

		public string LocalName { //required
			get { return GetPropertyValue<string>(kLocalName); }
			set { SetPropertyValue<string>(kLocalName, value); }
		}

		public string LocalDescription { //optional
			get { return GetPropertyValue<string>(kLocalDescription); }
			set { SetPropertyValue<string>(kLocalDescription, value); }
		}

		public virtual string Uri { //required
			get { return GetPropertyValue<string>(kUri); }
			set { SetPropertyValue<string>(kUri, value); }
		}

		public string GalleryImage { //optional
			get { return GetPropertyValue<string>(kGalleryImage); }
			set { SetPropertyValue<string>(kGalleryImage, value); }
		}

		public virtual string ContentDomain { //required
			get { return GetPropertyValue<string>(kContentDomain); }
			set { SetPropertyValue<string>(kContentDomain, value); }
		}

		public virtual string ContentType { //required
			get { return GetPropertyValue<string>(kContentType); }
			set { SetPropertyValue<string>(kContentType, value); }
		}

		public IList<string> CompatibleStandards { //required
			// The stored value is fetched as object and cast with as, so a value of any other type
			// comes back as null instead of throwing.
			get { return GetPropertyValue(kCompatibleStandards, (object)null) as IList<string>; }
			set { SetPropertyValue(kCompatibleStandards, value); }
		}

		public IList<string> Keywords { //optional
			get { return GetPropertyValue(kKeywords, (object)null) as IList<string>; }
			set { SetPropertyValue(kKeywords, value); }
		}

		public string AciSchemaVersion { //required
			get { return GetPropertyValue<string>(kAciSchemaVersion); }
			set { SetPropertyValue(kAciSchemaVersion, value); }
		}
		public ArrayList References { //required
			get { return GetPropertyValue(kReferences, (object)null) as ArrayList; }
			set { SetPropertyValue(kReferences, value); }
		}
		public IDictionary<string, object> EmbeddedData { //required
			get { return GetPropertyValue(kEmbeddedData, (object)null) as IDictionary<string, object>; }
			set { SetPropertyValue(kEmbeddedData, value); }
		}

		/// <summary>
		/// The constructor adds each name with Dictionary.Add, so a name repeated here would make
		/// it throw.
		/// </summary>
		protected static string[] m_itemPropNames = new string[] {
			kGlobalName, kLocalName, kLocalDescription, kUri, kGalleryImage,	// 0-4
			kContentDomain, kContentType, kCompatibleStandards, kKeywords, kAciSchemaVersion,	// 5-9
			kReferences, kEmbeddedData };	// 10-11
	}

	/// <summary>
	/// Our item out-of-the-box has a fixed number or arbitrary string-named properties. With a custom section, user can bundle
	/// any embedded data in his/her own schema. This class is to flatten the underlying container hierarchy into single dictionary.
	/// </summary>
	public class ACItemDictionary : IDictionary<string, object>
	{
		/// <summary>
		/// The caller's dictionary is kept by reference, so every write through this wrapper
		/// changes that dictionary.
		/// </summary>
		private IDictionary<string, object> m_container;

		public ACItemDictionary(IDictionary<string, object> acitemProps)
		{
			m_container = acitemProps;
		}

		#region IDictionary<string, object> Members

		IDictionary<string, object> EmbeddedData
		{
			// The indexer throws KeyNotFoundException if the container has no kEmbeddedData entry.
			// The result is null if that entry is not an IDictionary<string, object>, which makes
			// every member that uses it fail.
			get { return m_container[ACItem.kEmbeddedData] as IDictionary<string, object>; }
		}

		public void Add(string key, object value)
		{
			EmbeddedData.Add(key, value);
		}

		public bool ContainsKey(string key)
		{
			// This is also true for the kEmbeddedData key itself, because that key is a top-level
			// entry.
			return m_container.ContainsKey(key) || EmbeddedData.ContainsKey(key);
		}

		public ICollection<string> Keys
		{
			get
			{
				// Top-level keys come first, kEmbeddedData among them, then the embedded keys. A
				// name held at both levels appears twice.
				List<string> keys = new List<string>(m_container.Keys);
				keys.AddRange(EmbeddedData.Keys);
				return keys;
			}
		}

		/// <summary>
		/// Top-level entries cannot be removed by key; for them this returns false unless the same
		/// key also exists in embedded data.
		/// </summary>
		public bool Remove(string key)
		{
			return EmbeddedData.Remove(key);
		}

		public bool TryGetValue(string key, out object value)
		{
			// Because || short-circuits, the top-level value wins when a key exists at both
			// levels.
			return (m_container.TryGetValue(key, out value) || EmbeddedData.TryGetValue(key, out value));
		}

		public ICollection<object> Values
		{
			get
			{
				List<object> values = new List<object>(m_container.Values);
				values.AddRange(EmbeddedData.Values);
				return values;
			}
		}

		public object this[string key]
		{
			get
			{
				object value;
				if (!TryGetValue(key, out value))
					throw new KeyNotFoundException();
				return value;
			}
			set
			{
				// An existing top-level key is updated in place. Any other key goes into embedded
				// data, so this setter never creates a new top-level entry.
				if (m_container.ContainsKey(key))
					m_container[key] = value;
				else
					EmbeddedData[key] = value;
			}
		}

		#endregion

		#region ICollection<KeyValuePair<string,object>> Members

		public void Add(KeyValuePair<string, object> item)
		{
			EmbeddedData.Add(item);
		}

		public void Clear()
		{
			EmbeddedData.Clear();
		}

		public bool Contains(KeyValuePair<string, object> item)
		{
			return m_container.Contains(item) || EmbeddedData.Contains(item);
		}

		public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex)
		{
			m_container.CopyTo(array, arrayIndex);
			// Embedded entries follow the top-level ones, offset by the top-level count. For
			// example, with 12 top-level and 3 embedded entries and arrayIndex 0, the embedded
			// entries land at positions 12 to 14.
			EmbeddedData.CopyTo(array, arrayIndex + m_container.Count);
		}

		public int Count
		{
			// The kEmbeddedData entry is counted itself as well as through its contents.
			get { return m_container.Count + EmbeddedData.Count; }
		}

		public bool IsReadOnly { get { return false; } }

		public bool Remove(KeyValuePair<string, object> item)
		{
			// Unlike Remove(key), this overload can remove a top-level entry when both the key and
			// the value match.
			return m_container.Remove(item) || EmbeddedData.Remove(item);
		}

		#endregion

		#region IEnumerable<KeyValuePair<string,object>> Members

		/// <summary>
		/// Entries are yielded in the same order as Keys and CopyTo: top level first, then embedded
		/// data.
		/// </summary>
		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			foreach (KeyValuePair<string, object> kvp in m_container)
				yield return kvp;
			foreach (KeyValuePair<string, object> kvp in EmbeddedData)
				yield return kvp;
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
