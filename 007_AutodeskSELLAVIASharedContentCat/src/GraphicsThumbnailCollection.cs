/*
 * Observable collection of GraphicsThumbnail items; its InsertItem override simply passes through
 * to the base class.
 */
using System.Collections.ObjectModel;


namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class GraphicsThumbnailCollection : ObservableCollection<GraphicsThumbnail>
    {
        protected override void  InsertItem(int index, GraphicsThumbnail item)
        {
  	         base.InsertItem(index, item);
        }
    }
}
