/*
 * Gathers the active Inventor document's data into a single ArrayOfScript entry: key parameters
 * with values rewritten in their own units, optionally the distinct component files of an assembly
 * tree, connection ports taken from the connector manager, and material-map texture files resolved
 * against asset library folders. GetParameters drives the whole path, calling addToModelParameters
 * for each parameter, ProcessComponents recursively for assemblies and GetConnectionPortNames at
 * the end. Occurrences and subassemblies whose names begin with a special prefix character are
 * left out; that character set is built once from the SpecialAssemblyPrefixKeys enum and cached in
 * static fields together with its regex. The remaining helpers translate unit strings to Inventor
 * unit enums, back again, and to coarse category names.
 */
using Autodesk.Infrastructure.ContentTools.Storage;
using Inventor;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using SyneLor;
using SyneLor.Data;
using SyneLor.Globals;
using MinoVia.AutoGenerate.Data;
using System.IO;
using Path = System.IO.Path;

namespace MinoVia.AutoGenerate.Common
{
    internal partial class CaUtils
    {
        /// <summary>
        /// Reports whether the text holds any arithmetic, comparison, logical or parenthesis
        /// character; addToModelParameters uses the result to mark a parameter read-only. A single
        /// such character is enough: "d0 * 2" and "-5 mm" both return true, while "10 mm" returns
        /// false, as does null.
        /// </summary>
        private static bool IsExpression(String value)
        {
            if (value == null) return false;
            foreach(char c in value)
            {
                switch(c)
                {
                    case '+':
                    case '-':
                    case '*':
                    case '/':
                    case '%':
                    case '^':
                    case '(':
                    case ')':
                    case '&':
                    case '|':
                    case '!':
                    case '=':
                    case '<':
                    case '>':
                        return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// Appends a script parameter for invParam only when it is a key parameter; others are
        /// ignored. The value is read in the document's internal units and rewritten in the
        /// parameter's own unit. Expression is kept only for parameters driven by others, while
        /// IsReadOnly follows IsExpression on the expression either way. Each call creates a new
        /// Guid, so adding the same parameter twice yields two entries with different ids.
        /// </summary>
        public static void addToModelParameters(List<ArrayOfScript.Script.Param> modelParameters, Parameter invParam)
        {
            // Unit conversion uses the active document's UnitsOfMeasure, not necessarily the
            // document that owns invParam.
            Document doc = CaAddInGlobals.ActiveDocument;
            var units = doc.UnitsOfMeasure;

            if (invParam.IsKey)
            {
                String invUnits = invParam.Units;
                ArrayOfScript.Script.Param param = new ArrayOfScript.Script.Param
                {
                    Name = invParam.Name,
                    Guid = Guid.NewGuid().ToString(),
                    Value = invParam.Value.ToString(),
                    LDesId = invParam.Comment,
                    Type = UnitTypeFromString(invUnits),
                    Units = invUnits,
                    Expression = invParam.DrivenBy.Count == 0 ? null : invParam.Expression,
                    IsReadOnly = IsExpression(invParam.Expression)
                };
                // The raw value of an angle is treated as radians: π/2 becomes 90 here, and in the
                // "grad" branch π/2 becomes 100.
                if (invUnits == "deg" )
                {
                    param.Value = ((double)invParam.Value * 180.0 / Math.PI).ToString();
                }
                else if (invUnits == "grad")
                {
                    param.Value = ((double)invParam.Value * 200.0 / Math.PI).ToString();
                }
                else if (invUnits == "Boolean")
                {
                    // Boolean values become "1" or "0" instead of the True/False that ToString
                    // would give.
                    param.Value = ((Boolean)invParam.Value) ? "1" : "0";
                }
                else if (String.Compare(invUnits, "text", true) != 0)
                { // keine Sonderbehandlung bei der Einheit Text nötig
                    try
                    {
                        // The database units are derived from the expression, then Value is
                        // converted from them into the parameter's units; if either call throws,
                        // the earlier Value.ToString() result stays in param.Value.
                        String baseUnits = units.GetDatabaseUnitsFromExpression(invParam.Expression, invUnits);
                        param.Value = (units.ConvertUnits((double)invParam.Value, baseUnits, invUnits)).ToString();
                    }
                    catch{ // Text etc
                    }
                }
                modelParameters.Add(param);
            }
        }

        /// <summary>
        /// Adds one Part per distinct referenced file of the assembly and of its subassemblies,
        /// keyed by file name with extension, so a file placed several times is recorded once,
        /// under the name of the first occurrence met. A null document is ignored.
        /// </summary>
        private static void ProcessComponents(AssemblyDocument doc, ref Dictionary<string, ArrayOfScript.Script.Part> listComp)
        {
            if (doc == null)
            {
                return;
            }

            ComponentOccurrences occs = doc.ComponentDefinition.Occurrences;
            foreach (ComponentOccurrence oc in occs)
            {
                // Of a pattern only the element with index 1 is kept; the other elements reference
                // the same file.
                if (oc.IsPatternElement && oc.PatternElement.Index > 1)
                {
                    continue;
                }
                // Occurrences whose name starts with a special prefix character are skipped, and
                // so is their file unless another occurrence uses it.
                if (HasSpecialAssemblyPrefix(oc.Name))
                {
                    continue;
                }

                String docPath = oc.ReferencedDocumentDescriptor.FullDocumentName;
                String fileName = Path.GetFileNameWithoutExtension(docPath);
                String fileNameExt = Path.GetFileName(docPath);
                String iPartBaseName = fileName;
                // ShapeName is the file name up to the first underscore: for "Pipe_DN50.ipt" it is
                // "Pipe", with ShapeFileName "Pipe_DN50" and ShapeFileType "ipt". A name without
                // an underscore is used whole.
                int index = iPartBaseName.IndexOf('_');
                if (index >= 0)
                {
                    iPartBaseName = iPartBaseName.Substring(0, index);
                }

                // Because of this check, reaching a subassembly more than once through the
                // recursion below adds no duplicate entries.
                if (!listComp.ContainsKey(fileNameExt))
                {
                    var comp = new ArrayOfScript.Script.Part
                    {
                        Name = oc.Name,
                        ShapeName = iPartBaseName,
                        ShapeFileName = fileName,
                        ShapeFileType = Path.GetExtension(docPath).TrimStart(new char[] { '.' }).ToLower()
                    };
                    listComp.Add(fileNameExt, comp);
                }
            }

            // rekursiv über alle enthaltenen  Dokumente gehen (AllReferencedDocuments funktioniert für Assemblies
            // nicht, d.h. in einer zweiten Baugruppenebene wurden nur die 1. Subkomponenten gefunden
            foreach (object o in doc.AllReferencedDocuments)
            {
                // Only assembly documents are descended into; other referenced documents are
                // skipped here.
                AssemblyDocument subDoc = o as AssemblyDocument;
                if (subDoc != null)
                {
                    // The check here runs on the file name, which starts with the prefix key of
                    // the occurrence it was copied for.
                    if (!HasSpecialAssemblyPrefix(Path.GetFileName(subDoc.FullDocumentName)))
                    {
                        ProcessComponents(subDoc, ref listComp);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a single Script holding the key parameters, the assembly components if requested,
        /// the connection ports and the material texture files. The active document may be a part
        /// or an assembly.
        /// </summary>
        public static ArrayOfScript GetParameters(bool isAssembly=false)
        {
            // asm is dynamic so one code path serves both part and assembly documents, each
            // exposing ComponentDefinition and AppearanceAssets.
            dynamic asm = CaAddInGlobals.ActiveDocument;
            ModelParameters modelParams = asm.ComponentDefinition.Parameters.ModelParameters;
            UserParameters  userParams  = asm.ComponentDefinition.Parameters.UserParameters;
            // Maps each asset library's internal name to the folder of its library file; a later
            // library with the same internal name replaces an earlier one. Texture file names are
            // resolved against these folders further down.
            Dictionary<String, String> libPaths = new Dictionary<string, string>();
            foreach(dynamic lib in CaAddInGlobals.Application.AssetLibraries)
            {
                AssetLibrary assetLib = lib;
                libPaths[assetLib.InternalName] = Path.GetDirectoryName(assetLib.FullFileName);
            }


            AssetsEnumerator assets = asm.AppearanceAssets;

            if (modelParams == null && userParams == null)
                return null;

            ArrayOfScript script = new ArrayOfScript();
            ArrayOfScript.Script scr = new ArrayOfScript.Script();
            script.Add(scr);

            // Model parameters are added before user parameters, and both pass through
            // addToModelParameters, so only key parameters reach scr.Params.
            foreach (Parameter invModelParam in modelParams)
            {
                addToModelParameters(scr.Params, invModelParam);
            }

            foreach (Parameter invUserParam in userParams)
            {
                addToModelParameters(scr.Params, invUserParam);
            }
            if (isAssembly)
            {
                // Components is prepared only when isAssembly is true; ProcessComponents then
                // collects the parts in a dictionary before they are copied into it.
                scr.InitAssemblyComponents();
                Dictionary<String, ArrayOfScript.Script.Part> listComp = new Dictionary<String, ArrayOfScript.Script.Part>();
                ProcessComponents(asm, ref listComp);
                
                foreach (KeyValuePair<String, ArrayOfScript.Script.Part> kvp in listComp)
                {
                    scr.Components.Add(kvp.Value);
                }
            }

            // Connection ports are read for parts and assemblies alike, with
            // CaAddInGlobals.IsAssembly deciding which document type is used.
            GetConnectionPortNames(scr);


            // Only assets that report a texture are opened; within them a colour value contributes
            // its connected texture and a texture value its own, and only material-map textures
            // are kept.
            foreach (Asset asset in assets)
            {
                if (!asset.HasTexture)
                    continue;

                foreach (AssetValue av in asset)
                {
                    AssetTexture assetTexture = null;
                    switch (av.ValueType)
                    {
                    case AssetValueTypeEnum.kAssetValueTypeColor:
                       assetTexture = ((ColorAssetValue)av).ConnectedTexture; break;
                    case AssetValueTypeEnum.kAssetValueTypeTexture:
                       assetTexture = ((TextureAssetValue)av).Value; break;
                    }
                    if (assetTexture == null)
                        continue;

                    if (assetTexture.TextureType != AssetTextureTypeEnum.kAssetTextureTypeMaterialMap)
                        continue;
                        
                    // If several "AssetLibID" strings are present the last one wins; with none,
                    // libName stays null.
                    String libName = null;
                    foreach (AssetValue avi in assetTexture)
                    {
                        if (avi.ValueType == AssetValueTypeEnum.kAssetValueTypeString && avi.Name == "AssetLibID")
                        {
                            libName = ((StringAssetValue)avi).Value;
                        }
                    }
                    // Every filename value of the texture is added and nothing is de-duplicated,
                    // so a file used by several assets appears once per use.
                    foreach (AssetValue avi in assetTexture)
                    {
                        if (avi.ValueType == AssetValueTypeEnum.kAssetValueTypeFilename)
                        {
                            String   fileName = ((FilenameAssetValue)avi).Value;
                            
                            String   libPath = null;
                            // A file name whose library is not known, or not given, stays as
                            // stored, usually a relative or bare name.
                            if (libName != null && libPaths.TryGetValue(libName, out libPath))
                            {
                                fileName = Path.Combine(libPath, fileName);
                            }
                            scr.Textures.Add(new ArrayOfScript.Script.Texture { FileName = fileName });
                        }
                    }
                }
            }
            return script;
        }

        /// <summary>
        /// True when ocName begins with one of the special prefix characters; callers pass either
        /// an occurrence name or a file name.
        /// </summary>
        public static bool HasSpecialAssemblyPrefix(string ocName)
        {
            return !string.IsNullOrEmpty(GetSpecialAssemblyPrefix(ocName));
        }

        /// <summary>
        /// Returns the matched first character as a one-character string, or an empty string when
        /// there is no match. ocName must not be null, since Regex.IsMatch throws for null input.
        /// </summary>
        public static string GetSpecialAssemblyPrefix(string ocName)
        {
           
            string prefix = (GetSpecialAssemblyPrefixKeysRegex.IsMatch(ocName) ? ocName[0].ToString() : string.Empty);

            return prefix;
        }

        /// <summary>
        /// Built on first use as a character class of the prefix keys anchored at the start, then
        /// cached in regexObj and never rebuilt.
        /// </summary>
        public static Regex GetSpecialAssemblyPrefixKeysRegex
        {
            get
            {
                if (regexObj == null)
                {
                    
                    regexObj = new Regex(
                        String.Format("^[{0}]", GetSpecialAssemblyPrefixKeysAsString),
                        RegexOptions.Multiline);
                   
                }
               

                return regexObj;
            }
        }
        private static Regex regexObj = null;

        /// <summary>
        /// Concatenates AsPrefix() for each name of SpecialAssemblyPrefixKeys; the result is cached
        /// in m_specialPrefixKeysString and recomputed only while it is empty.
        /// </summary>
        public static string GetSpecialAssemblyPrefixKeysAsString
        {
            get
            {
                if (string.IsNullOrEmpty(m_specialPrefixKeysString))
                {
                    m_specialPrefixKeysString = string.Empty;

                    foreach (string name in Enum.GetNames(typeof(SpecialAssemblyPrefixKeys)))
                    {
                        SpecialAssemblyPrefixKeys key = (SpecialAssemblyPrefixKeys)Enum.Parse(typeof(SpecialAssemblyPrefixKeys), name);
                        m_specialPrefixKeysString += key.AsPrefix();
                    }
                }
                
                return m_specialPrefixKeysString;
            }
        }
 
        /// <summary>
        /// Character-array form of the same keys, cached in m_SpecialAssemblyPrefixKeys on first
        /// use.
        /// </summary>
        public static char[] GetSpecialAssemblyPrefixKeys
        {
            get
            {
                if (m_SpecialAssemblyPrefixKeys == null)
                {
                    m_SpecialAssemblyPrefixKeys = GetSpecialAssemblyPrefixKeysAsString.ToCharArray();
                }

                return m_SpecialAssemblyPrefixKeys;
            }
        }
        private static string m_specialPrefixKeysString = null;
        private static char[] m_SpecialAssemblyPrefixKeys = null;

        /// <summary>
        /// Copies the connector's name, type, work point and axis names and flip flag into a new
        /// Connection appended to the script's ConnectionPorts.
        /// </summary>
        public static void addToWorkPoints(ArrayOfScript.Script modelParameters, CaConnector connection, WorkPoint wrkPt)
        {
            ArrayOfScript.Script.Connection param = new ArrayOfScript.Script.Connection
            {
                Name = connection.ConnectorName,
                Type = connection.ConnectorType.ToString(),
                WorkPointName = connection.WorkPointName,
                WorkAxisName = connection.WorkAxisName,
                IsFlipped = connection.ReverseNormal
            };
            modelParameters.ConnectionPorts.Add(param);
        }

        /// <summary>
        /// Emits one connection entry per connector of the active document; which WorkPoints
        /// collection is read depends on CaAddInGlobals.IsAssembly, so that flag must match the
        /// active document type.
        /// </summary>
        public static void GetConnectionPortNames(ArrayOfScript.Script script)
        {
            Document doc = CaAddInGlobals.ActiveDocument;            
            WorkPoints wpts = null;
            if (CaAddInGlobals.IsAssembly)
            {
                wpts = (doc as AssemblyDocument).ComponentDefinition.WorkPoints;
            }
            else
            {
                wpts = (doc as PartDocument).ComponentDefinition.WorkPoints;
            }
            
            if (wpts == null)
            {
                return;
            }

            foreach (KeyValuePair<String, CaConnector> kvp in CaDocumentManager.Instance[doc].ConnectorManager.Connectors)
            {
                try
                {
                    // The name indexer throws when no such work point exists; the catch then drops
                    // that connector, so only connectors with a resolvable work point reach the
                    // script.
                    WorkPoint world = wpts[kvp.Value.WorkPointName];
                    addToWorkPoints(script, kvp.Value, world);
                }
                catch (Exception)
                { // Arbeitspunkt fehlt (ungültig)
                }

            }
        }

        /// <summary>
        /// Maps a unit abbreviation, ignoring case, to the Inventor unit enum, so "MM" gives
        /// millimetres. Anything not listed, such as "m" or "yd", falls back to
        /// kDefaultDisplayLengthUnits. unitString must not be null.
        /// </summary>
        public static UnitsTypeEnum InventorUnitFromString(String unitString)
        {
            switch(unitString.ToLower())
            {
                case "cm":
                    return UnitsTypeEnum.kCentimeterLengthUnits;
                case "mm":
                    return UnitsTypeEnum.kMillimeterLengthUnits;
                case "km":
                    return UnitsTypeEnum.kKilometerLengthUnits;
                case "micron":
                    return UnitsTypeEnum.kMicrometerLengthUnits;
                case "in":
                    return UnitsTypeEnum.kInchLengthUnits;
                case "ft":
                    return UnitsTypeEnum.kFootLengthUnits;
                case "mi":
                    return UnitsTypeEnum.kMileLengthUnits;

                case "rad":
                    return UnitsTypeEnum.kRadianAngleUnits;
                case "deg":
                    return UnitsTypeEnum.kDegreeAngleUnits;
                case "grad":
                    return UnitsTypeEnum.kGradianAngleUnits;

                case "boolean":
                    return UnitsTypeEnum.kBooleanUnits;
                case "text":
                    return UnitsTypeEnum.kTextUnits;
                case "ul":
                    return UnitsTypeEnum.kUnitlessUnits;
            }

            return UnitsTypeEnum.kDefaultDisplayLengthUnits;
        }
        /// <summary>
        /// Gives short names for the listed length units and asks the application's active document
        /// for any other type. "nauticalMile" has no case in InventorUnitFromString, so it does not
        /// round-trip and comes back as the default display length unit.
        /// </summary>
        public static string StringFromInventorUnit(UnitsTypeEnum lengthUnitType)
        {
            switch (lengthUnitType)
            {
                case UnitsTypeEnum.kMillimeterLengthUnits:
                    return "mm";
                case UnitsTypeEnum.kCentimeterLengthUnits:
                    return "cm";
                case UnitsTypeEnum.kKilometerLengthUnits:
                    return "km";
                case UnitsTypeEnum.kInchLengthUnits:
                    return "in";
                case UnitsTypeEnum.kFootLengthUnits:
                    return "ft";
                case UnitsTypeEnum.kMicrometerLengthUnits:
                    return "micron";
                case UnitsTypeEnum.kMileLengthUnits:
                    return "mi";
                case UnitsTypeEnum.kNauticalMileLengthUnits:
                    return "nauticalMile";
                default:
                    return CaAddInGlobals.Application.ActiveDocument.UnitsOfMeasure.GetStringFromType((UnitsTypeEnum)lengthUnitType);
            }
        }

        /// <summary>
        /// Groups a unit string into a category name such as "LENGTH" or "PRESSURE". Matching is
        /// exact and case-sensitive, so "mPa" and "MPa" both count as pressure but "MM" is not
        /// length; an unmatched string, including null, is returned unchanged, e.g. "kg" stays
        /// "kg".
        /// </summary>
        public static string UnitTypeFromString(String unitString)
        {
            switch (unitString)
            {
                //MEASURE_LENGTH
                case "micron":
                case "mm":
                case "cm":
                case "dm":
                case "m":
                case "dam":
                case "hm":
                case "km":
                case "in":
                case "ft":
                case "yd":
                case "mi":
                case "nauticalMile":
                    return "LENGTH";
                //MEASURE_PLANE_ANGLE:
                case "deg":
                case "rad":
                case "grad":
                    return "ANGLE";
                //MEASURE_PRESSURE:
                case "mPa":
                case "Pa":
                case "kPa":
                case "MPa":

                case "mpsi":
                case "psi":
                case "kpsi":
                case "Mpsi":

                case "mksi":
                case "ksi":
                case "kksi":
                case "Mksi":
                    return "PRESSURE";
                case "kN/m":
                case "lbforce/ft":
                    return "FORCE";
                //MEASURE_AREA:
                case "mm^2":
                case "cm^2":
                case "m^2":
                case "km^2":
                case "in^2":
                case "ft^2":
                case "yd^2":
                case "mi^2":
                case "acre":
                    return "AREA";
                //MEASURE_VELOCITY:
                case "mmps":
                case "mps":
                case "kmps":
                case "Mmps":

                case "mfps":
                case "fps":
                case "kfps":
                case "Mfps":

                case "mmph":
                case "mph":
                case "kmph":
                case "Mmph":

                case "km/hr":
                case "km/min":
                case "km/s":
                case "m/hr":
                case "m/min":
                case "m/s":
                    return "VELOCITY";
                case "K":
                case "c":
                case "f":
                    return "TEMPERATURE";
                //MEASURE_VOLUME:
                case "m^3":
                case "ml":
                case "hl":
                case "l":
                case "in^3":
                case "ft^3":
                case "yd^3":
                case "fl_oz":
                case "gal":
                    return "VOLUME";
                // Matching is case-sensitive, so the host's "Boolean" is listed as well.
                case "boolean":
                case "Boolean":
                    return "BOOL";
                case "text":
                case "Text":
                    return "STRING";
            }
            return unitString;
        }
    }
}
