/*
 * Describes a group of scripts for JSON storage, with three string lists that can also be read or
 * set as one comma-separated string. The string forms are JsonIgnore, so only the lists are
 * written to JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Autodesk.Infrastructure.ContentTools.Storage
{
	[Serializable]
	public class JSONScriptGroup : JSONSerial<JSONScriptGroup>
	{
		public string ScriptName { get; set; }

		public List<string> PartClass { get; set; }

		public List<string> FirstPortEndTypes { get; set; }

		public List<string> ContentDomain { get; set; }

		public string Path { get; set; }

		public string Engine { get; set; }

		[JsonIgnore]
		public string PartClassString
		{
			// A null list reads as the empty string.
			get
			{
				return string.Join(",", this.PartClass ?? JSONScriptGroup._empty);
			}
			// Splits on commas without trimming or dropping empty entries: "A,B" gives ["A","B"],
			// "A, B" keeps " B", and null or "" sets the list to null.
			set
			{
				this.PartClass = (string.IsNullOrEmpty(value) ? null : new List<string>(value.Split(new char[] { ',' })));
			}
		}

		[JsonIgnore]
		public string FirstPortEndTypesString
		{
			get
			{
				return string.Join(",", this.FirstPortEndTypes ?? JSONScriptGroup._empty);
			}
			set
			{
				this.FirstPortEndTypes = (string.IsNullOrEmpty(value) ? null : new List<string>(value.Split(new char[] { ',' })));
			}
		}

		[JsonIgnore]
		public string ContentDomainString
		{
			get
			{
				return string.Join(",", this.ContentDomain ?? JSONScriptGroup._empty);
			}
			set
			{
				this.ContentDomain = (string.IsNullOrEmpty(value) ? null : new List<string>(value.Split(new char[] { ',' })));
			}
		}

		public void AddPartClass(string clazz)
		{
			this.PartClass = this.Add(this.PartClass, clazz);
		}

		public void AddEndType(string endType)
		{
			this.FirstPortEndTypes = this.Add(this.FirstPortEndTypes, endType);
		}

		public void AddContentDomain(string domain)
		{
			this.ContentDomain = this.Add(this.ContentDomain, domain);
		}

		/// <summary>
		/// Ignores a null value, creates the list on first use and skips exact duplicates. It
		/// returns the list because a new one may have been created, which is why the callers
		/// assign the result back.
		/// </summary>
		private List<string> Add(List<string> values, string value)
		{
			if (value != null)
			{
				if (values == null)
				{
					values = new List<string>
					{
						value
					};
				}
				else if (!values.Contains(value))
				{
					values.Add(value);
				}
			}
			return values;
		}

		private static List<string> _empty = new List<string>();
	}
}
