/*
 * Loads a part-class schema from JSON and merges it over a common base schema, read once from the
 * same folder. It then turns the merged class tree into PartClassSchema objects that callers look
 * up by name or by category. ReadFromString deserializes into JsonRoot and combines it with the
 * base root. traverse then walks the class definitions depth first, resolving inherited category,
 * port and size keys and attaching property descriptions. traverseStar expands star-prefixed
 * property references by splicing in another class's properties. Enumerations are located on
 * demand as side files named after each loaded schema and cached per key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Web.Script.Serialization;
using Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration;
using Autodesk.SELLAVIASharedContent.JSONUtils.Config;
using Autodesk.SELLAVIASharedContent.JSONUtils.SELLAVIADictionary;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Schema
{
    public class SchemaDefinition : DataContext, IEnumerable<PartClassSchema>
    {
        /// <summary>
        /// Shared by all instances. Nothing in this class calls Set on it.
        /// </summary>
        public static ActualSchemaDefinitionClass ActualSchemaDefinition = new ActualSchemaDefinitionClass();

        // Private data
        private JsonRoot m_root = null;
        /// <summary>
        /// Base names of every schema read, newest first. GetEnumeration tries them in this order
        /// when building enumeration file names.
        /// </summary>
        private ArrayList m_AllSchemas = new ArrayList();
        private CategoryDescription m_defaultCategory = null;
        private string m_schemaBaseName = null;

        private string m_BaseSchemaPath = null;
        private string m_BaseSchemaFolder = null;
        private JsonRoot m_base = null;
        /// <summary>
        /// isBaseSchemaInitalized keeps the base schema from loading more than once.
        /// isBaseSchemaReaden turns on merging and traversal only after the base root has been
        /// captured in m_base.
        /// </summary>
        private bool isBaseSchemaInitalized = false;
        private bool isBaseSchemaReaden = false;
        /// <summary>
        /// Keys whose enumeration search has already run, so GetEnumeration returns the cached
        /// result, null included, instead of searching again.
        /// </summary>
        private ArrayList m_enumDblChecked = new ArrayList();
        /// <summary>
        /// Every class met during traversal, nested ones included, keyed by name. A name repeated
        /// at another level replaces the earlier object.
        /// </summary>
        private Dictionary<string, PartClassSchema> m_partClasses = null;
        /// <summary>
        /// The three lookups below are filled only for classes that have a category and are not
        /// listed in HideCategoryClasses. m_categories stays null until the first such class is
        /// traversed.
        /// </summary>
        private Dictionary<string, List<PartClassSchema>> m_categories = null;
        private Dictionary<string, string> m_categoyForClass = new Dictionary<string, string>();
        private Dictionary<string, PartClassSchema> m_definitionForClass = new Dictionary<string, PartClassSchema>();
        private SELLAVIADictionary<string, CategoryDescription> m_categoryDescriptions = null;
        private Dictionary<string, EnumerationDeclaration> m_enumerationDeclarations = null;
        /// <summary>
        /// Star-prefixed property keys mapped to the names of the classes that list them.
        /// traverseSub fills it and traverseStar consumes it.
        /// </summary>
        private Dictionary<string, ArrayList> starProps = null;
        private string m_ContentDomain = null;
        private ConfigurationDefinition m_Owner = null;

        // Publics
        public PartClassSchema this[string name]
        {
            get
            {
                // Throws KeyNotFoundException for an unknown name. GetClassDefinitionByName is the
                // variant that returns null instead.
                return m_partClasses[name];
            }
        }

        public PartClassSchema GetClassDefinitionByName(string name)
        {
            PartClassSchema ret;
            if (!m_partClasses.TryGetValue(name, out ret))
            {
                ret = null;
            }
            return ret;
        }

        public string DefaultCategoryName
        {
            get
            {
                var defcat = DefaultCategory;
                return (defcat == null) ? null : defcat.Name;
            }
        }
        public CategoryDescription DefaultCategory
        {
            get
            {
                // When no default has been set, the category descriptions are built on demand
                // first. ReadFromString clears this field on every read.
                if (m_defaultCategory == null)
                {
                    this.getCategoryDescriptions();
                }
                return m_defaultCategory;
            }
            set
            {
                // Notifications fire only when the reference changes. DefaultCategoryName is
                // announced too because it is derived from this value.
                if (m_defaultCategory != value)
                {
                    m_defaultCategory = value;
                    NotifyPropertyChanged("DefaultCategory");
                    NotifyPropertyChanged("DefaultCategoryName");
                }
            }
        }
        public string SchemaBaseName
        {
            get
            {
                // Derived from FilePath once and cached. A later FilePath change is not reflected
                // unless the setter is used.
                if (m_schemaBaseName == null)
                {
                    m_schemaBaseName = Path.GetFileNameWithoutExtension(FilePath);
                }
                return m_schemaBaseName;
            }
            set { m_schemaBaseName = value; }
        }

        /// <summary>
        /// Must be assigned before ReadFromString, because traverse reads its ConnectionDefinition
        /// and HideCategoryClasses while walking classes.
        /// </summary>
        public ConfigTypeDefinition ConfigSchemaType { get; set; }

        public List<PartClassSchema> getCategory(string name)
        {
            List<PartClassSchema> ret;
            // m_categories is null until a categorized class has been traversed. A non-empty name
            // passed before any read therefore throws NullReferenceException.
            if (String.IsNullOrEmpty(name) || !m_categories.TryGetValue(name, out ret))
            {
                ret = null;
            }
            return ret;
        }
        public IEnumerable<CategoryDescription> CategoryDescriptions
        {
            get
            {
                return getCategoryDescriptions().Values;
            }
        }
        public string GetCategory(string className)
        {
            string ret;
            // Empty names, classes without a category and hidden classes all fall back to
            // DefaultCategoryName.
            if (String.IsNullOrEmpty(className) || !m_categoyForClass.TryGetValue(className, out ret))
            {
                ret = DefaultCategoryName;
            }
            return ret;
        }
        public PartClassSchema GetClassDefinition(string className)
        {
            PartClassSchema ret;
            // Only categorized, non-hidden classes are found here. Other classes return null even
            // though the indexer knows them, and IsValidClass applies the same test.
            if (String.IsNullOrEmpty(className) || !m_definitionForClass.TryGetValue(className, out ret))
            {
                ret = null;
            }
            return ret;
        }

        public bool IsValidClass(string className)
        {
            return m_definitionForClass.Keys.Contains(className);
        }

        public SELLAVIADictionary<string, CategoryDescription> getCategoryDescriptions()
        {
            // Built once from the root's CategoryDefinitions and then reused, so a later
            // ReadFromString does not refresh it. A root without category definitions throws here.
            if (m_categoryDescriptions == null)
            {
                m_categoryDescriptions = new SELLAVIADictionary<string, CategoryDescription>();
                foreach (var categoryDef in m_root.CategoryDefinitions)
                {
                    string categoryName = categoryDef.Key;
                    CategoryDescription categoryDes = new CategoryDescription(categoryName, m_root.CategoryDefinitions[categoryName]);
                    m_categoryDescriptions[categoryName] = categoryDes;
                }
            }
            return m_categoryDescriptions;
        }

        public List<string> getCategoryDefinitionList()
        {
            // Copies the keys into a new list, so callers can change it without touching the
            // root's dictionary.
            List<string> categoryDefs = new List<string>(m_root.CategoryDefinitions.Keys);
            return categoryDefs;
        }
        public JSONPartFamily GetPartFamily(string name)
        {
            // Both lookups use the throwing indexer. An unknown name or connection class raises
            // KeyNotFoundException before the family object is created.
            var definition = this[name];
            var connDef = this[ConfigSchemaType.ConnectionDefinition];

            JSONPartFamily ret = new JSONPartFamily();
            return ret;
        }

        public SchemaDefinition()
        {
            // m_partClasses exists from the start, so lookups before any read fail on a missing
            // key rather than on a null reference.
            m_root = null;
            m_partClasses = new Dictionary<string, PartClassSchema>();
        }
        string BaseSchemaPath
        {
            get
            {
                // Computed once. The folder defaults to the directory of this assembly's CodeBase,
                // and the fixed name CommonBaseSchema.json is appended. Later changes to
                // m_BaseSchemaFolder are ignored after the first access.
                if (m_BaseSchemaPath == null)
                {
                    if (m_BaseSchemaFolder == null)
                    {
                        m_BaseSchemaFolder = Path.GetDirectoryName(Assembly.GetAssembly(typeof(SchemaDefinition)).CodeBase);
                    }
                    m_BaseSchemaPath = Path.Combine(m_BaseSchemaFolder, "CommonBaseSchema.json");
                }
                return m_BaseSchemaPath;
            }
        }
        void LoadBaseSchema(string configPath = null)
        {
            // Set before reading, so any ReadFromString reached while the base file loads skips
            // the base-load step instead of starting it again.
            isBaseSchemaInitalized = true;
            if (configPath != null)
            {
                // Points the base lookup at the given folder. ReadFromString passes the directory
                // of the schema being read, so the base schema is expected beside it.
                m_BaseSchemaFolder = configPath;
            }

            if (BaseSchemaPath != null)
                ReadFromFile(BaseSchemaPath);

            // m_base takes whatever root the base read produced. isBaseSchemaReaden is set only
            // afterwards, so the base content itself is neither merged nor traversed.
            m_base = m_root;
            isBaseSchemaReaden = true;
        }
        public override void ReadFromString(string jsonData)
        {
            // FilePath is saved and put back around the base load. This keeps the enumeration
            // search and SchemaBaseName working from this schema's path, not the base file's.
            string currentpath = FilePath;

            if (!isBaseSchemaInitalized)
                LoadBaseSchema(Path.GetDirectoryName(this.FilePath));

            FilePath = currentpath;

            // Inserted at the front, so GetEnumeration looks for this schema's enumeration files
            // before those of schemas read earlier.
            m_AllSchemas.Insert(0, Path.GetFileNameWithoutExtension(this.FilePath));
            // Cleared so that the default category is resolved again for the new content.
            m_defaultCategory = null;
            var ser = new JavaScriptSerializer();

            // Raises the serializer limit to 25% above the input length; for example, 4,000,000
            // characters gives a limit of 5,000,000. Inputs beyond about 1.7 billion characters
            // make Convert.ToInt32 throw OverflowException.
            if (jsonData.Length > ser.MaxJsonLength)
            {
                ser.MaxJsonLength = Convert.ToInt32(jsonData.Length * 1.25);
            }
            m_root = ser.Deserialize<JsonRoot>(jsonData);

            if (isBaseSchemaReaden)
            {
                if (m_base != null)
                {
                    // Merges this schema into the base root. The + operator mutates and returns
                    // m_base, so m_root now holds base content overridden by this schema. m_base
                    // is then cleared, so a later ReadFromString on the same instance is not
                    // merged with the base again.
                    m_base = m_base + m_root;
                    m_root = m_base;
                    m_base = null;
                }
                // Traversal starts at the merged top-level classes with startTraverse true, so
                // they can receive BaseProperties. Star references are expanded only after every
                // class exists, because they name other classes.
                traverse(m_root.ClassDefinitions, null, true);
                traverseStar();
            }
        }

        void traverseStar()
        {
            // Nothing to expand when traverseSub recorded no star-prefixed key.
            if (starProps == null) return;
            foreach (var cd in starProps)
            {
                PartClassSchema parent = null;

                // The star key minus its leading asterisks names the source class, so *Pipe refers
                // to Pipe. If the lookup or the reset throws, that star key is skipped.
                try
                {
                    parent = this[cd.Key.TrimStart(new char[] { '*' })];
                    parent.Properties = null;
                }
                catch (Exception)
                {
                    continue;
                }

                // Each class that listed this star key gets a fresh PartClassSchema carrying all
                // of its attributes, Owner and Descendants included, plus a rebuilt
                // LocalProperties.
                foreach (var cl in cd.Value)
                {
                    PartClassSchema cpd = this[(String)cl];
                    cpd.Properties = null;
                    PartClassSchema pcdParent = new PartClassSchema((string)cl);
                    pcdParent.Properties = null;
                    pcdParent.Owner = cpd.Owner;
                    pcdParent.isAssembly = cpd.isAssembly;
                    pcdParent.BaseClass = cpd.BaseClass;
                    pcdParent.isSubClass = cpd.isSubClass;
                    pcdParent.isReduced = cpd.isReduced;
                    pcdParent.isReducingPossible = cpd.isReducingPossible;
                    pcdParent.hasGraphic = cpd.hasGraphic;
                    pcdParent.Export2DSection = cpd.Export2DSection;
                    pcdParent.useSizeRange = cpd.useSizeRange;
                    pcdParent.Name = cpd.Name;
                    pcdParent.DisplayName = cpd.DisplayName;
                    pcdParent.PartCategory = cpd.PartCategory;
                    pcdParent.PortDefinitionName = cpd.PortDefinitionName;
                    pcdParent.SizeTypeKey = cpd.SizeTypeKey;
                    pcdParent.Descendants = cpd.Descendants;
                    // Rebuilds the locals in their original order, replacing the matching star
                    // entry in place with the source class's properties. Keys the class already
                    // defines are not taken from the source. Example: locals {Angle, *Pipe, Color}
                    // with Pipe's properties {Diameter, Angle} become {Angle, Diameter, Color}.
                    foreach (KeyValuePair<string, PropertyDescription> vx in cpd.LocalProperties)
                    {
                        if (vx.Key.StartsWith("*") && (vx.Key == cd.Key))
                        {
                            foreach (KeyValuePair<string, PropertyDescription> vy in parent.Properties)
                            {
                                if (!cpd.LocalProperties.ContainsKey(vy.Key) && !pcdParent.LocalProperties.ContainsKey(vy.Key))
                                {
                                    if (!vy.Key.StartsWith("*"))
                                    {
                                        pcdParent.LocalProperties.Add(vy.Key, vy.Value);
                                    }
                                    else
                                    {
                                        // A nested star key brought in from the source class is
                                        // copied as is. This class is also added to that key's
                                        // class list, so it is recorded as using that star key
                                        // too.
                                        var cl2 = starProps[vy.Key];
                                        if (!cl2.Contains((string)cl)) cl2.Add((string)cl);
                                        pcdParent.LocalProperties.Add(vy.Key, vy.Value);
                                    }

                                }
                            }
                        }
                        else
                        {
                            pcdParent.LocalProperties.Add(vx.Key, vx.Value);
                        }
                    }

                    // The rebuilt data is handed to the existing object through Assign. cpd itself
                    // remains the instance registered in m_partClasses, the category lists and its
                    // owner's Descendants.
                    cpd.Assign(pcdParent);
                }
            }
        }

        /// <summary>
        /// Walks one level of class definitions and recurses into each class's children with the
        /// new class as owner. Only the first call passes startTraverse, so only top-level classes
        /// can receive BaseProperties.
        /// </summary>
        void traverse(Dictionary<string, ClassDefinition> node, PartClassSchema owner = null, bool startTraverse = false)
        {
            if (node == null) return;
            foreach (var classDef in node)
            {
                SELLAVIADictionary<string, string> baseProperties = null;
                PartClassSchema newPart = new PartClassSchema(classDef.Key);
                var className = classDef.Key;

                // Registered before its properties are read, so traverseSub and traverseStar can
                // find the class by name. A repeated name replaces the earlier object.
                m_partClasses[classDef.Key] = newPart;
                if (owner != null)
                {
                    newPart.Owner = owner;
                    owner.Descendants.Add(newPart);
                }
                else if (startTraverse && !classDef.Key.Equals(ConfigSchemaType.ConnectionDefinition) && !classDef.Key.Equals("AssemblyConnector") && !classDef.Key.EndsWith("Port"))
                {
                    // Top-level classes get the root's BaseProperties, except the configured
                    // connection class, AssemblyConnector and any class whose name ends in Port.
                    baseProperties = m_root.BaseProperties;
                }

                string partCategory = null;
                // A class without its own PartCategory inherits its owner's. Owners are resolved
                // first, so a category flows down through any depth of nesting.
                if ((classDef.Value != null) && (classDef.Value.PartCategory != null))
                {
                    partCategory = classDef.Value.PartCategory;
                }
                else if ((owner != null) && (owner.PartCategory != null))
                {
                    partCategory = owner.PartCategory.Name;
                }

                if (partCategory != null)
                {
                    // The category name must be a key of the root's CategoryDefinitions, or the
                    // indexer throws KeyNotFoundException. Classes named in HideCategoryClasses
                    // keep their category but are left out of the category lists and the per-class
                    // lookups.
                    newPart.PartCategory = new CategoryDescription(partCategory, m_root.CategoryDefinitions[partCategory]);
                    if (ConfigSchemaType.HideCategoryClasses == null || !ConfigSchemaType.HideCategoryClasses.Contains(classDef.Key))
                    {
                        if (m_categories == null)
                        {
                            m_categories = new Dictionary<string, List<PartClassSchema>>();
                        }
                        List<PartClassSchema> thisCategory;
                        if (!m_categories.TryGetValue(newPart.PartCategory.Name, out thisCategory))
                        {
                            thisCategory = new List<PartClassSchema>();
                            m_categories[newPart.PartCategory.Name] = thisCategory;
                        }
                        thisCategory.Add(newPart);
                        m_categoyForClass[newPart.Name] = newPart.PartCategory.Name;
                        m_definitionForClass[newPart.Name] = newPart;
                    }
                }


                // The port definition name, and after it the size type key, are inherited from the
                // owner the same way as the category. A top-level class without its own value gets
                // null.
                string pdn = null;
                if ((classDef.Value != null) && (classDef.Value.PortDefinitionName != null))
                {
                    pdn = classDef.Value.PortDefinitionName;
                }
                else if ((owner != null) && (owner.PortDefinitionName != null))
                {
                    pdn = owner.PortDefinitionName;
                }
                newPart.PortDefinitionName = pdn;

                string https = null;
                if ((classDef.Value != null) && (classDef.Value.SizeTypeKey != null))
                {
                    https = classDef.Value.SizeTypeKey;
                }
                else if ((owner != null) && (owner.SizeTypeKey != null))
                {
                    https = owner.SizeTypeKey;
                }
                newPart.SizeTypeKey = https;

                // A class entry that is null in JSON gets only its name, owner and inherited keys.
                // Its flags, property groups, properties and children are skipped, and DisplayName
                // stays unset.
                if (classDef.Value != null)
                {
                    newPart.isReducingPossible = classDef.Value.isReducingPossible;
                    newPart.isReduced = classDef.Value.isReduced;
                    newPart.hasGraphic = classDef.Value.hasGraphic;
                    newPart.Export2DSection = classDef.Value.Export2DSection;
                    newPart.useSizeRange = classDef.Value.useSizeRange;
                    newPart.isAssembly = classDef.Value.isAssembly;
                    newPart.BaseClass = classDef.Value.BaseClass;
                    newPart.isSubClass = classDef.Value.isSubClass;
                    newPart.DisplayName = classDef.Value.DisplayName ?? newPart.Name;

                    if (classDef.Value.AssemblyProperties != null)
                    {
                        // Each assembly property group is resolved through traverseSub into
                        // PropertyDescription objects, the same way as the class's own properties.
                        newPart.AssemblyProperties = new SELLAVIADictionary<string, AssemblyPropertyDefinition>();
                        foreach (var kvp in classDef.Value.AssemblyProperties)
                        {
                            var td = new SELLAVIADictionary<string, PropertyDescription>();
                            traverseSub(kvp.Value, td, className);
                            newPart.AssemblyProperties[kvp.Key] = new AssemblyPropertyDefinition(td);
                        }
                    }

                    if (classDef.Value.Expressions != null)
                    {
                        newPart.Expressions = new SELLAVIADictionary<string, ExpressionsDefinition>();

                        foreach (var kvp in classDef.Value.Expressions)
                        {
                            newPart.Expressions[kvp.Key] = new ExpressionsDefinition(kvp.Value);
                        }
                    }

                    if (classDef.Value.CutOutProperties != null)
                    {
                        newPart.CutOutProperties = new SELLAVIADictionary<string, CutOutPropertyDefinition>();
                        foreach (var kvp in classDef.Value.CutOutProperties)
                        {
                            // Cut-out values are copied as they are, with no lookup in
                            // PropertyDefinitions.
                            var td = new SELLAVIADictionary<string, Object>();
                            traverseSub(kvp.Value, td, className);
                            newPart.CutOutProperties[kvp.Key] = new CutOutPropertyDefinition(td);
                        }
                    }

                    if (classDef.Value.MultiplyProperties != null)
                    {
                        // Multiply and mirror entries are shared by reference with the
                        // deserialized definition, not copied.
                        newPart.MultiplyProperties = new SELLAVIADictionary<string, MultiplyPropertyDefinition>();
                        foreach (var kvp in classDef.Value.MultiplyProperties)
                        {
                            newPart.MultiplyProperties[kvp.Key] = kvp.Value;
                        }
                    }

                    if (classDef.Value.MirrorProperties != null)
                    {
                        newPart.MirrorProperties = new SELLAVIADictionary<string, ArrayList>();
                        foreach (var kvp in classDef.Value.MirrorProperties)
                        {
                            newPart.MirrorProperties[kvp.Key] = kvp.Value;
                        }
                    }

                    // Base properties are attached first and the class's own second. traverseSub
                    // adds with Dictionary.Add, so a key present in both throws ArgumentException.
                    // A class that defines PortNumber skips BaseProperties altogether.
                    ArrayList traverseList = new ArrayList() { baseProperties, classDef.Value.Properties };
                    if ((classDef.Value.Properties != null) && classDef.Value.Properties.ContainsKey("PortNumber"))
                    {
                        traverseList = new ArrayList() { classDef.Value.Properties };
                    }

                    foreach (Dictionary<string, string> props in traverseList)
                    {
                        if (props != null) traverseSub(props, newPart.LocalProperties, className);
                    }

                    // Children are traversed only after this class is complete, so they can
                    // inherit its category, port and size keys.
                    traverse(classDef.Value.ClassDefinitions, newPart);
                }
            }
        }

        /// <summary>
        /// Returns null for an unknown key. The description is the shared object in the root, so
        /// naming it here is visible to every class that references it.
        /// </summary>
        public PropertyDescription getPropertyDescription(string propKey)
        {
            PropertyDescription propDef;
            if (m_root.PropertyDefinitions.TryGetValue(propKey, out propDef))
            {
                if (propDef.Name == null)
                {
                    propDef.Name = propKey;
                }
            }
            return propDef;
        }

        /// <summary>
        /// Copies cut-out entries unchanged. Add throws ArgumentException for a key the target
        /// already holds.
        /// </summary>
        void traverseSub(Dictionary<string, Object> propDef, Dictionary<string, Object> pcsClass, string className)
        {
            foreach (var kvp in propDef)
            {
                var shder = kvp.Key;
                pcsClass.Add(shder, kvp.Value);
            }
        }

        /// <summary>
        /// Maps each schema key to a shared PropertyDescription, using the entry's value as the
        /// definition name, or the key itself when the value is null. Example: {"Length":
        /// "PipeLength"} stores PropertyDefinitions["PipeLength"] under Length, while {"Length":
        /// null} looks up Length.
        /// </summary>
        void traverseSub(Dictionary<string, string> propDef, Dictionary<string, PropertyDescription> pcsClass, string className)
        {
            foreach (var kvp in propDef)
            {
                string schemaKey = kvp.Key;
                string refKey = kvp.Value ?? kvp.Key;
                PropertyDescription findThis;
                if (m_root.PropertyDefinitions.TryGetValue(refKey, out findThis))
                {
                    // Descriptions are shared between classes. The first schema key to reach an
                    // unnamed description gives it its name, and every use replaces its
                    // Enumeration with the one found for the schema key.
                    if (findThis.Name == null)
                    {
                        findThis.Name = schemaKey;
                    }
                    findThis.Enumeration = GetEnumeration(kvp.Key);

                }
                else if (kvp.Key.StartsWith("*"))
                {
                    // An unresolved star key records the class, so traverseStar can expand the key
                    // later.
                    if (this.starProps == null) this.starProps = new Dictionary<String, ArrayList>();
                    ArrayList cl;
                    if (!this.starProps.TryGetValue(schemaKey, out cl))
                    {
                        this.starProps[schemaKey] = cl = new ArrayList();
                    }
                    if (!cl.Contains(className))
                    {
                        cl.Add(className);
                    }
                }
                // Every key, found or not, is added, with null when no definition exists. A key
                // the target already holds throws ArgumentException.
                pcsClass.Add(schemaKey, findThis);
            }
        }

        public string ContentDomain
        {
            get
            {
                // Taken from the root on first access and cached. After a merge, the root carries
                // the last schema's value, null included, because JsonRoot.Merge overwrites it.
                if (m_ContentDomain == null)
                {
                    m_ContentDomain = m_root.ContentDomain;
                }
                return m_ContentDomain;
            }
            set
            {
                m_ContentDomain = value;
            }
        }

        public ConfigurationDefinition Owner
        {
            get
            {
                // Created on first access from a fixed configuration file name when no owner has
                // been assigned.
                if (m_Owner == null)
                {
                    m_Owner = new ConfigurationDefinition(@"InfrastructurePartsEditor.json");
                }

                return m_Owner;
            }
            set
            {
                m_Owner = value;
            }
        }

        /// <summary>
        /// Finds the enumeration file for a key, caches the result per key, and returns null when
        /// no file exists. Keys containing characters not allowed in file names, such as *, return
        /// null at once and are not cached.
        /// </summary>
        public EnumerationDeclaration GetEnumeration(string enumKey)
        {
            EnumerationDeclaration retDefintion = null;
            if (enumKey.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return retDefintion;
            }
            if (m_enumerationDeclarations == null)
            {
                m_enumerationDeclarations = new Dictionary<string, EnumerationDeclaration>();
            }
            if (m_enumerationDeclarations.ContainsKey(enumKey))
            {
                // The first search for a key adds it to m_enumDblChecked. Later calls then return
                // the cached result even when it is null, so a file added afterwards is not picked
                // up.
                if (m_enumDblChecked.Contains(enumKey) || ((m_enumerationDeclarations[enumKey] != null) && !m_enumerationDeclarations[enumKey].IsNull))
                {
                    return m_enumerationDeclarations[enumKey];
                }
            }

            m_enumDblChecked.Add(enumKey);

            string enumFileName = null;
            string ret = null;

            // For each schema name, newest first, looks beside this schema's file and then under
            // the same relative name against the process working directory. Example: schema
            // PipeSchema and key Material give PipeSchema.Enumeration.Material.json.
            foreach (string s in m_AllSchemas)
            {
                enumFileName = string.Format("{0}.Enumeration.{1}.json", s, enumKey);
                if (File.Exists(ret = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(this.FilePath), enumFileName))))
                {
                    retDefintion = new EnumerationDeclaration(ret);
                    break;
                }
                if (File.Exists(enumFileName))
                {
                    retDefintion = new EnumerationDeclaration(enumFileName);
                    break;
                }
            }

            // Uses the same two-place lookup with the fixed prefix CommonPipingSchema. It is tried
            // for NominalDiameter only while ret is still null or empty.
            if (String.IsNullOrEmpty(ret) && enumKey.Equals("NominalDiameter"))
            {
                enumFileName = string.Format("{0}.Enumeration.{1}.json", "CommonPipingSchema", enumKey);
                if (File.Exists(ret = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(this.FilePath), enumFileName))))
                {
                    retDefintion = new EnumerationDeclaration(ret);
                }
                else if (File.Exists(enumFileName))
                {
                    retDefintion = new EnumerationDeclaration(enumFileName);
                }
            }

            m_enumerationDeclarations[enumKey] = retDefintion;

            return retDefintion;
        }

        public Dictionary<string, BaseEnumerationDefinition> GetEnumerationDefinition(string enumKey)
        {
            // Null when no enumeration file exists for the key.
            return GetEnumeration(enumKey)?.EnumerationDefintion();
        }

        /// <summary>
        /// Yields every class in m_partClasses in dictionary order, including nested and
        /// uncategorized ones.
        /// </summary>
        public new IEnumerator<PartClassSchema> GetEnumerator()
        {
            foreach (var pc in m_partClasses)
            {
                yield return pc.Value;
            }
        }

        /// <summary>
        /// Non-generic form required by IEnumerable, delegating to the generic enumerator.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }
}
