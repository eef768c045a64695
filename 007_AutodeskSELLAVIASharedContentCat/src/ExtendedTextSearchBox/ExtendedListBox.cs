// implemets a listbox with different Item representations

using System;
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder.ExtendedTextSearchBox
{
    /// <summary>
    /// class ExtendedlListBox that implements a listbox with different Item representations
    /// uses different themes based on ExtendedStyle
    /// </summary>
    public class ExtendedListBox : ListBox
    {

        public enum ItemStyles : int
        {
            ListBoxStyle = 0,
            CheckBoxStyle = 1,
            RadioBoxStyle = 2,
            MixedRadioCheckBoxStyle = 3,
        }

        private ItemStyles m_extendedStyle = ItemStyles.ListBoxStyle;

        /// <summary>
        /// Each set builds a fresh ResourceDictionary from the pack URI, so the theme XAML is
        /// loaded again on every assignment and then one of its styles is put into this.Style.
        /// </summary>
        public ItemStyles ExtendedStyle
        {
            get { return m_extendedStyle; }
            set
            {
                m_extendedStyle = value;
                System.Windows.ResourceDictionary themeResourceDictionary = new System.Windows.ResourceDictionary();
                themeResourceDictionary.Source = new Uri("pack://application:,,,/ExtendedTextSearchBox/ListBoxExtendedTheme.xaml");
                if( themeResourceDictionary.Source == null )
                {
                    throw new SystemException();
                }

                // A value outside the four enum members matches no case, so Style keeps its
                // previous value while m_extendedStyle still stores the new value.
                switch( value )
                {
                    case ItemStyles.ListBoxStyle:
                        this.Style = (Style)themeResourceDictionary["NormalListBox"];
                        break;
                    case ItemStyles.CheckBoxStyle:
                        this.Style = (Style)themeResourceDictionary["CheckListBox"];
                        break;
                    case ItemStyles.RadioBoxStyle:
                        this.Style = (Style)themeResourceDictionary["RadioListBox"];
                        break;
                    case ItemStyles.MixedRadioCheckBoxStyle:
                        this.Style = (Style)themeResourceDictionary["MixedRadioCheckBox"];
                        break;
                }
            }
        }

        /// <summary>
        /// Overriding the default style key makes WPF look up a theme style keyed to
        /// ExtendedListBox instead of the one for ListBox.
        /// </summary>
        static ExtendedListBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ExtendedListBox), new FrameworkPropertyMetadata(typeof(ExtendedListBox)));
        }

        /// <summary>
        /// The field initializer alone loads no style, so assigning through the property here is
        /// what applies the NormalListBox style.
        /// </summary>
        public ExtendedListBox()
        {
            this.ExtendedStyle = ItemStyles.ListBoxStyle;
        }

        /// <summary>
        /// The requested style is applied at construction, for example CheckBoxStyle sets the
        /// CheckListBox style.
        /// </summary>
        public ExtendedListBox(ItemStyles style)
        {
            this.ExtendedStyle = style;
        }
    }
}
