/*
 * Static helpers for the catalog builder, grouped by area. EnumerationUtils translates enumeration
 * values in both directions, using maps built from the active schema enumeration for the current
 * template unit and then cached. SchemaUtils lazily reads the schema configuration, chooses the
 * active schema from ConfigSchemaType and publishes it through
 * SchemaDefinition.ActualSchemaDefinition. RecentUtils reads, changes and saves the recent
 * template list, notifying the ribbon's "Recent" property each time. SizeUtils parses, orders,
 * filters and maps nominal diameters and size expressions against the current family's size data.
 * All state is static, and most paths read CurrentCatalogTemplate, so a template and family must
 * be current before these helpers are called.
 */
using System;
using System.Windows;
using System.Xml;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.JSONUtils.Config;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    // Common methods for managing enumeration values
    //
    public class EnumerationUtils
    {
        /// <summary>
        /// Cache of built lookup maps, keyed as "typeName|sizeType|unit" (a null sizeType gives an
        /// empty middle part). Each entry holds a "Convert" map and a "ConvertBack" map. The key
        /// includes the unit, so a map is only reused for the same settings.Unit.
        /// </summary>
        static System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>> m_EnumDataConvert = null;

        /// <summary>
        /// Converts a stored result value to its tooltip text through the "Convert" map; for a row
        /// with result "A" and tooltip "Alpha", "A" becomes "Alpha". The value comes back unchanged
        /// when it is null or empty, when no map exists, or when any exception is raised, including
        /// a missing key or a failure while building the map.
        /// </summary>
        public static string GetEnumConvert(string typeName, string value, string sizeType = null)
        {
            string enumValue = value;

            try
            {
                System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> convertIndex = GetEnumItems(typeName, true, sizeType);

                if (!string.IsNullOrEmpty(enumValue) && convertIndex != null)
                {
                    // The lookup uses the trimmed value, but the fallback path returns the
                    // untrimmed input, so " X " with no match comes back as " X ".
                    enumValue = convertIndex["Convert"][enumValue.Trim()];
                }
            }
            catch (Exception)
            { }

            return enumValue;
        }

        /// <summary>
        /// Does the reverse of GetEnumConvert: tooltip text goes to the result value through the
        /// "ConvertBack" map, so "Alpha" becomes "A". The no-match and failure cases return the
        /// input, as they do in GetEnumConvert.
        /// </summary>
        public static string GetEnumConvertBack(string typeName, string value, string sizeType = null)
        {
            string enumValue = value;
            string retVal = enumValue;

            try
            {
                System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> convertIndex = GetEnumItems(typeName, true, sizeType);

                if (!string.IsNullOrEmpty(enumValue) && convertIndex != null)
                {
                    retVal = convertIndex["ConvertBack"][enumValue.Trim()];
                }
            }
            catch (Exception)
            {
                // Resets the result to the input, so a failed lookup never yields a partial value.
                retVal = enumValue;
            }

            return retVal;
        }

        /// <summary>
        /// Returns the pair of lookup maps for one enumeration, building and caching them on first
        /// use. It returns null when the template has no settings or the active schema has no
        /// enumeration named typeName. Both callers here pass tooltipIsKey as true, and that flag
        /// is not part of the cache key.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> GetEnumItems(string typeName, bool tooltipIsKey = true, string sizeType = null)
        {
            // Exceptions thrown here, such as one from a missing template, are not caught in this
            // method and reach the callers' catch blocks.
            CatalogTemplateSettings settings = CurrentCatalogTemplate.Template.Settings;

            System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> retVal = null;
            string subTypeName = sizeType;
            // The cache key is built from typeName, sizeType and the template unit.
            string key = string.Format("{0}|{1}|{2}", typeName, subTypeName, settings != null ? (object)settings.Unit : null);

            // With no settings nothing is built or cached, and the result stays null.
            if (settings != null)
            {
                if (m_EnumDataConvert == null)
                {
                    m_EnumDataConvert = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>>();
                }

                // Reading ActualSchema can reload the schema and publish it when the configured
                // schema type has changed.
                Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.EnumerationDeclaration enumeration = SchemaUtils.ActualSchema.GetEnumeration(typeName);

                if (enumeration != null)
                {
                    try
                    {
                        // A cache miss raises KeyNotFoundException, and the catch block below is
                        // the path that builds the maps.
                        retVal = m_EnumDataConvert[key];
                    }
                    catch (System.Collections.Generic.KeyNotFoundException)
                    {
                        System.Collections.Generic.Dictionary<string, string> valueIndex = new System.Collections.Generic.Dictionary<string, string>();
                        System.Collections.Generic.Dictionary<string, string> nameIndex = new System.Collections.Generic.Dictionary<string, string>();
                        string dataName = null;
                        string enumName = null;

                        // Finds the result column and the tooltip column. When several columns
                        // carry a flag, the last one wins. A column flagged as a result is never
                        // taken as the tooltip column.
                        foreach (System.Collections.Generic.KeyValuePair<string, Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.BaseEnumerationDefinition> item in enumeration.EnumerationDefintion())
                        {
                            if (item.Value.isResult)
                            {
                                dataName = item.Key;
                            }
                            else if (item.Value.isToolTip)
                            {
                                enumName = item.Key;
                            }
                        }

                        // Rows are taken for this size type and the template unit, which is why
                        // the unit is part of the cache key.
                        Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.EnumerationUnitData enumUnitData = enumeration[subTypeName, settings.Unit];

                        for (int index = 0; index < enumUnitData.Count; index++)
                        {
                            string key1 = null;
                            string value1 = null;
                            Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.EnumerationDataRow dataRow = enumUnitData.Value[index] as Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.EnumerationDataRow;

                            // With tooltipIsKey, key1 is the tooltip text and value1 the result.
                            // Without a tooltip column both are the result, so the maps become
                            // identity maps.
                            if (tooltipIsKey)
                            {
                                key1 = dataRow[dataName].Value.ToString();
                                value1 = dataRow[dataName].Value.ToString();

                                if (!string.IsNullOrEmpty(enumName))
                                {
                                    key1 = dataRow[enumName].Value.ToString();
                                }
                            }
                            else
                            {
                                key1 = dataRow[dataName].Value.ToString();

                                if (!string.IsNullOrEmpty(enumName))
                                {
                                    value1 = dataRow[enumName].Value.ToString();
                                }
                            }

                            // Later rows overwrite earlier ones that share a key. For a row with
                            // result "A" and tooltip "Alpha", valueIndex gets "Alpha"→"A" and
                            // nameIndex gets "A"→"Alpha".
                            valueIndex[key1.ToString()] = value1.ToString();
                            nameIndex[value1.ToString()] = key1.ToString();
                        }

                        retVal = new System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>>();
                        // "ConvertBack" maps key1 to value1 (tooltip to result), and "Convert"
                        // maps value1 to key1 (result to tooltip).
                        retVal["ConvertBack"] = valueIndex;
                        retVal["Convert"] = nameIndex;

                        m_EnumDataConvert[key] = retVal;
                    }
                }
            }

            return retVal;
        }
    }

    // Common methods for managing JSON schema files
    //
    public class SchemaUtils
    {
        #region -- Properties --

        /// <summary>
        /// Loaded on first read from "&lt;exe file name&gt;.json" in the domain schemas folder.
        /// Exceptions are swallowed. If construction fails, the field stays null and the next read
        /// tries again. If only ReadFromFile fails, the object is kept as it stands and is not read
        /// again.
        /// </summary>
        static Autodesk.SELLAVIASharedContent.JSONUtils.Config.ConfigurationDefinition m_confSchemaDefinitions = null;
        public static Autodesk.SELLAVIASharedContent.JSONUtils.Config.ConfigurationDefinition ConfigSchemaDefinitions
        {
            get
            {
                if (m_confSchemaDefinitions == null)
                {
                    try
                    {
                        m_confSchemaDefinitions = new Autodesk.SELLAVIASharedContent.JSONUtils.Config.ConfigurationDefinition(System.IO.Path.Combine(FilePathUtils.DomainSchemasFullPath, HelperUtils.GetCurrentExeFileName(false) + ".json"));
                        m_confSchemaDefinitions.ReadFromFile(m_confSchemaDefinitions.ConfigurationDefinitionName);
                    }
                    catch (Exception)
                    { }
                }

                return m_confSchemaDefinitions;
            }
        }

        private static System.Collections.Generic.Dictionary<string, Autodesk.SELLAVIASharedContent.JSONUtils.Config.ConfigTypeDefinition> m_ConfigSchemaDomains = null;
        /// <summary>
        /// Built once, from the configured types that are enabled, or from every type when
        /// super-user mode is on at that moment. A later change of mode does not rebuild it.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, Autodesk.SELLAVIASharedContent.JSONUtils.Config.ConfigTypeDefinition> ConfigSchemaDomains
        {
            get
            {
                if (m_ConfigSchemaDomains == null)
                {
                    m_ConfigSchemaDomains = new System.Collections.Generic.Dictionary<string, ConfigTypeDefinition>();

                    foreach (System.Collections.Generic.KeyValuePair<string, Autodesk.SELLAVIASharedContent.JSONUtils.Config.ConfigTypeDefinition> kvp in ConfigSchemaDefinitions.GetTypes())
                    {
                        if (kvp.Value.IsEnabled || App.Current.IsSuperUserMode)
                        {
                            m_ConfigSchemaDomains[kvp.Key] = kvp.Value;
                        }
                    }
                }

                return m_ConfigSchemaDomains;
            }
        }

        private static string m_confSchemaType = null;
        /// <summary>
        /// Falls back to HelperUtils.kDefaultSchema until a value is set.
        /// </summary>
        public static string ConfigSchemaType
        {
            get
            {
                if (m_confSchemaType == null)
                {
                    m_confSchemaType = HelperUtils.kDefaultSchema;
                }

                return m_confSchemaType;
            }
            set
            {
                // A different type clears the active schema, which also publishes null, and drops
                // the category lists before the new type is stored. The next ActualSchema read
                // then loads the schema of the new type.
                if (value != m_confSchemaType)
                {
                    ActualSchema = null;
                    PropertiesLists.DelCatagoryList();
                }

                m_confSchemaType = value;
            }
        }

        public static Autodesk.SELLAVIASharedContent.JSONUtils.Config.ConfigTypeDefinition ConfigSchemaTypeDefinition
        {
            get
            {
                // Every derived property below (ConnectionDefinition, DefaultCategory,
                // ActualSchema) resolves through this lookup of the current type.
                Autodesk.SELLAVIASharedContent.JSONUtils.Config.ConfigTypeDefinition sTmpl = ConfigSchemaDefinitions[ConfigSchemaType];

                return sTmpl;
            }
        }

        public static string ConnectionDefinition
        {
            get
            {
                return ConfigSchemaTypeDefinition.ConnectionDefinition;
            }
        }

        public static string DefaultCategory
        {
            get
            {
                return ConfigSchemaTypeDefinition.DefaultCategory;
            }
        }

        private static Autodesk.SELLAVIASharedContent.JSONUtils.Schema.SchemaDefinition m_actualJsonSchema = null;
        /// <summary>
        /// Tracks the current type's schema. Whenever the cached schema is null or differs (by !=)
        /// from ConfigSchemaTypeDefinition.Schema, it is replaced and published again.
        /// HelperUtils.EndType is updated only when the new schema is non-null.
        /// </summary>
        public static Autodesk.SELLAVIASharedContent.JSONUtils.Schema.SchemaDefinition ActualSchema
        {
            get
            {
                if (m_actualJsonSchema == null || m_actualJsonSchema != ConfigSchemaTypeDefinition.Schema)
                {
                    m_actualJsonSchema = ConfigSchemaTypeDefinition.Schema;

                    if (m_actualJsonSchema != null)
                    {
                        HelperUtils.EndType = ConfigSchemaTypeDefinition.EndType;
                    }

                    SchemaDefinition.ActualSchemaDefinition.Set(m_actualJsonSchema);
                }

                return m_actualJsonSchema;
            }
            // The setter publishes the given value at once, null included. A null value makes the
            // next read reload from the current type.
            set
            {
                m_actualJsonSchema = value;

                SchemaDefinition.ActualSchemaDefinition.Set(m_actualJsonSchema);
            }
        }
        #endregion -- Properties --
    }

    // Common methods for managing MRU files list
    //
    public class RecentUtils
    {
        // Read recent template settings from user settings
        public CatalogBuilderStartupSettings ReadRecentTemplateSettings()
        {
            // Each call also raises the ribbon's "Recent" notification, so the methods below that
            // read and then save notify twice.
            CatalogBuilderStartupSettings settings = new CatalogBuilderStartupSettings(); // Loads previously saved entries

            CurrentCatalogTemplate.OwnerMainWindow.mwRibbon.RibbonCatalog.NotifyPropertyChanged("Recent");

            return settings;
        }

        // Write recent template settings to user settings
        public void WriteRecentTemplateSettings(CatalogBuilderStartupSettings settings)
        {
            try
            {
                // Save failures are only printed here. The methods below call Save directly, so
                // their failures reach the caller.
                settings.Save();
            }
            catch (Exception ex)
            {
                HelperUtils.PrintException(ex, true);
            }
        }

        /// <summary>
        /// Reads the saved list, adds or updates one entry, saves it, then refreshes the ribbon.
        /// This read–change–save order keeps entries written by other calls.
        /// </summary>
        public void AddRecentTemplateFile(string name, string file, string description, string schemaType,
            string modelName = null, string modelFilePath = null, bool isPosted = false)
        {
            CatalogBuilderStartupSettings startupSettings = ReadRecentTemplateSettings();

            // Set takes the schema type first, which is a different argument order from this
            // method's parameters.
            startupSettings.Set(schemaType, name, file, description, modelName, modelFilePath, isPosted);

            startupSettings.Save();

            CurrentCatalogTemplate.OwnerMainWindow.mwRibbon.RibbonCatalog.NotifyPropertyChanged("Recent");
        }

        /// <summary>
        /// Entries are matched by schema type, name and model name. Description, file and posted
        /// state do not take part in the match.
        /// </summary>
        public void RemoveRecentTemplateFile(RecentTemplate recTmpl)
        {
            CatalogBuilderStartupSettings startupSettings = ReadRecentTemplateSettings();

            startupSettings.Remove(recTmpl.SchemaType, recTmpl.Name, recTmpl.ModelName);

            startupSettings.Save();

            CurrentCatalogTemplate.OwnerMainWindow.mwRibbon.RibbonCatalog.NotifyPropertyChanged("Recent");
        }


        public void SetPosted(string name, string schemaType, string modelName = null, bool isPosted = false)
        {
            CatalogBuilderStartupSettings startupSettings = ReadRecentTemplateSettings();

            // SetPosted on the settings takes the model name first, then schema type and name,
            // which differs from this method's parameter order.
            startupSettings.SetPosted(modelName, schemaType, name, isPosted);

            startupSettings.Save();

            CurrentCatalogTemplate.OwnerMainWindow.mwRibbon.RibbonCatalog.NotifyPropertyChanged("Recent");
        }

        /// <summary>
        /// Reads a fresh copy of the saved list on every call, so each lookup sees the latest saved
        /// state.
        /// </summary>
        public RecentTemplate GetRecentTemplateDefinition(string name, string schemaType, string modelName = null)
        {
            CatalogBuilderStartupSettings startupSettings = ReadRecentTemplateSettings();

            return startupSettings.Get(schemaType, name, modelName);
        }
    }

    public class SizeUtils
    {
        /// <summary>
        /// Mapping document from DefaultNDToODMapping.xml, loaded on the first call to
        /// GetOriginalDefaultODByND and kept for the process.
        /// </summary>
        static XmlDocument S_NDToODXmlDoc = null;
        /// <summary>
        /// Formats a cell value for display. null and DBNull give an empty string, a
        /// NominalDiameter is rendered with the current family's default size map, and anything
        /// else uses ToString.
        /// </summary>
        public static string ValueToDisplayString(object val, string units)
        {
            if (val == null || val == DBNull.Value)
            {
                return string.Empty;
            }
            else if (val is NominalDiameter)
            {
                NominalDiameter nd = (NominalDiameter)val;

                // When the ND's units differ from the requested units (a case-sensitive compare),
                // its alternative ND is shown instead, but only if that alternative has units.
                // Otherwise the original ND is kept.
                if (!string.IsNullOrEmpty(units) && string.Compare(nd.Units, units) != 0)
                {
                    // Show the alternative ND
                    NominalDiameter alternativeND = nd.GetAlternativeND(null);

                    if (!string.IsNullOrEmpty(alternativeND.Units))
                    {
                        nd = alternativeND;
                    }
                }

                return nd.ToDisplayString(CurrentCatalogTemplate.CurrentFamily.DefaultSizeMap);
            }
            else
            {
                return val.ToString();
            }
        }

        /// <summary>
        /// Orders two cell values for sorting. Null values come first, and two nulls are equal.
        /// When valueType and targetType match, the values are passed on untouched and must already
        /// be of targetType. Otherwise both are parsed into targetType and compared as such. When
        /// either parse fails, their strings are compared instead. For example, string inputs "10"
        /// and "9" with target double compare as 10 &gt; 9 and return a positive value, while a
        /// string compare would put "10" first.
        /// </summary>
        public static int SortCompare(object value1, object value2, Type valueType, Type targetType, string sizeType = null)
        {
            int retVal = 0;

            if (value1 == null && value2 == null)
            {
                retVal = 0;
            }
            else if (value1 == null)
            {
                retVal = -1;
            }
            else if (value2 == null)
            {
                retVal = 1;
            }
            else
            {
                bool bCompare = false;
                bool bDone = false;
                object cmpValue1 = value1;
                object cmpValue2 = value2;

                if (valueType.Equals(targetType))
                {
                    bCompare = true;
                }
                else
                {
                    // Only string sources get this pre-check: values equal ignoring case return 0
                    // before any parsing, and an empty string sorts before a non-empty one.
                    if (valueType == typeof(string))
                    {
                        // Ensure empty strings sort before non-empty ones
                        string valueStr1 = value1.ToString();
                        string valueStr2 = value2.ToString();

                        if (string.Compare(valueStr1, valueStr2, true) == 0)
                        {
                            retVal = 0;
                            bDone = true;
                        }
                        else if (valueStr1 == string.Empty)
                        {
                            retVal = -1;
                            bDone = true;
                        }
                        else if (valueStr2 == string.Empty)
                        {
                            retVal = 1;
                            bDone = true;
                        }
                    }

                    if (!bDone)
                    {
                        if (targetType == typeof(NominalDiameter))
                        {
                            // Display strings are parsed against the current family's default size
                            // map. If either result is null, both values fall through to the
                            // string compare below.
                            NominalDiameter firstND = SizeUtils.FromSizeDisplayString(value1.ToString(), sizeType);
                            NominalDiameter secondND = SizeUtils.FromSizeDisplayString(value2.ToString(), sizeType);
                            if (!firstND.IsNull && !secondND.IsNull)
                            {
                                bCompare = true;
                                cmpValue1 = firstND;
                                cmpValue2 = secondND;
                            }
                        }
                        else if (targetType == typeof(double))
                        {
                            double fdValue, sdValue;
                            bool bfRet = double.TryParse(value1.ToString(), out fdValue);
                            bool bsRet = double.TryParse(value2.ToString(), out sdValue);
                            if (bfRet && bsRet)
                            {
                                bCompare = true;
                                cmpValue1 = fdValue;
                                cmpValue2 = sdValue;
                            }
                        }
                        else if (targetType == typeof(int))
                        {
                            int fdValue, sdValue;
                            bool bfRet = int.TryParse(value1.ToString(), out fdValue);
                            bool bsRet = int.TryParse(value2.ToString(), out sdValue);
                            if (bfRet && bsRet)
                            {
                                bCompare = true;
                                cmpValue1 = fdValue;
                                cmpValue2 = sdValue;
                            }
                        }
                    }
                }

                if (!bDone)
                {
                    if (bCompare)
                    {
                        // The typed overload is called with targetType, so it casts to the parsed
                        // type.
                        retVal = SizeUtils.SortCompare(cmpValue1, cmpValue2, targetType);
                    }
                    else
                    {
                        // This fallback is case-sensitive, unlike the equality pre-check above.
                        retVal = string.Compare(value1.ToString(), value2.ToString());
                    }
                }
            }

            return retVal;
        }


        /// <summary>
        /// Compares two values already of valueType. ND and double use CompareTo. For int, the sign
        /// of the difference gives the order, so 3 and 7 return -4. Any other type compares
        /// ToString results.
        /// </summary>
        public static int SortCompare(object value1, object value2, Type valueType)
        {
            int retVal;
            if (valueType == typeof(NominalDiameter))
            {
                NominalDiameter fdValue = (NominalDiameter)value1;
                NominalDiameter sdValue = (NominalDiameter)value2;
                retVal = fdValue.CompareTo(sdValue);
            }
            else if (valueType == typeof(double))
            {
                double fdValue = (double)value1;
                double sdValue = (double)value2;
                retVal = fdValue.CompareTo(sdValue);
            }
            else if (valueType == typeof(int))
            {
                int fdValue = (int)value1;
                int sdValue = (int)value2;
                retVal = fdValue - sdValue;
            }
            else
            {
                retVal = string.Compare(value1.ToString(), value2.ToString());
            }
            return retVal;
        }

        /// <summary>
        /// Uses "x" as the separator, as in sizes like "2x4".
        /// </summary>
        public static int SizeExpressionCompare(string sizeExpression1, string sizeExpression2, string sizeType = null)
        {
            return SizeExpressionCompare(sizeExpression1, sizeExpression2, "x", sizeType);
        }

        /// <summary>
        /// Compares multi-part size expressions one part at a time. Expressions equal ignoring case
        /// return 0. At the first pair of parts that differ, ND order is used when both parse as
        /// NDs, and a case-insensitive text compare is used otherwise. Each character in
        /// sepratorChars counts as a separator on its own.
        /// </summary>
        public static int SizeExpressionCompare(string sizeExpression1, string sizeExpression2, string sepratorChars, string sizeType = null)
        {
            bool bCompared = false;
            int retValue = 0;

            if (string.Compare(sizeExpression1, sizeExpression2, true) == 0)
            {
                retValue = 0;
                bCompared = true;
            }
            else
            {
                char[] splitter = sepratorChars.ToCharArray();

                string[] sizeArray1 = sizeExpression1.Split(splitter);
                string[] sizeArray2 = sizeExpression2.Split(splitter);

                int count = sizeArray1.Length <= sizeArray2.Length ? sizeArray1.Length : sizeArray2.Length;

                int index = 0;
                for (; index < count; index++)
                {
                    NominalDiameter nd;
                    NominalDiameter nd2;
                    try
                    {
                        nd = SizeUtils.FromSizeDisplayString(sizeArray1[index], sizeType);
                        nd2 = SizeUtils.FromSizeDisplayString(sizeArray2[index], sizeType);
                    }
                    catch (Exception)
                    {
                        // A part that throws while parsing is skipped, just as if it were equal.
                        continue;
                    }
                    if (!nd.IsNull && !nd2.IsNull)
                    {
                        // Parts that are equal as NDs (not as text) move on to the next part.
                        if (nd.Equals(nd2))
                            continue;

                        retValue = nd.CompareTo(nd2);
                        bCompared = true;
                        break;
                    }
                    else
                    {
                        int cmpValue = string.Compare(sizeArray1[index], sizeArray2[index], true);

                        if (cmpValue != 0)
                        {
                            retValue = cmpValue;
                            bCompared = true;
                            break;
                        }

                        else
                            continue;
                    }
                }

                // When every shared part is equal, index equals the shorter part count, so the
                // first expression sorts after the second only if it has more parts. "2x3" versus
                // "2x3x4" gives -1, and equal part counts also give -1.
                if (!bCompared)
                {
                    if (index < sizeArray1.Length)
                        retValue = 1;
                    else
                        retValue = -1;
                }
            }

            return retValue;
        }

        // Filter ND list with range setting
        public static System.Collections.Generic.List<NominalDiameter> GetNDRangeList(FamilySizeRange range, string sizeType = null)
        {
            System.Collections.Generic.List<NominalDiameter> retNDsList = new System.Collections.Generic.List<NominalDiameter>();

            if (!range.IsValidSizeRange)
            {
                return retNDsList;
            }

            NominalDiameter fromND = FromSizeDisplayString(range.DisplaySizeFrom, sizeType);
            NominalDiameter toND = FromSizeDisplayString(range.DisplaySizeTo, sizeType);
            // Any unit text other than "mm" is treated as English, so this never yields
            // Units.None.
            Units ndUnit = range.Unit == "mm" ? Units.Metric : Units.English;
            System.Collections.ArrayList NDArray = new System.Collections.ArrayList();

            if (range.BUseCustomSize)
            {
                // With custom sizes the list comes from the global custom ND list for this unit
                // and size type. Otherwise it comes from the family's nominal diameters, where the
                // unit only rules out Units.None.
                NDArray = StaticGlobalSetting.GetSortedCustomNDList(ndUnit, sizeType);
            }
            else
            {
                NDArray = GetSortedValidNDList(ndUnit, sizeType);
            }

            if (NDArray == null)
            {
                return retNDsList;
            }

            foreach (NominalDiameter nd in NDArray)
            {
                // Only the numeric Value is compared; units are not checked. With From "2" and To
                // "6", the NDs valued 2, 4 and 6 are kept, and 8 is dropped.
                if (nd.Value <= toND.Value && nd.Value >= fromND.Value)
                {
                    retNDsList.Add(nd);
                }
            }
            return retNDsList;
        }

        // Get valid ND list with specific unit
        public static System.Collections.Generic.List<NominalDiameter> GetValidNDList
            (Units unit)
        {
            if (unit.Equals(Units.None))
            {
                return null;
            }

            System.Collections.Generic.List<NominalDiameter> nDsList = new System.Collections.Generic.List<NominalDiameter>();

            NominalDiameterMap map = CurrentCatalogTemplate.CurrentFamily.DefaultSizeMap;

            foreach (NominalDiameterMapEntry entry in map)
            {
                NominalDiameter nd = entry.ND;

                if (!nd.IsNull)
                {
                    NominalDiameter ndAlt = nd.GetAlternativeND(null);

                    if (!ndAlt.IsNull)
                    {
                        if (unit.Equals(Units.English))
                        {
                            nDsList.Add(nd);
                        }
                        else
                        {
                            nDsList.Add(ndAlt);
                        }
                    }
                }
            }

            return nDsList;
        }

        // Get valid ND list with specific unit and sorted.
        public static System.Collections.ArrayList GetSortedValidNDList(Units unit, string sizeType = null)
        {
            if (unit.Equals(Units.None))
            {
                return null;
            }

            // Reads the family's own ND entries rather than DefaultSizeMap. The unit is used only
            // for the None check above, so the same NDs come back for any other unit.
            System.Collections.Generic.List<NominalDiameterMapEntry> mapEntries = CurrentCatalogTemplate.CurrentFamily.FamilyJSON.NominalDiameters;
            if (mapEntries == null)
                return null;

            System.Collections.ArrayList list = new System.Collections.ArrayList();

            foreach (NominalDiameterMapEntry entry in mapEntries)
            {
                // We output the ND, not the ALT ND
                list.Add(entry.ND);
            }
            ComboBoxItemCustomCompare myComparer = new ComboBoxItemCustomCompare();

            myComparer.HasAllFilter = false;
            myComparer.TargetValueType = typeof(NominalDiameter);
            myComparer.SizeType = sizeType;

            // The no-argument sort uses each element's own comparison, so it requires
            // NominalDiameter to implement IComparable and returns the NDs in their natural order.
            list.Sort();

            return list;
        }

        /// <summary>
        /// Uses the current family's default size map and non-strict matching.
        /// </summary>
        public static NominalDiameter FromSizeDisplayString(string displayName, string sizeType = null)
        {
            return FromSizeDisplayString(displayName, null, sizeType, false);
        }

        /// <summary>
        /// A null sizeMap falls back to the current family's default size map, so a current family
        /// must exist.
        /// </summary>
        public static NominalDiameter FromSizeDisplayString(string displayName, NominalDiameterMap sizeMap = null, string sizeType = null, bool mustMatch = false)
        {
            return NominalDiameter.FromDisplayString(
                sizeMap == null ? CurrentCatalogTemplate.CurrentFamily.DefaultSizeMap : sizeMap,
                displayName, sizeType, mustMatch);
        }

        /// <summary>
        /// Looks up the outside diameter text for an ND in the mapping XML, using its unit and
        /// value. When no entry matches, it returns the ND value as text. An exception returns
        /// whatever text was set before it, usually empty.
        /// </summary>
        public static string GetOriginalDefaultODByND(NominalDiameter ND)
        {
            string retVal = string.Empty;
            try
            {
                if (S_NDToODXmlDoc == null)
                {
                    // The document is cached before the file check. If the file is missing, this
                    // call returns empty, and later calls search the empty document, so they
                    // return the ND value text.
                    S_NDToODXmlDoc = new XmlDocument();

                    string cfgPath = System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "DefaultNDToODMapping.xml");
                    if (System.IO.File.Exists(cfgPath))
                    {
                        S_NDToODXmlDoc.Load(cfgPath);
                    }
                    else
                    {
                        return retVal;
                    }
                }

                // The query matches text exactly, so the value must format the same way as in the
                // file. A unit "in" and value 2 give
                // /NDToODMapping/Items[@Unit='in']/Item[@ND='2'].
                string xpathQuery = @"/NDToODMapping/Items[@Unit='" + ND.Units + @"']/Item[@ND='" + ND.Value.ToString() + @"']";

                XmlNode node = S_NDToODXmlDoc.SelectSingleNode(xpathQuery);

                if (node != null)
                {
                    retVal = node.InnerText;
                }
                else
                {
                    // With no mapped entry, the ND value itself, as text, stands in for the
                    // outside diameter.
                    retVal = ND.Value.ToString();
                }
            }
            catch (Exception)
            { }
            return retVal;
        }
    }
}
