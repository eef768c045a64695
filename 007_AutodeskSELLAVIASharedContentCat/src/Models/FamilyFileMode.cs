using Autodesk.Infrastructure.ContentTools;
using Autodesk.Infrastructure.ContentTools.Storage;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Xml.Serialization;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    /// <summary>
    /// Family Mode definition (abstract class)
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(P3DParamMode))]
    [XmlInclude(typeof(ACADBlockMode))]
    [XmlInclude(typeof(CustomScriptMode))]
    public abstract class FamilyGraphicMode : IEquatable<FamilyGraphicMode>
    {
        /// <summary>
        /// Each subclass names the engine that builds its geometry; it drives which files
        /// CollectReferences gathers for P3DParamMode.
        /// </summary>
        public abstract string GetGeometryParamEngine();

        /// <summary>
        /// Gets or sets the port num.
        /// </summary>
        /// <value>The port num.</value>
        public int PortNum { get; set; }
        /// <summary>
        /// Gets or sets the preview path.
        /// </summary>
        /// <value>The preview path.</value>
        public string PreviewPath { get; set; }
        /// <summary>
        /// Gets or sets the dim preview path.
        /// </summary>
        /// <value>The dim preview path.</value>
        public string DimPreviewPath { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FamilyGraphicMode"/> class.
        /// </summary>
        public FamilyGraphicMode()
        {
            // Empty strings rather than null keep the XML output stable and let CollectReferences
            // skip both paths without a null check.
            PortNum = 0;
            PreviewPath = string.Empty;
            DimPreviewPath = string.Empty;
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns><c>true</c> if this instance is valid; otherwise, <c>false</c>.</returns>
        public virtual bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
        public override int GetHashCode()
        {
            // Only the three base fields are hashed, matching the fields Equals compares here;
            // subclasses XOR in their own fields on top.
            return PortNum.GetHashCode()
                ^ (PreviewPath ?? string.Empty).GetHashCode()
                ^ (DimPreviewPath ?? string.Empty).GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/>, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="T:System.Object"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="T:System.Object"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public virtual bool Equals(FamilyGraphicMode other)
        {
            // If parameter is null, return false.
            if (ReferenceEquals(this, other)) return true;
            // Subclass overrides pass the result of an "as" cast, so a mode of another type
            // arrives here as null and compares unequal.
            if (ReferenceEquals(null, other)) return false;

            // Return true if the fields match:
            return (PortNum == other.PortNum)
                && (PreviewPath == other.PreviewPath)
                && (DimPreviewPath == other.DimPreviewPath);
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/>, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="T:System.Object"/> is equal to this instance; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj)
        {
            // An object of another type becomes null through the cast and so yields false rather
            // than throwing.
            return Equals(obj as FamilyGraphicMode);
        }

        /// <summary>
        /// Implements the ==.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator ==(FamilyGraphicMode a, FamilyGraphicMode b)
        {
            // A null left side is equal only to another null, so "null == null" is true and no
            // Equals call is made on null.
            if (ReferenceEquals(a, null)) return ReferenceEquals(b, null);
            return a.Equals(b);
        }

        /// <summary>
        /// Implements the !=.
        /// </summary>
        /// <param name="a">a.</param>
        /// <param name="b">The b.</param>
        /// <returns>The result of the operator.</returns>
        public static bool operator !=(FamilyGraphicMode a, FamilyGraphicMode b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Gets the geometry param template.
        /// </summary>
        /// <returns>A string.</returns>
        public virtual string GetGeometryParamTemplate()
        {
            // Null here means the mode has no geometry template; the script modes override it with
            // their ScriptName.
            return null;
        }

        /// <summary>
        /// Gets the geometry param name set.
        /// </summary>
        /// <returns>A string.</returns>
        public virtual string GetGeometryParamNameSet()
        {
            // Null means no parameter list; the script modes return their params joined by
            // semicolons.
            return null;
        }

        /// <summary>
        /// Gets the references.
        /// </summary>
        /// <value>The references.</value>
        [XmlIgnore]
        public virtual IEnumerable<string> References
        {
            get
            {
                // The set drops duplicates, so a path referenced twice, for example the same
                // preview and dim preview, is listed once.
                var set = new HashSet<string>();
                CollectReferences(ref set);
                // The iterator runs lazily, so references are collected again on every
                // enumeration, not once when the property is read.
                foreach (var r in set) yield return r;
            }
        }

        /// <summary>
        /// Collects the references.
        /// </summary>
        /// <param name="references">The references.</param>
        public virtual void CollectReferences(ref HashSet<string> references)
        {
            // Empty or null paths are not references and are left out of the set.
            if (!string.IsNullOrEmpty(PreviewPath))
            {
                references.Add(PreviewPath);
            }
            if (!string.IsNullOrEmpty(DimPreviewPath))
            {
                references.Add(DimPreviewPath);
            }
        }

    }

    /// <summary>
    /// P3DParamMode definition
    /// </summary>
    [Serializable]
    public class P3DParamMode : FamilyGraphicMode
    {
        //////////////////////////////////////////////////////
        // public properties
        /// <summary>
        /// Gets or sets Name of the script.
        /// </summary>
        /// <value>The name of the script.</value>
        public string ScriptName { get; set; }
        /// <summary>
        /// Gets or sets the script params.
        /// </summary>
        /// <value>The script params.</value>
        public List<string> ScriptParams { get; set; }
        public string ScriptEngine { get; set; }
        public P3DParamMode()
            : base()
        {
            ScriptName = string.Empty;
            ScriptParams = new List<string>();
            // "P3dParametric" is the default engine; GetGeometryParamEngine also falls back to it
            // when ScriptEngine is null.
            ScriptEngine = "P3dParametric";
        }

        /// <summary>
        /// Copy constructor: ScriptParams gets a new list, so editing the copy's list does not
        /// touch the reference. It throws if reference.ScriptParams is null.
        /// </summary>
        public P3DParamMode(P3DParamMode reference)
        {
            PortNum = reference.PortNum;
            PreviewPath = reference.PreviewPath;
            DimPreviewPath = reference.DimPreviewPath;
            ScriptName = reference.ScriptName;
            ScriptParams = new List<string>();
            foreach (string temp in reference.ScriptParams)
            {
                ScriptParams.Add(temp);
            }
            ScriptEngine = reference.ScriptEngine;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
        public override int GetHashCode()
        {
            // ScriptParams and ScriptEngine are not hashed, in line with Equals, which also
            // ignores them.
            return base.GetHashCode()
                   ^ (ScriptName ?? string.Empty).GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="that">The <see cref="T:System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise,
        /// <c>false</c>.</returns>
        public override bool Equals(FamilyGraphicMode that)
        {
            P3DParamMode other = that as P3DParamMode;
            // When "that" is not a P3DParamMode, other is null, base.Equals returns false, and the
            // "&&" short-circuits before other.ScriptName is read.
            return base.Equals(other)
                && (other.ScriptName == ScriptName);
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsValid()
        {
            return true;
        }

        /// <summary>
        /// Gets the geometry param engine.
        /// </summary>
        /// <returns>A string.</returns>
        public override string GetGeometryParamEngine()
        {
            return ScriptEngine ?? "P3dParametric";
        }

        /// <summary>
        /// Gets the geometry param template.
        /// </summary>
        /// <returns>A string.</returns>
        public override string GetGeometryParamTemplate()
        {
            return ScriptName;
        }

        /// <summary>
        /// Gets the geometry param name set.
        /// </summary>
        /// <returns>A string.</returns>
        public override string GetGeometryParamNameSet()
        {
            // For example the params ["A","B"] become "A;B"; an empty list gives an empty string.
            return string.Join(";", ScriptParams);
        }

        /// <summary>
        /// Collects the references.
        /// </summary>
        /// <param name="references">The references.</param>
        public override void CollectReferences(ref HashSet<string> references)
        {
            var engine = GetGeometryParamEngine();
            // Only these three engines resolve ScriptName to a template file; every other engine
            // gathers just the preview images.
            if ((engine=="IptParametric")
                ||(engine == "IAssembly")
                || (engine == "IamParametric"))
            {
                // The preview paths are not added on this branch, only the template and its
                // components.
                CollectReferences(ScriptName, ref references);
            }
            else
            {
                base.CollectReferences(ref references);
            }
        }

        /// <summary>
        /// Adds the template path for "name" and, recursively, the templates of its components. A
        /// name shorter than two characters makes Substring throw.
        /// </summary>
        public static void CollectReferences(string name, ref HashSet<string> references)
        {
            // ScriptName 02E8GAY87BF3 maps to Templates/02/E8GAY87BF3
            var templatePath = Path.Combine(FilePathUtils.TemplatesPath, name.Substring(0, 2), name.Substring(2));
            // Add returns false for a path already present, which stops the recursion from looping
            // on repeated or cyclic components.
            if (references.Add(templatePath))
            {
                // iLogic templates have components that need to be included as well
                var script = GeometryTemplateManager.Instance.FindScript(name);
                if (null != script)
                {
                    foreach (var it in script.Components)
                    {
                        CollectReferences(it.ShapeName, ref references);
                    }
                }
            }
        }

    }

    /// <summary>
    /// ACADBlockMode definition
    /// </summary>
    [Serializable]
    public class ACADBlockMode : FamilyGraphicMode
    {
        /// <summary>
        /// Gets or sets the dwg path.
        /// </summary>
        /// <value>The dwg path.</value>
        public string DwgPath { get; set; }
        /// <summary>
        /// Gets or sets the blocks.
        /// </summary>
        /// <value>The blocks.</value>
        public List<string> Blocks { get; set; }
        /// <summary>
        /// Gets or sets the block dict.
        /// </summary>
        /// <value>The block dict.</value>
        public SerializableDictionary BlockDict { get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="ACADBlockMode"/> class.
        /// </summary>
        public ACADBlockMode()
            : base()
        {
            DwgPath = string.Empty;
            Blocks = new List<string>();
            BlockDict = new SerializableDictionary();
        }

        /// <summary>
        /// Copy constructor: the lists and dictionary are new objects, and null lists on the
        /// reference give empty ones.
        /// </summary>
        public ACADBlockMode(ACADBlockMode reference)
        {
            PortNum = reference.PortNum;
            PreviewPath = reference.PreviewPath;
            DimPreviewPath = reference.DimPreviewPath;
            DwgPath = reference.DwgPath;
            Blocks = new List<string>();
            BlockDict = new SerializableDictionary();
            if (reference.Blocks != null)
            {
                foreach (string temp in reference.Blocks)
                {
                    Blocks.Add(temp);
                }
            }
            if (null != reference.BlockDict)
            {
                // Only entries for names in Blocks are copied, so dictionary keys not in Blocks
                // are dropped from the copy.
                foreach (string block in Blocks)
                {
                    BlockDict[block] = reference.BlockDict[block];
                }
            }
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>A hash code for the current <see cref="T:System.Object"/>.</returns>
        public override int GetHashCode()
        {
            // Blocks and BlockDict are left out of the hash, in line with Equals, which compares
            // only DwgPath beyond the base fields.
            return base.GetHashCode() ^ (DwgPath ?? string.Empty).GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="that">The <see cref="T:System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise,
        ///          <c>false</c>.</returns>
        public override bool Equals(FamilyGraphicMode that)
        {
            ACADBlockMode other = that as ACADBlockMode;
            return base.Equals(other)
                && (other.DwgPath == DwgPath);
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsValid()
        {
            // File.Exists returns false for a null or empty path, so a mode with no DWG set is
            // invalid.
            if (!File.Exists(DwgPath))
            {
                return false;
            }
            // A valid block mode needs at least one block selected from the drawing.
            if (Blocks.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the geometry param engine.
        /// </summary>
        /// <returns>A string.</returns>
        public override string GetGeometryParamEngine()
        {
            return "BlockBased";
        }

        /// <summary>
        /// Collects the references.
        /// </summary>
        /// <param name="references">The references.</param>
        public override void CollectReferences(ref HashSet<string> references)
        {
            base.CollectReferences(ref references);
            // DwgPath is added even when empty, unlike the preview paths, which the base skips
            // when empty.
            references.Add(DwgPath);
        }
    }

    /// <summary>
    /// CustomScriptMode definition
    /// </summary>
    [Serializable]
    public class CustomScriptMode : FamilyGraphicMode
    {
        //////////////////////////////////////////////////////
        // public properties
        /// <summary>
        /// Gets or sets the script path.
        /// </summary>
        /// <value>The script path.</value>
        public string ScriptPath { get; set; }
        /// <summary>
        /// Gets or sets Name of the script.
        /// </summary>
        /// <value>The name of the script.</value>
        public string ScriptName { get; set; }
        /// <summary>
        /// Gets or sets the script params.
        /// </summary>
        /// <value>The script params.</value>
        public List<string> ScriptParams { get; set; }
        public CustomScriptMode()
            : base()
        {
            ScriptPath = string.Empty;
            ScriptName = string.Empty;
            ScriptParams = new List<string>();
        }

        /// <summary>
        /// Copy constructor: ScriptParams is copied into a new list and throws if the reference's
        /// list is null.
        /// </summary>
        public CustomScriptMode(CustomScriptMode reference)
        {
            PortNum = reference.PortNum;
            PreviewPath = reference.PreviewPath;
            DimPreviewPath = reference.DimPreviewPath;
            ScriptPath = reference.ScriptPath;
            ScriptName = reference.ScriptName;
            ScriptParams = new List<string>();
            foreach (string temp in reference.ScriptParams)
            {
                ScriptParams.Add(temp);
            }
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="that">The <see cref="T:System.Object" /> to compare with this instance.</param>
        /// <returns><c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise,
        ///          <c>false</c>.</returns>
        public override bool Equals(FamilyGraphicMode that)
        {
            CustomScriptMode other = that as CustomScriptMode;
            // ScriptParams does not take part in equality; CustomScriptMode keeps the base
            // GetHashCode, which stays consistent because equal objects still hash alike.
            return base.Equals(other)
                && (other.ScriptName == ScriptName)
                && (other.ScriptPath == ScriptPath);
        }

        /// <summary>
        /// Determines whether this instance is valid.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsValid()
        {
            // The script file must exist on disk and a script name must be set for the mode to be
            // valid.
            if (!File.Exists(ScriptPath))
            {
                return false;
            }
            if (string.IsNullOrEmpty(ScriptName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the geometry param engine.
        /// </summary>
        /// <returns>A string.</returns>
        public override string GetGeometryParamEngine()
        {
            // A custom script always reports the P3dParametric engine and has no ScriptEngine
            // override. It inherits the base CollectReferences, which gathers only the previews.
            return "P3dParametric";
        }

        /// <summary>
        /// Gets the geometry param template.
        /// </summary>
        /// <returns>A string.</returns>
        public override string GetGeometryParamTemplate()
        {
            return ScriptName;
        }

        /// <summary>
        /// Gets the geometry param name set.
        /// </summary>
        /// <returns>A string.</returns>
        public override string GetGeometryParamNameSet()
        {
            return string.Join(";", ScriptParams);
        }
    }
}
