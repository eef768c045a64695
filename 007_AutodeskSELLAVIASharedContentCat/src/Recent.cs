/*
 * Models the entries of a recent-templates list and its settings. RecentTemplate holds stored
 * values plus display-only properties, which both JavaScriptSerializer and Json.NET skip. Those
 * properties build text from resource strings and from the schema entry that SchemaType selects.
 * Equality compares every stored property, and the hash code and the == operator follow it.
 */
using System;
using System.Globalization;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class RecentTemplate
    {
        /// <summary>
        /// Both constructors give the same defaults; new RecentTemplate() binds to this
        /// parameterless one because C# prefers an overload that needs no optional arguments.
        /// LastAccess is stamped with the current time, and LastPosted starts at DateTime.MinValue.
        /// </summary>
        public RecentTemplate() { this.Name = null; this.FilePath = null; this.Description = null; this.isPinned = false; this.LastAccess = DateTime.Now; this.SchemaType = null; this.ModelName = null; this.ModelFilePath = null; this.IsPosted = false; this.LastPosted = new DateTime();  }
        public RecentTemplate(string name = null, string filePath = null, string description = null, string schemaType = null, string modelName = null, string modelPath = null, bool isPosted= false, DateTime lastPosted = new DateTime())
        {
            this.Name = name; this.FilePath = filePath; this.Description = description; this.isPinned = false; this.LastAccess = DateTime.Now; this.SchemaType = schemaType; this.ModelName = modelName; this.ModelFilePath = modelPath; this.IsPosted = isPosted; this.LastPosted = lastPosted;
        }

        public String Name { get; set; }
        public string FilePath { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// isPinned is excluded from both serializers, so it is not persisted with the entry.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool isPinned { get; set; }
        public DateTime LastAccess { get; set; }

        public string SchemaType { get; set; }

        public string ModelName { get; set; }
        public string ModelFilePath { get; set; }

        /// <summary>
        /// Looks up SchemaType in the schema definitions on every read. SchemaType must therefore
        /// name an existing entry before this, DomainInfo or SchemaDescriptionLong is read.
        /// </summary>
        [System.Web.Script.Serialization.ScriptIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string DescriptionImage { get { return (SchemaUtils.ConfigSchemaDefinitions[SchemaType].DescriptionImage); } }


        // Posting related additions
        public bool IsPosted { get; set; }

        public DateTime LastPosted { get; set; }



        [System.Web.Script.Serialization.ScriptIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string PostedDateAsString {  get
            {
                if (IsPosted)
                {
                    // "F" is the current culture's full date and long time pattern, so the text
                    // changes with the user's locale.
                    var format = LastPosted.ToString("F", CultureInfo.CurrentCulture);
                    return format;
                }

                return Resources.IDS_RECENT_NOT_POSTED;
            }
        }

        [System.Web.Script.Serialization.ScriptIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string PostedDate
        {
            get
            {
                // When posted, the date text is wrapped in the IDS_RECENT_POSTED format; otherwise
                // the not-posted text is returned as is.
                if (IsPosted)
                {
                    return string.Format(Resources.IDS_RECENT_POSTED, PostedDateAsString);
                }

                return PostedDateAsString;
            }
        }

        [System.Web.Script.Serialization.ScriptIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string DomainInfo { get { return (string.Format(Resources.IDS_RECENT_DOMAIN, SchemaUtils.ConfigSchemaDefinitions[SchemaType].Description)); } }

        [System.Web.Script.Serialization.ScriptIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string SchemaDescriptionLong { get { return (SchemaUtils.ConfigSchemaDefinitions[SchemaType].DescriptionLong); } }

        public bool HasModel
        {
            get { return (!string.IsNullOrEmpty(ModelName)); }
        }

        [System.Web.Script.Serialization.ScriptIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string ModelInfo
        {
            get
            {
                if (HasModel)
                {
                    return (string.Format(Resources.IDS_RECENT_MODEL, ModelName));
                }

                // Returns null, not empty text, when ModelName is null or empty.
                return null;
            }
        }

        /// <summary>
        /// Compares every stored property, including LastAccess, which each constructor sets to
        /// DateTime.Now. Two entries built separately for the same file therefore differ unless
        /// LastAccess is copied across.
        /// </summary>
        public bool Equals(RecentTemplate second)
        {
            // If both are references to same.  true
            if ((object)this == (object)second)
            {
                return (true);
            }

            // If one is null and not the other, false
            if ((object)second == null)
            {
                return (false);
            }

            return (this.Name == second.Name
                && this.FilePath == second.FilePath
                && this.Description == second.Description
                && this.isPinned == second.isPinned
                && this.LastAccess == second.LastAccess
                && this.SchemaType == second.SchemaType
                && this.ModelName == second.ModelName
                && this.ModelFilePath == second.ModelFilePath
                && this.IsPosted == second.IsPosted
                && this.LastPosted == second.LastPosted
               );
        }

        public override bool Equals(Object second)
        {
            // Well casting null causes NULL 
            var casted = second as RecentTemplate;
            if ((object)casted == null)
            {
                return false;
            }
            return (Equals(casted));
        }

        /// <summary>
        /// Null strings hash as empty strings, and equal entries hash alike. Every input is
        /// settable, so changing an entry while it sits in a HashSet or serves as a dictionary key
        /// breaks lookups of it.
        /// </summary>
        public override int GetHashCode()
        {
            return ((Name ?? string.Empty).GetHashCode() ^
                (FilePath ?? string.Empty).GetHashCode() ^
                (Description ?? string.Empty).GetHashCode() ^
                isPinned.GetHashCode() ^
                LastAccess.GetHashCode() ^
                (SchemaType ?? string.Empty).GetHashCode() ^
                (ModelName ?? string.Empty).GetHashCode() ^
                (ModelFilePath ?? string.Empty).GetHashCode() ^
                IsPosted.GetHashCode() ^
                LastPosted.GetHashCode()
            );
        }

        /// <summary>
        /// The reference check covers two nulls, a null first gives false, and a null second is
        /// handled by Equals(RecentTemplate).
        /// </summary>
        public static bool operator ==(RecentTemplate first, RecentTemplate second)
        {
            // If both are references to same.  true
            if ((object)first == (object)second)
            {
                return (true);
            }

            // If one is null and not the other, false
            if ((object)first == null)
            {
                return (false);
            }

            return (first.Equals(second));
        }

        public static bool operator !=(RecentTemplate first, RecentTemplate second)
        {
            return (!(first == second));
        }

    }

    public class RecentSettings
    {
        /// <summary>
        /// By default the quick-access count is 4 and quick access is off.
        /// </summary>
        public RecentSettings() { QuicklyAccessNumber = 4; QuicklyAccess = false; }

        public int QuicklyAccessNumber { get; set; }
        public Boolean QuicklyAccess { get; set; }
    }
}
