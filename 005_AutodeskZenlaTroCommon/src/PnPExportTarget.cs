namespace Autodesk.ZenlaTro.Common
{
    using System;

    /// <summary>
    /// Public interface of PnPExportTarget
    /// </summary>
    public interface PnPExportTarget : IDisposable
    {
        /// <summary>
        /// Prepare target based on the map
        /// </summary>
        /// <param name="classMap">PnPMap</param>
        void Prepare( PnPMap classMap );

        /// <summary>
        /// Finalize target
        /// </summary>
        void Final();

        /// <summary>
        /// Create new column
        /// </summary>
        /// <param name="name">property name</param>
        void NewCol( string name, bool readOnly );

        /// <summary>
        /// Starts a new row; values passed to newValue afterward fill it column by column.
        /// </summary>
        void NewRow();

        /// <summary>
        /// Assign a value to the target
        /// </summary>
        /// <param name="val">value string</param>
        void newValue( string val );

        /// <summary>
        /// GET/SET the ActiveSheet
        /// </summary>
        string ActiveSheet { get; set; }
    }
}
