/*
 * Reads a JSON definition file, creates a new Inventor assembly document, and fills it from that
 * data. User parameters come from "Properties", part occurrences from "Shapes" (grounded part
 * first), and mate and angle constraints from each shape's "Constrain" links. Derived cut-out
 * occurrences are then added and constrained back against their owning shape. GenerateNow runs
 * these steps in a fixed order and passes a dictionary of occurrences keyed by shape name between
 * them; the unit string, placement spacing, collected iLogic rules and a map of files to copy
 * again live in fields shared by the steps. Save then writes the assembly, two placeholder
 * thumbnails and an XML script, renames the definition file to a done file, and copies prefixed
 * part files again.
 */
using Autodesk.SELLAVIASharedContent.JSONUtils;

using MinoVia.AutoGenerate.Common;
using MinoVia.AutoGenerate.Data;
using SyneLor.Data;
using SyneLor.Globals;

using Inventor;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web.Script.Serialization;

namespace MinoVia.AutoGenerate
{
    /// <summary>
    /// One instance serves one definition file. GenerateNow clears only dblCopy, so the rule list,
    /// placement step and template Guid carry over into any later call on the same instance.
    /// </summary>
    internal class CaAssemblyAutoGenerate
    {
        /// <summary>
        /// Stays null when the definition file cannot be read or parsed, and GenerateNow then
        /// returns false without touching Inventor.
        /// </summary>
        private Dictionary<string, object> m_jsonData = null;
        /// <summary>
        /// Comes from the JSON "Id" if it parses as a Guid, else from the definition file name if
        /// that is a Guid, else a new Guid; it names the .iam file and is what ShapeId returns.
        /// </summary>
        private Guid m_templateGuid;
        private string m_defFileName;
        private string m_fileName;
        /// <summary>
        /// Output folder: the definition file's folder or outFile's folder; when it still equals
        /// the definition folder, GenerateNewAssemblyFile moves it into a random subfolder.
        /// </summary>
        private string m_fileNamePath;
        /// <summary>
        /// Set from outFile in the constructor but replaced by the Guid-based name in
        /// GenerateNewAssemblyFile, and used as the base name for copied parts and exported files.
        /// </summary>
        private string m_fileNameNoExt;

        /// <summary>
        /// Offset applied along x, y and z to the next placed occurrence; reset to 0 for a grounded
        /// part and increased by m_oMove after each placement.
        /// </summary>
        private double m_oStep = 0;
        /// <summary>
        /// Spacing between placed parts, set by GenerateProperties from the first length parameter
        /// that parses; it stays 0 when none parses, and then every part is placed at the origin.
        /// </summary>
        private double m_oMove = 0;

        private List<Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.Script.Rule> m_scriptRules;
        /// <summary>
        /// Starts as the trimmed definition file name and is replaced by the JSON "Description"
        /// when present and non-null.
        /// </summary>
        private string m_ScriptDescription = null; // iam descripition
        /// <summary>
        /// Maps a copied part path to its source path, filled only for occurrence names with a
        /// special assembly prefix; Save copies each source over its target again after the
        /// assembly is written.
        /// </summary>
        private Dictionary<string, string> dblCopy = null;

        /// <summary>
        /// Created lazily on first use of iLogicAuto from the running application, so the lookup
        /// happens once per instance.
        /// </summary>
        private dynamic m_iLogicAuto;
        private dynamic iLogicAuto =>
            m_iLogicAuto == null
                ? (m_iLogicAuto = CaILogicAddin.GetiLogicAutomation(CaAddInGlobals.Application))
                : m_iLogicAuto;

        /// <summary>
        /// When true, each part file is copied into the output folder and occurrences reference the
        /// copy; when false they reference the ShapeFile path directly.
        /// </summary>
        private bool m_copyOc = true;

        /// <summary>
        /// Defaults stay mm and kg unless the JSON "LengthUnit" is "in".
        /// </summary>
        private UnitsTypeEnum m_LengthUnits = UnitsTypeEnum.kMillimeterLengthUnits;
        private UnitsTypeEnum m_MassUnits = UnitsTypeEnum.kKilogramMassUnits;
        private string m_UnitDefString = "mm";

        /// <summary>
        /// Only reads and parses the definition; nothing is created in Inventor until GenerateNow.
        /// </summary>
        public CaAssemblyAutoGenerate(string defFileName, string outFile = null, bool copyOc = true)
        {
            InitAssemblyAutoGenerate(defFileName, outFile, copyOc);
        }

        /// <summary>
        /// outFile contributes its folder; its file name is overwritten later by the Guid-based
        /// name.
        /// </summary>
        private void InitAssemblyAutoGenerate(string defFileName, string outFile = null, bool copyOc = true)
        {
            m_defFileName = defFileName;
            m_copyOc = copyOc;
            Console.WriteLine($"DefFile: \"{defFileName}\"");

            try
            {
                using (var fileInputStream = new StreamReader(defFileName))
                {
                    var jsonString = fileInputStream.ReadToEnd();

                    var serializer = new JavaScriptSerializer();
                    // The serializer refuses input longer than MaxJsonLength (2,097,152 characters
                    // by default), so the limit is raised with a 25% margin: an
                    // 8,000,000-character file sets it to 10,000,000.
                    if (jsonString.Length > serializer.MaxJsonLength)
                        serializer.MaxJsonLength = Convert.ToInt32(jsonString.Length * 1.25);
                    m_jsonData = serializer.Deserialize<Dictionary<string, object>>(jsonString);
                }
                m_fileNamePath = Path.GetDirectoryName(m_defFileName);

                if (!string.IsNullOrEmpty(outFile))
                {
                    m_fileNameNoExt = Path.GetFileNameWithoutExtension(outFile);
                    m_fileNamePath = Path.GetFullPath(Path.GetDirectoryName(outFile));
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Error: Could not read file from disk. \n\nOriginal error: \n" + ex.Message);
            }

            // Created even after a failed read, so ExportXmlPng can always check its Count.
            m_scriptRules = new List<Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.Script.Rule>();
        } // InitAssemblyAutoGenerate

        /// <summary>
        /// Returns true only when every step succeeds; expects the constructor to have parsed the
        /// file, and Save must still be called to write anything to disk.
        /// </summary>
        public bool GenerateNow()
        {
            // Only this map is reset per run, so Save copies again just the files recorded by this
            // run.
            dblCopy = null;

            if (m_jsonData != null)
            {
                Dictionary<string, ComponentOccurrence> addedOC = null;
                var result = GenerateNewAssemblyFile();
                if (result == true)
                {
                    // Raised before the steps run and reset to false only when one of them fails;
                    // after success it stays true.
                    CaAddInGlobals.IsAssemblyGeneration = true;

                    AssemblyDocument activeAssemblyDocument = CaAddInGlobals.ActiveDocument as AssemblyDocument;
                    UserParameters uparameters = activeAssemblyDocument.ComponentDefinition.Parameters.UserParameters;
                    AssemblyComponentDefinition oAsmCompDef = activeAssemblyDocument.ComponentDefinition;

                    // The && chain runs the steps in order and stops at the first failure.
                    // Properties come first because they create the user parameters that part
                    // rules look up and set m_oMove for placement; constraints need the
                    // occurrences that AddiParts stores in addedOC; cut-outs are constrained
                    // against those same occurrences.
                    if (
                        (GenerateProperties(m_jsonData["Properties"] as Dictionary<string, object>,
                                            uparameters, m_UnitDefString) == true)
                        && (AddiParts(m_jsonData, activeAssemblyDocument, m_fileNameNoExt, uparameters,
                                      out addedOC) == true)
                        && (SetConstrains(addedOC, m_jsonData, activeAssemblyDocument) == true)
                        &&
                        (AddCutOutParts(m_jsonData, activeAssemblyDocument, m_fileNameNoExt, addedOC, oAsmCompDef,
                                        uparameters) == true)
                        && (CaUtils.SetLightingStyle(true) == true)
                        )
                    {
                        //real model camera
                        CaUtils.AdjustCamera();

                        activeAssemblyDocument.Update();

                        return true;
                    }
                }
                CaAddInGlobals.IsAssemblyGeneration = false;
            }

            return false;
        } // GenerateNow

        /// <summary>
        /// Chooses the Guid and output paths, creates an empty assembly from the default template,
        /// and applies the units; any exception is logged and gives false.
        /// </summary>
        private bool GenerateNewAssemblyFile()
        {
            try
            {
                m_templateGuid = Guid.Empty;

                try
                {
                    // A missing "Id" key throws KeyNotFoundException, which the empty catch turns
                    // into the fallback below.
                    if (Guid.TryParse((m_jsonData["Id"]).ToString(), out m_templateGuid) == false)
                    {
                        m_templateGuid = Guid.Empty;
                    }
                }
                catch { }

                if (m_templateGuid == Guid.Empty)
                {
                    string filename = Path.GetFileNameWithoutExtension(m_defFileName);
                    if (Guid.TryParse(filename, out Guid guid))
                        m_templateGuid = guid;
                    else
                        m_templateGuid = Guid.NewGuid();
                }

                m_ScriptDescription = Path.GetFileNameWithoutExtension(m_defFileName).Trim();
                {
                    if (m_jsonData.TryGetValue("Description", out object data) && data != null)
                        m_ScriptDescription = data.ToString();
                }


                // Without an outFile the output would land beside the definition, so a random
                // subfolder is used instead, e.g. "C:\defs\a.IamDef" gives a folder such as
                // "C:\defs\k3j2l1m0.abc".
                if (m_fileNamePath == Path.GetDirectoryName(m_defFileName))
                {
                    m_fileNamePath = Path.Combine(m_fileNamePath, Path.GetRandomFileName());

                    if (Directory.Exists(m_fileNamePath) == false)
                        Directory.CreateDirectory(m_fileNamePath);
                }
                {
                    try
                    {
                        // The assembly is always named "<guid>.iam" inside the output folder,
                        // whatever name outFile had.
                        m_fileName = Path.Combine(m_fileNamePath,
                                                  string.Format("{0}.{1}", m_templateGuid.ToString(),
                                                                "iam"))
                                                   ;
                    }
                    catch (Exception e)
                    {
                        return false;
                    }
                    m_fileNameNoExt = Path.GetFileNameWithoutExtension(m_fileName);

                    // init activeAssemblyDocument
                    CaAddInGlobals.ActiveDocument = CaAddInGlobals.Application.Documents.Add(DocumentTypeEnum.kAssemblyDocumentObject, CaAddInGlobals.Application.FileManager.GetTemplateFile(DocumentTypeEnum.kAssemblyDocumentObject), false) as AssemblyDocument;
                    Console.WriteLine($"IamFile: \"{m_fileName}\"");
                }

                // set unit
                try
                {
                    // A missing "LengthUnit" key falls back to "mm".
                    m_UnitDefString = ((m_jsonData["LengthUnit"]).ToString());
                }
                catch (Exception e)
                {
                    m_UnitDefString = "mm";
                }
                // Any other string leaves the unit enums at their earlier values (mm and kg at
                // first), while m_UnitDefString keeps the given text, which GenerateProperties
                // still uses when converting lengths.
                if (m_UnitDefString == "mm")
                {
                    m_LengthUnits = UnitsTypeEnum.kMillimeterLengthUnits;
                    m_MassUnits = UnitsTypeEnum.kKilogramMassUnits;
                }
                else if (m_UnitDefString == "in")
                {
                    m_LengthUnits = UnitsTypeEnum.kInchLengthUnits;
                    m_MassUnits = UnitsTypeEnum.kLbMassMassUnits;
                }
                // Angles are always set to degrees; lengths and mass follow the choice above.
                CaAddInGlobals.ActiveDocument.UnitsOfMeasure.LengthUnits = m_LengthUnits;
                CaAddInGlobals.ActiveDocument.UnitsOfMeasure.AngleUnits = UnitsTypeEnum.kDegreeAngleUnits;
                CaAddInGlobals.ActiveDocument.UnitsOfMeasure.MassUnits = m_MassUnits;
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Error: Could not generate assembly file. \n\nOriginal error: \n" + ex.Message);
                return false;
            }

            return true;
        } // GenerateNewAssemblyFile

        /// <summary>
        /// Setting this before Save changes where the assembly is written; Save(fileName) sets the
        /// same field.
        /// </summary>
        public string AssemblyFileName
        {
            set => m_fileName = value;
            get => m_fileName;
        } // AssemblyFileName

        /// <summary>
        /// Order matters: the document is saved first, then the thumbnails and XML are exported
        /// beside it, and only after a successful export is the definition file renamed and
        /// rewritten. Returns false only when an exception occurs; a failed export is logged but
        /// still returns true.
        /// </summary>
        public bool Save(string fileName = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(fileName))
                {
                    m_fileName = fileName;
                }

                var ideDoc = CaAddInGlobals.ActiveDocument;
                // With no active document or no file name the SaveAs is skipped, but the export
                // below still runs.
                if ((ideDoc != null) && !string.IsNullOrEmpty(m_fileName))
                {
                    ideDoc.SaveAs(m_fileName, System.IO.File.Exists(m_fileName));
                }

                if (ExportXmlPng(Path.GetDirectoryName(m_fileName), m_fileNameNoExt, (AssemblyDocument)CaAddInGlobals.ActiveDocument, m_defFileName) == true)
                {
                    if (string.IsNullOrEmpty(m_defFileName) == false)
                    {
                        // The definition file becomes "<name>.IamDef_Done"; an existing done file
                        // is deleted first because File.Move throws when the target already
                        // exists.
                        string defFileNameDone = Path.GetFullPath(Path.ChangeExtension(m_defFileName, "IamDef_Done"));

                        if (File.Exists(defFileNameDone) == true)
                            File.Delete(defFileNameDone);

                        File.Move(m_defFileName, defFileNameDone);

                        // ShapeId parses the saved file name as a Guid, so a non-Guid name sets
                        // the template Guid to empty before it is written back as "Id".
                        ShapeId = Path.GetFileNameWithoutExtension(m_fileName);

                        m_jsonData["Id"] = ShapeId;
                        m_jsonData["AssemblyFileName"] = m_fileName;

                        // The done file is rewritten with the updated JSON, which now carries "Id"
                        // and "AssemblyFileName".
                        var sellaviaJSON = new SELLAVIABaseJSON(m_jsonData);
                        sellaviaJSON.WriteToFile(defFileNameDone, m_jsonData);
                    }
                }
                else
                {
                    System.Console.WriteLine("Error: Could not export Xml & Png. ");
                }

                if (dblCopy != null)
                {
                    // Each recorded source part is copied over its prefixed copy again,
                    // overwriting it, and the read-only flag is cleared so later runs can
                    // overwrite it.
                    foreach (var kvp in dblCopy)
                    {
                        System.IO.File.Copy(kvp.Value, kvp.Key, true);

                        FileInfo copiedFileInfo = new FileInfo(kvp.Key);
                        if (copiedFileInfo.IsReadOnly)
                            copiedFileInfo.IsReadOnly = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                System.Console.WriteLine("Error: Could not save assembly file. \n\nOriginal error: \n" + ex.Message);
                return false;
            }

            return true;
        } // Save

        /// <summary>
        /// Setting a value that is not a Guid stores Guid.Empty, so the getter then returns the
        /// all-zero Guid text.
        /// </summary>
        public string ShapeId
        {
            set
            {
                if (Guid.TryParse(value, out m_templateGuid) == false)
                {
                    m_templateGuid = Guid.Empty;
                }
            }

            get => m_templateGuid.ToString();
        }

        /// <summary>
        /// Saves to the current file name and nothing more.
        /// </summary>
        public void Dispose()
        {
            Save();
        } // Dispose

        /// <summary>
        /// Places every shape from "Shapes" and fills addedOC with shape key to occurrence. The
        /// shape named by "GroundedPart" is placed first and grounded. If "GroundedPart" is
        /// missing, the first lookup fails quietly and the loop grounds the first shape instead. If
        /// it names a shape that does not exist, that lookup also fails quietly and no shape is
        /// grounded.
        /// </summary>
        private bool AddiParts(Dictionary<string, object> m_jsonData, AssemblyDocument doc, string fileNameNoExt, UserParameters uparameters, out Dictionary<string, ComponentOccurrence> addedOC)
        {
            var result = true;

            addedOC = new Dictionary<string, ComponentOccurrence>();
            if (m_jsonData.ContainsKey("Shapes"))
            {
                Dictionary<string, object> allShapes = m_jsonData["Shapes"] as Dictionary<string, object>;

                string wpName = null;
                try
                {
                    wpName = (m_jsonData["GroundedPart"]).ToString();
                }
                catch (Exception e) { }

                ComponentOccurrence aOC = null;

                try
                {
                    // An exception here (null or unknown name) is swallowed and leaves result
                    // true, so the loop still places all shapes.
                    result = AddiPartOccurrence(wpName, allShapes[wpName] as Dictionary<string, object>, CaAddInGlobals.ActiveDocument as AssemblyDocument, fileNameNoExt, uparameters, out aOC, true);
                    addedOC[wpName] = aOC;
                }
                catch (Exception e) { }

                // A false result from placing the grounded part skips all other shapes.
                if (result)
                {

                    var bFirstIsGrounded = false;
                    foreach (var shape in allShapes)
                    {
                        var shapeId = shape.Key.ToString();
                        try
                        {
                            if (wpName == null)
                            {
                                bFirstIsGrounded = true;
                                wpName = shape.Key.ToString();
                            }
                            else if (shape.Key.ToString() == wpName)
                            {
                                // The grounded shape was already placed above and is not placed
                                // twice.
                                continue;
                            }

                            // The call comes before "&& result", so every shape is still attempted
                            // after an earlier failure while the failure is kept.
                            result = AddiPartOccurrence(shapeId, shape.Value as Dictionary<string, object>, CaAddInGlobals.ActiveDocument as AssemblyDocument, fileNameNoExt, uparameters, out aOC, bFirstIsGrounded) && result;

                            // An occurrence whose pattern step failed is still stored, so
                            // constraints can reach it; one whose placement threw is not stored.
                            addedOC[shapeId] = aOC;

                            bFirstIsGrounded = false;
                        }
                        catch (System.Exception ex)
                        {
                            Console.WriteLine("Error: Could not add component. \n\nOriginal error: \n" + ex.Message);
                            result = false;
                        }
                    } // foreach shape
                } // if result
            } // if Shape

            return result;
        } // AddiParts

        /// <summary>
        /// Returns false only when "CutOutMustMirror" is present with a non-empty value that is not
        /// "true" after upper-casing and trimming: "False" gives false, " true " and "" give true,
        /// and a missing key gives true.
        /// </summary>
        private bool getCutOutMustMirror(Dictionary<string, object> wpData)
        {
            bool bResult = true;

            if (wpData.ContainsKey("CutOutMustMirror"))
            {
                var pName = wpData["CutOutMustMirror"].ToString();

                if (String.IsNullOrEmpty(pName) == false && pName.ToUpper().Trim() != "TRUE")
                    bResult = false;
                else
                    bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Each link in a shape's "Constrain" dictionary ties that shape's occurrence to the
        /// occurrence named by the link's "Inside", always with mirrorIt false. A shape missing
        /// from addedOC throws, which ends the whole loop with false.
        /// </summary>
        private bool SetConstrains(Dictionary<string, ComponentOccurrence> addedOC, Dictionary<string, object> m_jsonData, AssemblyDocument doc)
        {
            var result = true;

            Dictionary<string, object> Shapes = m_jsonData["Shapes"] as Dictionary<string, object>;
            AssemblyComponentDefinition oAsmCompDef = doc.ComponentDefinition;

            try
            {
                foreach (KeyValuePair<string, object> Shape in Shapes)
                {
                    Dictionary<string, object> item = Shape.Value as Dictionary<string, object>;
                    if (item.ContainsKey("Constrain"))
                    {
                        if (item["Constrain"] != null)
                        {
                            ComponentOccurrence aOC = addedOC[Shape.Key]; // get ocurrence to constrain from
                            Dictionary<string, object> AllLinks = item["Constrain"] as Dictionary<string, object>;
                            foreach (KeyValuePair<string, object> Link in AllLinks)
                            {
                                Dictionary<string, object> link = Link.Value as Dictionary<string, object>;
                                var mirror = false;

                                // result stays false once any link has failed.
                                result = AddConstraint(aOC, link, addedOC, oAsmCompDef, mirror, getCutOutMustMirror(link)) && result;
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine("Error: Could not constrain components. \n\nOriginal error: \n" + ex.Message);
                result = false;
            }

            return result;
        } // SetConstrains

        /// <summary>
        /// Match is case-insensitive; the point is returned as a proxy in the assembly's context so
        /// it can be used in assembly constraints, or null when no point matches. The occurrence
        /// must be a part, or the cast throws.
        /// </summary>
        private object GetWorkpointByName(ComponentOccurrence Occurrence, string Name)
        {
            object result = null;
            foreach (WorkPoint workPoint in ((PartComponentDefinition)Occurrence.Definition).WorkPoints)
            {
                if (workPoint.Name.ToUpper() == Name.ToUpper())
                {
                    Occurrence.CreateGeometryProxy(workPoint, out result);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Same lookup as GetWorkpointByName but for work axes; the returned object is the
        /// assembly-context proxy, or null when no axis matches.
        /// </summary>
        private object GetAxisByName(ComponentOccurrence Occurrence, string Name)
        {
            object result = null;
            foreach (WorkAxis workAxis in ((PartComponentDefinition)Occurrence.Definition).WorkAxes)
            {
                if (workAxis.Name.ToUpper() == Name.ToUpper())
                {
                    result = workAxis;
                    Occurrence.CreateGeometryProxy(workAxis, out result);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Mates a work point of aOC with a work point of the "Inside" occurrence at offset 0, then
        /// adds an angle constraint between the two named work axes. The angle (0 or 180) is picked
        /// from the flip flags of both sides, mirrorIt, bCutOutMustMirror and whether the axes
        /// point the same way. Any missing key, failed cast or null axis ends in the catch and
        /// returns false.
        /// </summary>
        private bool AddConstraint(ComponentOccurrence aOC, Dictionary<string, object> linkInfo, Dictionary<string, ComponentOccurrence> addedOC, AssemblyComponentDefinition oAsmCompDef, bool mirrorIt = false, bool bCutOutMustMirror = true)
        {
            var result = true;

            try
            {
                double angle = 0;

                var workPoint = GetWorkpointByName(aOC, linkInfo["WorkPointName"].ToString());
                var oAxisXx = GetAxisByName(aOC, linkInfo["WorkAxisName"].ToString());

                var sourceFlipped = (bool)linkInfo["IsFlipped"];

                var WorkPointIns = GetWorkpointByName(addedOC[linkInfo["Inside"].ToString()], linkInfo["InsideWorkPointName"].ToString());
                var oAxisYy = GetAxisByName(addedOC[linkInfo["Inside"].ToString()], linkInfo["InsideWorkAxisName"].ToString());

                var destFlipped = (bool)linkInfo["InsideIsFlipped"];

                // Exact comparison with 0, so only axes pointing the same way count as parallel;
                // opposite axes give an angle of pi and take the non-parallel rows.
                var bIsParallel = (oAxisYy as WorkAxis).Line.Direction.AngleTo((oAxisXx as WorkAxis).Line.Direction) == 0;

                // Example: source flipped, target not flipped, no mirror, axes not parallel and
                // bCutOutMustMirror true gives 180. Combinations not listed below keep angle 0,
                // for instance both flipped with parallel axes, or target flipped with mirrorIt
                // true.
                if ((sourceFlipped == true && destFlipped == false) && mirrorIt == true && bIsParallel == true)
                {
                    angle = bCutOutMustMirror == true ? 180 : 0; // ok
                }
                else if (sourceFlipped == true && destFlipped == false && mirrorIt == true && bIsParallel == false) //neu
                {
                    angle = bCutOutMustMirror == true ? 0 : 180;
                }
                else if (sourceFlipped == true && destFlipped == false && mirrorIt == false && bIsParallel == false) //neu
                {
                    angle = bCutOutMustMirror == true ? 180 : 0; // ok
                }
                else if (sourceFlipped == false && destFlipped == true && mirrorIt == false && bIsParallel == true)
                {
                    angle = 0; // ok
                }
                else if (sourceFlipped == false && destFlipped == true && mirrorIt == false && bIsParallel == false)
                {
                    angle = 180;
                }
                else if ((sourceFlipped == false && destFlipped == false) && mirrorIt == true && bIsParallel == false)
                {
                    angle = bCutOutMustMirror == true ? 0 : 180; // ok
                }
                else if ((sourceFlipped == false && destFlipped == false && mirrorIt == false) && bIsParallel == true)
                {
                    angle = 180; // ok
                }
                else if (sourceFlipped == false && destFlipped == false && mirrorIt == false && bIsParallel == false)
                {
                    angle = bCutOutMustMirror == true ? 180 : 0; // ok   
                }
                else if (sourceFlipped == true && destFlipped == true && mirrorIt == false && bIsParallel == false)
                {
                    angle = 180; // ok , 179.99999999999997
                }

                // Both work points must resolve; otherwise no constraint is added and the link
                // counts as failed.
                if (workPoint != null && WorkPointIns != null)
                {
                    var Constrain1 = oAsmCompDef.Constraints.AddMateConstraint(workPoint, WorkPointIns, 0, InferredTypeEnum.kNoInference, InferredTypeEnum.kNoInference, System.Type.Missing, System.Type.Missing);

                    if (oAxisXx != null && oAxisYy != null)
                    {
                        // Inventor takes angles in radians, so the chosen degrees go through
                        // asRadiants; the assembly's third work axis serves as reference vector,
                        // which fixes the direction in which the angle is measured.
                        AngleConstraint Constrain2 = oAsmCompDef.Constraints.AddAngleConstraint(oAxisXx, oAxisYy, angle.asRadiants(), AngleConstraintSolutionTypeEnum.kReferenceVectorSolution, oAsmCompDef.WorkAxes[3], System.Type.Missing, System.Type.Missing);
                    }
                }
                else
                {
                    result = false;
                }
            }
            catch (System.Exception ex)
            {
                // Failures are not logged here; callers only see false.
                result = false;
            }
            return result;
        } // AddConstraint

        /// <summary>
        /// For each link that has a non-null "CutOut", adds another occurrence of the link's
        /// "Inside" shape and constrains it back against the owning shape with the link reversed
        /// and mirrorIt true. The first failed placement or constraint returns false at once,
        /// leaving later links unprocessed.
        /// </summary>
        private bool AddCutOutParts(Dictionary<string, object> m_jsonData, AssemblyDocument doc, string fileNameNoExt, Dictionary<string, ComponentOccurrence> addedOC, AssemblyComponentDefinition oAsmCompDef, UserParameters uparameters)
        {
            var result = true;

            Dictionary<string, object> Shapes = m_jsonData["Shapes"] as Dictionary<string, object>;
            foreach (KeyValuePair<string, object> Shape in Shapes)
            {
                Dictionary<string, object> item = Shape.Value as Dictionary<string, object>;

                if (item.ContainsKey("Constrain"))
                {
                    if (item["Constrain"] != null)
                    {
                        Dictionary<string, object> Constrain = item["Constrain"] as Dictionary<string, object>;
                        foreach (KeyValuePair<string, object> InnerLink in Constrain)
                        {
                            Dictionary<string, object> innerLink = InnerLink.Value as Dictionary<string, object>;

                            if (innerLink.ContainsKey("CutOut"))
                            {
                                if (innerLink["CutOut"] != null)
                                {
                                    Dictionary<string, object> cutOut = innerLink["CutOut"] as Dictionary<string, object>;

                                    string id = $"{SpecialAssemblyPrefixKeys.DerivedSubtractAll.AsPrefix()}{Shape.Key}:{InnerLink.Key}"; // SubtractAll_Soffit_Soffit:1
                                    // "Inside" must name a shape in "Shapes"; there is no try
                                    // around this, so a bad name throws out to GenerateNow.
                                    Dictionary<string, object> insideItem = Shapes[innerLink["Inside"].ToString()] as Dictionary<string, object>; //Soffit
                                    Dictionary<string, object> innerShape = new Dictionary<string, object>();
                                    innerShape["ShapeFile"] = insideItem["ShapeFile"];

                                    Dictionary<string, object> insideItemProperties = insideItem["Properties"] as Dictionary<string, object>;
                                    Dictionary<string, object> innerShapeProperties = new Dictionary<string, object>();
                                    innerShape["Properties"] = innerShapeProperties;
                                    // Every property of the inside shape is copied, and the
                                    // cut-out's value replaces it when the CutOut dictionary has
                                    // the same key; CutOut keys that the inside shape lacks are
                                    // ignored.
                                    foreach (KeyValuePair<string, object> insideItemProperty in insideItemProperties) //properties 1:1
                                        innerShapeProperties[insideItemProperty.Key] = cutOut.ContainsKey(insideItemProperty.Key) ? cutOut[insideItemProperty.Key] : insideItemProperty.Value;
                                    {
                                        try
                                        {
                                            // When the inside shape has no "Multiple", the lookup
                                            // throws KeyNotFoundException and the cut-out gets no
                                            // "Multiple" entry, so no pattern is made for it.
                                            var insideItemsMultiple = insideItem["Multiple"] as Dictionary<string, object>; //properties 1:n
                                            var innerShapeMultiple = new Dictionary<string, object>();
                                            innerShape["Multiple"] = innerShapeMultiple;
                                            foreach (KeyValuePair<string, object> insideItemMultiple in insideItemsMultiple)
                                                innerShapeMultiple[insideItemMultiple.Key] = insideItemMultiple.Value;
                                        }
                                        catch (KeyNotFoundException) { }
                                    }
                                    {
                                        ComponentOccurrence oOcc = null;

                                        // Never grounded, and placed at the current m_oStep offset
                                        // like the other parts.
                                        result = AddiPartOccurrence(id, innerShape, doc, fileNameNoExt, uparameters, out oOcc, false);

                                        if (result == true)
                                        {
                                            // Stored under its prefixed id so AddConstraint can
                                            // find it and later lookups by name work.
                                            addedOC[id] = oOcc;

                                            {
                                                // The link is mirrored: the cut-out takes the inside
                                                // side's point, axis and flip flag, and the owning
                                                // shape becomes the "Inside" target with the
                                                // original source values.
                                                Dictionary<string, object> innerLink2 = new Dictionary<string, object>();
                                                innerLink2["WorkPointName"] = innerLink["InsideWorkPointName"];
                                                innerLink2["WorkAxisName"] = innerLink["InsideWorkAxisName"];
                                                innerLink2["IsFlipped"] = innerLink["InsideIsFlipped"];

                                                innerLink2["Inside"] = Shape.Key;
                                                innerLink2["InsideWorkPointName"] = innerLink["WorkPointName"];
                                                innerLink2["InsideWorkAxisName"] = innerLink["WorkAxisName"];
                                                innerLink2["InsideIsFlipped"] = innerLink["IsFlipped"];

                                                // mirrorIt true selects the mirror rows of the angle
                                                // table, and the link's own "CutOutMustMirror" picks
                                                // between 0 and 180 there.
                                                result = AddConstraint(oOcc, innerLink2, addedOC, oAsmCompDef, true, getCutOutMustMirror(innerLink));
                                            }
                                        }
                                        if (!result)
                                            return false;
                                    }
                                }
                            } // if CutOut
                        } // foreach InnerLink
                    }
                }
            }

            return true;
        } // AddCutOutParts

        /// <summary>
        /// Indexing a property set by a missing name throws, and that exception is what chooses
        /// between adding a new property and overwriting an existing value. The caller stores the
        /// part file path under the occurrence name.
        /// </summary>
        private void UpdateCustomiProperty(AssemblyDocument doc, string PropertyName, object PropertyValue)
        {
            PropertySet pSetUserDefined = doc.PropertySets["Inventor User Defined Properties"];
            Property pObjUserDefinedProp = null;

            var bIsNullCheckOnly = true;
            try
            {
                pObjUserDefinedProp = pSetUserDefined[PropertyName];
            }
            catch (System.Exception ex)
            {
                bIsNullCheckOnly = false;
            }

            if (bIsNullCheckOnly == false)
            {
                pObjUserDefinedProp = pSetUserDefined.Add(PropertyValue, PropertyName, null);
            }
            else
            {
                pObjUserDefinedProp.Value = PropertyValue;
            }
        } // UpdateCustomiProperty

        /// <summary>
        /// Writes two placeholder images and the XML script into targetFolder; returns false when
        /// an image resource is missing, an image cannot be saved, or the XML cannot be written.
        /// </summary>
        private bool ExportXmlPng(string targetFolder, string fileNameNoExt, AssemblyDocument doc, string jName)
        {
            var bResult = true;

            var s = Assembly.GetExecutingAssembly();

            var pngDimRes = "Images.NoImage_dim.jpg";
            var png200Res = "Images.NoImage_200.jpg";

            var pngDimResFull = string.Empty;
            var png200ResFull = string.Empty;
            {
                //search resources
                var sResources = s.GetManifestResourceNames();

                // Manifest names carry a namespace prefix, so they are matched by suffix, and the
                // loop stops once both names are found.
                for (int i = 0; i < sResources.Length && (string.IsNullOrEmpty(pngDimResFull) || string.IsNullOrEmpty(png200ResFull)); i++)
                {
                    if(sResources[i].EndsWith(pngDimRes))
                        pngDimResFull = sResources[i];
                    else if(sResources[i].EndsWith(png200Res))
                        png200ResFull = sResources[i];
                }
            }
            // Both resources are required; without them nothing is written.
            if (string.IsNullOrEmpty(pngDimResFull) || string.IsNullOrEmpty(png200ResFull))
                return false;
            {
                Bitmap newBitmapDim = new Bitmap(s.GetManifestResourceStream(pngDimResFull));
                
                if (newBitmapDim != null)
                {
                    try
                    {
                        // Saved as "<name>_dim.jpg" next to the assembly.
                        var targetPngDimFull = System.IO.Path.Combine(targetFolder, fileNameNoExt + "_dim" + ".jpg");

                        newBitmapDim.Save(targetPngDimFull, Autodesk.SELLAVIASharedContent.Constants.ProductConstants.kImageFormat_ThumbnailDim);
                    }
                    catch (System.Exception ex)
                    {
                        bResult = false;
                    }
                }
            }
            {
                Bitmap newBitmap200 = new Bitmap(s.GetManifestResourceStream(png200ResFull));

                if (newBitmap200 != null)
                {
                    try
                    {
                        // Saved as "<name>_200.jpg" next to the assembly.
                        var targetPng200Full = System.IO.Path.Combine(targetFolder, fileNameNoExt + "_200" + ".jpg");

                        newBitmap200.Save(targetPng200Full, Autodesk.SELLAVIASharedContent.Constants.ProductConstants.kImageFormat_ThumbnailDim);
                    }
                    catch (System.Exception ex)
                    {
                        bResult = false;
                    }
                }
            }

            // The XML is written only if both images were saved.
            if (bResult == true)
            {
                var scripts = CaUtils.GetParameters(doc.DocumentType == DocumentTypeEnum.kAssemblyDocumentObject);

                // Only the first script returned is filled in, but the whole collection is written
                // to the file.
                Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.Script script = scripts[0];

                script.Name = ShapeId;

                script.LDesId = m_ScriptDescription;

                // Port count comes from the connectors of the currently managed document.
                script.NumPorts = CaDocumentManager.Instance.Current.ConnectorManager.Connectors.Count;
                script.LengthUnit = CaUtils.StringFromInventorUnit(doc.UnitsOfMeasure.LengthUnits);

                // Leaves the script's own rules untouched when no part property produced a rule.
                if (m_scriptRules.Count > 0)
                    script.Rules = m_scriptRules;

                // Written as "<name>.xml" in the same folder as the images.
                var targetXMLFull = System.IO.Path.Combine(targetFolder, fileNameNoExt + ".xml");

                if (scripts.ToFile(targetXMLFull) == false)
                {
                    bResult = false;
                }
            }

            return bResult;
        } // ExportXmlPng

        /// <summary>
        /// Places one part, names and optionally grounds it, writes an iLogic rule that pushes the
        /// shape's property values into it, records the part path as a custom property, and adds a
        /// rectangular pattern when "Multiple" is given. Returns false only when the pattern cannot
        /// be created; other failures throw to the caller.
        /// </summary>
        public bool AddiPartOccurrence(string ocName, Dictionary<string, object> sDefinition, AssemblyDocument oDoc, string fileNameNoExt, UserParameters uparameters, out ComponentOccurrence oOcc, bool isGrounded = false)
        {
            // "ShapeFile" is required; "ShapeId" is optional and falls back to the file name
            // without extension.
            string iptPath = sDefinition["ShapeFile"].ToString();

            string iptId = null;
            try
            {
                iptId = sDefinition["ShapeId"].ToString();
            }
            catch (System.Exception ex)
            {
                iptId = Path.GetFileNameWithoutExtension(iptPath);
            }

            Dictionary<string, object> properties = null;
            if (sDefinition.ContainsKey("Properties"))
            {
                properties = sDefinition["Properties"] as Dictionary<string, object>;
            }

            ComponentOccurrences oOccs = oDoc.ComponentDefinition.Occurrences;
            TransientGeometry oTG = CaAddInGlobals.Application.TransientGeometry;
            Matrix matrix = oTG.CreateMatrix();

            // A grounded part resets the offset, so it sits at the origin. With m_oMove 15 the
            // next parts land at (15,15,15), then (30,30,30), in centimetres.
            if (isGrounded) m_oStep = 0;

            matrix.SetTranslation(oTG.CreateVector(m_oStep, m_oStep, m_oStep), false);

            if (m_copyOc)
            {
                // The copy is named prefix + iptId + "_" + the occurrence name stripped of its
                // prefix with TrimStart, keeping the source extension, with ':' replaced by '_';
                // iptId "Panel", name "Door" and a .ipt source give "Panel_Door.ipt".
                var sSpecialAssemblyPrefix = CaUtils.GetSpecialAssemblyPrefix(ocName);
                var sOcNameSplitted = string.IsNullOrEmpty(sSpecialAssemblyPrefix) ? ocName : ocName.TrimStart(Common.CaUtils.GetSpecialAssemblyPrefixKeys);

                var newFileNameFull = System.IO.Path.Combine(m_fileNamePath, $"{sSpecialAssemblyPrefix}{iptId}_{sOcNameSplitted}{Path.GetExtension(iptPath)}".Replace(':', '_'));

                // Copying is skipped only when the target exists and was written after the source;
                // otherwise the source is copied over it.
                var bCopyCntNecessary = (System.IO.File.Exists(newFileNameFull) && System.IO.File.GetLastWriteTime(newFileNameFull) > System.IO.File.GetLastWriteTime(iptPath))
                    ? false : true;

                if (bCopyCntNecessary)
                {
                    if (string.IsNullOrEmpty(sSpecialAssemblyPrefix) == false)
                    {
                        // Only prefixed names are recorded, so Save copies just those files again.
                        if (dblCopy == null) dblCopy = new Dictionary<string, string>();
                        dblCopy[newFileNameFull] = iptPath;
                    }

                    System.IO.File.Copy(iptPath, newFileNameFull, true);

                    FileInfo newPartFileInfo = new FileInfo(newFileNameFull);
                    if (newPartFileInfo.IsReadOnly)
                        newPartFileInfo.IsReadOnly = false;
                }

                oOcc = oOccs.Add(newFileNameFull, matrix);
            }
            else
            {
                oOcc = oOccs.Add(iptPath, matrix);
            }
            // The name must match the shape key, because rules, constraints and patterns refer to
            // the occurrence by this name.
            oOcc.Name = ocName;

            oOcc.Grounded = isGrounded;

            var ruleNValues = string.Empty;
            foreach (KeyValuePair<string, object> kvp in properties)
            {
                String name = kvp.Key.ToString();
                String value = kvp.Value.ToString();
                try
                {
                    // A value with an underscore has its second segment prefixed with "calc", and
                    // the new name replaces the value only when such a user parameter exists;
                    // otherwise the lookup throws and the value stays as given. "Frame_Width"
                    // becomes "Frame_calcWidth", and "A_B_C" becomes "A_calcB_C".
                    var valueSplitted = value.Split('_');
                    if (valueSplitted.Length > 1)
                    {
                        valueSplitted[1] = "calc" + valueSplitted[1];
                        var iCopyParamFullValue = string.Join("_", valueSplitted);

                        UserParameter calcIntention = uparameters[iCopyParamFullValue];

                        value = iCopyParamFullValue;
                    }
                }
                catch (System.Exception ex)
                {
                }

                // Each property becomes one rule line, e.g. Parameter("Door", "Width") =
                // Frame_calcWidth, so values are written as expression text.
                ruleNValues += $"Parameter(\"{ocName}\", \"{name}\") = {value}\n";

                // A value that simply names the occurrence's own parameter, such as "Door_Width"
                // for property Width on Door, adds no rule to the XML script.
                if (ocName + "_" + name != value)
                {
                    m_scriptRules.Add(new Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.Script.Rule()
                    { Occurrence = ocName, Parameter = name, Expression = value });
                }
            }
            // One rule per occurrence, named after it, run silently and again whenever a parameter
            // changes.
            var oResult = iLogicAuto.AddRule(oDoc as Document, ocName, ruleNValues);
            oResult.SilentOperation = true;
            oResult.AutomaticOnParamChange = true;
            m_oStep = m_oStep + m_oMove;
            // Records the source path, not the copy, under the occurrence name.
            UpdateCustomiProperty(oDoc, ocName, iptPath);

            //check if WorkPoint for multi
            if (sDefinition.ContainsKey("Multiple"))
            {
                Dictionary<string, object> multiple = sDefinition["Multiple"] as Dictionary<string, object>;

                int cntCount = 0; //Count
                object cntParamCount = 0;
                object cntDist = 0d; //Dist
                try
                {
                    // CountX may be an integer or the name of a parameter; in the second case the
                    // name is passed to the pattern so the count follows that parameter, and its
                    // current value only decides whether a pattern is made.
                    cntParamCount = cntCount = int.Parse((multiple["CountX"]).ToString(), CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    cntParamCount = multiple["CountX"];
                    cntCount = int.Parse((oDoc.ComponentDefinition.Parameters[cntParamCount].Value).ToString(), CultureInfo.InvariantCulture);
                }
                try
                {
                    // DistX may be a number or non-numeric text; a number is passed to the pattern
                    // unchanged, and text is passed as is.
                    cntDist = double.Parse((multiple["DistX"]).ToString(), CultureInfo.InvariantCulture);
                }
                catch (Exception e)
                {
                    cntDist = multiple["DistX"];
                }

                // A count of zero or less adds no pattern.
                if (cntCount > 0)
                {
                    ObjectCollection objcol = CaAddInGlobals.Application.TransientObjects.CreateObjectCollection();
                    objcol.Add(oOcc);

                    // The pattern runs along the assembly's second work axis.
                    WorkAxis rotAxis = oDoc.ComponentDefinition.WorkAxes[2];

                    try
                    {
                        RectangularOccurrencePattern retVal = (RectangularOccurrencePattern)oDoc.ComponentDefinition.OccurrencePatterns.AddRectangularPattern(objcol, rotAxis, true, cntDist, cntParamCount, System.Type.Missing, true, System.Type.Missing, System.Type.Missing);
                        retVal.Name = $"{ocName}_Multiple";

                        // The first pattern occurrence keeps its name; the rest become "<name>:2",
                        // "<name>:3" and so on, so a count of 3 gives Door, Door:2 and Door:3.
                        var counter = 1;
                        foreach (OccurrencePatternElement ope in retVal.OccurrencePatternElements)
                        {
                            foreach (ComponentOccurrence oc in ope.Occurrences)
                            {
                                if (counter > 1)
                                    oc.Name = $"{ocName}:{counter}";
                                counter++;
                            }
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            return true;
        } // AddiPartOccurrence

        /// <summary>
        /// Creates one user parameter per entry in "Properties", each needing "DefaultValue" and
        /// "Description". "Type" selects how the value is parsed and which unit applies. A value
        /// that does not parse is first tried as an expression; if that fails, the parameter is
        /// created as 0 and the expression is set after all others exist, so it may refer to
        /// parameters defined later. Returns false at the first entry that throws outside those
        /// fallbacks.
        /// </summary>
        private bool GenerateProperties(Dictionary<string, object> allProps, UserParameters userParameterSet, string defaultUnit)
        {
            Dictionary<UserParameter, string> daryBuggyParameters = null;
            foreach (KeyValuePair<string, object> item in allProps)
            {
                try
                {
                    Dictionary<string, object> prop = item.Value as Dictionary<string, object>;

                    string csvStringValue = prop["DefaultValue"].ToString();

                    object defVal = csvStringValue;
                    object defValDefault = 0;
                    string desc = prop["Description"].ToString();
                    string name = item.Key.ToString();
                    var defUnit = UnitsTypeEnum.kDefaultDisplayLengthUnits;
                    var bIsBuggyParameter = false;

                    try
                    {
                        var sType = string.Empty; 
                        // A null "Type" falls through to the unitless default branch.
                        if(prop["Type"] != null)
                            sType = prop["Type"].ToString();
                        
                        var erg = string.Empty;

                        switch (sType.ToLower())
                        {
                            case "length":
                                erg = defaultUnit;
                                try
                                {
                                    // Parameters take values in database units (cm).
                                    defVal = CaAddInGlobals.ActiveDocument.UnitsOfMeasure.ConvertUnits(double.Parse(csvStringValue, CultureInfo.InvariantCulture), defaultUnit, "cm");

                                    // Only the first length that parses sets the spacing between
                                    // placed parts: 1.5 times that length, so a 100 mm default
                                    // gives 15 cm.
                                    if (m_oMove <= 0)
                                        m_oMove = (double)defVal * 1.5;
                                }
                                catch (System.Exception ex) 
                                { 
                                    bIsBuggyParameter = true;

                                    defVal = csvStringValue.ToString(); 
                                }
                                break;

                            case "angle":
                                erg = "deg";
                                try
                                {
                                    defVal = CaUtils.DegreeToRadian(double.Parse(csvStringValue, CultureInfo.InvariantCulture));
                                }
                                catch (System.Exception ex) 
                                { 
                                    bIsBuggyParameter = true;

                                    defVal = csvStringValue.ToString(); 
                                }
                                break;

                            case "bool":
                                erg = "boolean";
                                // True only for "1" or "true" in any case; every other text gives
                                // false.
                                defVal = ((csvStringValue == "1" || csvStringValue.ToLower() == "true") ? 1 : 0) != 0 ? true : false;
                                break;

                            case "string":
                                erg = "text";
                                break;

                            default:
                                erg = "ul";
                                try
                                {
                                    // "2.5" does not parse as an int and goes to the expression
                                    // path.
                                    defVal = int.Parse(csvStringValue, CultureInfo.InvariantCulture); // default is unitless
                                }
                                catch (System.Exception ex) 
                                { 
                                    bIsBuggyParameter = true;

                                    defVal = csvStringValue.ToString(); 
                                }
                                break;
                        }

                        // An unknown unit string throws here and aborts all property creation with
                        // false.
                        defUnit = CaUtils.InventorUnitFromString(erg);
                    }
                    catch (System.Exception ex)
                    {
                        System.Console.WriteLine("Error: Could not retrieve unit. \n\nOriginal error: \n" + ex.Message);
                        return false;
                    }

                    var bIsKey = true;
                    if (prop.ContainsKey("IsKey"))
                    {
                        string key = prop["IsKey"].ToString();
                        // IsKey is false only for "0" or "false" in any case; a missing key leaves
                        // it true.
                        bIsKey = (key == "0" || key.ToLower() == "false") ? false : true;
                    }

                    UserParameter oParameter = null;
                    
                    if (bIsBuggyParameter == true)
                    {
                        try
                        {
                            // An expression such as "Width*2" succeeds here when Width already
                            // exists; otherwise the parameter is added as 0 and its expression
                            // queued for later.
                            oParameter = userParameterSet.AddByExpression(name, csvStringValue, defUnit);
                        }
                        catch (Exception ex) 
                        {
                            oParameter = userParameterSet.AddByValue(name, defValDefault, defUnit);

                            if (daryBuggyParameters == null)
                                daryBuggyParameters = new Dictionary<UserParameter, string>();
                            daryBuggyParameters[oParameter] = csvStringValue;
                        }
                    }
                    else
                    {
                        try
                        {
                            oParameter = userParameterSet.AddByValue(name, defVal, defUnit);
                        }
                        catch (Exception ex)
                        {
                            // If the typed value is rejected, its text is tried as an expression
                            // instead.
                            oParameter = userParameterSet.AddByExpression(name, defVal.ToString(), defUnit);
                        }
                    }

                    oParameter.Comment = desc;
                    oParameter.IsKey = bIsKey;
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("Error: Problem while property definiton \n\nOriginal error: \n" + ex.Message);
                    return false;
                }
            }
            if(daryBuggyParameters != null)
            {
                // Runs after every parameter exists, so forward references can now resolve; an
                // expression that still fails is only logged, and the method still returns true.
                foreach (var item in daryBuggyParameters)
                {
                    try
                    {
                        item.Key.Expression = item.Value;
                    }
                    catch(Exception e)
                    {
                        Console.WriteLine("Error evaluating " + item.Value + " for " + item.Key.Name);
                    }
                }
            }

            return true;
        }
    }
}
