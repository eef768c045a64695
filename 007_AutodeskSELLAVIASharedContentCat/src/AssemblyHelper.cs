using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;
using Autodesk.Infrastructure.ContentTools.Storage;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using AssemblyPropertiesClassDefinition = Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary.SELLAVIADictionary<string, Autodesk.SELLAVIASharedContent.JSONUtils.Schema.AssemblyPropertyDefinition>;
using Script = Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.Script;
using Connection = Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.Script.Connection;
using Param = Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.Script.Param;
using Part = Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.Script.Part;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// AssemblyHelper
    /// 
    /// Assembly tool related methods
    /// 
    /// </summary>
    public class AssemblyHelper
    {
        #region Private Vars

        /// <summary>
        /// Maps a raw parameter or property name to the name of the property that first defined it
        /// in the current build, e.g. "wid" -&gt; "Base_wid". A later part with the same parameter
        /// gets that mapped name as its default value, which links the two. AssemblyTool replaces
        /// it with an empty dictionary at the start of each call, before the base definition fills
        /// it.
        /// </summary>
        private static Dictionary<string, string> m_LinkableProperties = null;

        /// <summary>
        /// Largest value of script name length + 1 + occurrence key length recorded by
        /// AssemblyToolSetBaseDefinition; AssemblyTool subtracts it when computing the longest
        /// allowed definition file path. It is static and not reset in this class, so it keeps the
        /// largest value from any earlier call.
        /// </summary>
        private static int m_maxReverseSpace = 0;

        /// <summary>
        /// Number-or-unit regex, built on the first getExpressionDefiniton call from the unit list
        /// and reused afterwards, so a later change to that list is not picked up.
        /// </summary>
        private static Regex m_isNumbRegexObj = null;
        /// <summary>
        /// Separators for splitExpression; each one found becomes its own one-character token, so
        /// joining the pieces gives back the original text.
        /// </summary>
        private static Char[] m_splitExprChars = { ' ', '\t', '(', ')', '{', '}', '+', '-', '*', '/' };

        /// <summary>
        /// Matches a whole value of the form eval(...) in any letter case and captures the inner
        /// text as "formula"; used both to pick which defaults get evaluated and to extract the
        /// formula to evaluate.
        /// </summary>
        private static Regex m_evalRegexObj = new Regex(@"^eval\((?<formula>.*)\)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

        /// <summary>
        /// Upper bound from which AssemblyTool subtracts its reserves before naming the definition
        /// file.
        /// </summary>
        private const int MAX_PATH = 259;
        #endregion // Private Vars

        #region Public Methods

        /// <summary>
        /// AssemblyTool
        /// </summary>
        /// <returns></returns>
        public static string AssemblyTool(SELLAVIADictionary<string, OccurrenceContext> selectedParts, PartFamilyTemplate pFamTemplate, string basePart = null, string updateId = null)
        {

            // Return value
            string generatedFile = null;

            // Class name of the ipt we are creating
            string ClassName = pFamTemplate.ClassName;

            // Keeps the caller's id before a GUID fills updateId below: a given id names the file,
            // while a new assembly is named after its description.
            string tmpUpdateId = updateId;
        
            // If its new assembly we need a uuid
            if (string.IsNullOrEmpty(updateId))
            {
                // The GUID is written as the definition's "Id" and, through its length, also
                // shrinks the path budget computed below.
                updateId = System.Guid.NewGuid().ToString();
            }

            // Create empty parameter objects
            Dictionary<string, object> outputVal = new Dictionary<string, object>();
            // shapeVal and propertyVal are stored by reference inside outputVal by the base
            // definition, so every later step edits what finally gets written.
            Dictionary<string, object> shapeVal = new Dictionary<string, object>();
            SELLAVIADictionary<string, object> propertyVal = new SELLAVIADictionary<string, object>();

            // Must be reset before AssemblyToolSetBaseDefinition, which both reads and fills it;
            // otherwise names linked in an earlier build would become default values here.
            m_LinkableProperties = new Dictionary<string, string>();

            // Hold multiply related information
            Dictionary<string, Dictionary<string, object>> pfamdef = new Dictionary<string, Dictionary<string, object>>();

            // Multiply definitions keyed by family class name; the base definition uses them to
            // choose which shape entries go into pfamdef, and AssemblyToolAddMultiplyProperty
            // reads them again.
            SELLAVIADictionary<string, MultiplyPropertyDefinition> multProp = pFamTemplate.FamilyJSON.FamilyClassDefinition.MultiplyProperties;

            // Checking schema information for important properties
            Dictionary<string, PartClassSchema> famSchema = new Dictionary<string, PartClassSchema>();

            // Keep connections of the selected partsw
            Dictionary<string, List<Connection>> connections = new Dictionary<string, List<Connection>>();

            // Track extra paameters in assembly properties
            List<string> assemlyProperties = null;

            // Filled by the base definition with MustMirror flags keyed by assembly property key;
            // later matched against occurrence keys in shapeVal and famSchema.
            Dictionary<string, bool> mustMirrProp = null;

            // Create default parameter definition
            AssemblyToolSetBaseDefinition(selectedParts, famSchema, propertyVal, pFamTemplate, shapeVal, multProp, pfamdef, outputVal, connections, out assemlyProperties, out mustMirrProp, updateId);

            // Calculate file path with proper length
            bool lengthValid = false;
            string tmpPath = null;
            string startupPath = null;
            int removeLength = 0;
            // Has to follow the base definition, which updates m_maxReverseSpace. Example:
            // m_maxReverseSpace 30 and a 36-character GUID give 259 - 30 - 5 - 12 - 3 - 36 = 173
            // characters at most.
            int MaxLength = MAX_PATH - m_maxReverseSpace - 5 - 12 - 3 - updateId.Length;
            
            // Retries until the candidate path fits; each failed pass records how many characters
            // were over the limit.
            while (!lengthValid)
            {
                if (string.IsNullOrEmpty(tmpUpdateId))
                {
                    // Only when no id was given: the name comes from the sanitized description,
                    // which the base definition must already have stored.
                    tmpUpdateId = outputVal["Description"].ToString();
                    tmpUpdateId = FilePathUtils.SanitizeFileName(tmpUpdateId);
                }

                try
                {
                    if (removeLength > 0)
                    {
                        // Cuts the overflow from the end of the name. Example: a 180-character
                        // path against a limit of 173 removes 7 characters, and the next pass
                        // gives exactly 173, which passes because the test is strictly
                        // greater-than.
                        tmpUpdateId = tmpUpdateId.Remove(tmpUpdateId.Length - removeLength, removeLength);
                    }

                    // The definition file goes into the application's temp folder with the .IamDef
                    // extension; Trim drops any whitespace left at the ends of the shortened name.
                    tmpPath = Path.Combine(App.Current.TempPath, tmpUpdateId.Trim() + ".IamDef");
                    // A PathTooLongException raised here is handled the same way as the explicit
                    // length check below, since tmpPath is already set.
                    startupPath = Path.GetFullPath(tmpPath);
                    if (tmpPath.Length > MaxLength)
                    {
                        throw new PathTooLongException();
                    }
                    lengthValid = true;
                }
                catch (PathTooLongException)
                {
                    lengthValid = false;
                    // Recomputed from the latest path on every failure, so each retry removes only
                    // the remaining excess.
                    removeLength = (tmpPath.Length - MaxLength);
                }
            }

            // Create the file
            string tmpFileName = startupPath;

            // Runs after the base definition, which created every shape entry with MustMirror set
            // to false.
            AssemblyToolSetMustMirror(mustMirrProp, shapeVal);

            // Depends on pfamdef and on properties already collected, so it must follow the base
            // definition.
            AssemblyToolAddMultiplyProperty(pfamdef, multProp, selectedParts, propertyVal, famSchema);

            // AssemblyToolSetGroundedPart stores basePart as "GroundedPart" and returns true in
            // every case, so this block always runs; the constraint step compares occurrence keys
            // against that value.
            if (AssemblyToolSetGroundedPart(basePart, outputVal))
            {
                // Constrain may depend on some task attnetive process. Below method is used to complete the same.
                AssemblyToolAddConstrainInformation(connections, shapeVal, outputVal, famSchema, propertyVal);

                // Runs after the constraints and before the additional properties, so the eval and
                // expression phases see the linked defaults.
                AssemblyToolUpdateExtraProperties(assemlyProperties, famSchema, propertyVal);

                // Last property step: evaluates eval(...) defaults, adds calculated mirror
                // properties and applies the family's own expressions.
                AssemblyToolAddAdditionalProperties(pFamTemplate, famSchema, mustMirrProp, propertyVal);


                // tmpFileName already equals startupPath here; the extension check is
                // case-insensitive, so ".IamDef" is appended only if it is somehow missing.
                if (string.IsNullOrEmpty(tmpFileName))
                {
                    tmpFileName = startupPath;
                }
                else if (!Path.GetExtension(tmpFileName).ToLower().EndsWith((".IamDef").ToLower()))
                {
                    tmpFileName += ".IamDef";
                }
                

                // Sort the property collection
                propertyVal.Sort();

                // The whole outputVal tree, including the shape and property maps edited above, is
                // serialized into the file; FilePath is then used for both the worker call and the
                // _Done lookup.
                SELLAVIABaseJSON tmpDocumentDecription = new SELLAVIABaseJSON(outputVal);
                tmpDocumentDecription.WriteToFile(Path.GetFullPath(tmpFileName), outputVal);
                CatalogTemplate tmpCatalog = pFamTemplate.Parent;
                // Only a family attached to a catalog is saved and sent to the geometry worker;
                // the worker's return value is not used, and what follows depends only on the
                // _Done file.
                if (tmpCatalog != null)
                {
                    pFamTemplate.Save(true, true);
                    // Passes the definition path, the family Guid and the catalog drafts library
                    // path; the family is saved just before this call.
                    dynamic result = GeometryWorker.Instance.CreateAssemblyTemplate(tmpDocumentDecription.FilePath, null, pFamTemplate.Guid, tmpCatalog.CatalogDraftsLibraryPath);
                }
                // The completion file is the definition path with "_Done" appended; its Properties
                // hold the generated "AssemblyFileName".
                string tmpDoneFile = tmpDocumentDecription.FilePath + "_Done";
                if (System.IO.File.Exists(tmpDoneFile))
                {
                    tmpDocumentDecription = new SELLAVIABaseJSON();
                    tmpDocumentDecription.ReadFromFile(tmpDoneFile);

                    generatedFile = ((IDictionary<string, object>)tmpDocumentDecription.Properties)["AssemblyFileName"].ToString();

                    if (System.IO.File.Exists(generatedFile))
                    {
                        // When the generated file exists, the return value becomes SetGeometry's
                        // result instead of the path. If the file is missing, the path itself is
                        // returned, and with no _Done file the result is null.
                        generatedFile = SetGeometry(generatedFile, ClassName);
                    }
                }
            }

            return generatedFile;
        }

        /// <summary>
        /// Creates the skeleton of the definition. outputVal gets the unit, shape map,
        /// grounded-part slot, property map and description. Each selected occurrence adds a shape
        /// entry and one prefixed property per script parameter, and its connection ports and class
        /// schema are stored under the occurrence key for later steps. Parameter expressions are
        /// resolved in a second pass once every property exists. The '+' assembly property names
        /// and the ':MustMirror' flags are returned through the out parameters.
        /// </summary>
        private static void AssemblyToolSetBaseDefinition(SELLAVIADictionary<string, OccurrenceContext> selectedParts, Dictionary<string, PartClassSchema> famSchema, SELLAVIADictionary<string, object> propertyVal, PartFamilyTemplate pFamTemplate, Dictionary<string, object> shapeVal, SELLAVIADictionary<string, MultiplyPropertyDefinition> multProp, Dictionary<string, Dictionary<string, object>> pfamdef, Dictionary<string, object> outputVal, Dictionary<string, List<Connection>> connections, out List<string> assemlyProperties, out Dictionary<string, bool> mustMirrProp, string updateId = null)
        {
            // Stays null when no family declares a '+' assembly property;
            // AssemblyToolUpdateExtraProperties checks for that.
            assemlyProperties = null;

            mustMirrProp = new Dictionary<string, bool>();

            // The family's own unit wins; otherwise the current catalog template's setting is
            // used.
            outputVal["LengthUnit"] = pFamTemplate.Unit != null ? pFamTemplate.Unit : CurrentCatalogTemplate.Template.Settings.Unit;
            outputVal["Shapes"] = shapeVal;
            outputVal["GroundedPart"] = null;
            outputVal["Properties"] = propertyVal;

            // Extent properties from global size properties
            if (pFamTemplate.FamilyJSON.GlobalSizeProperties != null && pFamTemplate.FamilyJSON.GlobalSizeProperties.Count > 0)
            {
                // Global size properties are added unprefixed and before the part parameters, so a
                // part parameter with the same name gets the plain name as its default through
                // m_LinkableProperties.
                foreach (string tmpPName in pFamTemplate.FamilyJSON.GlobalSizeProperties)
                {
                    PropertyDescription tmpDesc = pFamTemplate.FamilyPropertyDescriptions[tmpPName];

                    // Names already present and those not flagged isAssemblyParameter are skipped.
                    if (!propertyVal.ContainsKey(tmpPName) && tmpDesc.isAssemblyParameter)
                    {
                        Dictionary<string, object> PropDefinition = new Dictionary<string, object>();

                        string unitType = null;
                        if (!string.IsNullOrEmpty(tmpDesc.UnitType))
                        {
                            // UnitType names another family property whose value is the unit;
                            // GetInternalGeometryFieldType uses it to choose LENGTH over ANGLE for
                            // doubles.
                            unitType = pFamTemplate.FamilyJSON.GetPropertyValue<string>(tmpDesc.UnitType, null);
                        }
                        PropDefinition["Type"] = GetInternalGeometryFieldType(tmpDesc.FieldType, unitType);

                        if (m_LinkableProperties.ContainsKey(tmpPName))
                        {
                            PropDefinition["DefaultValue"] = m_LinkableProperties[tmpPName];
                        }
                        else
                        {
                            PropDefinition["DefaultValue"] = tmpDesc.DefaultValue;
                            m_LinkableProperties[tmpPName] = tmpPName;
                        }

                        PropDefinition["Description"] = tmpDesc.DisplayName;
                        // Every property created by the base definition is a key property; only
                        // the calculated mirror properties get false.
                        PropDefinition["IsKey"] = true;
                        propertyVal[tmpPName] = PropDefinition;
                    }
                }
            }

            string tmpDescription = null;
            // Prefixed property name -> raw script expression, resolved after every occurrence has
            // added its properties.
            Dictionary<string, string> tmpExpression = new Dictionary<string, string>();
            // Take the properties from the catalog/Stage/Work directory based on 
            // which ever is most recent
            foreach (KeyValuePair<string, OccurrenceContext> iocpair in selectedParts)
            {
                PartFamilyTemplate tmpFamTemplate = iocpair.Value.Family;
                Dictionary<string, object> subpartVal = new Dictionary<string, object>();

                // Get Script Information
                string tmpGraphicName = tmpFamTemplate.GraphicName;

                // The script found by the family's graphic name supplies the ports, parameters,
                // description id and shape name used below.
                Script outScript = Autodesk.Infrastructure.ContentTools.Storage.GeometryTemplateManager.Instance.FindInventorScript(tmpGraphicName);
                string classKey = iocpair.Key;
                // Keyed by occurrence name (e.g. "Part2:1"), the same key used in shapeVal and
                // famSchema, which the constraint and cut-out steps rely on.
                connections[classKey] = outScript.ConnectionPorts;
                famSchema[classKey] = tmpFamTemplate.FamilyJSON.FamilyClassDefinition;

                Dictionary<string, object> tmpDic = new Dictionary<string, object>();

                // Add all the the parameters as part of this assembly
                foreach (Param tmpParam in outScript.Params)
                {
                    // Example: occurrence "Base" and parameter "wid" give "Base_wid".
                    string PName = getParamName(classKey, tmpParam.ParamName);

                    if (!propertyVal.ContainsKey(PName))
                    {
                        Dictionary<string, object> PropDefinition = new Dictionary<string, object>();
                        PropDefinition["Type"] = tmpParam.ParamType;
                        // Example: if "Base" defined "wid" first with default "0.5 in", then
                        // "Part2_wid" gets "Base_wid" as its default instead of its own value,
                        // tying it to the base part.
                        if (m_LinkableProperties.ContainsKey(tmpParam.ParamName))
                        {
                            PropDefinition["DefaultValue"] = m_LinkableProperties[tmpParam.ParamName];
                        }
                        else
                        {
                            PropDefinition["DefaultValue"] = tmpParam.DefaultValue;
                            // The first definer is recorded, so every later occurrence with this
                            // parameter points at this property.
                            m_LinkableProperties[tmpParam.ParamName] = PName;
                        }
                        PropDefinition["Description"] = tmpParam.LongTip;
                        PropDefinition["IsKey"] = true;


                        if (!string.IsNullOrEmpty(tmpParam.Expression))
                        {
                            tmpExpression[PName] = tmpParam.Expression;
                        }

                        propertyVal[PName] = PropDefinition;
                    }

                    // Maps the script's own parameter name to the assembly property that drives it
                    // for this shape.
                    tmpDic[tmpParam.ParamName] = getParamName(classKey, tmpParam.ParamName);

                }

                // Descriptions of all occurrences are joined with " & ", e.g. "A & B", and later
                // used to name the file when no id is given.
                if (string.IsNullOrEmpty(tmpDescription))
                {
                    tmpDescription = outScript.LDesId;
                }
                else
                {
                    tmpDescription += " & " + outScript.LDesId;
                }

                // Add properties defined under assembly properties of a given family
                AssemblyPropertiesClassDefinition apDef = tmpFamTemplate.FamilyJSON.FamilyClassDefinition.AssemblyProperties;
                if (apDef != null && apDef.Count > 0)
                {
                    foreach (KeyValuePair<string, AssemblyPropertyDefinition> asmPropKey in apDef)
                    {
                        foreach (KeyValuePair<string, PropertyDescription> pDescKey in asmPropKey.Value.Properties)
                        {
                            // Keys starting with "+" declare extra assembly-level properties under
                            // their unprefixed Name; a ":MustMirror" key carries the mirror flag
                            // for the enclosing entry; other keys are ignored here.
                            if (pDescKey.Key.StartsWith("+"))
                            {
                                Dictionary<string, object> PropDefinition = new Dictionary<string, object>();
                                PropDefinition["Type"] = pDescKey.Value.GeoFieldType;

                                if (m_LinkableProperties.ContainsKey(pDescKey.Value.Name))
                                {
                                    PropDefinition["DefaultValue"] = m_LinkableProperties[pDescKey.Value.Name];
                                }
                                else
                                {
                                    PropDefinition["DefaultValue"] = pDescKey.Value.DefaultValue;
                                    m_LinkableProperties[pDescKey.Value.Name] = pDescKey.Value.Name;
                                }

                                PropDefinition["Description"] = pDescKey.Value.DisplayName;
                                PropDefinition["IsKey"] = true;

                                try
                                {
                                    // The assembly family's own property value overrides both
                                    // defaults when it exists; a missing key leaves them as set
                                    // above.
                                    PropDefinition["DefaultValue"] = ((IDictionary<string, object>)pFamTemplate.FamilyJSON.Properties)[pDescKey.Value.Name];
                                }
                                catch (KeyNotFoundException)
                                {
                                }

                                if (assemlyProperties == null)
                                {
                                    assemlyProperties = new List<string>();
                                }
                                // Each name is kept once, even when several occurrences declare
                                // it.
                                if (!assemlyProperties.Contains(pDescKey.Value.Name))
                                {
                                    assemlyProperties.Add(pDescKey.Value.Name);
                                }

                                propertyVal[pDescKey.Value.Name] = PropDefinition;
                            }
                            else if (pDescKey.Key == ":MustMirror")
                            {
                                string tmpParam = pDescKey.Value.DefaultValue;

                                if (mustMirrProp == null)
                                {
                                    mustMirrProp = new Dictionary<string, bool>();
                                }

                                // Stored under the assembly property entry key, with false as the
                                // fallback value passed to getBooleanValue.
                                mustMirrProp[asmPropKey.Key] = HelperUtils.getBooleanValue(tmpParam, false);
                            }
                        }
                    }
                }


                // The shape file is geom.ipt for "IptParametric" scripts and geom.iam for any
                // other engine, inside the script's inventor source metadata folder.
                subpartVal["ShapeFile"] = Path.Combine(GeometryTemplateManager.Instance.GetInvMetaDataPath(outScript.Name, GeometryTemplateManager.StreamType.InvSource), "geom." + (outScript.ScriptEngine == "IptParametric" ? "ipt" : "iam"));
                subpartVal["ShapeId"] = outScript.Name;
                subpartVal["Properties"] = tmpDic;
                // Starts as false; AssemblyToolSetMustMirror may overwrite it from mustMirrProp.
                subpartVal["MustMirror"] = false;

                shapeVal[classKey] = subpartVal;

                // If the part is assigned a multiply property then we need in
                // def file as well
                if (multProp != null && multProp.ContainsKey(tmpFamTemplate.ClassName))
                {
                    // This is the same dictionary object as the shape entry, so the "Multiple"
                    // data added later appears inside shapeVal too.
                    pfamdef[iocpair.Key] = subpartVal;
                }

                // Longest path string
                int tmpLen = outScript.Name.Length + 1 + classKey.Length;
                // Example: script "PipeA" and occurrence key "Base" give 5 + 1 + 4 = 10; only a
                // larger value replaces the stored one.
                m_maxReverseSpace = tmpLen > m_maxReverseSpace ? tmpLen : m_maxReverseSpace;
            }
            // For expression links we need a second pass after collecting all the 
            // properties

            foreach (KeyValuePair<string, string> pExpDic in tmpExpression)
            {
                // The second pass lets an expression in one part refer to a parameter of a part
                // that was listed after it.
                Dictionary<string, object> prop = propertyVal[pExpDic.Key] as Dictionary<string, object>;
                // Wrapped in a one-element list because getExpressionDefiniton takes a list of
                // candidate expressions.
                prop["DefaultValue"] = getExpressionDefiniton(new ArrayList { pExpDic.Value }, famSchema, propertyVal);
            }

            // Add the description to output variable
            outputVal["Description"] = tmpDescription;
            if (!string.IsNullOrEmpty(updateId))
            {
                // AssemblyTool always passes a non-empty id; when empty, "Id" is left out of the
                // definition.
                outputVal["Id"] = updateId;
            }
        }

        /// <summary>
        /// Copies each MustMirror flag onto the shape entry with the same key; flags whose key is
        /// not an occurrence in shapeVal are ignored.
        /// </summary>
        private static void AssemblyToolSetMustMirror(Dictionary<string, bool> mustMirrProp, Dictionary<string, object> shapeVal)
        {
            // Add must mirror information
            if (mustMirrProp != null && mustMirrProp.Count > 0)
            {
                foreach (KeyValuePair<string, bool> iterKey in mustMirrProp)
                {
                    if (shapeVal.ContainsKey(iterKey.Key))
                    {
                        Dictionary<string, object> tmpDic = shapeVal[iterKey.Key] as Dictionary<string, object>;
                        tmpDic["MustMirror"] = iterKey.Value;
                    }
                }
            }
        }

        /// <summary>
        /// For every shape entry in pfamdef, looks up the multiply definition by the occurrence's
        /// class name and stores resolved CountX, DistX, CountY and DistY values under "Multiple".
        /// Each axis value is a list of candidate expressions: the first candidate whose tokens all
        /// resolve is kept, and then bare names are prefixed by getExpandedParam. An absent list
        /// stays null.
        /// </summary>
        private static void AssemblyToolAddMultiplyProperty(Dictionary<string, Dictionary<string, object>> pfamdef, SELLAVIADictionary<string, MultiplyPropertyDefinition> multProp, SELLAVIADictionary<string, OccurrenceContext> selectedParts, SELLAVIADictionary<string, object> propertyVal, Dictionary<string, PartClassSchema> famSchema)
        {
            // Add multiply properties
            foreach (KeyValuePair<string, Dictionary<string, object>> iterKey in pfamdef)
            {
                MultiplyPropertyDefinition tmpMultDef = multProp[selectedParts[iterKey.Key].ClassName];
                // Initialize Multiple Property
                Dictionary<string, object> multPropertyObj = new Dictionary<string, object>();

                Dictionary<string, ArrayList> multPropList = new Dictionary<string, ArrayList>();
                multPropList["CountX"] = tmpMultDef.CountX;
                multPropList["DistX"] = tmpMultDef.DistX;
                multPropList["CountY"] = tmpMultDef.CountY;
                multPropList["DistY"] = tmpMultDef.DistY;
                foreach (KeyValuePair<string, ArrayList> mPDef in multPropList)
                {
                    string tmpVal = null;
                    if (mPDef.Value != null)
                    {
                        tmpVal = getExpressionDefiniton(mPDef.Value, famSchema, propertyVal);
                        // Example: "wid*2" with a property "Base_wid" present becomes
                        // "Base_wid*2"; names that match no occurrence are left as they are.
                        tmpVal = getExpandedParam(tmpVal, famSchema.Keys.ToList<string>(), propertyVal);
                    }
                    multPropertyObj[mPDef.Key] = tmpVal;
                }
                // Edits the shared shape entry, so the multiply data is written with the shapes.
                pfamdef[iterKey.Key]["Multiple"] = multPropertyObj;
            }
        }

        /// <summary>
        /// Stores basePart as the grounded part and reports true in every case.
        /// </summary>
        private static bool AssemblyToolSetGroundedPart(string basePart, Dictionary<string, object> outputVal)
        {
            bool isGroundedPartSet = true;

            outputVal["GroundedPart"] = basePart;

            return isGroundedPartSet;
        }

        /// <summary>
        /// Matches connection ports between occurrences by the work point prefix of the port name
        /// (the text before the first '_') and writes a "Constrain" map into each non-grounded
        /// shape entry. The map is keyed by port name and holds both sides' work point, work axis
        /// and flip state, plus cut-out data. The grounded occurrence gets Constrain set to null.
        /// Ports are tried in order, and scanning stops after the first port that matched anything.
        /// </summary>
        private static void AssemblyToolAddConstrainInformation(Dictionary<string, List<Connection>> connections, Dictionary<string, object> shapeVal, Dictionary<string, object> outputVal, Dictionary<string, PartClassSchema> famSchema, SELLAVIADictionary<string, object> propertyVal)
        {
            // Find the constraints
            if (connections != null && connections.Count > 0)
            {
                foreach (KeyValuePair<string, List<Connection>> iterKey in connections)
                {
                    string subpartSuffix = string.Empty;
                    string[] tmpSplit = iterKey.Key.Split(':');
                    if (tmpSplit.Count() > 1)
                    {
                        // Example: "Part2:1" gives ":1", which is appended to this side's work
                        // point prefix so numbered sub-parts compare against numbered port names.
                        subpartSuffix = string.Format(":{0}", tmpSplit[1]);
                    }


                    Dictionary<string, object> tmpCurNode = shapeVal[iterKey.Key] as Dictionary<string, object>;

                    // Current node is the grounded part
                    if (iterKey.Key == outputVal["GroundedPart"].ToString())
                    {
                        tmpCurNode["Constrain"] = null;
                    }
                    else
                    {
                        foreach (Connection cptCn in iterKey.Value)
                        {
                            // Check 2 way connect, if they are not found, remove that constrain link
                            bool foundOne = false;
                            string tmpPName = null;
                            // Example: port "WP1_Base" gives "WP1", and with suffix ":1" the
                            // compared name is "WP1:1".
                            string tmpWPName = SplitWorkpointName(cptCn.Name, out tmpPName) + subpartSuffix;

                            // Both part with the connect must have the same workpoint name
                            foreach (KeyValuePair<string, List<Connection>> insideKey in connections)
                            {
                                Dictionary<string, object> curNode = tmpCurNode;
                                if (insideKey.Key == iterKey.Key)
                                {
                                    continue;
                                }

                                foreach (Connection insideCn in insideKey.Value)
                                {
                                    string tmpInPName;
                                    string tmpInWPName = SplitWorkpointName(insideCn.Name, out tmpInPName);

                                    // This part is just to make sure we get correct sub part line
                                    string tmpRegPat = string.Format(@"^{0}(?<{1}>:\d*)$", tmpWPName, "subPartCnt");

                                    // True when the other port's prefix is this prefix followed by
                                    // ':' and digits, e.g. "WP1:2" against "WP1".
                                    bool tmpRegMatch = Regex.IsMatch(tmpInWPName, string.Format(@"\A{0}\z", tmpRegPat));

                                    if (tmpWPName == tmpInWPName || tmpRegMatch)
                                    {
                                        string subPartCnt = string.Empty;
                                        if (tmpRegMatch)
                                        {
                                            // For a numbered match, e.g. ":2", a copy of the
                                            // current shape entry without its constraints is
                                            // stored as a new shape such as "Part2:2", and
                                            // constraints from this point go into the copy.
                                            subPartCnt = Regex.Match(tmpInWPName, tmpRegPat).Groups["subPartCnt"].Value;
                                            Dictionary<string, object> newCurNode = new Dictionary<string, object>();
                                            foreach (KeyValuePair<string, object> nPair in curNode)
                                            {
                                                if (nPair.Key == "Constrain")
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    newCurNode[nPair.Key] = nPair.Value;
                                                }
                                            }
                                            shapeVal[iterKey.Key + subPartCnt] = newCurNode;
                                            // Re-assign the curNode with revised node
                                            curNode = newCurNode;
                                        }
                                        foundOne = true;
                                        // Hmmn, add constrain
                                        Dictionary<string, object> tmpCst = null;
                                        // The Dictionary indexer throws KeyNotFoundException for
                                        // an absent key, so the first match creates the Constrain
                                        // map here.
                                        try
                                        {
                                            tmpCst = curNode["Constrain"] as Dictionary<string, object>;
                                        }
                                        catch (KeyNotFoundException)
                                        {
                                            curNode["Constrain"] = tmpCst = new Dictionary<string, object>();
                                        }

                                        Dictionary<string, object> constrainData = new Dictionary<string, object>();
                                        constrainData["WorkPointName"] = cptCn.WorkPointName;
                                        constrainData["WorkAxisName"] = cptCn.WorkAxisName;
                                        constrainData["IsFlipped"] = cptCn.IsFlipped;
                                        // Names the other occurrence key, not any numbered shape
                                        // copy made above.
                                        constrainData["Inside"] = insideKey.Key;
                                        constrainData["InsideWorkPointName"] = insideCn.WorkPointName;
                                        constrainData["InsideWorkAxisName"] = insideCn.WorkAxisName;
                                        constrainData["InsideIsFlipped"] = insideCn.IsFlipped;

                                        // Add Cut out properties if applicable
                                        AssemblyToolAddCutOutProperties(iterKey.Key, insideKey.Key, constrainData, propertyVal, famSchema);

                                        // Keyed by this side's full port name, so a later match
                                        // for the same port replaces the earlier data.
                                        tmpCst[cptCn.Name] = constrainData;
                                    }
                                }
                            }

                            if (foundOne)
                            {
                                // Only the first port that found a partner contributes; the
                                // remaining ports of this occurrence are not checked.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks in the base occurrence's schema for a cut-out definition keyed by the other
        /// occurrence's name. Each entry whose name, prefixed by the other occurrence, is an
        /// existing property is copied with its value expanded against both occurrence names. A
        /// ":CutOutMustMirror" entry sets the CutOutMustMirror flag instead. "CutOut" is always
        /// written, and it is null when there is no definition.
        /// </summary>
        private static void AssemblyToolAddCutOutProperties(string baseOcName, string subOcName, Dictionary<string, object> cData, SELLAVIADictionary<string, object> propertyVal, Dictionary<string, PartClassSchema> famSchema)
        {
            SELLAVIADictionary<string, CutOutPropertyDefinition> cutOutDefn = famSchema[baseOcName].CutOutProperties;

            Dictionary<string, object> cutOutVal = null;

            // Get the cutout definition
            if (cutOutDefn != null && cutOutDefn.Count > 0 && cutOutDefn.ContainsKey(subOcName))
            {
                cutOutVal = new Dictionary<string, object>();
                foreach (KeyValuePair<string, object> asmPair in cutOutDefn[subOcName].Properties as SELLAVIADictionary<string, object>)
                {
                    if (propertyVal.ContainsKey(getParamName(subOcName, asmPair.Key)))
                    {
                        // Expansion tries the base occurrence first, so "wid" becomes "Base_wid"
                        // when both "Base_wid" and the other occurrence's "wid" exist.
                        cutOutVal[asmPair.Key] = getExpandedParam(asmPair.Value.ToString(), new List<string>() { baseOcName, subOcName }, propertyVal);
                    }
                    else if (asmPair.Key == ":CutOutMustMirror")
                    {
                        // Look at the property and find default value.
                        string tmpDefValue = null;
                        // The entry's value names a schema property whose DefaultValue gives the
                        // flag; an unknown name falls back to false.
                        PropertyDescription tmpDescription = SchemaUtils.ActualSchema.getPropertyDescription(asmPair.Value.ToString());
                        if (tmpDescription != null)
                        {
                            tmpDefValue = tmpDescription.DefaultValue;
                        }

                        cData["CutOutMustMirror"] = HelperUtils.getBooleanValue(tmpDefValue, false);
                    }
                }
            }

            cData["CutOut"] = cutOutVal;
        }

        /// <summary>
        /// Points each occurrence's own parameter that shares a name with a '+' assembly property
        /// at that property. Its default becomes the plain name, e.g. "Base_Thk" gets "Thk", so it
        /// follows the assembly-level value.
        /// </summary>
        private static void AssemblyToolUpdateExtraProperties(List<string> assemlyProperties, Dictionary<string, PartClassSchema> famSchema, SELLAVIADictionary<string, object> propertyVal)
        {

            List<string> key = famSchema.Keys.ToList<string>();
            if (assemlyProperties != null && assemlyProperties.Count > 0)
            {
                foreach (string pVal in assemlyProperties)
                {
                    foreach (string sElment in key)
                    {
                        string tmpPName = getParamName(sElment, pVal);
                        if (propertyVal.ContainsKey(tmpPName))
                        {
                            (propertyVal[tmpPName] as Dictionary<string, object>)["DefaultValue"] = pVal;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works in three phases, in this order. First, every default of the form eval(...) is
        /// replaced by its computed value. Next, a "calc" property is added for each mirror
        /// property of an occurrence flagged MustMirror. Last, the assembly family's own
        /// expressions overwrite matching prefixed defaults. Because the expression phase runs
        /// after the eval phase, defaults it writes are not evaluated here.
        /// </summary>
        private static void AssemblyToolAddAdditionalProperties(PartFamilyTemplate pFamTemplate, Dictionary<string, PartClassSchema> famSchema, Dictionary<string, bool> mustMirrProp, SELLAVIADictionary<string, object> propertyVal)
        {
            foreach (KeyValuePair<string, object> propEnum in propertyVal as Dictionary<string, object>)
            {
                Dictionary<string, object> tmpPDef = propEnum.Value as Dictionary<string, object>;
                object tmpDefVal = tmpPDef["DefaultValue"];

                try
                {
                    // A null default throws here, and the catch leaves that property unchanged, as
                    // it does for any other failure.
                    string evalForm = tmpPDef["DefaultValue"].ToString();
                    if (m_evalRegexObj.IsMatch(evalForm))
                    {
                        tmpPDef["DefaultValue"] = ParamValueEvaluate(evalForm, propertyVal);
                    }
                }
                catch (Exception)
                {
                }
            }

            foreach (KeyValuePair<string, PartClassSchema> key in famSchema)
            {
                // Only occurrences whose MustMirror flag is true and whose schema lists mirror
                // properties get calculated copies.
                if (mustMirrProp.ContainsKey(key.Key) && mustMirrProp[key.Key] && key.Value.MirrorProperties != null)
                {
                    foreach (KeyValuePair<string, ArrayList> mPropEnum in key.Value.MirrorProperties)
                    {
                        // modify the param
                        // Take copy of the param testDiam from ipt 1.
                        // Create another paramter Param Name: testDiam Param type: same as testDiam from ipt.
                        // Change default value to copy the param testDiam from ipt 2.
                        // Add "calc" to existing param name
                        string tmpPName = getParamName(key.Key, mPropEnum.Key);
                        Dictionary<string, object> srcMirData = propertyVal[tmpPName] as Dictionary<string, object>;
                        // Example: occurrence "Part2" and mirror property "testDiam" read
                        // "Part2_testDiam" and add "Part2_calctestDiam".
                        string tmpCalcPName = getParamName(key.Key, "calc" + mPropEnum.Key);

                        Dictionary<string, object> calcMirData = new Dictionary<string, object>();
                        calcMirData["Type"] = srcMirData["Type"];
                        // Picks the first resolvable candidate, prefixes its names, then evaluates
                        // it if it has the eval(...) form; any other text is stored as the
                        // expanded expression.
                        calcMirData["DefaultValue"] = ParamValueEvaluate(getExpandedParam(getExpressionDefiniton(mPropEnum.Value, famSchema, propertyVal), famSchema.Keys.ToList<string>(), propertyVal), propertyVal);
                        // With a null source description, ?. yields null and the concatenation
                        // leaves only the calculated suffix.
                        calcMirData["Description"] = srcMirData["Description"]?.ToString() + string.Format(" ({0})", Resources.IDS_ASSEMBLYTOOL_CALCULATED);
                        calcMirData["IsKey"] = false;

                        propertyVal[tmpCalcPName] = calcMirData;
                    }
                }
            }

            // Add additional Properties
            SELLAVIADictionary<string, ExpressionsDefinition> expressionsDef = pFamTemplate.FamilyJSON.FamilyClassDefinition.Expressions;
            // Expression definitions are keyed by occurrence name, so each property name is
            // prefixed with that key before lookup.
            if (expressionsDef != null)
            {
                foreach (KeyValuePair<string, ExpressionsDefinition> eDef in expressionsDef)
                {
                    foreach (KeyValuePair<string, ArrayList> var in eDef.Value.Properties)
                    {
                        string tmpPName = getParamName(eDef.Key, var.Key);
                        Dictionary<string, object> tmpPDef = propertyVal[tmpPName] as Dictionary<string, object>;
                        // Names that are not assembly properties are skipped.
                        if (tmpPDef != null)
                        {
                            tmpPDef["DefaultValue"] = getExpressionDefiniton(var.Value, famSchema, propertyVal);
                        }

                    }

                }
            }
        }

        // Evaluate the expression
        // Inventor parameter:
        // If the expression starts with "=" then it is an expression else value.
        //Length examples for equation parameter
        //("4", length)
        //("3.75 in", length )
        //("97 mm", length )
        //("17.5 deg", angle)
        private static string getExpressionDefiniton(ArrayList exprSingleDef, Dictionary<string, PartClassSchema> famSchema, SELLAVIADictionary<string, object> propertyVal)
        {
            // 4 - Pattern match for orig 
            // 0.875 in - both DOT and Comma should be there
            // 22.22 deg
            // [digit without fractions][space or not][in, deg, mm, rad]
            // [[digit without fractions] [0-9]*[and optionally dot and digit]] space? [deg, rad, mm, in]
            if (m_isNumbRegexObj == null)
            {
                // Accepts plain numbers such as "4", "-12", "0.875", "1,000.50" or "1.000,5"; the
                // unit alternatives are appended below.
                string tmpRegStr = @"\A^[+-]?[0-9]{1,3}(?:[0-9]*(?:[.,][0-9]+)?|(?:,[0-9]{3})*(?:\.[0-9]{2})?|(?:\.[0-9]{3})*(?:,[0-9]+)?)$\z";

                foreach (string tmpUnitStr in HelperUtils.kInventorParameterUnitDefinitions)
                {
                    // For each unit U this adds "digits, dots, commas or spaces followed by U" and
                    // "U alone"; e.g. "3.75 in" matches if "in" is in the list.
                    tmpRegStr += string.Format(@"|^[\d., ]*{0}$|^{0}$", tmpUnitStr);
                }
                m_isNumbRegexObj = new Regex(tmpRegStr);
            }

            // Returns the first candidate whose tokens all resolve. If none resolves, the last
            // candidate is returned with whatever replacements were made, and an empty list
            // returns null.
            bool validExpr = true;
            string expDef = null;
            // Process each exp def
            foreach (string expDefSingle in exprSingleDef)
            {
                validExpr = true;
                expDef = expDefSingle;
                // Split expression
                string[] splitDef = expDefSingle.Split(HelperUtils.kInventoParameterCalcOperators, StringSplitOptions.RemoveEmptyEntries);
                foreach (string subVal in splitDef.Distinct())
                {
                    bool validVal = true;
                    // Check for valid math op or number
                    if (!HelperUtils.kInventoParameterCalcFunctions.Contains(subVal) && !m_isNumbRegexObj.IsMatch(subVal) && !propertyVal.ContainsKey(subVal))
                    {
                        validVal = false;
                        // foreach to determine exact classname
                        foreach (string classKey in famSchema.Keys)
                        {
                            string tmpParam = getParamName(classKey, subVal);
                            if (propertyVal.ContainsKey(tmpParam))
                            {
                                // Replace with exact parameter name
                                validVal = true;
                                // Example: in "wid*2", if "*" splits the text, "wid" becomes
                                // "Base_wid" when that property exists, giving "Base_wid*2".
                                expDef = expDef.Replace(subVal, tmpParam);

                                break;
                            }
                        }
                        if (!validVal)
                        {
                            validExpr = false;
                        }
                    }
                }
                if (validExpr)
                {
                    // Later candidates are ignored once one resolves completely.
                    break;
                }
            }
            return expDef;
        }

        /// <summary>
        /// The naming rule for all per-occurrence assembly properties: "Base" and "wid" give
        /// "Base_wid".
        /// </summary>
        private static string getParamName(string ConstrName, string ParamName)
        {
            return ConstrName + "_" + ParamName;
        }

        /// <summary>
        /// Rebuilds baseDef token by token. Each token, separators included, that names an existing
        /// property when prefixed with a key from abc is replaced by the prefixed name, with the
        /// first key in list order winning. Other tokens are kept. Example with key "Base": "wid+5"
        /// splits into "wid", "+", "5" and becomes "Base_wid+5".
        /// </summary>
        private static string getExpandedParam(string baseDef, List<string> abc, SELLAVIADictionary<string, object> propertyVal)
        {
            // Split the string
            string tmpParam = string.Empty;
            string[] pSplit = splitExpression(baseDef);
            foreach (string pStr in pSplit)
            {
                bool found = false;
                foreach (string classKey in abc)
                {
                    // Compound classname
                    string tmpExpr = getParamName(classKey, pStr);
                    if (propertyVal.ContainsKey(tmpExpr))
                    {
                        tmpParam += tmpExpr;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    tmpParam += pStr;
                }
            }
            return tmpParam;
        }

        /// <summary>
        /// sample (wid=.5in(Base), hgt = Base.wid+5 mm(Part2) , Length = Base.wid / 2(Part2)
        /// Base.wid -- 4 split
        /// 5
        /// 5mm
        /// .5in
        /// 2
        /// 
        /// 
        /// Part2, Part2,Base.wid = Part2.wid, Base.wid, Base*2(3)
        /// 
        /// 
        /// (wid=.5 * 2.5(v1), hgt = wid + 5 mm + wd_v1),(wid=.5 * 2.5, hgt, Length = wid / 2)
        /// wid = Part2.wid
        /// hgt = Part2.wid*5
        /// Length = Part2.wid/wd_v1
        /// </summary>
        /// <param name="oVal"></param>
        /// <returns></returns>
        private static string[] splitExpression(string oVal)
        {
            // Cuts the text into tokens in which every separator character stands alone; nothing
            // is dropped, so concatenating the result gives back the input.
            ArrayList tmpSplit = new ArrayList();
            int startInc = 0;
            int tmpIndex = -1;
            // Trace for "wid+5": '+' is found at 3, giving "wid". The next search finds '+' again
            // at 3 and gives "+". No separator follows, and the tail "5" is added after the loop.
            while ((tmpIndex = oVal.IndexOfAny(m_splitExprChars, startInc)) > -1)
            {
                // A separator at the current start is taken as a one-character token; otherwise
                // the text up to the separator is taken and the separator is picked up on the next
                // pass.
                if (tmpIndex - startInc == 0)
                {
                    ++tmpIndex;
                }
                string tmpMatch = oVal.Substring(startInc, tmpIndex - startInc);
                tmpSplit.Add(tmpMatch);
                startInc = tmpIndex;
            }
            // The tail is added even when empty, so "(a)" gives "(", "a", ")" and "".
            tmpSplit.Add(oVal.Substring(startInc, oVal.Length - startInc));
            return (string[])tmpSplit.ToArray(typeof(string));
        }

        /// <summary>
        /// ParamValueEvaluate
        /// 
        /// Evaluates an eval(...) formula using the default values of the known properties
        /// </summary>
        /// <param name="pValue"></param>
        /// <param name="propertyVal"></param>
        /// <returns></returns>
        private static string ParamValueEvaluate(string pValue, SELLAVIADictionary<string, object> propertyVal)
        {
            string result = pValue;
            if (result != null)
            {
                try
                {
                    if (m_evalRegexObj.IsMatch(pValue))
                    {
                        string expression = m_evalRegexObj.Match(pValue).Groups["formula"].Value;
                        foreach (KeyValuePair<string, object> item in propertyVal as Dictionary<string, object>)
                        {
                            // Keys are searched in the whole original value, and each one found is
                            // replaced in the formula by its non-null default in invariant form; a
                            // null default leaves the name in place. Example: "eval(Base_wid*2)"
                            // with Base_wid = 0.5 gives the formula "0.5*2".
                            if (result.Contains(item.Key))
                            {
                                Dictionary<string, object> tmpPDef = item.Value as Dictionary<string, object>;
                                object currentValue = tmpPDef["DefaultValue"];
                                if (currentValue != null)
                                {
                                    expression = expression.Replace(item.Key, Convert.ToString(currentValue, System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                        }

                        // Invariant culture keeps '.' as the decimal separator in the stored
                        // result, matching the invariant values substituted above.
                        result = HelperUtils.MathEvaluate(expression).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    }
                }
                catch (ArgumentException)
                {
                    // do nothing if unable to parse
                }
            }
            return result;
        }

        #endregion // Public Methods

        #region Static Methods

        /// <summary>
        /// Get the geomerty type for ipt
        /// </summary>
        /// <param name="paramType">paramType</param>
        /// <param name="unit">unit</param>
        /// <returns>ipt geomerty type</returns>
        public static string GetInternalGeometryFieldType(string paramType, string unit = null)
        {
            string retVal = null;

            // A null paramType throws NullReferenceException here; every comparison below is made
            // on upper-case text.
            string tmpFieldName = paramType.ToUpper();

            if (tmpFieldName.Equals("INT16") || tmpFieldName.Equals("INT") || tmpFieldName.Equals(JSONUtils.HelperUtils.kTypeInt16Upper) || tmpFieldName.Equals("INT32") ||
                tmpFieldName.Equals(JSONUtils.HelperUtils.kTypeInt32Upper))
            {
                retVal = "INT";
            }
            else if (tmpFieldName.Equals("BOOL") || tmpFieldName.Equals("BOOLEAN") || tmpFieldName.Equals(JSONUtils.HelperUtils.kTypeBooleanUpper))
            {
                retVal = "BOOL";
            }
            else if (tmpFieldName.Equals("STRING") || tmpFieldName.Equals(JSONUtils.HelperUtils.kTypeStringUpper) || tmpFieldName.Equals("CHAR") || (tmpFieldName.Equals(JSONUtils.HelperUtils.kTypeCharUpper)))
            {
                retVal = "STRING";
            }
            else if (tmpFieldName.Equals("DOUBLE") || tmpFieldName.Equals("FLOAT") || tmpFieldName.Equals(JSONUtils.HelperUtils.kTypeDoubleUpper))
            {
                // Doubles default to ANGLE and become LENGTH only when unit is exactly "mm" or
                // "in" (case-sensitive); e.g. ("Double", "mm") gives LENGTH and ("double", "deg")
                // gives ANGLE. Unrecognized types return null.
                retVal = "ANGLE";

                string[] inPattern = { "mm", "in" };
                // support unit check from catalog and family settings
                if (unit != null && inPattern.Contains(unit))
                {
                    retVal = "LENGTH";
                }
            }

            return retVal;
        }

        /// <summary>
        /// SetGeometry
        /// </summary>
        /// <param name="templateFile"></param>
        /// <returns></returns>
        public static string SetGeometry(string templateFile, string className = null)
        {
            // Returns whatever ImportIPT.Get returns for the file and class name, and refreshes
            // the current catalog template's shapes only when that result is non-empty.
            string tmpRutMessage = ImportIPT.Get(templateFile, className);

            if (!string.IsNullOrEmpty(tmpRutMessage))
            {
                CurrentCatalogTemplate.Template.Shapes.Refresh();
            }

            return tmpRutMessage;
        }

        // Match the workpoints name
        private static string SplitWorkpointName(string wPointName, out string pName)
        {
            // Example: "WP1_Base_x" returns "WP1" and sets pName to "Base"; a name without '_' is
            // returned whole with pName null.
            string[] splitVal = wPointName.Split('_');
            string retVal = splitVal[0];
            pName = null;
            if (splitVal.Length > 1)
            {
                pName = splitVal[1];
            }

            return retVal;
        }

        #endregion // Static Methods

        /// <summary>
        /// Finds the assembly from all relevant paths.
        /// 1. Current catalog drafts - No point checking on other directories
        /// 				 Assembly file exists and schema matches
        /// 
        /// Later
        /// Always trigger a re-creation of assembly anyway
        /// </summary>
        public static Script findAssembly(Dictionary<string, string> shape2script, PartFamilyTemplate pFamTemplate, string existingScript = null, bool updateNow = false)
        {
            // Stays set to the last script examined even when none matched; the final check
            // returns null in that case.
            Script scriptProperties = null;

            bool matched = false;

            // Find the assembly from Startup/Stage/Work directory
            SELLAVIADictionary<string, OccurrenceContext> selectedParts = new SELLAVIADictionary<string, OccurrenceContext>();

            // With no family given, the current catalog family is used.
            if (pFamTemplate == null)
            {
                pFamTemplate = CurrentCatalogTemplate.CurrentFamily;
            }

            OccurrenceContext baseContext = pFamTemplate.AssemblyContext.BaseOccurrence;

            // The base occurrence is always included, under its occurrence name, which
            // AssemblyTool later receives as the grounded part.
            selectedParts[baseContext.OccurrenceName] = baseContext;

            foreach (OccurrenceContext subOccrCntxt in pFamTemplate.AssemblyContext.Occurrences)
            {
                // Undefined and intentionally blank occurrences are left out of both the search
                // and the build.
                if (!subOccrCntxt.IsUndefined && !subOccrCntxt.IsIntentionallyBlank)
                {
                    selectedParts[subOccrCntxt.OccurrenceName] = subOccrCntxt;
                }
            }

            // Only the Count of this list is used, by checkAssembly.
            ArrayList directComponentShapeNames = getExtendedShapeList(selectedParts, baseContext.OccurrenceName);

            GeometryTemplateManager iptManager = GeometryTemplateManager.Instance;

            // New design we will never have assembly
            if (!updateNow)
            {
                try
                {
                    // With updateNow set, this search is skipped and a new assembly is always
                    // built.
                    string[] assemblies = iptManager.INVScriptGroup.GetScriptsByEngine("Iam");
                    
                    foreach (string iamAssembly in assemblies)
                    {
                        // The first script that passes checkAssembly ends the search.
                        scriptProperties = iptManager.FindInventorScript(iamAssembly);
                        matched = checkAssembly(scriptProperties, shape2script, directComponentShapeNames);
                        if (matched)
                        {
                            // found it, stop looking
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            if (!matched)
            {
                // assembly not isOriginal, construct assembly
                if (pFamTemplate == null)
                {
                    pFamTemplate = CurrentCatalogTemplate.CurrentFamily;
                }

                // Use assembly tool to auto-construct it
                AssemblyContext assemblyContext = pFamTemplate.AssemblyContext;
                // A fresh assembly is built only when the family has a defined assembly context.
                if (assemblyContext != null && assemblyContext.IsDefined)
                {
                    // existingScript becomes AssemblyTool's updateId, so it names the file and the
                    // definition "Id"; without it, the name comes from the description and a new
                    // GUID is used as the "Id".
                    string generatedFile = AssemblyTool(selectedParts, pFamTemplate, baseContext.OccurrenceName, existingScript);

                    if (!string.IsNullOrEmpty(generatedFile))
                    {
                        // The string returned by AssemblyTool is looked up as a script name and
                        // checked against the same shape map.
                        scriptProperties = iptManager.FindInventorScript(generatedFile);
                        matched = checkAssembly(scriptProperties, shape2script, directComponentShapeNames);
                    }
                }
            }

            if (!matched)
            {
                return null;
            }

            return scriptProperties;
        }

        // Is an assembly compatible and valid to use?
        private static bool checkAssembly(Script scriptProperties, Dictionary<string, string> shape2script, ArrayList connections = null)
        {
            // A missing script is never compatible.
            if (scriptProperties == null)
            {
                return false;
            }

            // Rejects only when the component count differs from both the shape map count and the
            // connection list count.
            if (scriptProperties.Components.Count != shape2script.Count && scriptProperties.Components.Count != connections.Count)
            {
                return false;
            }

            bool matched = true;

            // Check shape and name
            foreach (Part iptpart in scriptProperties.Components)
            {
                string tmpShapeName = iptpart.ShapeName;
                string tmpPartName = iptpart.PartName;
                bool shapeFound = false;
                foreach (KeyValuePair<string, string> iter in shape2script)
                {
                    string tmpRegPat = string.Format(@"^{0}(?<{1}>:\d*)$", iter.Key, "subPartCnt");
                    // A component matches a key exactly or as a numbered copy, e.g. part "Part2:3"
                    // against key "Part2", and the key's value must then equal the component's
                    // shape name.
                    if (tmpPartName == iter.Key || Regex.IsMatch(tmpPartName, string.Format(@"\A{0}\z", tmpRegPat)))
                    {
                        if (tmpShapeName == iter.Value)
                        {
                            shapeFound = true;
                            break;
                        }
                    }
                }

                // A single component without a matching entry makes the whole script incompatible.
                if (!shapeFound)
                {
                    matched = false;
                    break;
                }
            }

            return matched;
        }

        /// <summary>
        /// Counts the shapes an assembly for these occurrences is expected to contain, using the
        /// same work point matching as AssemblyToolAddConstrainInformation. The grounded occurrence
        /// is added once. Every other occurrence adds its key, or a numbered key such as "Part2:2",
        /// for each matching port pair. Unlike the constraint step there is no stop after the first
        /// matching port, so the same name can appear more than once.
        /// </summary>
        private static ArrayList getExtendedShapeList(SELLAVIADictionary<string, OccurrenceContext> selectedParts, string groundedPart)
        {
            Dictionary<string, List<Connection>> connections = new Dictionary<string, List<Connection>>();

            // Take the properties from the catalog/Stage/Work directory based on 
            // which ever is most recent
            foreach (KeyValuePair<string, OccurrenceContext> iocpair in selectedParts)
            {
                // Uses FindScript here, whereas the build uses FindInventorScript.
                Script outScript = Autodesk.Infrastructure.ContentTools.Storage.GeometryTemplateManager.Instance.FindScript(iocpair.Value.Family.GraphicName);
                string classKey = iocpair.Key;
                connections[classKey] = outScript.ConnectionPorts;
            }

            ArrayList retVal = new ArrayList();

            if (connections != null && connections.Count > 0)
            {
                foreach (KeyValuePair<string, List<Connection>> iterKey in connections)
                {
                    string tmpValue = iterKey.Key;

                    string subpartSuffix = string.Empty;
                    string[] tmpSplit = iterKey.Key.Split(':');
                    if (tmpSplit.Count() > 1)
                    {
                        subpartSuffix = string.Format(":{0}", tmpSplit[1]);
                    }

                    // Current node is the grounded part
                    if (iterKey.Key == groundedPart)
                    {
                        // The grounded occurrence has no constraints but is still counted once.
                        retVal.Add(tmpValue);
                    }
                    else
                    {
                        foreach (Connection cptCn in iterKey.Value)
                        {
                            string tmpPName = null;
                            string tmpWPName = SplitWorkpointName(cptCn.Name, out tmpPName) + subpartSuffix;

                            // Both part with the connect must have the same workpoint name
                            foreach (KeyValuePair<string, List<Connection>> insideKey in connections)
                            {
                                if (insideKey.Key == iterKey.Key)
                                {
                                    continue;
                                }

                                foreach (Connection insideCn in insideKey.Value)
                                {
                                    string tmpInPName;
                                    string tmpInWPName = SplitWorkpointName(insideCn.Name, out tmpInPName);

                                    // This part is just to make sure we get correct sub part line
                                    string tmpRegPat = string.Format(@"^{0}(?<{1}>:\d*)$", tmpWPName, "subPartCnt");

                                    bool tmpRegMatch = Regex.IsMatch(tmpInWPName, string.Format(@"\A{0}\z", tmpRegPat));

                                    if (tmpWPName == tmpInWPName || tmpRegMatch)
                                    {
                                        string subPartCnt = string.Empty;
                                        if (tmpRegMatch)
                                        {
                                            subPartCnt = Regex.Match(tmpInWPName, tmpRegPat).Groups["subPartCnt"].Value;
                                            tmpValue = iterKey.Key + subPartCnt;
                                        }
                                        // Added for every matching port pair, so the count can
                                        // exceed the number of distinct occurrences.
                                        retVal.Add(tmpValue);
                                    }
                                }
                            }

                        }
                    }
                }
            }
            return retVal;
        }
    }
}
