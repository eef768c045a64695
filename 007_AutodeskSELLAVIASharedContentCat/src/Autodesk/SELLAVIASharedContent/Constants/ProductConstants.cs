using System;
using System.Linq;
using System.Drawing.Imaging;
using System.IO;

namespace Autodesk.SELLAVIASharedContent.Constants
{
    /// <summary>
    /// Static class of constant strings used through the product.
    /// </summary>
    public static class ProductConstants
    {
        /// <summary>
        /// Main name of the product's company, without any trademark details. e.g. Environment Variable Segment
        /// </summary>
        public const string kMainName_Company = "Autodesk";

        /// <summary>
        /// Space constant
        /// </summary>
        public const string kSpace = " ";

        /// <summary>
        /// Main name of the product line's code base without any trademark details. e.g. Environment Variable Segment
        /// </summary>
        public const string kMainName_ProductBase = "Infrastructure Parts Editor";

        /// <summary>
        /// Main name of the product line's code base without any trademark details. e.g. Environment Variable Segment
        /// </summary>
        public const string kMainName_CodeBase = "Kameleon";

        /// <summary>
        /// AutoCAD Product Line Code. e.g. Environment Variable: PRODUCT_LINE_CODE
        /// </summary>
        public const string kProductLineCode = "CIV3D";

        /// <summary>
        /// Product release year read from the environment.
        /// </summary>
        public static string kMainName_ReleaseYear_Env = System.Environment.GetEnvironmentVariable("IPEReleaseYear");

        /// <summary>
        /// Product release Year.
        /// </summary>
        public static string kMainName_ReleaseYear = string.IsNullOrEmpty(kMainName_ReleaseYear_Env) ? "2027" : kMainName_ReleaseYear_Env;

        /// <summary>
        /// The product group name including the release year.
        /// </summary>
        public static string kRegGroupName_Product = string.IsNullOrEmpty(kMainName_ReleaseYear) ? "Infrastructure Parts Editor" : "Infrastructure Parts Editor " + kMainName_ReleaseYear;

        /// <summary>
        /// Product Name for showing on UI
        /// </summary>
        public const string kFullProductName = "Autodesk" + kSpace + ProductConstants.kMainName_ProductBase;

        /// <summary>
        /// The DWG file language upon which to operate.
        /// </summary>
        public const string kLanguage = "en-US";

        /// <summary>
        /// Log file extension without the period.
        /// </summary>
        public const string kFileExtension_Log = "log";

        /// <summary>
        /// Log file extension with the period.
        /// </summary>
        public const string kFileDotExtension_Log = ".log";

        /// <summary>
        /// Save errors log file extension with the period.
        /// </summary>
        public const string kFileDotExtension_save_log = ".save_errors.log";

        /// <summary>
        /// Assembly log file extension with the period.
        /// </summary>
        public const string kFileDotExtension_assy_log = ".assembly.log";

        /// <summary>
        /// Open log file extension with the period.
        /// </summary>
        public const string kFileDotExtension_open_log = ".open.log";

        /// <summary>
        /// The DWG Major version to use in order to locate RealDWG,
        /// </summary>
        public const uint kRealDWGVersionMajor = 26;

        /// <summary>
        /// The DWG Minor version to use in order to locate RealDWG,
        /// </summary>
        public const uint kRealDWGVersionMinor = 0;

        /// <summary>
        /// Environment Variable name for the RealDWG path.
        /// </summary>
        public const string kRealDWGPathEnvVarName = "REALDWG_PATH";
        
        /// <summary>
        /// Environment Variable name for the ASC path.
        /// </summary>
        public const string kASCPathEnvVarName = "ASC_PATH";

        /// <summary>
        /// Environment Variable name for the executable search path.
        /// </summary>
        public const string kPathEnvVarName = "PATH";

        /// <summary>
        /// Environment Variable name for Product Line Code.
        /// </summary>
        public const string kPLCEnvVarName = "PRODUCT_LINE_CODE";
        
        /// <summary>
        /// Environment Variable name for Product Name.
        /// </summary>
        public const string kProductNameEnvVarName = "PRODUCT_NAME";

        /// <summary>
        /// Maximum Path Length.
        /// </summary>
        public const uint kMaxPath = 260;
        
        /// <summary>
        /// The file extension separator.
        /// </summary>
        public const string kFileExtensionSeperator = ".";

        /// <summary>
        /// All supported files.
        /// 
        /// Use this for Open File Dialog Any File support.
        /// Do not use this for cleanup operations until support is in Vault for handling deletion of unexpected files.
        /// </summary>
        public const string kAnyFileExtension = "*";

        /// <summary>
        /// The part family definition xml file extension.
        /// </summary>
        public const string kFileExtension_IamDef = "IamDef";

        /// <summary>
        /// The part family definition xml file extension with dot included.
        /// </summary>
        public const string kFileDotExtension_IamDef = ".IamDef";

        /// <summary>
        /// The part family definition xml file extension for the file marker with the period.
        /// </summary>
        public const string kFileExtension_IamDef_DoneMarker = "_Done";
        
        /// <summary>
        /// The part family definition xml file extension for output result storage.
        /// </summary>
        public const string kFileExtension_IamDefDone = kFileExtension_IamDef + kFileExtension_IamDef_DoneMarker;

        /// <summary>
        /// The part family file extension.
        /// </summary>
        public const string kFileExtension_Iam = "iam";

        /// <summary>
        /// The part family file extension with the dot.
        /// </summary>
        public const string kFileDotExtension_Iam = ".iam";

        /// <summary>
        /// The part file extension.
        /// </summary>
        public const string kFileExtension_Ipt = "ipt";

        /// <summary>
        /// The part file extension with the dot.
        /// </summary>
        public const string kFileDotExtension_Ipt = ".ipt";

        /// <summary>
        /// Thumbnail image file extension.
        /// </summary>
        public const string kFileExtension_ThumbnailDim = "jpg";

        /// <summary>
        /// Thumbnail image file extension with the dot.
        /// </summary>
        public const string kFileDotExtension_ThumbnailDim = ".jpg";

        /// <summary>
        /// Dimensions image file extension.
        /// </summary>
        public const string kFileExtension_ThumbnailDimAlt = "png";

        /// <summary>
        /// Dimensions image file extension with the dot.
        /// </summary>
        public const string kFileDotExtension_ThumbnailDimAlt = ".png";

        /// <summary>
        /// Xml open format file extension.
        /// </summary>
        public const string kFileExtension_Xml = "xml";

        /// <summary>
        /// XML open format file extension with the dot.
        /// </summary>
        public const string kFileDotExtension_Xml = ".xml";

        /// <summary>
        /// Sff file extension.
        /// </summary>
        public const string kFileExtension_Sff = "sff";

        /// <summary>
        /// DWG file extension.
        /// </summary>
        public const string kFileExtension_Dwg = "dwg";

        /// <summary>
        /// Json file extension.
        /// </summary>
        public const string kFileExtension_Json = "json";

        /// <summary>
        /// CSV file extension with the dot.
        /// </summary>
        public const string kFileDotExtension_Csv = ".csv";

        /// <summary>
        /// Plant 3D PCAT file extension with the dot.
        /// </summary>
        public const string kFileDotExtension_Plant3D_PCAT = ".pcat";

        /// <summary>
        /// Plant 3D PSPC file extension with the dot.
        /// </summary>
        public const string kFileDotExtension_Plant3D_PSPC = ".pspc";

        /// <summary>
        /// Plant 3D PSPX file extension with the dot.
        /// </summary>
        public const string kFileDotExtension_Plant3D_PSPX = ".pspx";

        /// <summary>
        /// Json file extension with the dot.
        /// </summary>
        public const string kFileDotExtension_Json = ".json";

        /// <summary>
        /// Part File Extension for new equipallingArm sketches.
        /// </summary>
        public const string kFileExtension_A2Dsections = "A2DSections";

        /// <summary>
        /// Part File Extension for new equipallingArm sketches with the extension.
        /// </summary>
        public const string kFileDotExtension_A2Dsections = ".A2DSections";

        /// <summary>
        /// Catalog File Extension for new Part Families.
        /// </summary>
        public const string kFileExtension_PartFamily = "ACItem";

        /// <summary>
        /// Catalog File Extension for Temporal Part Families.
        /// </summary>
        public const string kFileExtension_PartFamilyTmp = "ACItem$";

        /// <summary>
        /// Catalog File Extension for new Part Families with a dot.
        /// </summary>
        public const string kFileDotExtension_PartFamily = ".ACItem";

        /// <summary>
        /// Catalog File Extension for Temporal Part Families with a dot.
        /// </summary>
        public const string kFileDotExtension_PartFamilyTmp = ".ACItem$";

        /// <summary>
        /// Catalog File Extension for Part Families.
        /// </summary>
        public const string kFileExtension_PartCatalog = "ACCat";

        /// <summary>
        /// Catalog File Extension for Part Families.
        /// </summary>
        public const string kFileDotExtension_PartCatalog = ".ACCat";

        /// <summary>
        /// File Extension for Part Families exported for Civil 3D.
        /// </summary>
        public const string kFileDotExtension_PartFamilyExportCivil3D = ".CONTENT";

        /// <summary>
        /// File name extender for dimension images.
        /// </summary>
        public const string kFileNameExtender_DimensionImg = "_dim";

        /// <summary>
        /// File name extender for thumbnail images.
        /// </summary>
        public const string kFileNameExtender_ThumbnailImg = "_200";

        /// <summary>
        /// File name for thumbnail images.
        /// </summary>
        public const string kFileNameExtender_ThumbnailImgName = "IMG";

        /// <summary>
        /// Dimension image file name of the old version.
        /// </summary>
        public const string kFileName_DimensionImg_OldVersion = "dim";

        /// <summary>
        /// Thumbnail image file name of the old version.
        /// </summary>
        public const string kFileName_ThumbnailImg_OldVersion = "200";

        /// <summary>
        /// Plant Eng xml file name as used throughout PPD.
        /// </summary>
        public const string kFileName_XML_OldVersion = "param";

        /// <summary>
        /// Length unit parameter name.
        /// </summary>
        public const string kParamName_LengthUnit = "LengthUnit";

        /// <summary>
        /// Properties parameter name.
        /// </summary>
        public const string kParamName_Properties = "Properties";

        /// <summary>
        /// Id parameter name.
        /// </summary>
        public const string kParamName_Id = "Id";

        /// <summary>
        /// Assembly file name parameter name.
        /// </summary>
        public const string kParamName_AssemblyFileName = "AssemblyFileName";

        /// <summary>
        /// Shapes to build.
        /// </summary>
        public const string kParamName_Shapes = "Shapes";

        /// <summary>
        /// Morphing constraint name.
        /// </summary>
        public const string kParamName_GroundedPart = "GroundedPart";

        /// <summary>
        /// Morphing constraint name.
        /// </summary>
        public const string kParamName_Constrain = "Constrain";

        /// <summary>
        /// Morphing constraint name.
        /// </summary>
        public const string kParamName_WorkPointName = "WorkPointName";

        /// <summary>
        /// Morphing constraint name.
        /// </summary>
        public const string kParamName_WorkAxisName = "WorkAxisName";

        /// <summary>
        /// Morphing constraint name.
        /// </summary>
        public const string kParamName_IsFlipped = "IsFlipped";

        /// <summary>
        /// Morphing constraint name.
        /// </summary>
        public const string kParamName_CutOutMustMirror = "CutOutMustMirror";
        
        /// <summary>
        /// Part Shape CutOut constraint name.
        /// </summary>
        public const string kParamName_With = "Inside";

        /// <summary>
        /// Part Shape CutOut constraint name.
        /// </summary>
        public const string kParamName_WithWorkPointName = "InsideWorkPointName";

        /// <summary>
        /// Part Shape CutOut constraint name.
        /// </summary>
        public const string kParamName_WithWorkAxisName = "InsideWorkAxisName";

        /// <summary>
        /// Part Shape CutOut constraint name.
        /// </summary>
        public const string kParamName_WithIsFlipped = "InsideIsFlipped";

        /// <summary>
        /// Part Shape CutOut constraint name.
        /// </summary>
        public const string kParamName_CutOut = "CutOut";
        
        /// <summary>
        /// Part Shape ShapeFile constraint name.
        /// </summary>
        public const string kParamName_ShapeFile = "ShapeFile";
        
        /// <summary>
        /// Part Shape CutOut constraint name.
        /// </summary>
        public const string kParamName_Multiple = "Multiple";

        /// <summary>
        /// Part Shape CutOut constraint name.
        /// </summary>
        public const string kParamName_ShapeId = "ShapeId";

        /// <summary>
        /// Part Shape CutOut constraint name.
        /// </summary>
        public const string kParamName_CountX = "CountX";

        /// <summary>
        /// Part Shape CutOut constraint name.
        /// </summary>
        public const string kParamName_CountY = "CountY";

        /// <summary>
        /// Part Shape CutOut constraint name.
        /// </summary>
        public const string kParamName_DistX = "DistX";

        /// <summary>
        /// Part Shape CutOut constraint name.
        /// </summary>
        public const string kParamName_DistY = "DistY";

        /// <summary>
        /// Python PATH
        /// </summary>
        public const string kPythonPathEnvVarName = "PYTHONPATH";

        /// <summary>
        /// Python Execution File Name
        /// </summary>
        public const string kPythonNetCommandName = "AdiCtPythonConsole.exe";

        /// <summary>
        /// Python Execution File Name
        /// </summary>
        public const string kPythonCommandName = "Python.exe";

        /// <summary>
        /// Python Utility Script Name
        /// </summary>
        public const string kBuildAdiCtCatalogFromP3D = "buildAdiCtCatalogFromP3D.py";

        /// <summary>
        /// Python Utility Script Name
        /// </summary>
        public const string kBuildPartFamilyDWG2 = "buildPartFamilyDWG2.py";
		
		/// <summary>
        /// ADICTC3D
        /// </summary>
        public const string kAdiCtC3DConverter = "AdiCtC3DConverter.exe";

        /// <summary>
        /// RenroTro
        /// </summary>
        public const string kRenroTroCommandName = "RenroTro.exe";
		
        /// <summary>
        /// Catalog argument for C3D.
        /// </summary>
        public const string kCatalogArgumentNameForC3D = "-catalog";

        /// <summary>
        /// Content argument for C3D.
        /// </summary>
        public const string kContentArgumentNameForC3D = "-content";

        /// <summary>
        /// Parameter Key string to define the dimension's default value
        /// </summary>
        public const string kParamName_DefaultValue = "DefaultValue";

        /// <summary>
        /// Dimension Description Storage Key
        /// </summary>
        public const string kParamName_Description = "Description";

        /// <summary>
        /// Parameter Key string to define the parameter's type
        /// </summary>
        public const string kParamName_Type = "Type";

        /// <summary>
        /// Parameter Key string to define whether the paramter is Part Key or Not
        /// </summary>
        public const string kParamName_IsKey = "IsKey";

        /// <summary>
        /// This suffix is kept apart from the parameter names above, so it cannot clash with a real
        /// key.
        /// </summary>
        public const string kParamPostfix_calc = "calc";

        /// <summary>
        /// These capitalized values are static fields, not const, so any code can reassign them at
        /// runtime. They match what bool.ToString produces.
        /// </summary>
        public static string kParamValue_FFalse = "False";

        /// <summary>
        /// This differs from kParamValue_True only by case, so a case-sensitive comparison treats
        /// the two as different values.
        /// </summary>
        public static string kParamValue_FTrue = "True";

        /// <summary>
        /// The lowercase forms are const and are compiled into callers. Changing them means
        /// rebuilding every assembly that uses them.
        /// </summary>
        public const string kParamValue_False = "false";

        public const string kParamValue_True = "true";

		 /// <summary>
        /// SQLITE Model FIle
        /// </summary>
        public const string kFileExtension_IWModel = "sqlite";

        /// <summary>
        /// SQLITE Model FIle with the Dot
        /// </summary>
        public const string kFileDotExtension_IWModel = ".sqlite";

		/// <summary>
        /// Output Folder for Importer/Engineer converted content
        /// </summary>
        public const string kOutputFolderName = ".output";

        /// <summary>
        /// Output Folder Extension for Export Civil3d
        /// </summary>
        public const string KExportFolderName_Civil3DModel = "Exports";

        /// <summary>
        /// Folder Name Extension for Generating Civil3d Model.
        /// </summary>
        public const string KCivil3DModel_FolderNameExtension = "C3D";

        /// <summary>
        /// Folder Name Extension for Generating Infrastructure Parts Editor Piping Exports.
        /// </summary>
        public const string KInfrastructurePartsEditorPipingExports_FolderNameExtension = "PK";

        /// <summary>
        /// Image name for a model that is not assigned.
        /// </summary>
        public const string kIWImageModelNotAssigned = "Model_NotAssigned";

        /// <summary>
        /// Image name for a model with a broken path.
        /// </summary>
        public const string kIWImageModelPathBrooken = "Model_Broken";
        
        /// <summary>
        /// Image name for selecting a model.
        /// </summary>
        public const string kIWImageModelPathSelect = "Model_Select";

        /// <summary>
        /// Image name for a model thumbnail.
        /// </summary>
        public const string kIWImageModelThumbnail = "Thumbnail";

        /// <summary>
        /// Data Path.
        /// </summary>
        public const string kIWDataPathMain = "Autodesk InfraWorks Models";
        
        /// <summary>
        /// Data Path Extension.
        /// </summary>
        public const string kIWDataPathExtension = ".files";
        
        /// <summary>
        /// Data Path for Model.
        /// </summary>
        public const string kIWDataPathUnver = "unver";
        
        /// <summary>
        /// Data Path for Model.
        /// </summary>
        public const string kIWDataPathContent = "Content";
        
        /// <summary>
        /// Data Path for Model.
        /// </summary>
        public const string kIWDataPathMultiContent = "Autodesk 360";

        /// <summary>
        /// Data type IW.
        /// </summary>
        public const string kIW = "IW";

        /// <summary>
        /// Data Type Civil.
        /// </summary>
        public const string kCivil = "Civil";

        /// <summary>
        /// Assembly category.
        /// </summary>
        public const string kAssemblyCategory = "Assembly";

        /// <summary>
        /// Culvert category.
        /// </summary>
        public const string kCulvertCategory = "Culvert";

        /// <summary>
        /// Culvert class.
        /// </summary>
        public const string kCulvertClass = "Culvert";

        /// <summary>
        /// Catalog File Name Update.
        /// </summary>
        public const string kCatalogNamePostfix_splitter = " - ";

        /// <summary>
        /// Catalog File Name Update.
        /// </summary>
        public const string kCatalogNamePostfix_Customized = "Customized";

        /// <summary>
        /// Image format for the product catalog thumbnail images.
        /// </summary>
        public static ImageFormat kImageFormat_ThumbnailDim = ImageFormat.Jpeg;

        /// <summary>
        /// Image format for the product catalog dimension images.
        /// </summary>
        public static ImageFormat kImageFormat_ThumbnailDimAlt = ImageFormat.Png;

        /// <summary>
        /// registry name for Toolset
        /// </summary>
        public static string kMainName_Toolset = string.IsNullOrEmpty(ProductConstants.kMainName_ReleaseYear) ? "Infrastructure Parts Editor" : "Infrastructure Parts Editor " + ProductConstants.kMainName_ReleaseYear;

        /// <summary>
        /// Templates.Src Folder
        /// </summary>
        public static string kFolderDef_TemplatesSrcBase = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Autodesk", ProductConstants.kMainName_Toolset, "Templates.Src");
    }
}
