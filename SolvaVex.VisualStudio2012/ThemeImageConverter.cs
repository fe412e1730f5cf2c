/*
 * Recolors an image to suit a dark or light background by passing it to Visual Studio's
 * ThemedImageSourceConverter with a fixed background color and a true flag. MEF exports a single
 * shared instance, so every importer uses the same converter and colors.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.VisualStudio.PlatformUI;

namespace SolvaVex.VisualStudio2012
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ThemeImageConverter
    {
        public ImageSource ConvertToDarkTheme(ImageSource image)
        {
            // The converter reads the image, the background and the flag by position. The result
            // is cast to BitmapSource.
            return (BitmapSource)_imageSourceConverter.Convert(new Object[]
                                                              {image, _blackBackgroundColor, true}, typeof(ImageSource), null,
                                                              Thread.CurrentThread.CurrentCulture);
        }

        /// <summary>
        /// Same call as the dark variant, but with the light background color.
        /// </summary>
        public ImageSource ConvertToLightTheme(ImageSource image)
        {
            return (BitmapSource)_imageSourceConverter.Convert(new Object[]
                                                              {image, _whiteBackgroundColor, true}, typeof(ImageSource), null,
                                                              Thread.CurrentThread.CurrentCulture);
        }

        readonly ThemedImageSourceConverter _imageSourceConverter = new ThemedImageSourceConverter();

        /// <summary>
        /// Opaque, very dark gray.
        /// </summary>
        readonly Color _blackBackgroundColor = Color.FromArgb(255, 37, 37, 38);
        /// <summary>
        /// Opaque, light gray.
        /// </summary>
        readonly Color _whiteBackgroundColor = Color.FromArgb(255, 225, 225, 225);

    }
}
