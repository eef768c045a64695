using System.Collections.Generic;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Media;
using System.Drawing;



namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.XLSXWrapper
{
    /// <summary>
    /// IPSC Parts editior Description data class
    /// </summary>
    public class ICPSCExcelSheetDescriptionData
    {

        /// <summary>
        /// Holds the per-sheet description used by the parts editor: part type, graphics settings,
        /// column details, list values and formulas.
        /// </summary>
        public bool bAllPortSame;

        public string PartType = string.Empty;
        public string SheetName = string.Empty;

        /// <summary>
        /// placeholder for image column values
        /// </summary>
        public System.Drawing.Image Image;
        /// <summary>
        /// The graphic settings are kept as plain strings and are not checked here.
        /// </summary>
        public string GraphicMode = string.Empty;
        public string GeoScript = string.Empty;
        public string GeoParms = string.Empty;

        /// <summary>
        /// store the column detail of export sheet
        /// </summary>
        public Dictionary<string, ICPSCExcelExportViewColumnDsc> ColumnDescriptions = new Dictionary<string, ICPSCExcelExportViewColumnDsc>();
        public string DimensionImagePath = string.Empty;
        /// <summary>
        /// RowCnt is set by callers; nothing here keeps it in step with the sheet.
        /// </summary>
        public int RowCnt;


        /// <summary>
        /// Dictionary<Column Name, Column Enumeration Detail>
        /// </summary>
        public Dictionary<string, ICPSCExcelSheetEnumeration> Enumeration = new Dictionary<string, ICPSCExcelSheetEnumeration>();

        /// <summary>
        /// stores the formula details of part type
        /// Dictionary<excel sheet row number, Formula information>
        /// </summary>
        public Dictionary<int, ICPSCExcelSheetDescriptionFormula> Formulas = new Dictionary<int, ICPSCExcelSheetDescriptionFormula>();
    }

    /// <summary>
    /// structure to hold formula data for a part type
    /// </summary>
    public class ICPSCExcelSheetDescriptionFormula
    {
        /// <summary>
        /// family
        /// </summary>
        public string PartType = string.Empty;

        /// <summary>
        /// Dictionary<size type,formula>
        /// </summary>
        public Dictionary<string, string> Formulas = new Dictionary<string, string>();
    }
}
