namespace Autodesk.ZenlaTro.Common
{
    using System;
    using System.Collections.Specialized;

    /// <summary>
    /// Row-oriented source for imports: Prepare, then advance with Next and read the current row by
    /// column name or index.
    /// </summary>
    public interface PnPImportSource : IDisposable
    {
        /// <summary>
        /// Prepare collection source
        /// </summary>
        /// <param name="map">PnPMap</param>
        void Prepare( PnPMap map );

        /// <summary>
        /// Get property name list of this source
        /// </summary>
        /// <returns>StringCollection</returns>
        StringCollection getPropertyNames();

        /// <summary>
        /// Proceed to next
        /// </summary>
        bool Next();

        /// <summary>
        /// Accessor to the item of source using column name
        /// </summary>
        /// <param name="index">property name</param>
        /// <returns>property value</returns>
        string this[string index] { get; }

        /// <summary>
        /// Accessor to the item of source using column number
        /// </summary>
        /// <param name="index">property number</param>
        /// <returns>property value</returns>
        string this[int index] { get; }

        /// <summary>
        /// Number of records in this source
        /// </summary>
        int Count { get; }

        /// <summary>
        /// GET the filename of the source document
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// GET the currently loaded sheet name of the source document
        /// </summary>
        string SheetName { get; }
    }
}
