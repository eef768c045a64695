namespace Autodesk.ZenlaTro.Common
{
    using System.Collections.Specialized;

    /// <summary>
    /// Public interface of PnPImport
    /// </summary>
    public interface PnPImportTarget
    {
        /// <summary>
        /// Prepare target based on the map
        /// </summary>
        /// <param name="map">PnPMap</param>
        void Prepare( PnPMap map );

        /// <summary>
        /// Finalize the import
        /// </summary>
        void Finish();

        /// <summary>
        /// Get property name (Column name) list
        /// </summary>
        /// <returns>StingCollection</returns>
        StringCollection getPropertyNames();

        /// <summary>
        /// Get bound property name of the property
        /// </summary>
        /// <param name="propName">property name</param>
        string GetBoundPropertyName( string propName );

        /// <summary>
        /// Reset cursor
        /// </summary>
        void Reset();

        /// <summary>
        /// Proceed to next item
        /// </summary>
        /// <returns>true if successful, false if it reach the end</returns>
        bool Next();

        /// <summary>
        /// Accessor to the Item from the target
        /// </summary>
        /// <param name="xindex">property number</param>
        /// <param name="yindex">row index</param>
        /// <returns>Value string</returns>
        string this[int xindex, int yindex] { get; }

        /// <summary>
        /// Accessor to the Item from the target
        /// </summary>
        /// <param name="col">property name</param>
        /// <param name="row">row index</param>
        /// <returns>Value string</returns>
        string this[string col, int row] { get; }

        /// <summary>
        /// Accessor to the current row from the target
        /// </summary>
        /// <param name="index">column name</param>
        /// <returns>Value string</returns>
        string this[string index] { get; }

        /// <summary>
        /// Accessor to the current row from the target
        /// </summary>
        /// <param name="index">column name</param>
        /// <returns>Value string</returns>
        string this[int index] { get; }

        /// <summary>
        /// Shortcut for making a key instance
        /// </summary>
        /// <param name="keyCol">primary keyname</param>
        /// <param name="colName">colname</param>
        /// <param name="rowIdx">keyvalue</param>
        MapCellKey MakeDiffKey( string keyCol, string colName, int rowIdx );
    }

    /// <summary>
    /// Structure MapCellKey
    /// </summary>
    public struct MapCellKey
    {
        /// <summary>
        /// Row index passed to MakeDiffKey.
        /// </summary>
        public int id;
        public string colName;
    }

    /// <summary>
    /// Structure MapCellValue
    /// </summary>
    public struct MapCellValue
    {
        /// <summary>
        /// Old and new cell values record a change, and excelFileName names the file it came from.
        /// </summary>
        public string cellOldValue;
        public string cellNewValue;
        public string excelFileName;
    }

}
