/*
 * A window that shows the current catalog template's parametric sizing data. It stays bound to
 * whichever template is current, shows its image at a fixed square size only until the window has
 * loaded, and opens help on F1.
 */
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Controls;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    /// <summary>
    /// Interaction logic for MainArea_ParametricSizing_BreakOut.xaml
    /// </summary>
    public partial class MainArea_ParametricSizing_BreakOut : Window
    {
        public MainArea_ParametricSizing_BreakOut()
        {
            InitializeComponent();
            DataContext = CurrentCatalogTemplate.Template;
            // The handler on the static event keeps the DataContext in step whenever the current
            // template object is replaced.
            CurrentCatalogTemplate.PropertyChanged += CurrentCatalogTemplate_PropertyChanged;
        }

        private void CurrentCatalogTemplate_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CurrentCatalogTemplate.Template))
                this.DataContext = CurrentCatalogTemplate.Template;
        }

        public double InitialImageSize
        {
            get { return m_dimensionImage.Width; }
            // Sets width and height together, so the image is square; for example, 300 gives a 300
            // by 300 image.
            set { m_dimensionImage.Width = m_dimensionImage.Height = value; }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Once the window has loaded, clearing SizeToContent and the image's explicit size
            // lets the user resize the window and lets layout size the image. InitialImageSize
            // therefore only affects the first layout.
            this.ClearValue(Window.SizeToContentProperty);
            m_dimensionImage.ClearValue(Image.WidthProperty);
            m_dimensionImage.ClearValue(Image.HeightProperty);
        }

        private void Control_KeyUp(object sender, KeyEventArgs e)
        {
            if ((e.Key == Key.F1))
            {
                HelpHookup.InvokeHelpUrl(null);
                e.Handled = true;
            }
        }
    }
}
