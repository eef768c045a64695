/*
 * Holds the settings of one configured content type, as built by ConfigurationDefinition.traverse
 * from one entry of the configuration's ContentDomains. Most properties are copied in there once
 * and read back as plain values. Schema is the one property with behaviour: on first access it
 * loads a SchemaDefinition from the file named by SchemaDefinition, relative to
 * ConfigurationDefinitionPath, and caches it in SchemaLoaded. Both of those strings must be set
 * before Schema is first read.
 */
using System.Collections.Generic;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using System.IO;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Config
{
    public class ConfigTypeDefinition
    {
        /// <summary>
        /// Every description and definition property starts null and IsEnabled starts true, so a
        /// type is enabled unless the configuration sets it otherwise.
        /// </summary>
        public ConfigTypeDefinition()
        {
            Name = null;
            Description = null;
            DescriptionLong = null;
            DescriptionLabel = null;
            DescriptionImage = null;
            LongDescription = null;
            BaseClass = null;
            HideCategoryClasses = null;
            BlockBasedNotAllowedCategories = null;
            DefaultCategory = null;
            ConnectionDefinition = null;
            SizeDefinition = null;
            SizeHeightDefinition = null;
            UISpecification = null;
            SchemaLoaded = null;
            IsEnabled = true;
        }

        public ConfigTypeDefinition(string name)
        {
            Name = name;
            Description = null;
            DescriptionLong = null;
            DescriptionLabel = null;
            DescriptionImage = null;
            LongDescription = null;
            BaseClass = null;
            HideCategoryClasses = null;
            BlockBasedNotAllowedCategories = null;
            DefaultCategory = null;
            ConnectionDefinition = null;
            SizeDefinition = null;
            SizeHeightDefinition = null;
            UISpecification = null;
            SchemaLoaded = null;
            IsEnabled = true;
        }

        public string Name
        {
            get;
            set;
        }

        public string SchemaDefinition
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }

        public string DescriptionLong
        {
            get;
            set;
        }

        public string DescriptionLabel
        {
            get;
            set;
        }

        public string DescriptionImage
        {
            get;
            set;
        }

        public string LongDescription
        {
            get;
            set;
        }

        public string BaseClass
        {
            get;
            set;
        }

        public List<string> HideCategoryClasses
        {
            get;
            set;
        }

        public List<string> BlockBasedNotAllowedCategories
        {
            get;
            set;
        }

        public string DefaultCategory
        {
            get;
            set;
        }

        public string ConnectionDefinition
        {
            get;
            set;
        }

        public string SizeDefinition
        {
            get;
            set;
        }

        public string SizeHeightDefinition
        {
            get;
            set;
        }

        public UIDefinition UISpecification
        {
            get;
            set;
        }

        /// <summary>
        /// Cache behind Schema; assigning null makes the next read of Schema load the file again.
        /// </summary>
        public SchemaDefinition SchemaLoaded
        {
            get;
            set;
        }

        public bool IsEnabled
        {
            get;
            set;
        }

        // hack to have the path readable later
        public string ConfigurationDefinitionPath
        {
            get;
            set;
        }

        // Sets the schema definition if it's present else creates the definition based on the schema file in the configuration
        public SchemaDefinition Schema
        {
            get
            {
                if (SchemaLoaded == null)
                {
                    SchemaDefinition schema = new SchemaDefinition();

                    schema.ConfigSchemaType = this; // create the backreference here, do it before reading the file
                    // Path.Combine throws ArgumentNullException when either string is null, and a
                    // relative result is resolved against the process's current directory; with
                    // ConfigurationDefinitionPath empty and SchemaDefinition "pipe.json", the file
                    // read is "pipe.json" in the current directory.
                    schema.ReadFromFile(Path.GetFullPath(Path.Combine(ConfigurationDefinitionPath, SchemaDefinition)));

                    // Obtain the default category
                    SELLAVIASharedContent.JSONUtils.SELLAVIADictionary.SELLAVIADictionary<string, CategoryDescription> categoryDescriptions = schema.getCategoryDescriptions();

                    CategoryDescription cat = null;
                    // A null or unknown DefaultCategory leaves
                    // schema.DefaultCategory unset, with no error.
                    if (DefaultCategory != null && categoryDescriptions.TryGetValue(DefaultCategory, out cat))
                    {
                        // The flag is set on the category object itself, so anything else holding
                        // that same object sees it as the default too.
                        cat.isDefault = true;
                        schema.DefaultCategory = cat;
                    }
                    // The cache is filled only after the read and the default lookup finish, so if
                    // either throws, SchemaLoaded stays null and the next access tries again.
                    SchemaLoaded = schema;
                }
                return SchemaLoaded;
            }
        }

        // Convenience property to allow user to get the family end type
        public string EndType
        {
            get
            {
                // Check if the end type is present and return it
                try
                {
                    // Return the end type
                    return this.UISpecification.PartFamilyProperties.Connection.ConnectionName;
                }
                catch // just catch and through in case of exception while acquiring the end type
                {
                }
                // Reached when any link of UISpecification.PartFamilyProperties.Connection is null
                // or the access throws, so callers get null rather than an exception.
                return null;
            }
        }
    }
}
