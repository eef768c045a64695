/*
 * Deserialized category entry with an icon and a local description. Merge copies both values from
 * the second entry, even when they are null.
 */
namespace Autodesk.SELLAVIASharedContent.JSONUtils.Schema
{
    internal class CategoryDefinition
    {
        public string Icon { get; set; }
        public string LocalDescription { get; set; }

        public void Merge(CategoryDefinition second)
        {
            // only override leaf values

            Icon = second.Icon;
            LocalDescription = second.LocalDescription;
        }

        /// <summary>
        /// Mutates and returns the left operand, so a += b on a dictionary entry keeps the same
        /// instance under that key.
        /// </summary>
        public static CategoryDefinition operator +(CategoryDefinition first, CategoryDefinition second)
        {
            first.Merge(second);
            return first;
        }
    }
}
