namespace Autodesk.ZenlaTro.Common
{
    using System;
    using System.Collections.Specialized;

    /// <summary>
    /// Interface: PnPExportSource
    /// </summary>
    public interface PnPExportSource : IDisposable
    {
        /// <summary>
        /// Prepare export source to be ready to read based on the map
        /// </summary>
        /// <param name="map">PnPMap</param>
        void Prepare( PnPMap map );

        /// <summary>
        /// Close the source
        /// </summary>
        void Close();

        /// <summary>
        /// Get property name list from the source
        /// </summary>
        /// <returns>string collection</returns>
        StringCollection GetPropertyNames();

        /// <summary>
        /// GET number of properies in the Export Source
        /// </summary>
        int NumProperties { get; }

        /// <summary>
        /// Check if the cell of the column is Read-Only
        /// </summary>
        /// <param name="colname">column name</param>
        bool IsReadOnly( string colname );

        /// <summary>
        /// Proceed to next row
        /// </summary>
        /// <returns>bool</returns>
        bool Next();

        /// <summary>
        /// Make the source accessible useing square operator for property name
        /// </summary>
        /// <param name="index">property name string</param>
        /// <returns>value string</returns>
        string this[string index] { get; }

        /// <summary>
        /// Make the source accessible useing square operator for property name
        /// </summary>
        /// <param name="index">property name string</param>
        /// <returns>value string</returns>
        string this[int index] { get; }

        /// <summary>
        /// GET the name of the source document
        /// </summary>
        string SheetName { get; }
    }
}
