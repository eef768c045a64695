namespace Autodesk.ZenlaTro.PartsRepository
{
    /// <summary>
    /// This collection holds all formula objects for one style
    /// </summary>
    public class LongDescriptionFormulas : Autodesk.ZenlaTro.Common.PnPGenericNamedCollection<LongDescriptionFormula>
    {
        /// <summary>
        /// Internal so formula collections are created only inside this library.
        /// </summary>
        internal LongDescriptionFormulas()
        { }

    }
}
