/*
 * Holds fixed names shared across the program: file extensions and name suffixes for definition,
 * assembly, part, thumbnail and family files, the parameter keys used in definition data, and
 * boolean text values. Two lazily computed properties build folder paths. One joins the shared
 * public documents folder with the company and product name constants. The other finds Inventor's
 * surface texture folder through the Windows registry. A static field builds a template source
 * folder under the user's personal documents folder when the class is first initialized; the
 * properties do their work on first read.
 */
using System;
using System.Drawing.Imaging;
using System.IO;
using Microsoft.Win32;

namespace Autodesk.SELLAVIASharedContent.Constants
{
    public static class ProductConstants
    {
        public const string kMainName_Company = "Autodesk";
        public const string kMainName_Product = "Kameleon";
        public const string kFileExtensionSeperator = ".";
        public const string kFileExtension_IamDef = "IamDef";
        public const string kFileExtension_IamDef_DoneMarker = "_Done";
        /// <summary>
        /// Equals kFileExtension_IamDef followed by kFileExtension_IamDef_DoneMarker, so these
        /// three values must change together.
        /// </summary>
        public const string kFileExtension_IamDefDone = "IamDef_Done";
        public const string kFileExtension_Iam = "iam";
        public const string kFileExtension_Ipt = "ipt";
        /// <summary>
        /// Each thumbnail extension pairs with an ImageFormat field below: jpg with Jpeg and png
        /// with Png. The Dot variants are the same text with kFileExtensionSeperator in front.
        /// </summary>
        public const string kFileExtension_ThumbnailDim = "jpg";
        public const string kFileDotExtension_ThumbnailDim = ".jpg";
        public const string kFileExtension_ThumbnailDimAlt = "png";
        public const string kFileDotExtension_ThumbnailDimAlt = ".png";
        public const string kFileExtension_Xml = "xml";
        public const string kFileExtension_Rfa = "rfa";
        public const string kFileNameExtender_DimensionImg = "_dim";
        public const string kFileNameExtender_ThumbnailImg = "_200";
        public const string kParamName_LengthUnit = "LengthUnit";
        public const string kParamName_Properties = "Properties";
        public const string kParamName_Id = "Id";
        public const string kParamName_AssemblyFileName = "AssemblyFileName";
        public const string kParamName_Shapes = "Shapes";
        public const string kParamName_GroundedPart = "GroundedPart";
        public const string kParamName_Constrain = "Constrain";
        public const string kParamName_WorkPointName = "WorkPointName";
        public const string kParamName_WorkAxisName = "WorkAxisName";
        public const string kParamName_IsFlipped = "IsFlipped";
        public const string kParamName_CutOutMustMirror = "CutOutMustMirror";
        /// <summary>
        /// The With-named keys hold Inside-prefixed strings, so the stored key text differs from
        /// the constant name.
        /// </summary>
        public const string kParamName_With = "Inside";
        public const string kParamName_WithWorkPointName = "InsideWorkPointName";
        public const string kParamName_WithWorkAxisName = "InsideWorkAxisName";
        public const string kParamName_WithIsFlipped = "InsideIsFlipped";
        public const string kParamName_CutOut = "CutOut";
        public const string kParamName_ShapeFile = "ShapeFile";
        public const string kParamName_Multiple = "Multiple";
        public const string kParamName_ShapeId = "ShapeId";
        public const string kParamName_CountX = "CountX";
        public const string kParamName_CountY = "CountY";
        public const string kParamName_DistX = "DistX";
        public const string kParamName_DistY = "DistY";
        public const string kParamName_DefaultValue = "DefaultValue";
        public const string kParamName_Description = "Description";
        public const string kParamName_Type = "Type";
        public const string kParamName_IsKey = "IsKey";

        public const string kParamPostfix_calc = "calc";

        public const string kParamValue_False = "false";
        public const string kParamValue_True = "true";

        /// <summary>
        /// Cache for KameleonImagePath; null until the first read.
        /// </summary>
        private static string m_KameleonImagePath = null;

        public static string KameleonImagePath
        {
            get
            {
                // The path is built on the first read from the common documents folder, the
                // company name, the product name and Shape Images. Path.Combine does not return an
                // empty string here, so later reads return the cached value.
                if (string.IsNullOrEmpty(m_KameleonImagePath))
                {
                    m_KameleonImagePath = Path.Combine(
                                              Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments),
                                              kMainName_Company,
                                              kMainName_Product,
                                              "Shape Images");
                }

                return m_KameleonImagePath;
            }
        }

        /// <summary>
        /// Stays null when no texture folder is found, so every read repeats the registry lookup
        /// until one succeeds.
        /// </summary>
        private static string m_InventorTextureSurfacePath = null;
        public static string InventorTextureSurfacePath
        {
            get
            {
                if (string.IsNullOrEmpty(m_InventorTextureSurfacePath))
                {
                    RegistryKey openKeyCu;
                    RegistryKey openKeyLm;
                    // The registry view follows the operating system's bitness, so a 64-bit system
                    // reads the 64-bit view even from a 32-bit process.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        openKeyCu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                        openKeyLm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    }
                    else
                    {
                        openKeyCu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32);
                        openKeyLm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    }
                    // The current Inventor version is found under the current user hive, and its
                    // RegistryVersion value names the machine-wide preferences key opened below.
                    RegistryKey registryVersionSubKeyKey =
                        openKeyCu.OpenSubKey("Software\\Autodesk\\Inventor\\Current Version");
                    string strExePath = registryVersionSubKeyKey.GetValue("Executable").ToString();
                    string strRegistryVersion = registryVersionSubKeyKey.GetValue("RegistryVersion").ToString();
                    RegistryKey fileSubKeyKey =
                        openKeyLm.OpenSubKey($"Software\\Autodesk\\Inventor\\{strRegistryVersion}\\System\\Preferences\\File");
                    // A missing preferences key, or a TextureDir value that is not a string or is
                    // empty, leaves the cache null. A TextureDir of D gives D\surfaces.
                    if (fileSubKeyKey != null)
                    {
                        if (fileSubKeyKey.GetValue("TextureDir") is string strTextureDir)
                        {
                            if (!string.IsNullOrEmpty(strTextureDir))
                            {
                                m_InventorTextureSurfacePath = Path.Combine(strTextureDir, "surfaces");
                            }
                        }
                    }
                }

                return m_InventorTextureSurfacePath;
            }
        }

        public static System.Drawing.Imaging.ImageFormat kImageFormat_ThumbnailDim = System.Drawing.Imaging.ImageFormat.Jpeg;
        public static System.Drawing.Imaging.ImageFormat kImageFormat_ThumbnailDimAlt = System.Drawing.Imaging.ImageFormat.Png;

        /// <summary>
        /// Evaluated once during type initialization, unlike the lazy properties. It is placed
        /// under the user's personal documents folder rather than the shared one.
        /// </summary>
        public static string kFolderDef_TemplatesSrcBase = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), kMainName_Company, kMainName_Product, "Templates.Src");
    }
}
