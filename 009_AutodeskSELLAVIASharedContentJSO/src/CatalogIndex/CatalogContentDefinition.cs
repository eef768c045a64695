using Autodesk.SELLAVIASharedContent.JSONUtils.PartFamily;
using Newtonsoft.Json;
using System;

namespace Autodesk.SELLAVIASharedContent.JSONUtils.CatalogIndex
{
    /* Holds the key information from the catalog definition. Full details are obtained from the PartFamilyProperties() */
    public class CatalogContentDefinition
    {
        /// <summary>
        /// Builds the Uri as /Parts/{domain}/{class}/{id}.ACItem, which Id, ClassName and
        /// ContentDomain parse back.
        /// </summary>
        public CatalogContentDefinition(string partFamilyId, string partFamilyName, string partFamilyClassName, string contentDomain)
        {
            SetUri(contentDomain,partFamilyClassName, partFamilyId);
            this.LocalName = partFamilyName;
        }

        public CatalogContentDefinition(string partFamilyName, string uri)
        {
            this.Uri = uri;
            this.LocalName = partFamilyName;
        }

        public string LocalName {get; set; }
        public string Uri { get; set;  }
        [JsonIgnore]
        public string Id
        {
            get
            {
                // Uri is expected to be in the form of {domain} /{class}/{id}
                return Uri.Substring(Uri.Length - 43, 36);
            }
        }

        [JsonIgnore]
        public string ClassName
        {
            get 
            {
                // With the leading slash, "/Parts/d/c/x.ACItem" splits into 5 parts.
                string[] parts = Uri.Split(new char[] { '/' });
                if (parts.Length != 5)
                {
                    return null;
                }
                return parts[3];
            }
        }

        [JsonIgnore]
        public string ContentDomain
        {
            get
            {
                string[] parts = Uri.Split(new char[] { '/' });
                if (parts.Length != 5)
                {
                    return null;
                }
                return parts[2];
            }
        }

        // Set the Uri
        public void SetUri(string contentDomain, string className, string id)
        {
            this.Uri = String.Format("/Parts/{0}/{1}/{2}.ACItem", contentDomain, className, id);
        }

        // Property which indicates the location of file from catalog.. Valid only while populating the catalog
        [JsonIgnore]
        public string FilePath { get; set; }

        [JsonIgnore]
        public string Name {
            get
            {
                return LocalName;
            }
            set
            {
                LocalName = value;
            }
        }
        // Extension method to provide instance of the partFamilyProperties definition. 
        // Properties can be populated by reading from the content json by invoking readFromFile on this instance.
        [JsonIgnore]
        public JSONPartFamily PartFamilyData
        {
            get
            {
                // The file is read only once and only when FilePath is set; otherwise null or the
                // assigned value is returned.
                if (m_PartFamilyData == null && FilePath != null)
                {
                    // if no definition instance available, create a new instance of jsonpartfamily
                    m_PartFamilyData = new JSONPartFamily();

                    // read the contents of the index file into the jsonpartfamily instance
                    m_PartFamilyData.ReadFromFile(FilePath);
                }
                return m_PartFamilyData;
            }
            set
            {
                m_PartFamilyData = value;
            }
        }

        JSONPartFamily m_PartFamilyData;
    }
}
