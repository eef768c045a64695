/*
 * Hooks into AvalonDock's layout updates so that a newly shown anchorable panel goes into its
 * destination pane in ContentId order, compared case-insensitively. The top-to-bottom order then
 * stays fixed whatever order the panels open in. Documents are left to AvalonDock's default
 * handling.
 */
using System.Windows;
using System.Linq;
using AvalonDock.Controls;
using AvalonDock.Layout;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// This class sets the specific panel order from top to bottom.
    /// </summary>
    internal class LayoutUpdateStrategy : ILayoutUpdateStrategy
    {
        public bool BeforeInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableToShow, ILayoutContainer destinationContainer)
        {
            ILayoutGroup paneGroup = destinationContainer as ILayoutGroup;
            if (paneGroup == null)
                return false;

            // Finds the first child whose ContentId sorts after the new one. Children "Alpha" and
            // "Gamma" with new "beta" give index 1; with no later child, the panel is appended at
            // ChildrenCount.
            int idxInsert = (
                from p in paneGroup.Children.Select((elem, index) => new { elem, index })
                where string.Compare((p.elem as LayoutAnchorable).ContentId, anchorableToShow.ContentId, true) > 0
                select p).FirstOrDefault()?.index ?? paneGroup.ChildrenCount;

            paneGroup.InsertChildAt(idxInsert, anchorableToShow);
            anchorableToShow.Parent = paneGroup;
            anchorableToShow.IsSelected = true;
            anchorableToShow.IsActive = true;
            return true;
        }

        public void AfterInsertAnchorable(LayoutRoot layout, LayoutAnchorable anchorableShown)
        { }

        public bool BeforeInsertDocument(LayoutRoot layout, LayoutDocument anchorableToShow, ILayoutContainer destinationContainer)
        {
            return false;
        }

        public void AfterInsertDocument(LayoutRoot layout, LayoutDocument anchorableShown)
        { }
    }
}
