/*
 * Wraps a property dictionary as a map from string keys to occurrence entries under a part family.
 * When a key is first read, the indexer turns a raw dictionary value into a JSONOccurrence and
 * writes it back, so later reads return that same object. Keys returns a copy of the stored keys,
 * or null when there is no store.
 */
using System.Collections.Generic;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Newtonsoft.Json;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily
{
	public class JSONGeometry : SELLAVIABaseJSON
	{
		public JSONGeometry(JSONPartFamily owner, Dictionary<string, object> dict)
			: base(dict)
		{
			this.Parent = owner;

		}
		public JSONGeometry(JSONPartFamily owner)
			: this(owner, new Dictionary<string, object>())
		{
		}

		[JsonIgnore]
		public JSONPartFamily Parent { get; set; }

		public JSONOccurrence this[string key]
		{
			get
			{
				object occJson = this.GetPropertyValue(key, (object) null);

				if (occJson == null) {
					return null;
				}

				JSONOccurrence occ = occJson as JSONOccurrence;

				if (occ == null) {
					occ = new JSONOccurrence(this, occJson as Dictionary<string, object>);
					this.SetPropertyValue(key, occ, checkOwner:false);
				}

				return occ;
			}

			set { this.SetPropertyValue(key, value, checkOwner: false); }
		}

		[JsonIgnore]
		public List<string> Keys {
			get {
				if (m_props == null) {
					return null;
				}
				return new List<string>(m_props.Keys);
			}
		}
	}
}
