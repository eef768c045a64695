/*
 * Holds per-class lists of property settings for size editing and persists them as JSON in the
 * roaming folder. Retrieve loads the file or returns an empty instance, and Save writes the whole
 * dictionary back. Each PropertySetting serializes only its name and hidden flag. Its description
 * and tooltip are worked out lazily, either from the parametric sizing grid's column headers or
 * from the current family's schemas.
 */
using Autodesk.Infrastructure.ContentTools.Storage;
using Autodesk.SELLAVIASharedContent.JSONUtils;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily.PartRecord;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Controls;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class SizeEditingPropertySettings : JSONSerial<SizeEditingPropertySettings>
    {
        /// <summary>
        /// The key is a class name, and the value is that class's settings in list order.
        /// </summary>
        public Dictionary<string, List<PropertySetting>> PropertySettings { get; set; }

        [JsonIgnore]
        public List<PropertySetting> this[string className]
        {
            get
            {
                List<PropertySetting> result;
                // A missing class gets a new empty list that is stored at once. Reading the
                // indexer therefore adds an entry that a later Save will write out.
                if (PropertySettings.TryGetValue(className, out result))
                {
                    return result;
                }

                result = new List<PropertySetting>();
                PropertySettings[className] = result;
                return result;
            }
        }

        public SizeEditingPropertySettings()
        {
            PropertySettings = new Dictionary<string, List<PropertySetting>>();
        }

        public static SizeEditingPropertySettings Retrieve()
        {
            // When no file exists, the defaults are an empty dictionary, not an error.
            var fileName = SizeEditingPropertySettings.FullFileName;
            if(File.Exists(fileName))
            {
                return SizeEditingPropertySettings.FromFile(fileName);
            }
            else
            {
                return new SizeEditingPropertySettings();
            }
        }

        public void Save()
        {
            this.ToFile(SizeEditingPropertySettings.FullFileName);
        }

        [JsonIgnore]
        public static string FullFileName
        {
            get { return Path.Combine(FilePathUtils.RoamingFolder, "SizeEditingPropertySettings.json"); }
        }

        public class PropertySetting : IEquatable<PropertySetting>, IEquatable<string>
        {
            public string Name
            {
                get;
                set;
            }

            public bool IsHidden
            {
                get;
                set;
            }

            /// <summary>
            /// Cached only when it is found in a grid header or assigned through the setter.
            /// </summary>
            string m_Description;
            [JsonIgnore]
            public string Description
            {
                get
                {
                    if(m_Description == null)
                    {
                        // Every column header is cast to HeaderContainer. The first header whose
                        // Name matches supplies the display name and sets ToolTip as a side
                        // effect.
                        foreach(var column in CurrentCatalogTemplate.OwnerMainWindow.maParametricSizing.m_dataGrid.Columns)
                        {
                            var headerContainer = (MainArea_ParametricSizing.HeaderContainer)column.Header;
                            if(headerContainer.Name == Name)
                            {
                                m_Description = headerContainer.DisplayName;
                                ToolTip = headerContainer.ToolTip;
                                break;
                            }
                        }

                        // Fallback order: the family's class properties, then the first part
                        // record's properties, then the first port's class properties. A port
                        // property gets the " (*)" marker.
                        if(m_Description == null)
                        {
                            PropertyDescription propertyDescription = null;
                            var extraLabel = string.Empty;

                            var family = CurrentCatalogTemplate.CurrentFamily.FamilyJSON;
                            var classSchema = family.FamilyClassDefinition;
                            if(classSchema.Properties.ContainsKey(Name))
                            {
                                propertyDescription = classSchema.Properties[Name];
                            }
                            else
                            {
                                var partRecord = family.PartRecords[0];
                                if(((SELLAVIABaseJSON)partRecord).Properties.ContainsKey(Name))
                                {
                                    propertyDescription = classSchema.Properties[Name];
                                }
                                else
                                {
                                    var portClassSchema = partRecord.Ports[0].PortClassDefinition;
                                    if(portClassSchema.Properties.ContainsKey(Name))
                                    {
                                        propertyDescription = portClassSchema.Properties[Name];
                                        extraLabel = " (*)";
                                    }
                                }
                            }

                            // Both the display name and the tooltip default to the raw Name when
                            // no description is found.
                            var displayName = ToolTip = Name;
                            if (propertyDescription != null)
                            {
                                ToolTip = propertyDescription.LongDescription;
                                displayName = propertyDescription.DisplayName + extraLabel;
                            }

                            // This result is not cached, so the lookup runs again on each get.
                            // Square brackets mark schema-derived text, for example a port
                            // property "ND" with display name "Nominal Diameter" gives "Nominal
                            // Diameter (*) [ND]".
                            return string.Format("{0} [{1}]", displayName, Name);
                        }
                    }
                    // Header-derived descriptions use parentheses, for example "Nominal Diameter
                    // (ND)".
                    return string.Format("{0} ({1})", m_Description, Name);
                }
                set
                {
                    // Assigning a value bypasses the grid and schema lookup, and the getter still
                    // appends the name.
                    m_Description = value;
                }
            }

            [JsonIgnore]
            public string ToolTip
            {
                get;
                set;
            }

            public override string ToString()
            {
                return Name;
            }

            /// <summary>
            /// Equality depends only on Name, compared with the default ordinal, case-sensitive
            /// string comparison. The hidden flag and description play no part.
            /// </summary>
            public bool Equals(PropertySetting other)
            {
                return this.Name.Equals(other.Name);
            }

            /// <summary>
            /// Allows a setting to be compared directly with a plain property name.
            /// </summary>
            public bool Equals(string other)
            {
                return this.Name.Equals(other);
            }
        }
    }
}
