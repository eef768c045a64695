/*
 * Plain settings classes hold a configuration keyed by content-domain name: ConfigRoot maps each
 * name to a ConfigDefinition. A ConfigDefinition carries description texts, class and category
 * names, the names of size and connection definitions, and an optional UIDefinition. The UI
 * options nest from UIDefinition through UIPartFamilyProperties down to connection and size-range
 * settings. The constructors set reference members to null and flags to fixed starting values, so
 * readers must null-check every nested object before using it.
 */
using System.Collections.Generic;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.Config
{
    public class ConfigRoot
    {
        public Dictionary<string, ConfigDefinition> ContentDomains { get; set; }

        /// <summary>
        /// Leaves ContentDomains null, so callers must assign the dictionary before adding domains
        /// and must null-check it before reading.
        /// </summary>
        public ConfigRoot()
        {
        }
    }
    public class UIPartFamilyPropertyConnection
    {
        public UIPartFamilyPropertyConnection()
        {
            useConnectionFilter = false;
            ConnectionDescription = null;
            ConnectionName = null;
        }
        public bool useConnectionFilter { get; set; }
        public string ConnectionDescription { get; set; }
        public string ConnectionName { get; set; }
    }

    public class UIPartFamilyPropertySizeRange
    {
        public UIPartFamilyPropertySizeRange()
        {
            useSizeRange = false;
            SizeRangeDescriptionFrom = null;
            SizeRangeDescriptionTo = null;
            allowCustomSizeList = false;
        }
        public bool useSizeRange { get; set; }
        public string SizeRangeDescriptionFrom { get; set; }
        public string SizeRangeDescriptionTo { get; set; }
        public bool allowCustomSizeList { get; set; }
    }
    public class UIPartFamilyProperties
    {
        public UIPartFamilyProperties()
        {
            Connection = null;
            SizeRange = null;
        }
        public UIPartFamilyPropertyConnection Connection { get; set; }
        public UIPartFamilyPropertySizeRange SizeRange { get; set; }
    }

    public class UIDefinition
    {
        public UIDefinition()
        {
            PartFamilyProperties = null;
            UseDefaultValues = false;
        }
        public UIPartFamilyProperties PartFamilyProperties { get; set; }
        public bool UseDefaultValues { get; set; }
    }

    public class ConfigDefinition
    {
        public ConfigDefinition()
        {
            Description = null;
            DescriptionLong = null;
            DescriptionLabel = null;
            DescriptionImage = null;
            // LongDescription and DescriptionLong are two separate properties, and each is set and
            // read on its own.
            LongDescription = null;
            BaseClass = null;
            HideCategoryClasses = null;
            BlockBasedNotAllowedCategories = null;
            DefaultCategory = null;
            ConnectionDefinition = null;
            SizeDefinition = null;
            SizeHeightDefinition = null;
            UISpecification = null;
            // Starts enabled, unlike the UI flags, which start false, so a definition counts as on
            // until IsEnabled is set to false.
            IsEnabled = true;
        }
        /// <summary>
        /// SchemaDefinition is the one property the constructor does not set, so it stays null
        /// until assigned.
        /// </summary>
        public string SchemaDefinition    { get; set; }
        public string Description    { get; set; }
        public string DescriptionLong    { get; set; }
        public string DescriptionLabel    { get; set; }
        public string DescriptionImage    { get; set; }
        public string LongDescription    { get; set; }
        public string BaseClass    { get; set; }
        public List<string> HideCategoryClasses    { get; set; }
        public List<string> BlockBasedNotAllowedCategories    { get; set; }
        public string DefaultCategory    { get; set; }
        public string ConnectionDefinition    { get; set; }
        public string SizeDefinition    { get; set; }
        public string SizeHeightDefinition { get; set; }
        public UIDefinition UISpecification { get; set; }

        public bool IsEnabled { get; set; }
    }

}
