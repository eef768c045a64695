/*
 * Represents one occurrence entry held by a JSONGeometry, exposing a part family id and a
 * string-to-string map of assembly properties over the base property store. Both values are read
 * and written by key through the base property methods. On first read, AssemblyProperties converts
 * a raw dictionary from parsed JSON into a typed dictionary and stores that back in place of the
 * raw value, so later reads skip the conversion.
 */
using System.Collections.Generic;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Newtonsoft.Json;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily
{
	public class JSONOccurrence : SELLAVIABaseJSON
	{
		public JSONOccurrence(JSONGeometry owner, Dictionary<string, object> dict)
			: base(dict)
		{
			this.Owner = owner; 
		}

		public JSONOccurrence(JSONGeometry owner)
			: this(owner, new Dictionary<string, object>())
		{
		}

		/// <summary>
		/// JsonIgnore keeps the link back to the containing geometry out of the serialized output;
		/// only the stored properties are written.
		/// </summary>
		[JsonIgnore]
		public JSONGeometry Owner { get; set; }

		public string PartFamilyId {
			get {
				return this.GetPropertyValue<string>("PartFamilyId", null);
			}
			set {
				this.SetPropertyValue("PartFamilyId", value, checkOwner: false);
			}
		}

        /// <summary>
        /// A null value is left out when serializing, so an occurrence without assembly properties
        /// writes no AssemblyProperties key at all.
        /// </summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public SELLAVIASharedContent.JSONUtils.SELLAVIADictionary.SELLAVIADictionary<string, string> AssemblyProperties
        {
            get
            {

                // The stored value is either an SELLAVIADictionary set in code or a raw Dictionary from
                // JSON; anything else gives null.
                object assemblyPropertyValue = this.GetPropertyValue("AssemblyProperties", (object)null);
                if (assemblyPropertyValue == null)
                {
                    return null;
                }
                SELLAVIASharedContent.JSONUtils.SELLAVIADictionary.SELLAVIADictionary<string, string> assemblyProperties = assemblyPropertyValue as SELLAVIASharedContent.JSONUtils.SELLAVIADictionary.SELLAVIADictionary<string, string>;
                if (assemblyProperties != null)
                {
                    return assemblyProperties; //this only happens when not retrieved from JSON
                }
                else
                {   //is from JSON value
                    Dictionary<string, object> dict = assemblyPropertyValue as Dictionary<string, object>;
                    if (dict == null)
                    {
                        return null;
                    }
                    // For example, an entry Length with the integer value 12 becomes the string
                    // "12"; the keys are copied unchanged.
                    assemblyProperties = new SELLAVIASharedContent.JSONUtils.SELLAVIADictionary.SELLAVIADictionary<string, string>();
                    // Every value is flattened to its ToString() form; a null value in the JSON
                    // stays null.
                    foreach (var kvp in dict)
                    {
                        assemblyProperties.Add(kvp.Key, kvp.Value == null ? null : kvp.Value.ToString());
                    }
                    //override value
                    this.SetPropertyValue("AssemblyProperties", assemblyProperties, checkOwner: false);
                }
                // After the write-back, the next read finds the typed dictionary and returns it
                // directly, without converting again.
                return assemblyProperties;
            }
            set { this.SetPropertyValue("AssemblyProperties", value, checkOwner: false); }
        }
    }
}
