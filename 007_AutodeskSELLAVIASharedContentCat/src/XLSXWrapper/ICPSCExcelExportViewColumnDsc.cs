namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.XLSXWrapper
{
    ///<summary>
    /// This class contains export view details of the column
    ///</summary>
    public class ICPSCExcelExportViewColumnDsc
    {
        /// <summary>
        /// Describes how one column appears in the export view.
        /// </summary>
        public string DisplayName;
        public int index;

        public ICPSCExcelExportViewColumnDsc(string Name, string ValueType, bool bReadOnly, bool bhidden, string Comments)
        {
            this.Name = Name;
            this.Type = ValueType;
            this.ReadOnly = bReadOnly;
            this.IsHidden = bhidden;
            this.Comments = Comments;
        }

        public ICPSCExcelExportViewColumnDsc() { }

        /// <summary>
        /// This property gets the column name
        /// </summary>
        /// 
        public string Name { get; set; }

        /// <summary>
        /// This property gets the read Only setting for the column
        /// </summary>
        /// 
        public bool ReadOnly { get; set; }

        /// <summary>
        /// This property gets the Hidden or not for the column
        /// </summary>
        /// 
        public bool IsHidden { get; set; }

        /// <summary>
        /// This property gets the data type of the column
        /// </summary>
        /// 
        public string Type { get; set; }

        /// <summary>
        /// This property gets the comments of the column
        /// </summary>
        /// 
        public string Comments { get; set; }
    }
}
