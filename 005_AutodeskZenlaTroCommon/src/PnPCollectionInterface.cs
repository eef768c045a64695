namespace Autodesk.ZenlaTro.Common
{
    using System.Xml.Serialization;

    /// <summary>
    /// Defines the interface for collection objects
    /// </summary>
    public interface IPnPCollectionItem
    {
        /// <summary>
        /// Name used to identify the item within a collection.
        /// </summary>
        string Name { get; set; }

    }

    /// <summary>
    /// PnPAbstractCellection Interface
    /// </summary>
    /// <typeparam name="T">PnPFileObject or IPnPCollectionItem</typeparam>
    public interface PnPAbstractCollection<T>
    {
        /// <summary>
        /// index accessor
        /// </summary>
        /// <param name="idx">index</param>
        T this[int idx] { get; }

        /// <summary>
        /// property instance count
        /// </summary>
        int Count { get; }
    }
}
