/*
 * Builds and keeps the component occurrences of an assembly part family and mirrors them into the
 * parent family's JSON geometry: one base occurrence, plus one occurrence per assembly property
 * entry of the base family's class definition. The constructor reads existing geometry and passes
 * the base and other families to SetBasePart. SetBasePart rebuilds the occurrences, the per-class
 * match data in MatchProps and the candidate family lists. FindMatchingPartRecord and
 * IsSizeMatching use that match data to check every base part record against each chosen family.
 * FindScript combines the component scripts into an assembly script and stores it as the parent's
 * graphic mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Autodesk.Infrastructure.ContentTools.Storage;
using Script = Autodesk.Infrastructure.ContentTools.Storage.ArrayOfScript.Script;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    public class AssemblyContext : DataContextBase
    {
        /// <summary>
        /// Predicate that OccurrenceClassContext.MatchingFamilies applies to narrow the candidate
        /// families; null means no filtering.
        /// </summary>
        public delegate bool FilterDelegate(PartFamilyTemplate family);
        /// <summary>
        /// Built lazily by the Rows getter and set to null by SetBasePart, so the next read
        /// rebuilds it.
        /// </summary>
        private ObservableCollection<AssemblyRowContext> m_rows;
        private AssemblyRowContext m_selectedRow;
        /// <summary>
        /// Reset by the ScriptNeedUpdate getter and set by FindScript when a component script is
        /// newer than the assembly script.
        /// </summary>
        private bool m_ScriptNeedUpdate;
        private FilterDelegate m_filter = null;
        /// <summary>
        /// Index 0 holds the base occurrence; later entries follow the order of the base class
        /// definition's AssemblyProperties.
        /// </summary>
        private ObservableCollection<OccurrenceContext> m_occurrences;

        /// <summary>
        ///     Look for a family previously matching the basePart record (at the given index)
        ///     that also matches the occurrence definition of this assemby, and additionally matches
        ///     the matchPart. Return the index of the first family found that matches.
        /// </summary>
        /// <param name="basePart">Base part family template</param>
        /// <param name="baseIndex">Index of the part record within the base part to figure 'other' match part's props from</param>
        /// <param name="matchPart">For each match-properties, find the corresponding value in matchPart's first part record</param>
        /// <returns>Index of matching record or -1 if none found</returns>
        public Int32 FindMatchingPartRecord(PartFamilyTemplate basePart, Int32 baseIndex, PartFamilyTemplate matchPart)
        {
            var rc = -1;
            var matchPartRecords = matchPart.FamilyJSON.PartRecords;
            if ((matchPartRecords == null) || (matchPartRecords.Count == 0)) return rc;
            var className = matchPart.ClassName;
            MatchPropEntry mp;
            // A class with no MatchProps entry (no mapped properties in SetBasePart) never
            // matches, so -1 is returned.
            if (!MatchProps.TryGetValue(className, out mp))
                return rc;
            var propMap = mp.PropertyMap;
            var assemblyJSONProps = Parent.FamilyJSON.Properties;
            var jsonBase = basePart.FamilyJSON;
            var baseProps = jsonBase.Properties;
            var partRec = jsonBase.PartRecords[baseIndex];
            var recProps = partRec.Properties;
            // Each value is taken from the base part record first, then the base family's
            // properties, then the assembly family's properties. It is stored under the name the
            // property has in the match part, which is the map's value. Example: map
            // {"Size":"Size"} with base record Size = 4 gives matchVals {"Size":"4"}.
            var matchVals = new Dictionary<string, object>();
            foreach (var kvp in propMap)
            {
                var pName = kvp.Key;
                object propVal;
                if (!recProps.TryGetValue(pName, out propVal) &&
                    !baseProps.TryGetValue(pName, out propVal) &&
                    !assemblyJSONProps.TryGetValue(pName, out propVal))
                {
                    propVal = null;
                }
                // Converting to strings makes an int 4 and a string "4" compare equal in the scan
                // below. A value missing everywhere is stored as null and matches only a record
                // where it is also missing or null.
                matchVals[kvp.Value] = propVal != null ? propVal.ToString() : null;
            }
            var matchJSONProps = matchPart.FamilyJSON.Properties;
            // Linear scan that returns the first record whose every match value is equal.
            // Continuing the example, records with Size "3" and then 4 give index 1.
            for (int matchIndex = 0, matchLimit = matchPartRecords.Count; matchIndex < matchLimit; ++matchIndex)
            {
                var recordProperties = matchPartRecords[matchIndex].Properties;
                var ok = true;
                foreach (var kvp in matchVals)
                {
                    var pName = kvp.Key;
                    object propVal;
                    // Record-level values take precedence over the match family's family-level
                    // values.
                    if (!recordProperties.TryGetValue(pName, out propVal) &&
                        !matchJSONProps.TryGetValue(pName, out propVal))
                    {
                        propVal = null;
                    }
                    propVal = (propVal != null) ? propVal.ToString() : null;
                    if (!object.Equals(propVal, kvp.Value))
                    {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                {
                    rc = matchIndex;
                    break;
                }
            }
            return rc;
        }

        public FilterDelegate Filter 
        { 
            get { return m_filter; } 
            // Raises "Filter" even when the value is unchanged; OccurrenceClassContext instances
            // listen for it to refresh their MatchingFamilies.
            set
            {
                m_filter = value;
                NotifyPropertyChanged("Filter");
            }
        }

        /// <summary>
        /// Keyed by occurrence class name and cleared and refilled by SetBasePart. A later assembly
        /// property entry of the same class replaces an earlier one.
        /// </summary>
        public MatchPropDict MatchProps = new MatchPropDict();
        /// <summary>
        /// Names that SetBasePart mapped as match properties, queried by IsMatchProperty.
        /// </summary>
        private HashSet<string> m_matchPropertyNames = new HashSet<string>();
        /// <summary>
        /// Occurrences are rebuilt only when the parent family JSON already has geometry containing
        /// a base occurrence, which is recognized by a null AssemblyProperties.
        /// </summary>
        public AssemblyContext(PartFamilyTemplate parent)
        {
            var parentCatalogTemplate = parent.Parent;
            Parent = parent;

            // First, re-create family component-occurrence definitions from the given partFamily
            var geometry = parent.FamilyJSON.Geometry;
            if (geometry != null)
            {
                var occKeys = geometry.Keys;
                if (occKeys != null)
                {
                    PartFamilyTemplate baseFamily = null;
                    // The array size assumes exactly one base occurrence among the keys. The other
                    // families are kept in key order, and SetBasePart consumes them in that order.
                    var nonBaseCount = occKeys.Count - 1;
                    var otherFamilies = (nonBaseCount > 0) ? new PartFamilyTemplate[nonBaseCount] : null;
                    int nonBaseIndex = 0;
                    foreach (var occKey in occKeys)
                    {
                        var occ = geometry[occKey];
                        var family = parentCatalogTemplate.FindFamily(occ.PartFamilyId);
                        if (occ.AssemblyProperties == null)
                        {
                            baseFamily = family;
                        }
                        else
                        {
                            otherFamilies[nonBaseIndex++] = family;
                        }
                    }
                    // Without a base occurrence m_occurrences stays null, and the members that
                    // check it return null, empty, true or false instead of reading occurrences.
                    if (baseFamily!= null)
                    {
                        SetBasePart(baseFamily, otherFamilies);
                    }
                }
            }
        }

        public void SetBasePart(PartFamilyTemplate basePart, PartFamilyTemplate[] otherParts = null)
        {
            // Clearing first raises "Filter", so listeners drop any filtering before the candidate
            // lists are replaced.
            Filter = null;   // first clear the filter
            var parentJSON = Parent.FamilyJSON;
            var geometry = parentJSON.Geometry;
            if (geometry == null)
            {
                parentJSON.Geometry = geometry = new JSONGeometry(parentJSON);
            }
            else
            {
                // Occurrences of an earlier base part's class are dropped; those of this class are
                // set below.
                geometry.Properties.Clear();
            }
            var classdef = basePart.FamilyJSON.FamilyClassDefinition;
            var occDefinitionCount = (1 + classdef.AssemblyProperties.Count);
            // When the new class definition yields as many occurrences as before, entries are
            // replaced in place so the same ObservableCollection stays bound. Otherwise a new
            // collection is created.
            bool useOld = (m_occurrences != null && m_occurrences.Count == occDefinitionCount);
            var baseOccurence = new OccurrenceContext(this, classdef.Name, classdef.Name, basePart, false);
            if (!useOld)
            {
                m_occurrences = new ObservableCollection<OccurrenceContext>();
                m_occurrences.Add(baseOccurence);
            }
            else
            {
                m_occurrences[0] = baseOccurence;
            }
            var baseJSONOccurrence = new JSONOccurrence(geometry);
            baseJSONOccurrence.PartFamilyId = basePart.Guid;
            // The base occurrence is stored under the class definition's name with no
            // AssemblyProperties, which is how the constructor later tells it apart.
            geometry[classdef.Name] = baseJSONOccurrence;

            var basePartJson = basePart.FamilyJSON;
            var baseProps = basePartJson.Properties;
            var basePartRecordCount = basePartJson.PartRecords != null ? basePartJson.PartRecords.Count : 0;
            // Properties of the first part record, used for names not found at family level; null
            // when the base part has no records.
            var part0PropMap = (basePartRecordCount > 0) ? (IDictionary<string, object>)basePartJson.PartRecords[0].Properties : null;
            MatchProps.Clear();

            int occIdx = 1;
            int iOthers = 0;
            foreach (var kvp in classdef.AssemblyProperties)
            {
                var splitAssemblyProperties = kvp.Key;
                var className = splitAssemblyProperties;
                // A key such as "Pipe:Outlet" yields class name "Pipe", while the full key still
                // names the geometry entry and is passed to the occurrence.
                var matchableProps = className.Split(':');
                if (matchableProps.Length > 1)
                {
                    className = matchableProps[0];
                }
                JSONOccurrence jsonOcc = new JSONOccurrence(geometry);
                var mappedProps = new SELLAVIADictionary<string, string>();
                var propsNull = new List<String>();
                var props = new List<String>();
                var matchPropMap = new Dictionary<string, string>();
                var mayBeBlank = false;
                foreach (var classProp in kvp.Value.Properties)
                {
                    var name = classProp.Key;
                    // A '+' prefix marks a property matched by name only, with no family-level
                    // constraint. ":MayBeBlank" lets the occurrence take the null family. Other
                    // names starting with ':' are ignored.
                    switch (name[0])
                    {
                        case '+':
                            var mname = name.Substring(1);
                            matchPropMap[mname] = mname;
                            mappedProps[mname] = mname;
                            m_matchPropertyNames.Add(mname);
                            break;
                        case ':':
                            if (name == ":MayBeBlank") mayBeBlank = true;
                            break;
                        default:
                            var realName = name;
                            object propVal;
                            // A name found at family level must have an equal family-level value
                            // in each candidate (props). A name found only in the first record
                            // with a null value requires the candidate's first record to be null
                            // too (propsNull). A non-null first-record value is matched per record
                            // only. A name found in neither place is ignored.
                            if (baseProps.TryGetValue(realName, out propVal))
                            {
                                mappedProps[name] = realName;
                                matchPropMap[realName] = realName;
                                props.Add(realName);
                                m_matchPropertyNames.Add(realName);
                            }
                            else if (part0PropMap != null && part0PropMap.TryGetValue(realName, out propVal))
                            {
                                if (propVal == null)
                                {
                                    propsNull.Add(realName);
                                }
                                else
                                {
                                    matchPropMap[realName] = realName;
                                    mappedProps[name] = realName;
                                    m_matchPropertyNames.Add(realName);
                                }
                            }
                            break;
                    }
                }
                jsonOcc.AssemblyProperties = mappedProps; // needs to only have the properties we're interested in
                bool hasProps = (mappedProps.Count > 0);
                PartFamilyTemplate chosenOne = null;
                if (hasProps)
                {
                    // A candidate must share the class name, have at least one part record, equal
                    // the base's family-level value for each name in props, and have null in its
                    // first record for each name in propsNull.
                    Func<PartFamilyTemplate, bool> matchingFunc = (t) =>
                        {
                            var fjson = t.FamilyJSON;
                            if (fjson == null) return false;
                            if (fjson.ClassName != className) return false;
                            var partRecs = fjson.PartRecords;
                            if (partRecs == null || partRecs.Count < 1) return false;
                            if (!props.TrueForAll((a) => object.Equals(fjson.GetPropertyValue(a), baseProps[a]))) return false;
                            var partRec = partRecs[0];
                            return propsNull.TrueForAll((a) => partRec.GetPropertyValue(a) == null);
                        };

                    MatchProps[className] = new MatchPropEntry()
                    {
                        PropertyMap = matchPropMap,
                        MatchingFamilies = new List<PartFamilyTemplate>(Parent.Parent.FamilyTemplates.Where(matchingFunc))
                    };
                    if (otherParts != null)
                    {
                        // Other families are consumed in order, and only by entries that have
                        // mapped properties. The null family is rejected unless blanks are
                        // allowed, which leaves the occurrence without a family.
                        chosenOne = iOthers < otherParts.Length ? otherParts[iOthers++] : null;
                        if (!mayBeBlank && chosenOne == CurrentCatalogTemplate.NullFamily)
                            chosenOne = null;
                    }
                }
                else
                {
                    // An entry with no mapped properties cannot be matched, so it is filled with
                    // the null family.
                    chosenOne = CurrentCatalogTemplate.NullFamily;
                }
                // A null PartFamilyId marks an occurrence still waiting for a family; its
                // OccurrenceContext then has no family, and IsDefined reports false.
                jsonOcc.PartFamilyId = (chosenOne != null) ? chosenOne.Guid : null;
                geometry[kvp.Key] = jsonOcc;

                var newOccurrence = new OccurrenceContext(this, className, splitAssemblyProperties, chosenOne, mayBeBlank);
                if (!useOld)
                {
                    m_occurrences.Add(newOccurrence);
                }
                else
                {
                    m_occurrences[occIdx] = newOccurrence;
                }
                occIdx++;
            }
            // The selected row and the rows belong to the old base part. Clearing the selection
            // clears the parent's preview model path, and the null m_rows forces Rows to rebuild
            // on the next read.
            SelectedRow = null;
            m_rows = null;
            NotifyPropertyChanged("AllOccurrences", "Occurrences", "OccurrenceClasses", "BaseOccurrence", "Rows", "Script", "IsDefined", "PreviewContext");
        }


        public bool IsMatchProperty(string propName)
        {
            return m_matchPropertyNames.Contains(propName);
        }

        public ObservableCollection<OccurrenceContext> AllOccurrences 
        {  
            get { return m_occurrences; }
        }

        public OccurrenceContext BaseOccurrence
        {
            // Null until a base part has been set.
            get { return m_occurrences != null ? m_occurrences[0] : null; }
        }

        /// <summary>
        /// Yields the non-base occurrences, skipping index 0.
        /// </summary>
        public IEnumerable<OccurrenceContext> Occurrences
        {
            get
            {
                if (m_occurrences != null)
                {
                    for (int iOccurrence = 1, nOccurrences = m_occurrences.Count; iOccurrence < nOccurrences; ++iOccurrence)
                    {
                        yield return m_occurrences[iOccurrence];
                    }
                }
            }
        }

        /// <summary>
        /// Yields one context per distinct class name among the non-base occurrences, taking
        /// MayBeBlank from the first occurrence of that class. Classes with no MatchProps entry are
        /// left out. Each read creates new contexts, and each one subscribes to this object's
        /// PropertyChanged.
        /// </summary>
        public IEnumerable<OccurrenceClassContext> OccurrenceClasses
        {
            get
            {
                if (m_occurrences != null)
                {
                    var classNames = new HashSet<string>();
                    for (int iOccurrence = 1, nOccurrences = m_occurrences.Count; iOccurrence < nOccurrences; ++iOccurrence)
                    {
                        var occurrence = m_occurrences[iOccurrence];
                        var className = occurrence.ClassName;
                        MatchPropEntry mp;
                        if (classNames.Add(className) && MatchProps.TryGetValue(className, out mp))
                        {
                            yield return new OccurrenceClassContext(this, className, mp.MatchingFamilies, occurrence.MayBeBlank);
                        }
                    }
                }
            }
        }

        public ObservableCollection<AssemblyRowContext> Rows
        {
            get 
            {
                if (m_rows == null)
                {
                    RefreshRows();
                }
                return m_rows; 
            }
        }
        /// <summary>
        /// Builds a new collection rather than clearing the old one. When m_occurrences is null,
        /// m_rows is left as it was, so Rows can return null.
        /// </summary>
        public void RefreshRows()
        {
            if (m_occurrences != null)
            {
                m_rows = new ObservableCollection<AssemblyRowContext>();
                // One row per base part record; assumes the base occurrence has a family.
                var partRecords = BaseOccurrence.Family.FamilyJSON.PartRecords;
                int iRow = 0;
                if (partRecords != null)
                {
                    foreach (var partRecord in partRecords)
                    {
                        var row = new AssemblyRowContext(this, iRow++);
                        m_rows.Add(row);
                    }
                }
            }
        }
        /// <summary>
        /// Only an actual change does work: a row makes the parent family generate a preview for
        /// its size index, and null clears the parent's SFFModelPath.
        /// </summary>
        public AssemblyRowContext SelectedRow
        {
            get 
            { 
                return m_selectedRow; 
            }
            set
            {
                if (m_selectedRow != value)
                {
                    m_selectedRow = value;
                    if (value != null)
                    {
                        Parent.GeneratePreview(value.SizeIndex);
                    }
                    else
                    {
                        Parent.SFFModelPath = null;
                    }
                    NotifyPropertyChanged("SelectedRow");
                }
            }
        }

        /// <summary>
        /// Reading recomputes the flag and has side effects. With a graphic mode it calls
        /// FindScript on the current script name, which sets the flag when a component script is
        /// newer and may replace Parent.GraphicMode. Without a graphic mode it reports true.
        /// </summary>
        public bool ScriptNeedUpdate
        {
            get
            {
                m_ScriptNeedUpdate = false;
                if (Parent.GraphicMode != null)
                {
                    P3DParamMode g = Parent.GraphicMode as P3DParamMode;
                    if (!string.IsNullOrEmpty(g.ScriptName))
                        FindScript(g.ScriptName);
                }
                else
                {
                    m_ScriptNeedUpdate = true;
                }

                return m_ScriptNeedUpdate;
            }
        }

        /// <summary>
        /// Needs a family id or a family; an id is resolved in the current catalog template.
        /// Rebuilds the assembly script immediately from the graphic name, or else from the
        /// geometry parameter template. It then raises notifications on both the family and its
        /// assembly context so bound views refresh.
        /// </summary>
        public static void UpdateScriptNow(string PfamID = null, PartFamilyTemplate  oFam = null)
        {
            if(string.IsNullOrEmpty(PfamID) && oFam == null)
                return;

            if (oFam == null)
                oFam = CurrentCatalogTemplate.Template.FindFamily(PfamID);
            oFam.AssemblyContext.FindScript(oFam.GraphicName != null ? oFam.GraphicName : oFam.FamilyJSON.GeometryParamTemplate, true);

            oFam.NotifyPropertyChanged("GraphicType", "GraphicName", "PreviewImage", "DimensionImage", "PortCount", "ScriptNeedUpdate");
            oFam.AssemblyContext.NotifyPropertyChanged("AllOccurrences", "Occurrences", "OccurrenceClasses", "BaseOccurrence", "Rows", "Script", "IsDefined", "PreviewContext", "ScriptNeedUpdate","SelectedRow");
        }

        public Script FindScript(string usedScriptName = null, bool updateNow = false)
        {
            if(m_occurrences == null) return null;
            DateTime s_lastScriptGenDate;
            bool needCheckScript = !string.IsNullOrEmpty(usedScriptName);
            // With updateNow the reference date stays at DateTime's minimum, so when a name is
            // given, any component script with a later time sets the flag.
            if (needCheckScript && !updateNow)
            {
                var usedScript = GeometryTemplateManager.Instance.FindScript(usedScriptName);
                s_lastScriptGenDate = usedScript != null ? usedScript.ScriptTime : new DateTime();
            }
            else
            {
                s_lastScriptGenDate = new DateTime();
            }

            Script ss1 = null;
            var occurrenceList = new Dictionary<string,string>();
            // An occurrence without a family, or a real family without a graphic mode or a known
            // script, ends the method with null and leaves Parent.GraphicMode unchanged.
            // Null-family occurrences are skipped and add no component.
            foreach (OccurrenceContext o in m_occurrences)
            {
                PartFamilyTemplate p = o.Family;
                if (p == null)
                    return null;
                if (p != CurrentCatalogTemplate.NullFamily)
                {
                    if (p.GraphicMode == null)
                        return null;
                    string tmpl = p.GraphicMode.GetGeometryParamTemplate();
                    ss1 = GeometryTemplateManager.Instance.FindScript(tmpl);
                    if (ss1 == null)
                        return null;
                    // Maps each occurrence name to its component script name;
                    // AssemblyHelper.findAssembly receives this map.
                    occurrenceList[o.OccurrenceName] = ss1.Name;
                    if (needCheckScript && ss1.ScriptTime > s_lastScriptGenDate)
                        m_ScriptNeedUpdate = true;
                }
            }
            ss1 = AssemblyHelper.findAssembly(occurrenceList, Parent, usedScriptName, updateNow);
            P3DParamMode P3D = null;
            if (ss1 != null)
                P3D = new P3DParamMode()
                {
                    ScriptEngine = "IAssembly",
                    ScriptName = ss1.Name,
                    ScriptParams = ss1.Params.ConvertAll<string>(p => p.ParamName),
                    PortNum = 0
                };
            // Set to null when no assembly script was returned.
            Parent.GraphicMode = P3D;
            return ss1;
        }

        /// <summary>
        /// Occurrences filled with the null family count as defined; only a missing family fails.
        /// </summary>
        public bool IsDefined
        {
            get
            {
                if (m_occurrences == null)
                    {
                        return false;
                    }
                foreach (var occurrence in m_occurrences)
                {
                    if (occurrence.Family == null)
                        return false;
                }
                return true;
            }
        }

        /// <summary>
        /// True when no base part is set; otherwise each non-base occurrence family must pass
        /// IsSizeMatching.
        /// </summary>
        public bool IsSizeMatch
        {
            get
            {
                if (m_occurrences == null) return true;
                for (int i = 1, n = m_occurrences.Count; i < n; ++i)
                {
                    if (!IsSizeMatching(m_occurrences[i].Family)) return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Missing and blank families pass, and a base with no records passes. A real family passes
        /// only if each base part record finds a match in it, so a family whose class is not in
        /// MatchProps fails once the base has a record. The base occurrence must have a family
        /// here.
        /// </summary>
        public bool IsSizeMatching(PartFamilyTemplate t)
        {
            if (t == null) return true;
            if (m_occurrences == null) return true;
            if (t == CurrentCatalogTemplate.NullFamily) return true;
            var baseFamily = BaseOccurrence.Family;
            var baseRecords = baseFamily.FamilyJSON.PartRecords;
            for (int i = 0, n = baseRecords != null ? baseRecords.Count : 0; i < n; ++i)
            {
                if (FindMatchingPartRecord(baseFamily, i, t) < 0)
                    return false;
            }
            return true;
        }


        public PartFamilyTemplate Parent
        {
            get;
            set;
        }
    }
}
