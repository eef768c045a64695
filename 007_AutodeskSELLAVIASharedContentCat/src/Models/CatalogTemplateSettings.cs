using System.IO;
using JALRANIX_Units = Autodesk.SELLAVIASharedContent.JSONUtils.Enumeration.NominalDiameter.Units;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{
    [System.Serializable]
    public class CatalogTemplateSettings
    {
        private string m_Unit;

        /// <summary>
        /// Setting a new unit recomputes SizeUnit: "mm" gives mm, and "in" or any other text gives
        /// in_ac. Setting the same value again changes nothing.
        /// </summary>
        public string Unit
        {
            get { return m_Unit; }
            set
            {
                if (m_Unit != value)
                {
                    m_Unit = value;
                    m_SizeUnit = JALRANIX_Units.in_ac; // previous behaviour.

                    if (m_Unit == "in")
                    {
                        m_SizeUnit = JALRANIX_Units.in_ac;
                    }
                    else if( m_Unit == "mm" )
                    {
                        m_SizeUnit = JALRANIX_Units.mm;
                    }
                }
            }
        }

        public string SchemaType { get; set; }
        public string CatalogDefinitionFile { get; set; }

        private JALRANIX_Units m_SizeUnit = JALRANIX_Units.in_ac;

        /// <summary>
        /// Derived from Unit, so it is left out of XML and rebuilt when Unit is deserialized.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public JALRANIX_Units SizeUnit
        {
            get { return m_SizeUnit; }
        }

        private string m_CatalogDescription;
        public string CatalogDescription
        {
            get
            {
                // the description is not bound to the XAML gui, it is only used to 
                // have a way to create a description that does not have to be passed 
                // in with every function while allowing it to be edited at some point.
                // (i.e. change value before the catalog is written out).
                if (m_CatalogDescription == null)
                {
                    // Default description is the definition file name without extension, for
                    // example "C:\cat\Pipes.xml" gives "Pipes". If the file is still null, this
                    // returns null and the next read tries again.
                    m_CatalogDescription = Path.GetFileNameWithoutExtension(Path.GetFileName(this.CatalogDefinitionFile));
                }

                return m_CatalogDescription;
            }
            set
            {
                m_CatalogDescription = value;
            }
        }

        private string m_CatalogId;
        public string CatalogId
        {
            get
            {
                // the id is not bound to the XAML gui, it is only used to have
                // a way to create a new id per CatalogTemplateSettings without 
                // passing it in with every function while allowing it to be 
                // edited at some point (i.e. change value before the catalog is 
                // written out).
                if (m_CatalogId == null)
                {
                    // A new GUID is created on first read when none is set, and it stays fixed
                    // after that.
                    m_CatalogId = System.Guid.NewGuid().ToString();
                }

                return m_CatalogId;
            }
            set
            {
                m_CatalogId = value;
            }
        }

        public int SizeReducingFactor { get; set; }

        public string ModelName { get; set; }

        public string ModelFilePath { get; set; }

        /// <summary>
        /// Setting description and id to null here makes their getters derive defaults on first
        /// read.
        /// </summary>
        public CatalogTemplateSettings()
        {
            this.Unit = "in"; // set property so m_SizeUnit variable gets updated.
            this.SchemaType = null;
            this.CatalogDefinitionFile = null;
            this.CatalogDescription = null;
            this.CatalogId = null;
            this.SizeReducingFactor = 3;
            this.ModelName = null;
            this.ModelFilePath = null;
        }
    }
}
