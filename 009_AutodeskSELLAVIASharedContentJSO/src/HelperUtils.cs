using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Autodesk.SELLAVIASharedContent.JSONUtils
{
    /// <summary>
    /// Static helpers shared by the JSON catalog code. The constants below are the literal keys and
    /// file names written to disk, so changing a value changes what existing files are read and
    /// written with.
    /// </summary>
    public class HelperUtils
    {
        #region Constant data - don't just add to this, there are other places to add to.

        #region JSON item keys AKA property names
        /// <summary>
        /// json part element keys
        /// </summary>

        public const string kAciSchemaVersion = "1.0";

        public const string kClassName = "ClassName";
        public const string kPartFamilyClassName = "PartFamilyClassName";
        public const string kCompatibleStandard = "CompatibleStandard";
        public const string kCompatibleStandardDesignCode = "CompatibleStandardDesignCode";
        public const string kEngagementLength = "EngagementLength";
        public const string kFlangeThickness = "FlangeThickness";
        public const string kGeometryParamEngine = "GeometryParamEngine";
        public const string kGeometryParamNameSet = "GeometryParamNameSet";
        public const string kGeometryParamTemplate = "GeometryParamTemplate";
        public const string kIsometricSKey = "IsometricSKey";
        public const string kIsometricType = "IsometricType";
        public const string kLengthUnit = "LengthUnit";
        public const string kManufacturer = "Manufacturer";
        public const string kMatchingPipeOuterDiameter = "MatchingPipeOuterDiameter";
        public const string kMaterial = "Material";
        public const string kMaterialCode = "MaterialCode";
        public const string kNominalDiameter = "NominalDiameter";
        public const string kNominalHeight = "NominalHeight";
        public const string kNominalUnit = "NominalUnit";
        public const string kPartCategory = "PartCategory";
        public const string kContentDomain = "ContentDomain";
        public const string kPartCategoryCSI = "PartCategoryCSI";
        public const string kPartFamilyGlobalName = "PartFamilyGlobalName";
        public const string kPartFamilyId = "PartFamilyId";
        public const string kPartFamilyLocalName = "PartFamilyLocalName";
        public const string kPartSizeId = "PartSizeId";
        public const string kPartSizeLocalName = "PartSizeLocalName";
        public const string kPortCount = "PortCount";
        public const string kPortDirection = "PortDirection";
        public const string kPortEndType = "PortEndType";
        public const string kPortID = "PortId";
        public const string kPortInnerDiameter = "PortInnerDiameter";
        public const string kPortNumber = "PortNumber";
        public const string kPortName = "PortName";
        public const string kPortOuterDiameter = "PortOuterDiameter";
        public const string kPortPosition = "PortPosition";
        public const string kPressureClass = "PressureClassSize";
        public const string kPressureClassDesign = "PressureClassDesign";
        public const string kShortDescription = "ShortDescription";
        public const string kSize = "Size";
        public const string kVersion = "Version";
        public const string kWallThickness = "WallThickness";
        public const string kWeight = "Weight";
        public const string kWeightUnit = "WeightUnit";
        public const string kAssemblyConnector = "AssemblyConnector";
        public const string kAssemblyConnectorCount = "AssemblyConnectorCount";
        public const string kPartContentDomain = "PartContentDomain";
        public const string kContentType = "Parts";

        #endregion

        /// <summary>
        /// File Path to all Schema Files.
        /// </summary>
        public const string kPathDomainSchemas = "_Schema";

        /// <summary>
        ///  Top level keys for infrastructure Json files
        /// </summary>
        public const string kGeometryParamGroups = "GeometryParamGroups";
        public const string kDetails = "Details";
        public const string kParamNameSet = "ParamNameSet";
        public const string kGeometryParamDetails = "GeometryParamDetails";
        public const string kDataMin = "Min";
        public const string kDataMax = "Max";
        public const string kDataType = "DataType";
        public const string kLabels = "Labels";
        public const string kEnumeration = "Enumeration";
        public const string kKeys = "Keys";
        public const string kPartRecords = "PartRecords";
        public const string kGeometryParamValues = "GeometryParamValues";
        public const string kPorts = "Ports";
        public const string kAssemblyConnectors = "AssemblyConnectors";
        public const string kGeometry = "Geometry";
        public const string kAssemblyProperties = "AssemblyProperties";

        /*
         * The following definitions are used to find files in various directories
         */

        /// <summary>
        /// Part Family file extension.
        /// </summary>
        public const string kPartFamilyFileExtension = ".ACItem";

        /// <summary>
        /// A2DSection file extension.
        /// </summary>
        public const string kA2DSectionFileExtension = ".A2DSections";

        /// <summary>
        /// The base length unit and common names.
        /// </summary>
        public const string kBaseUnitSetting = "in";
        public const string kFasteners = "Fasteners";
        public const string kPipe = "Pipe";
        public const string kPort = "Port";
        public const string kBaseSchemaName = "CommonBaseSchema.json";
        public const string kConfigurationDefinitionFileName = "InfrastructurePartsEditor.json";
        public const string kEnumerationFileNameFormula = "{0}.Enumeration.{1}.json";
        public const string kDefaultSchemaName = "CommonPipingSchema";
        public const string kCatalogIndexFileName = "AutoDesk Shared Content Catalog Index";
        public const string kCatalogIndexFileExtension = ".ACCat";

        /*
         * EResource file schema
         */ 

        /// <summary>
        /// The contents.
        /// </summary>
        public const string kContents = "Contents";

        /// <summary>
        /// The identifier.
        /// </summary>
        public const string kId = "Id";

        /// <summary>
        /// The description.
        /// </summary>
        public const string kDescription = "Description";

        /// <summary>
        /// The name.
        /// </summary>
        public const string kName = "Name";

        /// <summary>
        /// The hash.
        /// </summary>
        public const string kHash = "Hash";

        #endregion

        #region Generic Types for GetValue and GetFieldValue
        /// <summary>
        /// Each type is kept in three forms. The full name ("System.String") is the internal form
        /// that ConvertValue compares against exactly. The short Name ("String") is the external
        /// form. The upper-cased full name lets callers match either spelling without regard to
        /// case.
        /// </summary>
        public static string kTypeString = typeof(string).ToString();
        public static string kTypeStringName = typeof(string).Name;
        public static string kTypeStringUpper = kTypeString.ToUpper();

        public static string kTypeDouble = typeof(double).ToString();
        public static string kTypeDoubleName = typeof(double).Name;
        public static string kTypeDoubleUpper = kTypeDouble.ToUpper();

        public static string kTypeInt16 = typeof(Int16).ToString();
        public static string kTypeInt16Name = typeof(Int16).Name;
        public static string kTypeInt16Upper = kTypeInt16.ToUpper();

        public static string kTypeInt32 = typeof(Int32).ToString();
        public static string kTypeInt32Name = typeof(Int32).Name;
        public static string kTypeInt32Upper = kTypeInt32.ToUpper();

        public static string kTypeGuid = typeof(System.Guid).ToString();
        public static string kTypeGuidName = typeof(System.Guid).Name;
        public static string kTypeGuidUpper = kTypeGuid.ToUpper();

        public static string kTypeBoolean = typeof(Boolean).ToString();
        public static string kTypeBooleanName = typeof(Boolean).Name;
        public static string kTypeBooleanUpper = kTypeBoolean.ToUpper();

        public static string kTypeChar = typeof(Char).ToString();
        public static string kTypeCharName = typeof(Char).Name;
        public static string kTypeCharUpper = kTypeChar.ToUpper();

        /// <summary>
        /// Point and Vector are not CLR types. Their full name, short name and internal form are
        /// all the same literal.
        /// </summary>
        public static string kTypePoint = "Point";
        public static string kTypePointName = kTypePoint;
        public static string kTypePointUpper = kTypePoint.ToUpper();

        public static string kTypeVector = "Vector";
        public static string kTypeVectorName = kTypeVector;
        public static string kTypeVectorUpper = kTypeVector.ToUpper();

        #endregion

        #region Name and Type conversion utilities

        /// <summary>
        /// Given the string that expression mode uses, return string used internally by APE
        /// </summary>
        /// <param name="oFieldType"></param>
        /// <returns></returns>
        public static string GetInternalFieldType(string oFieldType)
        {
            // Maps the loose names used in expression mode to the internal full type names.
            // Matching ignores case, so "double", "Float" and "System.Double" all give
            // kTypeDouble.
            string nFieldType = string.Empty;
            // A null oFieldType throws here. PropertyDescription.FieldType only calls this method
            // for a non-null value.
            string fType = oFieldType.ToUpper();

            if (fType.Equals("STRING") || fType.Equals(kTypeStringUpper))
            {
                nFieldType = kTypeString;
            }
            else if (fType.Equals("DOUBLE") || fType.Equals("FLOAT") || fType.Equals(kTypeDoubleUpper))
            {
                nFieldType = kTypeDouble;
            }
            else if (fType.Equals("INT16") || fType.Equals(kTypeInt16Upper))
            {
                nFieldType = kTypeInt16;
            }
            else if (fType.Equals("INT32") || fType.Equals("INT") || fType.Equals(kTypeInt32Upper))
            {
                nFieldType = kTypeInt32;
            }
            else if (fType.Equals("GUID") || fType.Equals(kTypeGuidUpper))
            {
                nFieldType = kTypeGuid;
            }
            else if (fType.Equals("BOOL") || fType.Equals("BOOLEAN") || fType.Equals(kTypeBooleanUpper))
            {
                nFieldType = kTypeBoolean;
            }
            else if (fType.Equals("POINT") || fType.Equals(kTypePointUpper))
            {
                nFieldType = kTypePoint;

            }
            else if (fType.Equals("VECTOR") || fType.Equals(kTypeVectorUpper))
            {
                nFieldType = kTypeVector;

            }
            else if (fType.Equals("CHAR") || fType.Equals(kTypeCharUpper))
            {
                nFieldType = kTypeChar;
            }
            else
            {
                // Any name that is not recognised, including an empty string, falls back to string
                // rather than failing.
                nFieldType = kTypeString;
            }
            return nFieldType;
        }

        /// <summary>
        /// Given the variable type name in string format as used by internal code, returns shorternt type name while retaining case
        /// </summary>
        /// <param name="iFieldType"></param>
        /// <returns></returns>
        public static string GetExternalFieldType(string iFieldType)
        {
            string nFieldType = string.Empty;
            // This is the reverse of GetInternalFieldType. It only recognises upper-cased full
            // names, so "System.Int32" gives "Int32", while a short name like "INT" falls through
            // to "String".
            string fType = iFieldType.ToUpper();

            if (fType.Equals(kTypeStringUpper))
            {
                nFieldType = kTypeStringName;
            }
            else if (fType.Equals(kTypeInt16Upper))
            {
                nFieldType = kTypeInt16Name;
            }
            else if (fType.Equals(kTypeInt32Upper))
            {
                nFieldType = kTypeInt32Name;
            }
            else if (fType.Equals(kTypeDoubleUpper))
            {
                nFieldType = kTypeDoubleName;
            }           
            else if (fType.Equals(kTypeGuidUpper))
            {
                nFieldType = kTypeGuidName;
            }
            else if (fType.Equals(kTypeBooleanUpper))
            {
                nFieldType = kTypeBooleanName;
            }
            else if (fType.Equals(kTypePointUpper))
            {
                nFieldType = kTypePointName;
            }
            else if (fType.Equals(kTypeVectorUpper))
            {
                nFieldType = kTypeVectorName;
            }
            else if (fType.Equals(kTypeCharUpper))
            {
                nFieldType = kTypeCharName;
            }
            else
            {
                // Unknown input is reported as "String", matching the internal fallback.
                nFieldType = kTypeStringName;
            }
            return nFieldType;
        }

        public static string GetExternalFieldType(Type iFieldType)
        {
            // Type.ToString() gives the full name, for example "System.Double", which is the form
            // the string overload expects.
            return GetExternalFieldType(iFieldType.ToString());
        }

        #endregion

        #region ConvertValues

        /// <summary>
        /// Converts the passed value to the requested type.  Returns null for a null or empty value.
        /// If the conversion fails the original value is returned unchanged.
        /// </summary>
        /// <param name="value">object color named field value to convert</param>
        /// <param name="iFieldType">string holding desired type value</param>
        /// <returns>converted value</returns>
        public static object ConvertValue(object value, string iFieldType)
        {
            // Null, and any value whose text is empty, become null before the type is checked. So
            // an empty string stays null even when the target type is string.
            if (value == null || String.IsNullOrEmpty(value.ToString()))
                return null;

            object oVal = value;
            try
            {
                // iFieldType must be one of the internal full names ("System.Int32", not "Int32"
                // or "int"), compared case-sensitively. Any other type name returns the value
                // unchanged.
                if (iFieldType.Equals(kTypeString))
                {
                    oVal = (string)Convert.ChangeType(value, typeof(string));
                }
                else if (iFieldType.Equals(kTypeInt16))
                {
                    // Text such as "2.7" cannot be parsed straight to an integer. It is parsed as
                    // a double and then rounded by Convert.ToInt16, which rounds half to even:
                    // "2.5" gives 2 and "3.5" gives 4.
                    try
                    {
                        oVal = (Int16)Convert.ChangeType(value, typeof(Int16));
                    }
                    catch (FormatException)
                    {
                        double oValue = (double)Convert.ChangeType(value, typeof(double));
                        oVal = Convert.ToInt16(oValue);
                    }
                }
                else if (iFieldType.Equals(kTypeInt32))
                {
                    // Same fallback as Int16. For example, "12.6" gives 13.
                    try
                    {
                        oVal = (Int32)Convert.ChangeType(value, typeof(Int32));
                    }
                    catch (FormatException)
                    {
                        double oValue = (double)Convert.ChangeType(value, typeof(double));
                        oVal = Convert.ToInt32(oValue);
                    }
                }
                else if (iFieldType.Equals(kTypeDouble))
                {
                    oVal = (double)Convert.ChangeType(value, typeof(double));
                }
                else if (iFieldType.Equals(kTypeGuid))
                {
                    oVal = new Guid(value.ToString());
                }
                else if (iFieldType.Equals(kTypeBoolean))
                {
                    // Numeric text is accepted as a boolean: "1" or "1.0" gives true, and any
                    // other number gives false. "True" and "false" parse directly.
                    try
                    {
                        oVal = (Boolean)Convert.ChangeType(value, typeof(Boolean));
                    }
                    catch (FormatException)
                    {
                        double oValue = (double)Convert.ChangeType(value, typeof(double));
                        oVal = oValue == 1;
                    }
                }
                else if (iFieldType.Equals(kTypePoint))
                {
                    // Points and vectors are carried as their text form and are not parsed here.
                    oVal = (string)Convert.ChangeType(value, typeof(string));
                }
                else if (iFieldType.Equals(kTypeVector))
                {
                    oVal = (string)Convert.ChangeType(value, typeof(string));
                }
                else if (iFieldType.Equals(kTypeChar))
                {
                    oVal = (Char)Convert.ChangeType(value, typeof(Char));
                }
            }
            catch (Exception)
            {
                //Do nothing with the exception so that the function returns a non-null value
            }
            // On any failed conversion oVal still holds the original value. Callers must therefore
            // expect a result that is not of the requested type.
            return oVal;
        }

        #endregion

        #region Unit Conversions

        /// <summary>
        /// Does a simple unit conversion to meters
        /// </summary>
        /// <param name="unit">current unit set</param>
        /// <param name="val">value to convert</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        /// <returns>meters</returns>
        public static double UnitToMeters(string unit, double val)
        {
            // Unit names match case-sensitively. "in" comes from kBaseUnitSetting. For example, 12
            // in gives 0.3048 m, the same as 1 ft.
            switch (unit)
            {
                case "mm":
                    return val * 0.001;
                case "cm":
                    return val * 0.01;
                case "dm":
                    return val * 0.1;
                case "m":
                    return val * 1.0;
                case "km":
                    return val * 1000.0;
                case kBaseUnitSetting:
                    return val * 0.0254;
                case "ft":
                    return val * 0.3048;
                case "yd":
                    return val * 0.9144;
                case "mi":
                    return val * 1609.344;
                default:
                    // A unit that is not listed throws. UnitToUnit only avoids this when the units
                    // are equal or one of them is empty.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Does a simple unit conversion from meters
        /// </summary>
        /// <param name="unit">incomming unit for conversion</param>
        /// <param name="val">value to convert</param>
        /// <returns>value of designated unit</returns>
        public static double MetersToUnit(string unit, double val)
        {
            // This is the exact inverse of UnitToMeters and must keep the same factors, so that a
            // round trip returns the input up to floating-point error.
            switch (unit)
            {
                case "mm":
                    return val / 0.001;
                case "cm":
                    return val / 0.01;
                case "dm":
                    return val / 0.1;
                case "m":
                    return val / 1.0;
                case "km":
                    return val / 1000.0;
                case kBaseUnitSetting:
                    return val / 0.0254;
                case "ft":
                    return val / 0.3048;
                case "yd":
                    return val / 0.9144;
                case "mi":
                    return val / 1609.344;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Does a simple unit conversion between the two units
        /// </summary>
        /// <param name="fromUnit">incomming unit for conversion</param>
        /// <param name="toUnit">the unit to convert to</param>
        /// <param name="val">value to convert</param>
        /// <returns>converted value</returns>
        public static double UnitToUnit(string fromUnit, string toUnit, double val)
        {
            // An empty unit on either side means no conversion, as does a matching pair. In those
            // cases an unknown unit name is never checked.
            if (string.IsNullOrEmpty(fromUnit) || string.IsNullOrEmpty(toUnit) || fromUnit == toUnit)
            {
                return val;
            }
            // Conversion goes through meters. For example, 3 ft to in: 3 × 0.3048 = 0.9144 m, then
            // 0.9144 / 0.0254 = 36.
            double temp = UnitToMeters(fromUnit, val);
            val = MetersToUnit(toUnit, temp);
            return val;
        }

        #endregion

        #region File and File Path Utilities

        /// <summary>
        /// Does a binary compare of two files checking to see if they are the same
        /// </summary>
        /// <param name="file1">current file to test</param>
        /// <param name="file2">base file for comparition</param>
        /// <returns>True if they are the same, False if they are not</returns>
        public static bool FileCompare(string file1, string file2)
        {
            int file1byte;
            int file2byte;
            
            // Identical path strings count as equal without opening anything. Different spellings
            // of the same file are still opened twice.
            if (file1 == file2)
            {
                return true;
            }

            FileStream fs1 = new FileStream(file1, FileMode.Open, FileAccess.Read, FileShare.Read);
            FileStream fs2 = new FileStream(file2, FileMode.Open, FileAccess.Read, FileShare.Read);

            // Files of different length can never match, so the byte loop is skipped.
            if (fs1.Length != fs2.Length)
            {
                // Close the file
                fs1.Close();
                fs2.Close();

                return false;
            }
            // The loop stops at the first byte that differs, or when both streams hit end of file
            // (-1) together. The lengths are already equal, so both reach -1 at the same point.
            do
            {
                file1byte = fs1.ReadByte();
                file2byte = fs2.ReadByte();
            }
            while ((file1byte == file2byte) && (file1byte != -1));

            // Close the files
            fs1.Close();
            fs2.Close();

            return (file1byte - file2byte) == 0;
        }

        /// <summary>
        /// Characters that must be encoded in file names, built on first use.
        /// </summary>
        private static char[] m_badChars = null;

        /// <summary>
        /// Since we sanitize the names before creating a file and we are allowing names with # sign in them an attempt to clean them up before
        /// Writting to the file system would seem to be a bug.  This function uses UTF16 encoding and and check for characters that are invalid
        /// and encolsed them in % characters.  UTF16 stores a the value as 2 bytes.  This function will take the string convert them to a byte
        /// array.  If the second byte value is a 0 it will convert the single byte value of the character and create the % markers.  If the 
        /// second byte is not 0 it will another % and show the second byte as the first byte.
        /// 
        /// This is the encoding the file system uses and how it is naming files.
        /// </summary>
        /// <param name="fileName">file or directory name to sanitize</param>
        /// <returns>file or directory name that is not invalid to the file system</returns>
        public static string SanitizeFileName(string fileName)
        {
            // The list is built once and cached. '%' goes first in it so that a literal '%' is
            // encoded too. Otherwise an existing "%xx" sequence in a name could not be told apart
            // from an encoded character.
            if (m_badChars == null)
            {
                char[] ch = System.IO.Path.GetInvalidFileNameChars();
                m_badChars = new char[ch.Length + 1];
                m_badChars[0] = '%';
                ch.CopyTo(m_badChars, 1);
            }

            Encoding Encode = Encoding.Unicode;

            StringBuilder sb = new StringBuilder();

            // Walks from one bad character to the next. Runs of valid text are copied unchanged,
            // and each bad character becomes one or two %XX groups.
            int start = 0;
            int index = -1;
            int len = fileName.Length;

            while (start < len)
            {
                index = fileName.IndexOfAny(m_badChars, start);
                if (index < 0) // no matches found
                {
                    break;
                }
                if (index > start)
                {
                    sb.Append(fileName, start, index - start);
                }

                // Encoding.Unicode is UTF-16 little-endian, so index 0 holds the low byte and
                // index 1 the high byte of the character.
                byte[] asciiBytes = Encode.GetBytes(fileName.ToCharArray(index, 1));
                // If the high byte is zero, one group is written. For example, ':' (0x003A)
                // becomes "%3A" and '%' becomes "%25".
                if (asciiBytes[1] == 0)
                {
                    // simple character case
                    sb.AppendFormat("%{0:X2}", asciiBytes[0], asciiBytes[1]);
                }
                else
                {
                    // multi-byte character case
                    sb.AppendFormat("%{1:X2}%{0:X2}", asciiBytes[0], asciiBytes[1]);
                }

                // Next search starts after the invalid character
                start = index + 1;
            }
            // Also covers a name with no bad characters at all, which comes back unchanged. An
            // empty name gives an empty result.
            if (start < len) // append remainder of string
            {
                sb.Append(fileName, start, len - start);
            }
            return sb.ToString();
        }

        #endregion

        #region Non Public Support Methods

        /// <summary>
        /// generates a guid based on another guid and a string value
        /// </summary>
        /// <param name="baseguid"></param>
        /// <param name="keyname"></param>
        /// <returns></returns>
        public static Guid CalcGuid(Guid baseguid, String keyname)
        {
            // The result is deterministic. The same base GUID and key name always give the same
            // GUID, so IDs stay stable across runs. The key name is case-sensitive.
            byte[] hash = Encoding.UTF8.GetBytes(baseguid.ToString() + keyname);

            SHA1 sha1 = new SHA1CryptoServiceProvider();

            byte[] sha = sha1.ComputeHash(hash);

            byte[] newguid = new byte[16];

            // SHA-1 yields 20 bytes, so this takes the last 16 (bytes 4 to 19) as the GUID bytes.
            int start = sha.Length - 16;

            for (int i = 0; i < 16; i++)
            {
                newguid[i] = sha[start + i];
            }
            Guid result = new Guid(newguid);

            return result;
        }

        /// <summary>
        /// Converts a decimal to a string representation of a fraction.
        /// Used for properties of the Catalog element, which are not accessable
        /// for most of the catalog member functions.
        /// </summary>
        /// <param name="value">decimal value</param>
        /// <returns>the string representation of a fraction</returns>
        public static string DecimalToFraction(double value)
        {
            // The cast to decimal throws OverflowException for NaN, infinity, or magnitudes beyond
            // the decimal range.
            return DecimalToFraction((decimal)value);
        }

        /// <summary>
        /// Converts a decimal to a string representation of a fraction.
        /// Used for properties of the Catalog element, which are not accessable
        /// for most of the catalog member functions.
        /// </summary>
        /// <param name="value">decimal value</param>
        /// <returns>the string representation of a fraction</returns>
        public static string DecimalToFraction(decimal value)
        {
            // Output examples: 1.25 gives "1 1/4", 0.5 gives "1/2", -2.75 gives "-2 3/4", and 3
            // gives "3".
            String retVal = String.Empty;

            decimal sign = new decimal(1);
            decimal numerator = new decimal(1);
            decimal denominator = new decimal(1);

            decimal negativeChecker = value;
            // The sign is written once in front. The fraction is then built from the absolute
            // value, so the worker always receives a positive value and its sign stays 1.
            if (value < 0.0M)
            {
                retVal += "-";
                negativeChecker = Math.Abs(value);
            }
            int wholeNumber = (int)Math.Floor(negativeChecker);
            string whole = String.Empty;

            // A zero whole part is left out, so 0.5 gives "1/2" and not "0 1/2".
            if (wholeNumber > 0)
                whole = wholeNumber.ToString();

            if (negativeChecker - (decimal)wholeNumber > 0M)
            {
                if(wholeNumber > 0)
                    whole += " ";

                decimalToFractionWorker(negativeChecker - (decimal)wholeNumber, ref sign, ref numerator, ref denominator);
                retVal += String.Format("{0}{1}/{2}", whole, truncateDecimal((sign * numerator).ToString()), truncateDecimal(denominator.ToString()));
            }
            else
            {
                retVal += whole;
            }

            // Only zero gets here with an empty string. It falls back to the decimal's own text,
            // for example "0" or "0.00".
            if (string.IsNullOrEmpty(retVal))
                retVal = value.ToString();

            return retVal;
        }

        /// <summary>
        /// converts a decimal value to the fractional equivalent
        /// </summary>
        /// <param name="value">the decimal value to convert</param>
        /// <param name="sign">the sign of the fraction (returns -1 or 1)</param>
        /// <param numerator="numerator">the numerator of the fraction</param>
        /// <param denominator="denominator">the denominator of the fraction</param>
        private static void decimalToFractionWorker(decimal value, ref decimal sign, ref decimal numerator, ref decimal denominator)
        {
            // The result is exact and is not approximated. 0.333 gives 333/1000, not 1/3.
            int signMultiplier = value < 0.0M ? -1 : 1;

            decimal a = Math.Abs(value); // y := |x|
            decimal one = 1M;
            // Scales the value by 10 until no fractional digits remain, multiplying the
            // denominator to match. For example, 0.25 becomes 25/100. The MaxValue/10 guards stop
            // the loop before a multiplication could overflow.
            for (; (a - Math.Truncate(a)) > 0.0M
                && (a < decimal.MaxValue / 10) && (one < decimal.MaxValue / 10);
                a *= 10M, one *= 10M);

            // The truncate only matters when a guard stopped the loop early. Any digits left are
            // then dropped.
            a = Math.Truncate(a);
            reduceFraction(ref a, ref one);
            sign = signMultiplier;
            numerator = a;
            denominator = one;
        }

        /// <summary>
        /// finds the greatest common divisor of two decimal numbers and creates
        /// a reduced fraction
        /// </summary>
        /// <param name="m">numerator of the fraction</param>
        /// <param name="n">denominator of the fraction</param>
        private static void reduceFraction(ref decimal m, ref decimal n)
        {
            decimal a = decimal.Truncate(m);
            decimal b = decimal.Truncate(n);
            // The GCD is taken from the untruncated inputs. The worker always passes whole
            // numbers, so the two agree. For 25/100 the GCD is 25, which gives 1/4.
            decimal gcd = greatestCommonDivisor(m, n); // find the greatest common divisor of m and n
            m = a / gcd;
            n = b / gcd;
        }

        /// <summary>
        /// cuts the decimal off at the decimal sign (.) to return a precise number.
        /// debatable whether it should really be a truncated or the raw value
        /// in the case of some large numbers, but truncated is good for fasteners
        /// where high precision numbers are not necessary
        /// </summary>
        /// <param name="source">string number to truncate</param>
        /// <param name="decimalSign">whichever signifier is used to show decimals
        /// using comma or period as other possible deliminators depending upon
        /// cultural norms</param>
        /// <returns>truncated number (without any decimals)</returns>
        private static string truncateDecimal(string source, char decimalSign = '.')
        {
            // Decimal arithmetic can keep trailing zeros, for example "4.00". This cuts the text
            // at the separator so only the integer digits are printed. The default '.' assumes the
            // current culture prints a period.
            if (source.ToCharArray().Contains(decimalSign))
                return source.Substring(0, source.IndexOf(decimalSign));
            else
                return source;
        }

        /// <summary>
        /// gets the greatest common divisor between two decimals by using
        /// euclid's algorithm
        /// </summary>
        /// <param name="m">first decimal to determine gcd</param>
        /// <param name="n">second decimal to determine gcd</param>
        /// <returns>the greatest common divisor of the two numbers</returns>
        private static decimal greatestCommonDivisor(decimal m, decimal n)
        {
            // Recursive Euclid on decimals. It terminates for whole-number inputs, for example
            // gcd(25, 100) → gcd(100, 25) → gcd(25, 0) = 25.
            return n == 0.0M ? m : greatestCommonDivisor(n, m % n);
        }
        #endregion
    }
}
