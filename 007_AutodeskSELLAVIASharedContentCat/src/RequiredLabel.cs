/*
 * Label control holding its text, whether the field is required and whether it is valid, as
 * dependency properties a template can bind to. The static constructor makes WPF look up the
 * default style keyed by this type, so the label's look comes from that style.
 */
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class RequiredLabel : Control
    {
        static RequiredLabel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RequiredLabel),
                new FrameworkPropertyMetadata(typeof(RequiredLabel)));
        }

        /// <summary>
        /// Defaults are text "Labeltext", required true and valid false, so a new label reads as
        /// required and not yet valid.
        /// </summary>
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.Register("Content", typeof(string), typeof(RequiredLabel),
            new UIPropertyMetadata("Labeltext"));

        public static readonly DependencyProperty IsRequiredProperty =
            DependencyProperty.Register("IsRequired", typeof(bool), typeof(RequiredLabel),
            new UIPropertyMetadata(true));

        public static readonly DependencyProperty IsValidProperty =
            DependencyProperty.Register("IsValid", typeof(bool), typeof(RequiredLabel),
            new UIPropertyMetadata(false));

        // Getter/Setter helpers.
        public string Content
        {
            get
            {
                return (string)GetValue(ContentProperty);
            }
            set { SetValue(ContentProperty, value); }
        }

        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set { SetValue(IsRequiredProperty, value); }
        }

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set { SetValue(IsValidProperty, value); }
        }
    }
}
