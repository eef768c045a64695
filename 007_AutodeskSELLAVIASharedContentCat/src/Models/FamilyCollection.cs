/*
 * Sorts part family templates by display name, ascending unless told otherwise, through the base
 * collection's key-selector Sort.
 */
using System.ComponentModel;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Helper;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.Models
{

    public class FamilyCollection : SortableObservableCollection<PartFamilyTemplate>
    {
        public void Sort(ListSortDirection direction = ListSortDirection.Ascending)
        {
            Sort(x => x.PartFamilyDisplayName, direction);
        }
    }
}
