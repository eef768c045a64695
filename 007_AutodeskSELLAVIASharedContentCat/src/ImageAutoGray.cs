/*
 * Shows an image in color while the control is enabled and as a grayscale copy while it is
 * disabled. Setting ImageSource builds the Gray8 copy and an opacity mask from the original, then
 * reapplies the enabled-state choice. Each later change of IsEnabled swaps Source between the two
 * bitmaps.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Autodesk.SELLAVIASharedContent.CatalogBuilder
{
    public class ImageAutoGray : Image
    {
        /// <summary>
        /// Grayscale copy of ImageSource, rebuilt on each ImageSource change and null while
        /// ImageSource is null.
        /// </summary>
        FormatConvertedBitmap GrayedImage;

        public ImageAutoGray()
        {
            this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(AutoGrayImage_IsEnabledChanged);
        }

        private void AutoGrayImage_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.Source = this.IsEnabled ? this.ImageSource : GrayedImage;
        }

        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(BitmapSource), typeof(ImageAutoGray), new PropertyMetadata(null, OnImageSourceChanged));
        public BitmapSource ImageSource
        {
            get { return (BitmapSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        private static void OnImageSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var img = sender as ImageAutoGray;
            if (img.ImageSource == null)
            {
                img.GrayedImage = null;
            }
            else
            {
                // Gray8 has no alpha channel, so the mask built from the original bitmap keeps
                // transparent areas transparent in the gray view.
                img.GrayedImage = new FormatConvertedBitmap(img.ImageSource, PixelFormats.Gray8, null, 0);
                img.OpacityMask = new ImageBrush(img.ImageSource);
            }
            // Reapplies the current IsEnabled state so a source set while disabled shows gray at
            // once; the handler ignores the event args.
            img.AutoGrayImage_IsEnabledChanged(img, default(DependencyPropertyChangedEventArgs));
        }
    }
}
