/*
 * A custom ListView view that carries an item container style, an item template and fixed item
 * width and height. Each property reuses an existing framework dependency property through
 * AddOwner, so it keeps the metadata and defaults of the ItemsControl and WrapPanel originals.
 * DefaultStyleKey points WPF to a theme resource keyed by this type and a fixed name, where its
 * appearance is defined.
 */
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.ListViewExplorer
{
    public class ListViewExplorerPlainView : ViewBase
    {
        public Style ItemContainerStyle
        {
            get
            {
                return (Style)GetValue(ItemContainerStyleProperty);
            }
            set
            {
                SetValue(ItemContainerStyleProperty, value);
            }
        }

        public static readonly DependencyProperty ItemContainerStyleProperty =
            ItemsControl.ItemContainerStyleProperty.AddOwner(typeof(ListViewExplorerPlainView));

        public DataTemplate ItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(ItemTemplateProperty);
            }
            set
            {
                SetValue(ItemTemplateProperty, value);
            }
        }

        public static readonly DependencyProperty ItemTemplateProperty =
            ItemsControl.ItemTemplateProperty.AddOwner(typeof(ListViewExplorerPlainView));

        public double ItemWidth
        {
            get
            {
                return (double)GetValue(ItemWidthProperty);
            }
            set
            {
                SetValue(ItemWidthProperty, value);
            }
        }

        /// <summary>
        /// Inherits WrapPanel's default of NaN, under which items size themselves until a width is
        /// set.
        /// </summary>
        public static readonly DependencyProperty ItemWidthProperty =
            WrapPanel.ItemWidthProperty.AddOwner(typeof(ListViewExplorerPlainView));

        public double ItemHeight
        {
            get
            {
                return (double)GetValue(ItemHeightProperty);
            }
            set
            {
                SetValue(ItemHeightProperty, value);
            }
        }

        public static readonly DependencyProperty ItemHeightProperty =
            WrapPanel.ItemHeightProperty.AddOwner(typeof(ListViewExplorerPlainView));



        /// <summary>
        /// A new key object on each read still finds the same resource, because
        /// ComponentResourceKey compares by type and resource id.
        /// </summary>
        protected override object DefaultStyleKey
        {
            get
            {
                return new ComponentResourceKey(this.GetType(), "listViewExplorerPlainViewDSK");
            }
        }
    }
}
