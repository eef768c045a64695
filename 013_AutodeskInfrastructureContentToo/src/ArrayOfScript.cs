/*
 * Holds script definitions as a list that round-trips to XML through one shared XmlSerializer, and
 * treats scripts with the same Name as the same entry. The writers turn any failure into a false
 * return, while the readers let exceptions escape. FromFile also stamps each script with the
 * file's last write time, because that time is not stored in the XML. Each Script answers the
 * content interfaces by Name and resolves its parts to templates lazily through a resolver
 * supplied by the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;

namespace Autodesk.Infrastructure.ContentTools.Storage
{
	[Serializable]
	public class ArrayOfScript : List<ArrayOfScript.Script>
	{
		/// <summary>
		/// Hides the List indexer rather than overriding it, so this bounds-tolerant behaviour
		/// applies only through an ArrayOfScript reference. Reading out of range returns null
		/// (index 3 of a 3-item list gives null), and writing out of range is silently ignored.
		/// </summary>
		public ArrayOfScript.Script this[int index]
		{
			get
			{
				if (index < 0 || index >= base.Count)
				{
					return null;
				}
				return base[index];
			}
			set
			{
				if (index < 0 || index >= base.Count)
				{
					return;
				}
				base[index] = value;
			}
		}

		/// <summary>
		/// Also hides List.Add. An item whose Name matches one already present is dropped without
		/// notice, so the first script with a given name wins.
		/// </summary>
		public void Add(ArrayOfScript.Script item)
		{
			if (!Contains(item))
			{
				base.Add(item);
			}
		}

		/// <summary>
		/// Linear scan that compares Name with ordinal, case-sensitive string equality. A null item
		/// is never contained, and two scripts that both have a null Name count as a match.
		/// </summary>
		public bool Contains(ArrayOfScript.Script item)
		{
			if (item == null)
			{
				return false;
			}
			foreach (ArrayOfScript.Script script in this)
			{
				if (script.Name == item.Name)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Contains checks the Name first, then List.Remove finds the element through
		/// Script.Equals, which also compares Name. Passing a new Script named "Pipe" therefore
		/// removes the stored one named "Pipe".
		/// </summary>
		public bool Remove(ArrayOfScript.Script item)
		{
			return this.Contains(item) && base.Remove(item);
		}

		/// <summary>
		/// Any exception is swallowed and reported as false, and whatever the serializer had
		/// already written stays in the stream.
		/// </summary>
		public bool ToStream(Stream strm)
		{
			try
			{
				ArrayOfScript._serializer.Serialize(strm, this);
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// FileMode.Create truncates an existing file before writing, so a failure part-way leaves
		/// a partial file and returns false.
		/// </summary>
		public bool ToFile(string fname)
		{
			try
			{
				using (FileStream fileStream = new FileStream(fname, FileMode.Create, FileAccess.Write))
				{
					ArrayOfScript._serializer.Serialize(fileStream, this);
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Exceptions from malformed XML propagate, and ScriptTime keeps its default value because
		/// it is not part of the XML.
		/// </summary>
		public static ArrayOfScript FromStream(Stream strm)
		{
			return ArrayOfScript._serializer.Deserialize(strm) as ArrayOfScript;
		}

		public static ArrayOfScript FromFile(string fname)
		{
			ArrayOfScript arrayOfScript;
			using (FileStream fileStream = new FileStream(fname, FileMode.Open, FileAccess.Read))
			{
				ArrayOfScript arrayOfScript2 = ArrayOfScript._serializer.Deserialize(fileStream) as ArrayOfScript;
				FileInfo fileInfo = new FileInfo(fname);
				// ScriptTime is XmlIgnore, so the file's last write time in UTC is copied onto
				// every script, and all scripts from one file share the same stamp.
				foreach (ArrayOfScript.Script script in arrayOfScript2)
				{
					script.ScriptTime = fileInfo.LastWriteTimeUtc;
				}
				arrayOfScript = arrayOfScript2;
			}
			return arrayOfScript;
		}

		private static XmlSerializer _serializer = new XmlSerializer(typeof(ArrayOfScript));

		[Serializable]
		public class Script : IGeometryTemplate, IContentItem
		{
			/// <summary>
			/// Params, ConnectionPorts, ReferencePoints and Textures start empty, while Components
			/// and Rules start null. Components gets a list only from InitAssemblyComponents or
			/// from deserialization of XML that contains it.
			/// </summary>
			public Script()
			{
				this.Params = new List<ArrayOfScript.Script.Param>();
				this.Components = null;
				this.ConnectionPorts = new List<ArrayOfScript.Script.Connection>();
				this.ReferencePoints = new List<ArrayOfScript.Script.ReferencePoint>();
				this.Textures = new List<ArrayOfScript.Script.Texture>();
			}

			public void InitAssemblyComponents()
			{
				this.Components = new List<ArrayOfScript.Script.Part>();
			}

			/// <summary>
			/// Because of DefaultValue, XmlSerializer omits an attribute whose value equals its
			/// default, so false flags, zero counts and null strings in this class are not written.
			/// </summary>
			[XmlAttribute]
			[DefaultValue(false)]
			public bool IsCustomScript { get; set; }

			[XmlAttribute]
			public string Name { get; set; }

			[XmlAttribute]
			[DefaultValue(0)]
			public int NumPorts { get; set; }

			[XmlAttribute]
			public string LengthUnit { get; set; }

			[XmlAttribute]
			[DefaultValue(0)]
			public int ConnPortNum { get; set; }

			[XmlAttribute]
			[DefaultValue(0)]
			public int ElectricalPortNum { get; set; }

			[XmlAttribute]
			[DefaultValue(0)]
			public int AssemblyPortNum { get; set; }

			[XmlAttribute]
			[DefaultValue(null)]
			public string SCESizingImg { get; set; }

			[XmlAttribute]
			[DefaultValue(null)]
			public string SizingImg { get; set; }

			[XmlAttribute]
			[DefaultValue(null)]
			public string Img { get; set; }

			[XmlAttribute]
			[DefaultValue(null)]
			public string SDesId { get; set; }

			[XmlAttribute]
			[DefaultValue(null)]
			public string LDesId { get; set; }

			/// <summary>
			/// Falls back to the long description id when no short one is set: with SDesId null and
			/// LDesId "L1", the result is "L1".
			/// </summary>
			[XmlIgnore]
			public string ShortTip
			{
				get
				{
					return this.SDesId ?? this.LDesId;
				}
			}

			[XmlIgnore]
			public string LongTip
			{
				get
				{
					return this.LDesId;
				}
			}

			/// <summary>
			/// ScriptEngine and ScriptTime exist only at runtime and are never read from or written
			/// to the XML.
			/// </summary>
			[XmlIgnore]
			public string ScriptEngine { get; set; }

			[XmlIgnore]
			public DateTime ScriptTime { get; set; }

			/// <summary>
			/// Alias of Img that the serializer ignores, so the value is written only once, as the
			/// Img attribute.
			/// </summary>
			[XmlIgnore]
			public string ThumbnailImg
			{
				get
				{
					return this.Img;
				}
				set
				{
					this.Img = value;
				}
			}

			[XmlArray]
			public List<ArrayOfScript.Script.Param> Params { get; set; }

			/// <summary>
			/// A null list writes no element, and on reading the property keeps the constructor's
			/// null. A script without components therefore stays distinct from one with an empty
			/// Components list.
			/// </summary>
			[XmlArray]
			[DefaultValue(null)]
			public List<ArrayOfScript.Script.Part> Components { get; set; }

			[XmlArray]
			[DefaultValue(null)]
			public List<ArrayOfScript.Script.Rule> Rules { get; set; }

			[XmlArray]
			[DefaultValue(null)]
			public List<ArrayOfScript.Script.Connection> ConnectionPorts { get; set; }

			[XmlArray]
			[DefaultValue(null)]
			public List<ArrayOfScript.Script.ReferencePoint> ReferencePoints { get; set; }

			[XmlArray]
			[DefaultValue(null)]
			public List<ArrayOfScript.Script.Texture> Textures { get; set; }

			/// <summary>
			/// A script equals any IGeometryTemplate with the same Name, whatever its concrete
			/// type. List.Remove and other lookups that use the default comparer rely on this.
			/// </summary>
			public override bool Equals(object other)
			{
				IGeometryTemplate geometryTemplate = other as IGeometryTemplate;
				return this == geometryTemplate || (geometryTemplate != null && object.Equals(this.Name, geometryTemplate.Name));
			}

			public override int GetHashCode()
			{
				return this.Name.GetHashCode();
			}

			/// <summary>
			/// Returns the stored Textures list itself, so callers see any later changes to it.
			/// </summary>
			public IEnumerable<ITexture> GetTextures(IResolver resolver)
			{
				return this.Textures;
			}

			/// <summary>
			/// Runs lazily, so Components is read and the resolver is called only as the sequence
			/// is enumerated, and Components must be non-null by then. Each part is looked up by
			/// the pair ("IptParametric", ShapeName), and a resolved object that is not an
			/// IGeometryTemplate is yielded as null.
			/// </summary>
			public IEnumerable<IGeometryTemplate> GetComponents(IResolver resolver)
			{
				foreach (ArrayOfScript.Script.Part part in this.Components)
				{
					KeyValuePair<string, string> key = new KeyValuePair<string, string>("IptParametric", part.ShapeName);
					yield return resolver.Resolve(key) as IGeometryTemplate;
				}
			}

			public bool WriteContentToStream(Stream targetStream)
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Builds the same kind of key pair that GetComponents gives the resolver, with
			/// "IptParametric" standing in when no ScriptEngine is set. For example, a script named
			/// "Elbow" on the default engine yields ("IptParametric", "Elbow").
			/// </summary>
			public object GetContentItemId()
			{
				return new KeyValuePair<string, string>(this.ScriptEngine ?? "IptParametric", this.Name);
			}

			/// <summary>
			/// The XmlIgnore properties below are aliases over these attributes, so each value is
			/// serialized once, under its short name.
			/// </summary>
			[Serializable]
			public class Param
			{
				[XmlAttribute]
				public string Name { get; set; }

				[XmlAttribute]
				public string Guid { get; set; }

				[XmlAttribute]
				public string Value { get; set; }

				[XmlAttribute]
				public string Type { get; set; }

				[XmlAttribute]
				public string Units { get; set; }

				[XmlAttribute]
				[DefaultValue(null)]
				public string Expression { get; set; }

				[XmlAttribute]
				[DefaultValue(false)]
				public bool Ask4Dist { get; set; }

				[XmlAttribute]
				[DefaultValue(null)]
				public string pg { get; set; }

				[XmlAttribute]
				[DefaultValue(null)]
				public string LDesId { get; set; }

				[XmlAttribute]
				[DefaultValue(null)]
				public string SDesId { get; set; }

				[XmlAttribute]
				[DefaultValue(false)]
				public bool IsReadOnly { get; set; }

				[XmlIgnore]
				public string ShortTip
				{
					get
					{
						return this.SDesId ?? this.LDesId;
					}
				}

				[XmlIgnore]
				public string LongTip
				{
					get
					{
						return this.LDesId;
					}
				}

				[XmlIgnore]
				public string ShortDesId
				{
					get
					{
						return this.SDesId;
					}
					set
					{
						this.SDesId = value;
					}
				}

				[XmlIgnore]
				public string LongDesId
				{
					get
					{
						return this.LDesId;
					}
					set
					{
						this.LDesId = value;
					}
				}

				[XmlIgnore]
				public string paramGroup
				{
					get
					{
						return this.pg;
					}
					set
					{
						this.pg = value;
					}
				}

				[XmlIgnore]
				public string ParamType
				{
					get
					{
						return this.Type;
					}
					set
					{
						this.Type = value;
					}
				}

				[XmlIgnore]
				public string DefaultValue
				{
					get
					{
						return this.Value;
					}
					set
					{
						this.Value = value;
					}
				}

				[XmlIgnore]
				public string ParamName
				{
					get
					{
						return this.Name;
					}
					set
					{
						this.Name = value;
					}
				}
			}

			[Serializable]
			public class Part
			{
				[XmlAttribute]
				public string ShapeName { get; set; }

				[XmlAttribute]
				public string Name { get; set; }

				[XmlAttribute]
				public string ShapeFileName { get; set; }

				[XmlAttribute]
				public string ShapeFileType { get; set; }

				[XmlIgnore]
				public string PartName
				{
					get
					{
						return this.Name;
					}
					set
					{
						this.Name = value;
					}
				}
			}

			[Serializable]
			public class Connection
			{
				[XmlAttribute]
				public string Name { get; set; }

				[XmlAttribute]
				public string Type { get; set; }

				[XmlAttribute]
				public string WorkPointName { get; set; }

				[XmlAttribute]
				public string WorkAxisName { get; set; }

				[XmlAttribute]
				public bool IsFlipped { get; set; }
			}

			[Serializable]
			public class ReferencePoint
			{
				[XmlAttribute]
				public int OrderNumber { get; set; }

				[XmlAttribute]
				public string Name { get; set; }

				[XmlAttribute]
				public string Description { get; set; }

				[XmlAttribute]
				public string WorkPointName { get; set; }

				[XmlAttribute]
				public bool Move { get; set; }

				[XmlAttribute]
				public bool Rotation { get; set; }

				[XmlAttribute]
				public bool Connection { get; set; }
			}

			[Serializable]
			public class Rule
			{
				[XmlAttribute]
				public string Occurrence { get; set; }

				[XmlAttribute]
				public string Parameter { get; set; }

				[XmlAttribute]
				public string Expression { get; set; }
			}

			/// <summary>
			/// A texture's identity is its FileName: Equals, GetHashCode and GetContentItemId all
			/// use it, so two textures with different Names but the same file are equal.
			/// </summary>
			[Serializable]
			public class Texture : ITexture, IContentItem
			{
				[XmlAttribute]
				public string Name { get; set; }

				[XmlAttribute]
				public string FileName { get; set; }

				public override bool Equals(object other)
				{
					ITexture texture = other as ITexture;
					return this == texture || (texture != null && object.Equals(this.FileName, texture.FileName));
				}

				public override int GetHashCode()
				{
					return this.FileName.GetHashCode();
				}

				public bool WriteContentToStream(Stream targetStream)
				{
					throw new NotSupportedException();
				}

				public object GetContentItemId()
				{
					return this.FileName;
				}
			}
		}
	}
}
