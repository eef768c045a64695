/*
 * Reads only the top-level scalar values of a JSON object from a token stream, skipping nested
 * objects and arrays instead of deserializing the whole document. ReadNext is the single step both
 * readers use: it skips whatever lies deeper than a given depth before advancing. ReadSimpleObject
 * copies matching values onto an object's public properties through reflection, and ReadProperty
 * stops at the first matching scalar. The static overloads create and dispose a reader, which also
 * closes the reader, stream or file they were given.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.IO;
using System.Reflection;

namespace Autodesk.Infrastructure.ContentTools.Storage
{
	public class JsonPartialReader : JsonTextReader
	{
		public JsonPartialReader(TextReader strm) : base(strm)
		{
		}

		public JsonPartialReader(string fileName) : base(new DeleteableStreamReader(fileName))
		{
		}

		public bool ReadNext(int depth = -1)
		{
			if (this.TokenType == JsonToken.Comment)
			{
				base.Skip();
			}
			// A token deeper than depth is skipped whole, from its start token through the
			// matching end, before the next Read.
			if (depth >= 0 && this.Depth > depth)
			{
				base.Skip();
			}
			return this.Read();
		}

		public static bool ReadSimpleObject(string path, object o, int depth = 1)
		{
			return JsonPartialReader.ReadSimpleObject(new DeleteableStreamReader(path), o, depth);
		}

		public static bool ReadSimpleObject(TextReader strm, object o, int depth = 1)
		{
			bool result;
			using (JsonPartialReader jsonPartialReader = new JsonPartialReader(strm))
			{
				result = jsonPartialReader.ReadSimpleObject(o, depth);
			}
			return result;
		}

		public bool ReadSimpleObject(object o, int depth = 1)
		{
			Type type = o.GetType();
			// Returns true only when the first token is a StartObject and its matching EndObject
			// is reached. Depth then grows by one to cover the object's members.
			if (this.ReadNext(depth) && this.TokenType == JsonToken.StartObject)
			{
				depth++;
				while (this.ReadNext(depth))
				{
					if (this.TokenType == JsonToken.EndObject)
					{
						return true;
					}
					if (this.TokenType == JsonToken.PropertyName)
					{
						string name = ((object) this.Value).ToString();
						// Lookup is by exact, case-sensitive public property name, and an unknown
						// name has its value skipped, nested content included.
						PropertyInfo prop = type.GetProperty(name);
						if (prop == null)
						{
							base.Skip();
						}
						else if (this.ReadNext(-1) && prop != null)
						{
							switch (this.TokenType)
							{
							case JsonToken.StartObject:
							case JsonToken.StartArray:
								base.Skip();
								break;
							case JsonToken.Integer:
							case JsonToken.Float:
							case JsonToken.Boolean:
							case JsonToken.Null:
							case JsonToken.Date:
								// The reader's own value types are assigned without conversion,
								// for example Int64 for integers and Double for floats, so the
								// target property must accept that type.
								prop.SetValue(o, this.Value, null);
								break;
							case JsonToken.String:
								if (prop.PropertyType == typeof(Guid))
								{
									// A string goes into a Guid property only after parsing, which
									// throws on text that is not a Guid.
									prop.SetValue(o, new Guid((string)this.Value), null);
								}
								else
								{
									prop.SetValue(o, this.Value, null);
								}
								break;
							}
						}
					}
				}
			}
			return false;
		}

		public object ReadProperty(string name, int depth = 1)
		{
			if (this.ReadNext(depth) && this.TokenType == JsonToken.StartObject)
			{
				depth++;
				while (this.ReadNext(depth))
				{
					if (this.TokenType == JsonToken.EndObject)
					{
						break;
					}
					if (this.TokenType == JsonToken.PropertyName)
					{
						// Example: in {"a":{"x":1},"b":2}, a search for "b" skips the whole value
						// of a and returns 2 as an Int64.
						if (((object) this.Value).ToString() != name)
						{
							base.Skip();
						}
						else if (this.ReadNext(-1))
						{
							JsonToken tokenType = this.TokenType;
							if (tokenType == JsonToken.Integer || tokenType == JsonToken.Float || tokenType == JsonToken.String || tokenType == JsonToken.Boolean || tokenType == JsonToken.Null || tokenType == JsonToken.Date)
							{
								return this.Value;
							}
							// An object or array under the wanted name is skipped and the search
							// goes on, so a later scalar with the same name can still be returned.
							base.Skip();
						}
					}
				}
			}
			// Null comes back both when no scalar match exists and when the matching value is JSON
			// null.
			return null;
		}

		public static object ReadProperty(string fileName, string name, int depth = 1)
		{
			object result;
			using (JsonPartialReader jsonPartialReader = new JsonPartialReader(fileName))
			{
				result = jsonPartialReader.ReadProperty(name, depth);
			}
			return result;
		}

		public static object ReadProperty(Stream strm, string name, int depth = 1)
		{
			object result;
			using (StreamReader streamReader = new StreamReader(strm))
			{
				using (JsonPartialReader jsonPartialReader = new JsonPartialReader(streamReader))
				{
					result = jsonPartialReader.ReadProperty(name, depth);
				}
			}
			return result;
		}

		public static object ReadProperty(TextReader srdr, string name, int depth = 1)
		{
			object result;
			using (JsonPartialReader jsonPartialReader = new JsonPartialReader(srdr))
			{
				result = jsonPartialReader.ReadProperty(name, depth);
			}
			return result;
		}

		public delegate void ProcessObjectDelegate<T>(T obj, string propName, object value);
	}
}
