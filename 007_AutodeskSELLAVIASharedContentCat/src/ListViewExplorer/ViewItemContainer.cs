/*
 * Defines the view modes a list explorer can switch between. Each ViewItem pairs a mode key with
 * an icon file and a localized description. ViewItemContainer holds the fixed list of eight modes
 * and maps each key back to its list position. The key strings are also the keys of the ListView's
 * view resources, so they must match them.
 */
using System.Collections.Generic;

using Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties;

using System.ComponentModel;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models.InfraWorks;
using Autodesk.SELLAVIASharedContent.CatalogBuilder.Models;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.ListViewExplorer
{
    /// <summary>
    /// One selectable view mode. Tag is the mode key that ChangeView compares against, and
    /// IsEnabled defaults to true when not passed.
    /// </summary>
    public class ViewItem 
    {
        public ViewItem(string tag, string icon, string description, bool isEnabled = true )
        {
            Tag = tag;
            Description = description;
            Icon = icon;
            IsEnabled = isEnabled;
        }

        public string Tag { get; set; }
        public string Description { get; set; }
        public string Icon { get; set; }

        public bool IsEnabled { get; set; }


        public string IconName { get { return "pack://application:,,,/Icons/" + this.Icon; } }

    }
    
    public class ViewItemContainer
    {
        public static string kViewItemsOption_ContentView = "ViewItemsOption_ContentView";
        public static string kViewItemsOption_TileViewTile = "ViewItemsOption_TileViewTile";
        public static string kViewItemsOption_DetailsView = "ViewItemsOption_DetailsView";
        public static string kViewItemsOption_TileViewList = "ViewItemsOption_TileViewList";
        public static string kViewItemsOption_TileViewSmall = "ViewItemsOption_TileViewSmall";
        public static string kViewItemsOption_TileViewMedium = "ViewItemsOption_TileViewMedium";
        public static string kViewItemsOption_TileViewLarge = "ViewItemsOption_TileViewLarge";
        public static string kViewItemsOption_TileViewExtraLarge = "ViewItemsOption_TileViewExtraLarge";
        /// <summary>
        /// Key-to-position map, built on the first indexer read.
        /// </summary>
        Dictionary<string, int> m_ViewItemIndex;

        public ViewItemContainer()
        {
            // The order here fixes the positions the indexer returns: ContentView is 0,
            // DetailsView 2 and TileViewExtraLarge 7.
            ViewItems = new List<ViewItem>();
            ViewItems.Add(new ViewItem(kViewItemsOption_ContentView     , "Icon_Tile_Content.ico"       , Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VIEWITEMSOPTION_CONTENTVIEW         ));
            ViewItems.Add(new ViewItem(kViewItemsOption_TileViewTile    , "Icon_Tile_Tiles.ico"         , Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VIEWITEMSOPTION_TILEVIEWTILE        ));
            ViewItems.Add(new ViewItem(kViewItemsOption_DetailsView     , "Icon_Tile_Details.ico"       , Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VIEWITEMSOPTION_DETAILSVIEW         ));
            ViewItems.Add(new ViewItem(kViewItemsOption_TileViewList    , "Icon_Tile_List.ico"          , Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VIEWITEMSOPTION_TILEVIEWLIST        ));
            ViewItems.Add(new ViewItem(kViewItemsOption_TileViewSmall   , "Icon_Tile_Small.ico"         , Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VIEWITEMSOPTION_TILEVIEWSMALL       ));
            ViewItems.Add(new ViewItem(kViewItemsOption_TileViewMedium  , "Icon_Tile_Medium.ico"        , Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VIEWITEMSOPTION_TILEVIEWMEDIUM      ));
            ViewItems.Add(new ViewItem(kViewItemsOption_TileViewLarge   , "Icon_Tile_Large.ico"         , Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VIEWITEMSOPTION_TILEVIEWLARGE       ));
            ViewItems.Add(new ViewItem(kViewItemsOption_TileViewExtraLarge     , "Icon_Tile_ExtraLarge.ico"        , Autodesk.SELLAVIASharedContent.CatalogBuilder.Properties.Resources.IDS_VIEWITEMSOPTION_TILEVIEWEXTRALARGE       )); 
        }

        public List<ViewItem> ViewItems { get; set; }

        /// <summary>
        /// Returns the position of the mode with this tag in ViewItems, or -1 if none matches. The
        /// map is filled from the list on the first call and never rebuilt, so later changes to
        /// ViewItems are not reflected, and with duplicate tags the later position wins. A null
        /// name throws from ContainsKey.
        /// </summary>
        public int this[string itemName]
        {
           get
           {
                if (m_ViewItemIndex == null)
                {
                    m_ViewItemIndex = new Dictionary<string, int>();
                    int index = 0;
                    foreach( var v in ViewItems )
                    {
                        m_ViewItemIndex[v.Tag] = index;
                        index++;

                    }
                }

                if (m_ViewItemIndex.ContainsKey(itemName))
                {
                    return m_ViewItemIndex[itemName];   
                }
                else
                {
                    return -1;
                }
            }
        }
    }
}
