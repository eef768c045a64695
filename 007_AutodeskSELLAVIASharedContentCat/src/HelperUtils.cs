/*
 * Shared constants and static helpers for the catalog builder: property and column names, Win32
 * window and GDI interop, bitmap conversion and scaling, culture-aware number parsing, expression
 * evaluation, boolean parsing, and lookups in config settings and the registry. The
 * schema-dependent properties read SchemaUtils.ActualSchema on every call and fall back to fixed
 * names when no schema is loaded. BaseConnectionDescription is the exception and requires a loaded
 * schema. AutocadExe caches its lookup in two static fields and sets the ProcessRunner timeout the
 * first time the configured file is found.
 */
using Autodesk.SELLAVIASharedContent.Constants;
using Autodesk.SELLAVIASharedContent.JSONUtils.Schema;
using Autodesk.Infrastructure.ContentTools.Storage;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class HelperUtils
    {
        public const string BlockInfo = "BlockInfo";
        public const string ACDB_MODEL_SPACE = "*Model_Space";
        public const string ACDB_PAPER_SPACE = "*Paper_Space";
        public const string Quantity = "Quantity";
        public const string DoNotInclude = "DoNotInclude";
        public const string PartSizeLocalName = "PartSizeLocalName";
        public const string ShortDescription = "ShortDescription";
        public const string Length = "Length";
        public const string Size = "Size";
        public const string OuterDiameter = "MatchingPipeOuterDiameter";
        public const string PnPClassName = "PartFamilyClassName";
        public const string PartFamilyGlobalName = "PartFamilyGlobalName";
        public const string PartFamilyLocalName = "PartFamilyLocalName";
        public const string PressureClass = "PressureClass";
        public const string Schedule = "Schedule";
        public const string Facing = "Facing";
        public const string Material = "Material";
        public const string MaterialCode = "MaterialCode";
        public const string CatalogId = "CatalogId";
        public const string PartCategory = "PartCategory";
        public const string ContentDomain = "ContentDomain";
        public const string PartContentDomain = "PartContentDomain";
        public const string PartSubType = "PartSubType";
        public const string IndustryStd = "CompatibleStandard";
        public const string DesignPressureFactor = "DesignPressureFactor";
        public const string DesignStd = "DesignStd";
        public const string WallThickness = "WallThickness";
        public const string LengthUnit = "LengthUnit";
        public const string GeometryParamEngine = "GeometryParamEngine";
        public const string Manufacturer = "Manufacturer";
        public const string Weight = "Weight";
        public const string WeightUnit = "WeightUnit";
        public const string PortName = "PortName";
        public const string PortNumber = "PortNumber";
        public const string PartSizeId = "PartSizeId";
        public const string GeometrDefinition = "ContentGeometryParamDefinition";
        public const string EngagementLength = "EngagementLength";
        public const string FlangeStd = "FlangeStd";
        public const string GasketStd = "GasketStd";
        public const string ConnectionPortCount = "PortCount";
        public const string ContentGeometryParamDefinition = "GeometryParamNameSet";
        public const string ContentGeometryTemplate = "GeometryParamTemplate";
        public const string ContentIsoSymbolDefinition = "ContentIsoSymbolDefinition";
        public const string PartFamilyId = "PartFamilyId";
        public const string PartFamilyBaseId = "PartFamilyBaseId";
        public const string CatalogPartFamilyId = "CatalogPartFamilyId";
        public const string PartFamilyData = "PartFamilyData";
        public const string ModelsCurb = "ModelsCurb";
        public const string HasSump = "HasSump";
        public const string EngineeringItems = "EngineeringItems";
        public const string Equipment = "Equipment";
        public const string PortId = "PortId";
        public const string Port = "Port";
        public const string Valves = "Valves";
        public const string Valve = "Valve";
        public const string ValveBody = "ValveBody";
        public const string ValveBodyType = "ValveBodyType";
        public const string ValveActuator = "ValveActuator";
        public const string ValveBodyFamilyId = "ValveBodyFamilyId";
        public const string ValveBodyPartSizeId = "ValveBodyPartSizeId";
        public const string ValveAlignment = "ValveAlignment";
        public const string ValveDetail = "ValveDetail";
        public const string ActuatorFamilyId = "ActuatorFamilyId";
        public const string ActuatorFamilyName = "ActuatorFamilyName";
        public const string ActuatorType = "ActuatorType";
        public const string ActuatorWidth = "ActuatorWidth";
        public const string ActuatorHeight = "ActuatorHeight";
        public const string ActuatorPartSizeId = "ActuatorPartSizeId";
        public const string DefaultOperator = "DefaultOperator";
        public const string OperatorWidth = "OperatorWidth";
        public const string OperatorHeight = "OperatorHeight";
        public const string OperatorType = "OperatorType";
        public const string ReducingDiameter = "ReducingDiameter";
        public const string Port2Diameter = "S2.NominalDiameter";
        public const string Port3Diameter = "S3.NominalDiameter";
        public const string ReducingParts = "ReducingParts";
        public const string FlowDependent = "FlowDependent";
        public const string Offset = "Offset";
        public const string ControlValve = "ControlValve";
        public const string Relief = "Relief";
        public const string Check = "Check";
        public const string Inch = "in";
        public const string MM = "mm";

        public const string GeometryParamPrefix = "geom_";

        public const string Script_Engine = "Engine";
        public const string Script_ScriptGroup = "ScriptGroup";

        /// <summary>
        /// Format suffix for a name, e.g. string.Format(CopyAdd, 2) gives " (2)".
        /// </summary>
        public const string CopyAdd = " ({0})";
        public const string reSubPartCntGrpName = "subPartCnt";
        /// <summary>
        /// Format template: {0} takes a name and {1} the group name. Formatting with "Pipe" and
        /// reSubPartCntGrpName gives a pattern that matches "Pipe:" or "Pipe:12" and captures the
        /// colon and digits. The name is inserted as regex text, not escaped.
        /// </summary>
        public const string reSubPartCntGrpMatch = @"^{0}(?<{1}>:\d*)$";
        /// <summary>
        /// Wraps a pattern so that it must match the whole input.
        /// </summary>
        public const string reSubPartCntGrpIf = @"\A{0}\z";
        public const string reSearchCSVPattern = @"*.csv";

        /// <summary>
        /// Lowercase fragments that IsVavleWithoutActuator looks for in the lowered body type.
        /// </summary>
        public static string[] ValveWithoutActuators = { "check", "relief" };

        public const string AssemblyConnectorCount = "AssemblyConnectorCount";

        public const string PortPosition = "PortPosition";
        public const string PortDirection = "PortDirection";
        public const string PortRotation = "PortRotation";
        public const string Nozzles = "Nozzles";

        public const string PipeSupports = "Pipe Supports";
        public const string Supports = "Supports";
        public const string EnumerationSheetName = "_EnumerationSheet_";
        public const string Preview = "Previews";
        public const string Sizes = "Size";
        public const string ShapeName = "ShapeName";
        public const string BlockName = "BlockName";
        public const string DwgPath = "DwgPath";
        public const string ScriptPath = "ScriptPath";
        public const string BlockBased = "BlockBased";

        public const string P3dParametric = "P3dParametric";
        public const string IptParametric = "IptParametric";
        public const string IamParametric = "IamParametric";

        public const string P3dParametricKey = "P3D";
        public const string IptParametricKey = "IPT";
        public const string IamParametricKey = "IAM";

        public const string IAssembly = "IAssembly";
        public const string Skey = "SKEY";
        public const string Type = "TYPE";
        public const string Version = "Version";
        public const string preReleaseMarker = "PreRelease";
        public const string m_Prop_MustMirror = "MustMirror";
        public const string m_Prop_ScriptName = "ScriptName";
        public const string LongDescStyleFileExt = "lds";
        public const string kConfigSchemaType = "ConfigSchemaType";

        /// <summary>
        /// Whole-string number pattern: an optional sign and one to three digits. These are
        /// followed by either more digits with an optional '.' or ',' decimal part, or ','
        /// thousands groups with an optional two-digit '.' decimal, or '.' thousands groups with an
        /// optional ',' decimal. So "1234.5", "1,234.56" and "1.234,5" match, while "1,234.5" does
        /// not.
        /// </summary>
        public const string kIsNumbRegexDef = @"\A^[+-]?[0-9]{1,3}(?:[0-9]*(?:[.,][0-9]+)?|(?:,[0-9]{3})*(?:\.[0-9]{2})?|(?:\.[0-9]{3})*(?:,[0-9]+)?)$\z";

        public const string kImageResourcePath = "pack://application:,,,/Icons/";

        public static string EndType = "PortEndType";
        public static string PreviewDisp = Properties.Resources.IDS_CB_EXCEL_DISP_COLUMN_PREVIEW;
        public static string SizesDisp = Properties.Resources.IDS_CB_EXCEL_DISP_COLUMN_SIZES;
        public static string ShapeNameDisp = Properties.Resources.IDS_CB_EXCEL_DISP_COLUMN_SHAPENAME;
        public static string BlockNameDisp = Properties.Resources.IDS_CB_EXCEL_DISP_COLUMN_BLOCKNANME;
        public static string DwgPathDisp = Properties.Resources.IDS_CB_EXCEL_DISP_COLUMN_DWGPATH;
        public static string ScriptPathDisp = Properties.Resources.IDS_CB_EXCEL_DISP_COLUMN_SCRIPTPATH;
        public static string SkeyDisp = Properties.Resources.IDS_CB_EXCEL_DISP_COLUMN_SKEY;
        public static string TypeDisp = Properties.Resources.IDS_CB_EXCEL_DISP_COLUMN_TYPE;

        public static string[] kInventorParameterUnitDefinitions = new string[] { "mm", "in", "deg", "ul", "rad", "cm", "m", "ft", "micron", "nauticMile", "mil", "grad" };
        public static char[] kInventoParameterCalcOperators = new char[] { '+', '-', '%', '*', '/', '^', '(', ')', ';', ' ' };
        public static string[] kInventoParameterCalcFunctions = new string[] { "cos", "sin", "tan", "acos", "asin", "atan", "sqrt", "sign", "exp", "floor", "ceil", "round", "abs", "max", "min", "ln", "log", "pow", "random", "isolate" };

        public static string kAppSettings_UseStaging = "useStaging";
        public static string kAppSettings_WebApiUrl = "partsEditorWebApiUrl";

        public static string kBlankPreview = "BlankPreview.jpg";

        public static string kRecentTemplateSettingsJson = "RecentTemplateSettings.json";
        public static string kApplicationName = string.Format("Autodesk SELLAVIA Shared Content ({0})", ProductConstants.kMainName_Toolset);
        public static string kIWModelNameSelect = "  " + Properties.Resources.IDS_IWMODELNAME_SELECT;
        public static string kIWModelNameBroken = " " + Properties.Resources.IDS_IWMODELNAME_BROKEN;

        public static string kDefaultSchema = "DrainageStructure";
        public static string kPipingSchema = "Piping";

        #region APIs

        /// <summary>
        /// Frees the GDI bitmap handles that GetHbitmap creates in loadBitmap and loadIcon; the
        /// garbage collector does not release them.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        #region Resize
        /// <summary>
        /// Read and write the window style word used by DisableMaxmizeAndMinimizBox.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int GetWindowLong(IntPtr hwnd, int nIndex);
        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hMenu, int nIndex, int dwNewLong);

        #endregion

        /// <summary>
        /// Called with SWP_FRAMECHANGED so that a changed window style is applied to the frame.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int SetWindowPos(IntPtr hWnd, IntPtr
           hWndInsertAfter, int X, int Y, int cx, int cy, int uFlags);


        #endregion

        /// <summary>
        /// Refreshes the catalog-folder shortcuts in Favorites and on the desktop, then seeds the
        /// texture folder from the local library's Parts\Images folder. Returns true in every path.
        /// </summary>
        public static bool FirstCall()
        {
            FileShortLink.Update(Environment.SpecialFolder.Favorites, FilePathUtils.defaultFolderToStoreCatalog, FilePathUtils.defaultFolderToStoreCatalog, true);
            FileShortLink.Update(Environment.SpecialFolder.Desktop, FilePathUtils.defaultFolderToStoreCatalog, FilePathUtils.defaultFolderToStoreCatalog, true);

            // Copies only when the texture folder is absent, so existing textures are never
            // refreshed. If the source is also missing, nothing happens and the next call tries
            // again.
            if (!Directory.Exists(FilePathUtils.TexturePath))
            {
                var sourcePath = Path.Combine(FilePathUtils.ContentLocalLibraryFullPath, "Parts", "Images");
                if (Directory.Exists(sourcePath))
                {
                    FilePathUtils.DirectoryCopy(sourcePath, FilePathUtils.TexturePath, true);
                }
            }

            return true;
        }

        /// <summary>
        /// Case-insensitive substring test: "Swing Check" lowers to "swing check", which contains
        /// "check", so the result is true. A null argument throws.
        /// </summary>
        public static bool IsVavleWithoutActuator(string valveBodyType)
        {
            foreach (var val in ValveWithoutActuators)
            {
                if (valveBodyType.ToLower().Contains(val))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts a GDI+ bitmap to a WPF BitmapSource; null input gives null.
        /// </summary>
        public static BitmapSource loadBitmap(System.Drawing.Bitmap source)
        {
            if (source == null)
            {
                return null;
            }
            // The HBITMAP is unmanaged, so the finally block deletes it even when the conversion
            // throws.
            IntPtr ip = source.GetHbitmap();
            BitmapSource bs = null;
            try
            {
                bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(ip);
            }
            return bs;
        }

        /// <summary>
        /// Same conversion as loadBitmap, going through the icon's bitmap form.
        /// </summary>
        public static BitmapSource loadIcon(System.Drawing.Icon source)
        {
            if (source == null)
            {
                return null;
            }
            IntPtr ip = source.ToBitmap().GetHbitmap();
            BitmapSource bs = null;
            try
            {
                bs = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(ip, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(ip);
            }
            return bs;
        }

        /// <summary>
        /// Returns the first embedded resource, in manifest order, whose full name ends with the
        /// given text, or null if none does. Manifest names are namespace-qualified, so a file-name
        /// suffix is enough; when several names end the same way, the first one wins.
        /// </summary>
        public static System.IO.Stream GetResourceStream(string resource)
        {
            var assembly = Assembly.GetExecutingAssembly();
            foreach (var name in assembly.GetManifestResourceNames())
            {
                if (name.EndsWith(resource))
                {
                    return assembly.GetManifestResourceStream(name);
                }
            }
            return null;
        }

        /// <summary>
        /// Stretches the image to exactly destWidth by destHeight without keeping the aspect ratio;
        /// for example, 400x200 to 100x100 quarters the width and halves the height. Returns the
        /// same instance when the size already matches, so callers must not assume they get a
        /// separate image to dispose. The result is 24-bit RGB, so alpha is not kept, and it keeps
        /// the source DPI.
        /// </summary>
        public static System.Drawing.Image ScaleImage(System.Drawing.Image imgPhoto, int destWidth, int destHeight)
        {
            if (imgPhoto == null)
            {
                return null;
            }
            int sourceWidth = imgPhoto.Width;
            int sourceHeight = imgPhoto.Height;

            if (sourceWidth == destWidth && sourceHeight == destHeight)
                return imgPhoto;

            int sourceX = 0;
            int sourceY = 0;
            int destX = 0;
            int destY = 0;

            Bitmap bmPhoto = new Bitmap(destWidth, destHeight,
                              System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            bmPhoto.SetResolution(imgPhoto.HorizontalResolution,
                        imgPhoto.VerticalResolution);

            Graphics grPhoto = Graphics.FromImage(bmPhoto);
            grPhoto.InterpolationMode =
                    InterpolationMode.HighQualityBicubic;

            grPhoto.DrawImage(imgPhoto,
                new Rectangle(destX, destY, destWidth, destHeight),
                new Rectangle(sourceX, sourceY, sourceWidth, sourceHeight),
                GraphicsUnit.Pixel);

            grPhoto.Dispose();
            return bmPhoto;
        }

        #region Schema Definition

        /// <summary>
        /// Name of the size property: the loaded schema's SizeDefinition, or "NominalDiameter" when
        /// no schema is loaded.
        /// </summary>
        public static string NominalDiameter
        {
            get
            {
                string nominalDiameter = "NominalDiameter";
                if (SchemaUtils.ActualSchema != null)
                {
                    nominalDiameter = SchemaUtils.ActualSchema.ConfigSchemaType.SizeDefinition;
                }
                return nominalDiameter;
            }
        }

        /// <summary>
        /// Same fallback rule as NominalDiameter, using SizeHeightDefinition.
        /// </summary>
        public static string NominalHeight
        {
            get
            {
                string nominalHeight = "NominalHeight";
                if (SchemaUtils.ActualSchema != null)
                {
                    nominalHeight = SchemaUtils.ActualSchema.ConfigSchemaType.SizeHeightDefinition;
                }
                return nominalHeight;
            }
        }

        /// <summary>
        /// With a schema loaded, returns the unit type of the connection-class property named by
        /// NominalDiameter. Without one it returns the literal "NominalUnit", which is a name, not
        /// a unit.
        /// </summary>
        public static string NominalUnit
        {
            get
            {
                string nominalUnit = "NominalUnit";
                if (SchemaUtils.ActualSchema != null)
                {
                    nominalUnit = BaseConnectionDescription.Properties[NominalDiameter].UnitType;
                }
                return nominalUnit;
            }
        }

        /// <summary>
        /// Has no null check, so reading it with no schema loaded throws a NullReferenceException.
        /// Guard on SchemaUtils.ActualSchema as the properties above do.
        /// </summary>
        public static PartClassSchema BaseConnectionDescription
        {
            get
            {
                return SchemaUtils.ActualSchema[SchemaUtils.ConnectionDefinition];
            }
        }
        #endregion

        /// <summary>
        /// When bShowMsgBox is false, the exception is dropped with no output.
        /// </summary>
        public static void PrintException(Exception e, bool bShowMsgBox)
        {
            if (bShowMsgBox)
                App.ShowException(e, null);
        }

        /// <summary>
        /// The window handle is zero until WPF has created the native window, so call this from
        /// SourceInitialized or later. It clears the maximize and minimize bits in the style word.
        /// SetWindowPos then keeps the size and position (NOSIZE and NOMOVE make it ignore the zero
        /// arguments) while FRAMECHANGED applies the new style.
        /// </summary>
        public static void DisableMaxmizeAndMinimizBox(Window win)
        {
            const int GWL_STYLE = -16,
             WS_MAXIMIZEBOX = 0x10000, //maximize button
             WS_MINIMIZEBOX = 0x20000, //minimize button
             SWP_NOSIZE = 0x0001,
             SWP_NOMOVE = 0x0002,
             SWP_FRAMECHANGED = 0x0020;

            IntPtr hwnd = new WindowInteropHelper(win).Handle;

            var val = GetWindowLong(hwnd, GWL_STYLE);
            val &= ~WS_MAXIMIZEBOX;
            val &= ~WS_MINIMIZEBOX;

            SetWindowLong(hwnd, GWL_STYLE, val);
            SetWindowPos(hwnd, IntPtr.Zero, 0, 0, 0, 0, SWP_NOSIZE | SWP_NOMOVE | SWP_FRAMECHANGED);
        }

        /// <summary>
        /// Parses with en-US rules, allowing only a leading sign and a decimal point. "-12.5" gives
        /// -12.5, while "1,000", "12,5", "1e3" and strings with surrounding spaces fail, returning
        /// false with dvalue 0.
        /// </summary>
        public static bool ConvertToDouble(string value, out double dvalue)
        {
            return Double.TryParse(value, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, (new System.Globalization.CultureInfo("en-US")), out dvalue);
        }

        /// <summary>
        /// Same styles under the thread's culture, so in a comma-decimal culture "12,5" gives 12.5
        /// and "12.5" fails.
        /// </summary>
        public static bool ConvertToDoubleByCurrentCulture(string value, out double dvalue)
        {
            return Double.TryParse(value, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, Thread.CurrentThread.CurrentCulture, out dvalue);
        }

        /// <summary>
        /// Uses the location of the assembly that contains this code, which may be a library rather
        /// than the running executable.
        /// </summary>
        public static string GetCurrentExeFileName(bool withExtension = false)
        {
            var fi = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            return (withExtension) ? fi.Name : Path.GetFileNameWithoutExtension(fi.Name);
        }

        public static string GetCurrentExeFilePath()
        {
            var fi = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            return fi.DirectoryName;
        }

        /// <summary>
        /// Builds display texts for blocks. When key and value differ the text is "value (key)", so
        /// key B1 with value Tee gives "Tee (B1)"; otherwise it is the key alone. BlockLongDesc
        /// maps text to key, BlockShortDesc maps key to text, and Blocks keeps enumeration order.
        /// Two entries with the same text leave duplicates in Blocks, and BlockLongDesc keeps the
        /// last key.
        /// </summary>
        public static void GetBlockLongdescription(Models.SerializableDictionary BlockDict, out List<string> Blocks, out Dictionary<string, string> BlockLongDesc, out Dictionary<string, string> BlockShortDesc)
        {
            Blocks = new List<string>();
            BlockLongDesc = new Dictionary<string, string>();
            BlockShortDesc = new Dictionary<string, string>();
            foreach (var value in BlockDict)
            {
                var combinedValue = value.Key;
                if (!value.Key.Equals(value.Value))
                {
                    combinedValue = string.Format("{0} ({1})", value.Value, value.Key);
                }
                BlockLongDesc[combinedValue] = value.Key;
                BlockShortDesc[value.Key] = combinedValue;
                Blocks.Add(combinedValue);
            }
        }

        /// <summary>
        /// Default ProcessRunner timeout in milliseconds (60 seconds).
        /// </summary>
        private const int TokenizationTimeout = 60000;
        /// <summary>
        /// TimeoutSeconds is read in seconds and converted to milliseconds, so "90" gives 90000. A
        /// missing or non-integer value gives the 60000 default.
        /// </summary>
        private static void SetProcessRunnerTimeout()
        {
            int configTimeout;
            if (!int.TryParse(System.Configuration.ConfigurationManager.AppSettings["TimeoutSeconds"], out configTimeout))
            {
                ProcessRunner.Timeout = TokenizationTimeout;
            }
            else
            {
                // multiply by 1000 if overridden in config file
                ProcessRunner.Timeout = configTimeout * 1000;
            }
        }

        /// <summary>
        /// Cached AutocadExe path plus a flag, so the config lookup runs only once. A missing
        /// setting or file leaves the path null for the rest of the process.
        /// </summary>
        static string m_AutocadExe = null;
        static bool m_IsAutocadExeChecked = false;
        public static string AutocadExe
        {
            get
            {
                if (!m_IsAutocadExeChecked && m_AutocadExe == null)
                {
                    string checkExe = System.Configuration.ConfigurationManager.AppSettings["AutocadExe"];
                    if (!string.IsNullOrEmpty(checkExe) && File.Exists(checkExe))
                    {
                        m_AutocadExe = checkExe;
                        // The process timeout is set only when the configured executable is found.
                        SetProcessRunnerTimeout();
                    }
                    m_IsAutocadExeChecked = true;
                }
                return m_AutocadExe;
            }
        }

        /// <summary>
        /// Evaluates an arithmetic expression through a DataTable computed column. The column is
        /// typed string, so the result is formatted as text and parsed back with the invariant
        /// culture; for example, "2*(3+4)" gives 14. Invalid syntax, unknown names or a non-numeric
        /// result throw.
        /// </summary>
        public static double MathEvaluate(string expression)
        {
            DataTable dt = new DataTable();
            dt.Locale = System.Globalization.CultureInfo.InvariantCulture;
            dt.Columns.Add("expression", typeof(string), expression);
            DataRow row = dt.NewRow();
            dt.Rows.Add(row);
            return double.Parse((string)row["expression"], System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Trims and ignores case, and any unrecognised text gives the opposite of defval. With
        /// defval true, null, empty and " true " give true and any other non-empty value gives
        /// false. With defval false, only null, empty or FALSE give false, so "no" gives true.
        /// </summary>
        public static bool getBooleanValue(string boolVal, bool defval = false)
        {
            if (defval)
            {
                if (!string.IsNullOrEmpty(boolVal) && boolVal.ToUpper().Trim() != "TRUE")
                {
                    return false;
                }
                return true;
            }

            if (!string.IsNullOrEmpty(boolVal) && boolVal.ToUpper().Trim() != "FALSE")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads CulvertEnabled under the product key in HKEY_CURRENT_USER. A missing key gives
        /// false. A missing value makes ToString on null throw, and the catch turns that into
        /// false. Only a case-insensitive TRUE enables it.
        /// </summary>
        public static bool IsCulvertEnabled()
        {
            bool culvertEnabled = false;
            try
            {
                string registryAddress = string.Format(@"SOFTWARE\Autodesk\{0}", ProductConstants.kRegGroupName_Product);
                var productRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(registryAddress,
                    Microsoft.Win32.RegistryKeyPermissionCheck.ReadSubTree);
                if (productRegKey != null)
                {
                    var value = productRegKey.GetValue("CulvertEnabled").ToString();
                    culvertEnabled = string.Equals(value.ToUpper(), "TRUE");
                }
            }
            catch (Exception ex)
            {
                Console.Write("Failed to check CulvertEnabled: " + ex.Message);
                culvertEnabled = false;
            }

            return culvertEnabled;
        }
    }
}
