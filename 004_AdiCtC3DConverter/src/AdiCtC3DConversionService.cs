/*
 * Turns JSON part descriptions into Civil 3D content, either as parts added to a SQLite catalog or
 * as one XML part file per part record. Each JSON file is converted to XML with a fixed root
 * element. Lookups from `PartDefinition.Instance` then drive `ParseNode`, which reads each value
 * by path from a port, a record, the root or a function. Static fields carry state between calls:
 * the unit and output folders set by the first `Convert2Catalog` overload, the synonym
 * dictionaries rebuilt per family, the error list, and the HTML log writer. `InitiateLogging`
 * opens that writer and `LogTermination` closes it.
 */
using System;
using System.Xml;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;
using AdiCtC3DConverter.Model;
using System.Linq;
using Autodesk.Aec.Content;
using System.Collections;

namespace AdiCtC3DConverter
{
	/// <summary>
	/// Converts json files to CaMgdCatalog content or to xml part files.
	/// In order to convert values lookups are required and have been set up so that there is a config.xml file with all of the lookups found.
	/// </summary>
	public class AdiCtC3DConversionService
	{
		/// <summary>
		/// Collects error text from every conversion run; nothing in this class clears it, so
		/// entries pile up across calls until a caller empties the list.
		/// </summary>
		public static readonly List<string> ErrorList = new List<string>();
		/// <summary>
		/// When null or empty, `InitiateLogging` opens no writer and every log method returns at
		/// once.
		/// </summary>
		public static string LogFilePath { get; set; }

		/// <summary>
		/// Set by the first `Convert2Catalog` overload; `initFolders` and the `InitCatalogInfo`
		/// call in the other overload both read it, so it must be set before they run.
		/// </summary>
		private static string _catalogUnit = null;
		/// <summary>
		/// Reset at the start of each catalog run and set when a lateral family is converted to
		/// wye, so callers can tell the log has warnings beyond `ErrorList`.
		/// </summary>
		public static bool HasAdditionalWarnings { get; set; }

		/// <summary>
		/// Synonym maps from `FromType` to `ToType`, rebuilt for each family and handed to
		/// `Function` instances; `LogTermination` prints the material keys.
		/// </summary>
		private static Dictionary<string, string> _materialSynonymDict;
		private static Dictionary<string, string> _jointEndTypeSynonymnDict;
		
		/// <summary>
		/// Converts collection of Json paths into a single named catalogue.
		/// </summary>
		/// <param name="jsonPaths">collection of paths to json input</param>
		/// <param name="dstFolder">destination folder for Catalog</param>
		/// <param name="catalogName">final name of catalog this will be [catalogName].sqlite</param>
		/// <param name="unit">"Metric" or "Imperial"</param>
		/// <returns>true if conversion was successful</returns>
		public static bool Convert2Catalog(string[] jsonPaths, string dstFolder, string catalogName, string unit = "Metric")
		{
			// The unit is stored before `initFolders`, because the destination folder is named
			// after it.
			_catalogUnit = unit;
			initFolders(dstFolder, catalogName);
			var sqlite = Path.Combine(_destFolder, catalogName + ".sqlite");

			// Logging starts after the folders exist and before any file is read, so header and
			// per-file entries land in one HTML document.
			InitiateLogging();

			HasAdditionalWarnings = false;
			try
			{
				// The unit picks the template to copy, so "metric" and "IMPERIAL" also match; an
				// existing catalog file is reused as is and not overwritten.
				if (string.Equals(unit, "Metric", StringComparison.OrdinalIgnoreCase))
				{
					if (!File.Exists(sqlite))
						File.Copy(@".\Config\C3DContentTemplage_Metric.sqlite", sqlite);
				}
				else if (string.Equals(unit, "Imperial", StringComparison.OrdinalIgnoreCase))
				{
					if (!File.Exists(sqlite))
						File.Copy(@".\Config\C3DContentTemplage_Imperial.sqlite", sqlite);
				}
				else
				{
					// Any other unit string stops the run before the catalog is loaded or the log
					// is closed.
					return false;
				}
			}

			catch (Exception ex)
			{
				ErrorList.Add(ex.ToString());
				return false;
			}


			// From here on the catalog is filled by the path overload, which also writes the log
			// footer.
			return Convert2Catalog(jsonPaths, sqlite);
		}

		/// <summary>
		/// Output folders derived by `initFolders`; images and drawings of converted entries are
		/// copied here.
		/// </summary>
		static string _destFolder;
		static string _imageFolder;
		static string _dwgFolder;

		/// <summary>
		/// Builds `dstFolder\&lt;unit&gt;` plus `IMG` and `DWG` subfolders under
		/// `&lt;unit&gt;\&lt;catalogName&gt;`; for example "C:\out", unit "Metric" and name "Pipes"
		/// give "C:\out\Metric\Pipes\IMG".
		/// </summary>
		static void initFolders(string dstFolder, string catalogName)
		{
			_destFolder = Path.Combine(dstFolder, _catalogUnit);
			_imageFolder = Path.Combine(_destFolder, catalogName, "IMG");
			_dwgFolder = Path.Combine(_destFolder, catalogName, "DWG");

			if (!Directory.Exists(_destFolder))
				Directory.CreateDirectory(_destFolder);
			if (!Directory.Exists(_imageFolder))
				Directory.CreateDirectory(_imageFolder);
			if (!Directory.Exists(_dwgFolder))
				Directory.CreateDirectory(_dwgFolder);
		}

		/// <summary>
		/// Converts collection of Json paths into a single named catalogue.
		/// </summary>
		/// <param name="jsonPaths">collection of paths to json input</param>
		/// <param name="sqlitePath">destination file for path</param>
		/// <returns>true if conversion was successful</returns>
		public static bool Convert2Catalog(string[] jsonPaths, string sqlitePath)
		{
			CaMgdCatalog destCatalog;

			// A null catalog ends the run before any JSON is read.
			destCatalog = CaMgdCatalogService.Instance.LoadCatalog(sqlitePath);
			if (destCatalog == null)
				return false;

			foreach (string jsonPath in jsonPaths)
			{
				try
				{
					var json = File.ReadAllText(jsonPath);
					// `DeserializeXmlNode` wraps the JSON under an "ACItem" root, so later lookups
					// search by element name and treat JSON arrays as repeated elements.
					XmlDocument doc = JsonConvert.DeserializeXmlNode(json, "ACItem");

					// Writes a level-2 heading with the entry's global name and quoted URI; a
					// missing element throws, and the catch below records the failure for that
					// file alone.
					LogToFile(doc.GetElementsByTagName("GlobalName")[0].InnerText +
									" : \"" + doc.GetElementsByTagName("Uri")[0].InnerText + "\"", false, true);

					// Sibling files are copied only when the family produced at least one saved
					// part; they must share the JSON file's base name, e.g. "a.json" with "a.png"
					// and "a.dwg".
					if (DoConvert2Catalog(doc.GetElementsByTagName("EmbeddedData")[0], destCatalog))
					{
						var fileName = Path.GetFileNameWithoutExtension(jsonPath);
						var folder = Path.GetDirectoryName(jsonPath);
						var imgPath = Path.Combine(folder, fileName + ".png");
						var dwgPath = Path.Combine(folder, fileName + ".dwg");

						if (File.Exists(imgPath))
							File.Copy(imgPath, Path.Combine(_imageFolder, fileName + ".png"), true);
						else
							ErrorList.Add($"Imgage File {imgPath} not found");
						if (File.Exists(dwgPath))
							File.Copy(dwgPath, Path.Combine(_dwgFolder, fileName + ".dwg"), true);
						else
							ErrorList.Add($"Dwg File {dwgPath} not found");

					}
				}
				catch (Exception ex)
				{
					// An exception in one file, including the one rethrown by `DoConvert2Catalog`
					// after its rollback, is recorded, and the loop goes on to the next file.
					ErrorList.Add(ex.ToString());
				}
			}

			// Every run stamps the catalog with a new GUID and the unit in upper case, then
			// releases it before the log is closed.
			destCatalog.InitCatalogInfo(Guid.NewGuid().ToString(), _catalogUnit.ToUpper());
			CaMgdCatalogService.Instance.ReleaseCatalog(destCatalog);
			LogTermination();
			return true;
		}

		/// <summary>
		/// Converts the Json of an entry into xml part files.
		/// </summary>
		/// <param name="jsonPath">Json path of an entry</param>
		/// <param name="dstFolder">destination folder for xml part file</param>
		/// <param name="xmlName">name of the xml part file</param>
		/// <returns>true if conversion was successful</returns>
		public static bool Convert2Content(string jsonPath, string dstFolder, string xmlName)
		{
			// A missing destination is reported as failure; the folder is not created.
			if (!Directory.Exists(dstFolder))
			{
				return false;
			}
			try
			{
				var json = File.ReadAllText(jsonPath);
				// Here the JSON is wrapped under a "PartFamily" root, and values are read from its
				// first `EmbeddedData` element.
				XmlDocument doc = JsonConvert.DeserializeXmlNode(json, "PartFamily");

				PartDefinition definition = PartDefinition.Instance;
				if (definition == null || doc == null)
					return false;

				XmlNode rootNode = doc.GetElementsByTagName("EmbeddedData")[0];
				

				// An empty industry falls back to "WA"; otherwise it is upper-cased so it matches
				// the `PartTypeProperties` entries.
				var industry = ParseNode(definition.Industry, rootNode, rootNode);
				if (String.IsNullOrEmpty(industry))
					industry = "WA";
				else
					industry = industry.ToUpper();

				var domain = ParseNode(definition.Domain, rootNode, rootNode).ToLower();

				var partType = ParseNode(definition.PartType, rootNode, rootNode).ToLower();
				// Lateral is renamed to wye before the synonym lookup, so a `TypeMapping` entry
				// for "wye" still applies afterwards.
				if (string.Equals(partType, "lateral", StringComparison.OrdinalIgnoreCase))
				{
					partType = "wye";
				}
				if (definition.TypeMapping.Find((PartTypeSynonym p) => p.FromType == partType) is var mapping && mapping != null)
				{
					partType = mapping.ToType;
				}
				var unitType = ParseNode(definition.UnitType, rootNode, rootNode);

				// With no property set for this industry and part type, nothing is written and the
				// call fails.
				var props = definition.PartTypeProperties.Find(p => p.Industry == industry && p.PartType == partType);
				if (props == null)
					return false;

				// Attribute and enum definitions always come from the metric template, whatever
				// unit the part carries.
				CaMgdCatalog _catalog = CaMgdCatalogService.Instance.LoadCatalog(@".\Config\C3DContentTemplage_Metric.sqlite");

				var connectionPointDef = _catalog.GetConnectionPointDefinition(industry);
				var engineeringDef = _catalog.GetEngineeringDefinition(industry, partType);

				var partFamilyId = ParseNode(definition.PartFamilyId, rootNode, rootNode);

				var n = ParseNode(definition.PortCount, rootNode, rootNode);
				int.TryParse(n, out int portCount);

				// Each `PartRecords` element becomes its own `RootDocument` holding a single part,
				// serialized to its own folder.
				var records = rootNode.SelectNodes("PartRecords");
				foreach (XmlNode record in records)
				{
					RootDocument rd = new RootDocument() { Vendor = "" };

					Part newPart = new Part();

					XmlNodeList ports = record.SelectNodes("Ports");
					foreach (XmlNode port in ports)
					{
						ConnectionPoint connectionPoint = new ConnectionPoint();
						Point3d location = new Point3d();
						Vector3d direction = new Vector3d();

						connectionPoint.Direction = direction;
						connectionPoint.Location = location;

						// Both maps are rebuilt for every port so they are set before any
						// `Function` call below reads them.
						_materialSynonymDict = definition.MaterialMapping.ToDictionary(x => x.FromType, x => x.ToType);
						_jointEndTypeSynonymnDict = definition.JointEndTypeMapping.ToDictionary(x => x.FromType, x => x.ToType);

						foreach (var property in definition.ConnectorProperties)
						{
							// A connector property with no path is still added, with a null value,
							// so every configured name appears on the point.
							if (string.IsNullOrEmpty(property.XPath))
							{
								connectionPoint.Properties.Add(new Model.Property(property.Name, null));
								continue;
							}

							string propertyString = string.Empty;
							// A path such as "Position[1]" splits into "Position" and "1"; the
							// second part picks one component of a separated value.
							string[] xPathList = property.XPath.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
							propertyString = ParseNode(xPathList[0], port, rootNode);

							if (string.IsNullOrEmpty(propertyString))
								continue;

							// Enum values are only checked here; a zero index is treated as no
							// match, and the text is replaced by the configured default.
							if (property.DataType == "enum")
							{
								var attDef = connectionPointDef[property.Name];
								var enumIndex = _catalog.GetEnumIndex(attDef, propertyString);
								if (enumIndex == 0)
									propertyString = property.DefaultValue;
							}

							// Indexed values fill the point's vectors: with "," as separator and
							// value "0,5,0", index 1 gives 5. Names containing POSITION go to the
							// location; all others go to the direction.
							if (xPathList.Length > 1)
							{
								int.TryParse(xPathList[1], out int index);

								var cName = property.Name;
								var valArr = propertyString.Split(new string[] { definition.ValueSeparator }, StringSplitOptions.RemoveEmptyEntries);
								if (valArr.Length > index)
								{
									if (cName.Contains("POSITION"))
									{
										location[index] = double.Parse(valArr[index]);
									}
									else
									{
										direction[index] = double.Parse(valArr[index]);
									}
								}
							}
							else
							{

								if (property.Name == "NAME")
								{
									connectionPoint.Name = propertyString;
								}
								else
								{
									connectionPoint.Properties.Add(new Model.Property(property.Name, propertyString));
								}
							}
						}
						newPart.ConnectionPoints.Add(connectionPoint);
					}

					foreach (var property in definition.EngineeringProperties)
					{
						Model.Property p = new Model.Property(property.Name, null);

						// Plain paths are read from the record; "=:" paths are handled by the
						// branches below.
						if (!string.IsNullOrEmpty(property.XPath) && !property.XPath.StartsWith("=:"))
						{
							p.Value = ParseNode(property.XPath, record, rootNode);
							if (property.DataType == "enum")
							{
								var attDef = engineeringDef[property.Name];
								var enumIndex = _catalog.GetEnumIndex(attDef, p.Value);
								if (enumIndex == 0)
									p.Value = property.DefaultValue;
							}

						}
						else if (!string.IsNullOrEmpty(property.XPath) && property.XPath.StartsWith("=:MAP"))
						{
							// Strips the "=:MAP(" prefix and the closing bracket, so
							// "=:MAP(Material)" reads the "Material" node.
							var s = property.XPath.Substring(6, property.XPath.Length - 7);
							var value = ParseNode(s, record, rootNode);

							// Materials with no mapping get the default; joint end types with no
							// mapping keep a null value.
							if (property.Name == "ID_MATERIAL")
							{
								var material = definition.MaterialMapping.Find(q => q.FromType == value);
								if (material != null)
									p.Value = material.ToTypeString;
								else
									p.Value = property.DefaultValue;

							}
							else if (property.Name == "ID_JOINT_END_TYPE")
							{
								var jointEndType = definition.JointEndTypeMapping.Find(q => q.FromType == value);
								if (jointEndType != null)
									p.Value = jointEndType.ToType;
							}


						}
						else if (!string.IsNullOrEmpty(property.XPath) && property.XPath.StartsWith("=:QUOTE"))
						{
							// The full "=:QUOTE…" path is passed to `ParseNode`, which sees the
							// "=" prefix and evaluates it as a function.
							p.Value = ParseNode(property.XPath, record, rootNode);
						}
						else if (!string.IsNullOrEmpty(property.XPath) && property.XPath.StartsWith("=:"))
						{
							// Any other "=:" expression is a function that gets the record and
							// synonym maps, and whose result is computed from the part built so
							// far.
							Function f = Function.GetFunction(property.XPath);
							f.Accept(record, _materialSynonymDict, _jointEndTypeSynonymnDict);

							p.Value = f.Yield(newPart).AsString();
						}

						newPart.ModelProperties.Add(p);
					}

					// Part-type properties are resolved like engineering properties, but here
					// "=:QUOTE(x)" is stripped to the node name x before lookup.
					foreach (var property in props.Properties)
					{
						Model.Property p = new Model.Property(property.Name, null);

						if (!string.IsNullOrEmpty(property.XPath) && !property.XPath.StartsWith("=:"))
						{
							p.Value = ParseNode(property.XPath, record, rootNode);
							if (property.Name == "ID_TYPE")
								p.Value = p.Value.ToLower();

							if (property.DataType == "enum")
							{
								var attDef = engineeringDef[property.Name];
								var enumIndex = _catalog.GetEnumIndex(attDef, p.Value);
								if (enumIndex == 0)
									p.Value = property.DefaultValue;
							}

						}
						else if (!string.IsNullOrEmpty(property.XPath) && property.XPath.StartsWith("=:MAP"))
						{
							var s = property.XPath.Substring(6, property.XPath.Length - 7);
							var value = ParseNode(s, record, rootNode);


							if (property.Name == "ID_MATERIAL")
							{
								var material = definition.MaterialMapping.Find(q => q.FromType == value);
								if (material != null)
									p.Value = material.ToTypeString;
								else
									p.Value = property.DefaultValue;

							}
							else if (property.Name == "ID_JOINT_END_TYPE")
							{
								var jointEndType = definition.JointEndTypeMapping.Find(q => q.FromType == value);
								if (jointEndType != null)
									p.Value = jointEndType.ToType;
							}
						}
						else if (!string.IsNullOrEmpty(property.XPath) && property.XPath.StartsWith("=:QUOTE"))
						{
							// Removes the 8-character "=:QUOTE(" prefix and the trailing bracket,
							// e.g. "=:QUOTE(Size)" becomes "Size".
							var s = property.XPath.Substring(8, property.XPath.Length - 9);
							p.Value = ParseNode(s, record, rootNode);
						}
						else if (!string.IsNullOrEmpty(property.XPath) && property.XPath.StartsWith("=:"))
						{
							Function f = Function.GetFunction(property.XPath);
							f.Accept(record, _materialSynonymDict, _jointEndTypeSynonymnDict);

							p.Value = f.Yield(newPart).AsString();
						}

						newPart.ModelProperties.Add(p);
					}

					newPart.Industry = industry;
					newPart.PartType = partType;

					// `SelectSingleNode` returns null when the node is missing; the resulting
					// exception ends the whole call with false.
					newPart.PartSizeID = record.SelectSingleNode(definition.PartSizeID).InnerText;
					newPart.UnitType = unitType;

					rd.Parts.Add(newPart);

					var name = rootNode.SelectSingleNode("PartFamilyGlobalName").InnerText;
					// Quotes are dropped and slashes replaced so the size fits in a folder name,
					// e.g. `1/2"` becomes "1_2".
					var size = record.SelectSingleNode("Size").InnerText.Replace("\"", "").Replace("/", "_");
					var partFolder = Path.Combine(dstFolder, name + "_" + size);
					var path = Path.Combine(partFolder, partFamilyId + ".xml");

					// Names taken from the input must stay inside the destination, so a name or
					// size containing ".." stops the conversion.
					if (!IsInsideFolder(dstFolder, partFolder) || !IsInsideFolder(partFolder, path))
						return false;

					if (!Directory.Exists(partFolder))
						Directory.CreateDirectory(partFolder);

					XmlUtility<RootDocument>.Serialize(rd, path);
				}
			}
			catch (Exception ex)
			{
				// Any failure returns false; records already written by this call stay on disk.
				return false;
			}
			return true;
		}

		/// <summary>
		/// Compares full paths with a trailing separator so that "C:\out" does not count as
		/// containing "C:\output\x"; the match ignores case.
		/// </summary>
		private static bool IsInsideFolder(string baseFolder, string path)
		{
			var basePath = Path.GetFullPath(baseFolder);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				basePath += Path.DirectorySeparatorChar;
			return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		private static bool DoConvert2Catalog(XmlNode rootNode, CaMgdCatalog catalog)
		{
			PartDefinition definition = PartDefinition.Instance;

			if (definition == null)
				return false;

			_materialSynonymDict = definition.MaterialMapping.ToDictionary(x => x.FromType, x => x.ToType);
			_jointEndTypeSynonymnDict = definition.JointEndTypeMapping.ToDictionary(x => x.FromType, x => x.ToType);

			// Unlike `Convert2Content`, the industry is not upper-cased here.
			string industry = ParseNode(definition.Industry, rootNode, rootNode);
			if (String.IsNullOrEmpty(industry))
				industry = "WA";

			// A missing part-type node gives null, which the null-conditional keeps from throwing;
			// null then matches no property set, and the family is rejected.
			string partType = ParseNode(definition.PartType, rootNode, rootNode);
			partType = partType?.ToLower();
			if (string.Equals(partType, "lateral", StringComparison.OrdinalIgnoreCase))
			{
				partType = "wye";
				LogWarningToFile("The 'Lateral' parts have been converted to part type 'Wye', because the 'Lateral' type is not supported in Civil3D. ");
				HasAdditionalWarnings = true;
			}
			if (definition.TypeMapping.Find((PartTypeSynonym p) => p.FromType == partType) is var mapping && mapping != null)
			{
				partType = mapping.ToType;
			}

			var props = definition.PartTypeProperties.Find(p => p.Industry == industry && p.PartType == partType);
			if (props == null)
				return false;


			var partFamilyId = ParseNode(definition.PartFamilyId, rootNode, rootNode);
			// Size IDs already in the catalog for this family decide below whether each record
			// updates an existing part or inserts a new one.
			var partList = catalog.GetPartSizeIDs(industry, partType, partFamilyId);

			var n = ParseNode(definition.PortCount, rootNode, rootNode);
			int.TryParse(n, out int portCount);

			var connectionPointDef = catalog.GetConnectionPointDefinition(industry);
			var engineeringDef = catalog.GetEngineeringDefinition(industry, partType);
			var records = rootNode.SelectNodes("PartRecords");

			// Becomes true once any record saves; it decides between committing and rolling back
			// the family's change set.
			bool insert = false;

			// One change set covers all records of the family; it is closed by the commit or
			// rollback below or in the catch.
			catalog.StartNewChange();

			try
			{
				foreach (XmlNode record in records)
				{
					LogToFile(record.SelectSingleNode("PartSizeLocalName").InnerText, true);
					//Create new part
					CaMgdPart newPart = catalog.CreateNewPart(industry, partType, portCount);

					bool errorsInTheEntryFound = false;
					XmlNodeList ports = record.SelectNodes("Ports");
					int index = 0;
					foreach (XmlNode port in ports)
					{
						LogToFile("Converting Port Id : " + port.SelectSingleNode("PortId").InnerText);
						// Ports are assigned to the part's connection points in document order;
						// the part was created with `portCount` points.
						CaMgdConnectionPoint connectionPoint = newPart.ConnectionPoints[index++];

						foreach (var property in definition.ConnectorProperties)
						{
							if (string.IsNullOrEmpty(property.XPath))
								continue;

							string propertyString = string.Empty;
							string[] xPathList = property.XPath.Split(new char[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries);
							propertyString = ParseNode(xPathList[0], port, rootNode, newPart);

							// An empty value takes the default when the property is required and
							// has one; a required property with no default is logged and flags the
							// entry; optional empties are skipped.
							if (string.IsNullOrEmpty(propertyString))
							{
								if (property.Required && !string.IsNullOrEmpty(property.DefaultValue))
								{
									propertyString = property.DefaultValue;
								}
								else
								{
									if (property.Required)
									{
										LogErrorToFile($"Property '{property.Name}' is required but not found");
										errorsInTheEntryFound = true;
									}
									continue;
								}
							}

							// An indexed path stores one component when there are enough values,
							// e.g. "1,2,3" with index 2 gives "3"; otherwise it stores the whole
							// string.
							if (xPathList.Length > 1)
							{
								int.TryParse(xPathList[1], out int valueIndex);

								string[] valueStringListed = propertyString.Split(new string[] { definition.ValueSeparator }, StringSplitOptions.RemoveEmptyEntries);
								if (valueStringListed.Length > valueIndex)
									connectionPoint[property.Name] = new CaMgdContentValue(valueStringListed[valueIndex]);
								else
									connectionPoint[property.Name] = new CaMgdContentValue(propertyString);
							}
							else if (property.DataType == "enum")
							{
								// Unmatched enum text, index 0, is stored as index 1.
								var enumIndex = catalog.GetEnumIndex(connectionPointDef[property.Name], propertyString);
								connectionPoint[property.Name] = new CaMgdContentValue(enumIndex == 0 ? 1 : enumIndex);
							}
							else
							{
								connectionPoint[property.Name] = new CaMgdContentValue(propertyString);
							}
						}
					}
					foreach (var property in definition.EngineeringProperties)
					{
						if (string.IsNullOrEmpty(property.XPath))
							continue;

						// A failed required property flags the record, but the record is still
						// saved.
						if (!GetEngineeringProperty(record, rootNode, catalog, engineeringDef[property.Name], newPart, property))
						{
							errorsInTheEntryFound = true;
						}
						MatrialTypeLogger(property, rootNode);

					}

					// Checked before the part-type properties are applied, using the size the part
					// has at this point.
					var existsInList = partList.Contains(newPart.PartSize);
					foreach (var property in props.Properties)
					{
						if (!string.IsNullOrEmpty(property.XPath) && !GetEngineeringProperty(record, rootNode, catalog, engineeringDef[property.Name], newPart, property))
						{
							errorsInTheEntryFound = true;
						}
					}

					// Joint end types are turned into enum indexes only after all properties are
					// set, so "*varies*" values can be resolved from the other points.
					JointEndTypeHandler(newPart, catalog, connectionPointDef);

					//Save to DB, first param used for Part DataGUID that we don't care about
					bool result = false;
					try
					{
						// A throwing save counts as failure and is reported below; it does not end
						// the loop.
						result = existsInList ? catalog.UpdatePart(newPart) : catalog.InsertPart(ref newPart, "");
					}
					catch
					{

					}

					// Saved records with missing required values are listed as having errors;
					// failed saves are listed as failed.
					if (result)
					{
						insert = true;
						if (errorsInTheEntryFound)
							ErrorList.Add($"Part '{newPart.Description}'('{newPart.PartSize}') in part family '{newPart.PartFamilyName}' has errors");
					}
					else
						ErrorList.Add($"Part '{newPart.Description}'('{newPart.PartSize}') in part family '{newPart.PartFamilyName}' failed");
				}
			}
			catch
			{
				// A record that throws ends the family here; its change set is rolled back so it
				// does not stay open under the families that follow.
				catalog.RollbackChanges();
				throw;
			}

			// A family with no successful save leaves no partial change in the catalog.
			if (insert)
				catalog.CommitChanges();
			else
				catalog.RollbackChanges();

			return insert;
		}

		/// <summary>
		/// Resolves one engineering or part-type value and writes it to the part; returns false
		/// only when a required value is missing and there is no default, in which case the
		/// attribute is left unset.
		/// </summary>
		private static bool GetEngineeringProperty(XmlNode partRecord, XmlNode rootNode, CaMgdCatalog catalog, CaMgdPartAttributeDefinition propDef, CaMgdPart part, Property p)
		{
			var propertyString = ParseNode(p.XPath, partRecord, rootNode, part);
			//Special Case for Lateral mapping to a Wye value, issue to be resolved in the platform in the future:
			if (string.Equals(p.XPath, "@Root:PartFamilyClassName", StringComparison.OrdinalIgnoreCase) && string.Equals(propertyString, "lateral", StringComparison.OrdinalIgnoreCase))
			{
				// A lateral family class name read from the root is stored as "wye", matching the
				// part-type rename above.
				propertyString = "wye";
			}

			// An empty optional value is still written, as empty text or through the enum
			// fallback.
			if (string.IsNullOrEmpty(propertyString) && p.Required)
			{
				if (string.IsNullOrEmpty(p.DefaultValue))
				{
					LogErrorToFile($"Property '{p.Name}' is required but not found");
					return false;
				}
				propertyString = p.DefaultValue;
			}

			// Enum text is stored as its catalog index; an unknown value, index 0, becomes 1.
			if (p.DataType == "enum")
			{
				int enumIndex = catalog.GetEnumIndex(propDef, propertyString);
				if (enumIndex != 0)
					part[p.Name] = new CaMgdContentValue(enumIndex);
				else
					part[p.Name] = new CaMgdContentValue(1);
			}
			else
			{
				part[p.Name] = new CaMgdContentValue(propertyString);
			}

			return true;
		}

		private static string ParseNode(string xPath, XmlNode curNode, XmlNode rootNode, CaMgdPart part = null)
		{
			XmlNode node = curNode;
			string[] xPathList = xPath.Split(':');
			string property = xPath;

			// Only the segment right after the first colon is kept, so "@Root:A:B" reads "A".
			if (xPathList.Length > 1)
			{
				if (xPathList[0] == "@Root")
					node = rootNode;
				else if (xPathList[0] == "@Parent")
					node = curNode.ParentNode;
				else if (xPathList[0] == "=")
				{
					// Functions get the part, which may be null, and the current node with both
					// synonym maps; their result replaces any node lookup.
					Function f = Function.GetFunction(xPath);
					f.Accept(part);
					f.Accept(curNode, _materialSynonymDict, _jointEndTypeSynonymnDict);
					return f.Yield().AsString();
				}
				property = xPathList[1];
			}

			var nodeValue = node.SelectSingleNode(property);
			if (nodeValue != null)
				return nodeValue.InnerText;

			return null;
		}

		/// <summary>
		/// The first connection point whose joint end type is not "*varies*" gives the value for
		/// every point that is; if all vary, "unknown" is used. For example, "*varies*" and "bell"
		/// give "bell" on both points.
		/// </summary>
		private static void JointEndTypeHandler(CaMgdPart part, CaMgdCatalog catalog, CaMgdPartAttributeDefinitionCollection cpDef)
		{
			string jointEndType = "unknown";
			foreach (CaMgdConnectionPoint cp in part.ConnectionPoints)
			{
				var newJointEndType = cp["ID_JOINT_END_TYPE"].AsString();
				if (newJointEndType != "*varies*")
				{
					jointEndType = newJointEndType;
					break;
				}
			}

			// Every point's text is then replaced by its enum index from the connection-point
			// definition.
			foreach (CaMgdConnectionPoint cp in part.ConnectionPoints)
			{
				var jetVal = cp["ID_JOINT_END_TYPE"].AsString();
				if (jetVal == "*varies*")
				{
					jetVal = jointEndType;
				}
				LogToFile("Adding Joint End Type : " + cp["ID_JOINT_END_TYPE"].AsString());
				cp["ID_JOINT_END_TYPE"] = new CaMgdContentValue(catalog.GetEnumIndex(cpDef["ID_JOINT_END_TYPE"], jetVal));
			}

		}

		/// <summary>
		/// Writes log lines only; for ID_MATERIAL it checks the family's first Material node,
		/// lower-cased, against the material synonym keys.
		/// </summary>
		private static void MatrialTypeLogger(Property property, XmlNode rootNode)
		{
			string str = property.Name;
			if (str != "ID_MATERIAL")
				return;
			XmlNodeList xmlNodeList = rootNode.SelectNodes("Material");
			if (xmlNodeList == null || xmlNodeList.Count == 0)
				return;

			string text = xmlNodeList[0].InnerText;
			if (_materialSynonymDict.ContainsKey(text.ToLower()))
				LogToFile("Adding Successful Material Type : " + text);
			else
				LogToFile(
					$"Adding Default Value : \"asbestos cement\" for input {text}. Please look at the end for Valid Material Type");

		}

		/// <summary>
		/// Shared by all log methods; null means logging is off or has finished.
		/// </summary>
		private static TextWriter _textWriter;
		/// <summary>
		/// Opens the log file, overwriting any existing one, and writes the HTML head with error
		/// and warning styles. Access and IO failures turn logging off.
		/// </summary>
		private static void InitiateLogging()
		{
			if (string.IsNullOrEmpty(LogFilePath))
				return;

			try
			{
				_textWriter = new StreamWriter(LogFilePath);
				_textWriter.WriteLine(@"<!DOCTYPE html PUBLIC ""-//W3C//DTD XHTML 1.0 Transitional//EN"" ""http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd"">");
				_textWriter.WriteLine(@"<html xmlns=""http://www.w3.org/1999/xhtml"">");
				_textWriter.WriteLine(@"<head>");
				_textWriter.WriteLine(@"<meta http-equiv=""Content-Type"" content=""text/html; charset=utf-8"" />");
				_textWriter.WriteLine(@"<title>Log for content conversion from {0}</title>",
						Path.GetFileNameWithoutExtension(LogFilePath));
				_textWriter.WriteLine(@"<style type=""text/css"">");
				_textWriter.WriteLine(@"ul.error {color: red;}");
				_textWriter.WriteLine(@"ul.warning {color:rgba(240,180,0,255);font-weight:bold;}");
				_textWriter.WriteLine(@"ul.inside {list-style-position: inside; list-style-type: circle;}");
				_textWriter.WriteLine(@"</style>");
				_textWriter.WriteLine(@"</head>");
				_textWriter.WriteLine(@"<body>");
			}
			catch (Exception ex) when (ex is UnauthorizedAccessException || ex is IOException)
			{
				_textWriter = null;
			}
		}

		/// <summary>
		/// `head` writes a level-2 heading and `subHead` a level-4 heading; `head` wins when both
		/// are set. Other text becomes a single-item list.
		/// </summary>
		private static void LogToFile(string cc, bool subHead = false, bool head = false)
		{
			if (_textWriter == null)
				return;

			if (head)
			{
				_textWriter.WriteLine(@"<h2>");
				_textWriter.Write("Converting: {0}", cc);
				_textWriter.WriteLine(@"</h2>");
			}
			else if (subHead)
			{
				_textWriter.WriteLine(@"<h4>");
				_textWriter.Write("Converting Sub Context : {0}", cc);

				_textWriter.WriteLine(@"</h4>");
			}
			else
			{
				_textWriter.WriteLine(@"<ul>");
				_textWriter.WriteLine(@"<li>");
				_textWriter.Write(cc);
				_textWriter.WriteLine(@"</li>");
				_textWriter.WriteLine(@"</ul>");
			}
		}

		/// <summary>
		/// Writes each string as a list item, with the list tagged by `listClass` when one is
		/// given.
		/// </summary>
		private static void LogToFile(IEnumerable<string> notificationList, string listClass = null)
		{
			if (_textWriter == null)
				return;

			if (listClass == null)
				_textWriter.WriteLine(@"<ul>");
			else
				_textWriter.WriteLine(@"<ul class=""{0}"">", listClass);

			foreach (string s in notificationList)
			{
				_textWriter.WriteLine(@"<li>");
				_textWriter.Write(s);
				_textWriter.WriteLine(@"</li>");
			}
			_textWriter.WriteLine(@"</ul>");
		}

		/// <summary>
		/// A level-2 heading followed by an unstyled list.
		/// </summary>
		private static void LogToFile(string header, IEnumerable<string> notificationList)
		{
			if (_textWriter == null)
				return;

			_textWriter.WriteLine(@"<h2>");
			_textWriter.Write(header);
			_textWriter.WriteLine(@"</h2>");
			LogToFile(notificationList);
		}



		/// <summary>
		/// Error lines use the inside-error style defined in the log head.
		/// </summary>
		private static void LogErrorToFile(string error)
		{
			if (_textWriter == null)
				return;

			_textWriter.WriteLine(@"<ul class=""inside error"">");
			_textWriter.WriteLine(@"<li>");
			_textWriter.WriteLine("ERROR: " + error);
			_textWriter.WriteLine(@"</li>");
			_textWriter.WriteLine(@"</ul>");
		}

		/// <summary>
		/// Warning lines use the inside-warning style defined in the log head.
		/// </summary>
		private static void LogWarningToFile(string warning)
		{
			if (_textWriter == null)
				return;

			_textWriter.WriteLine(@"<ul class=""inside warning"">");
			_textWriter.WriteLine(@"<li>");
			_textWriter.WriteLine("WARNING: " + warning);
			_textWriter.WriteLine(@"</li>");
			_textWriter.WriteLine(@"</ul>");
		}

		/// <summary>
		/// Appends the accumulated errors, which may include errors from earlier runs, and the
		/// valid material names from the last family loaded.
		/// </summary>
		private static void LogTermination()
		{
			if (_textWriter == null)
				return;

			if (ErrorList.Count > 0)
			{
				LogToFile("Final error Logging", false, true);
				LogToFile(ErrorList, "error");
			}

			if (_materialSynonymDict != null)
				LogToFile("Valid Material Type are :", _materialSynonymDict.Keys.ToList());

			_textWriter.WriteLine(@"</body>");
			_textWriter.WriteLine(@"</html>");
			// Closing and clearing the writer means later log calls do nothing until
			// `InitiateLogging` runs again.
			_textWriter.Close();
			_textWriter = null;
		}
	}
}
