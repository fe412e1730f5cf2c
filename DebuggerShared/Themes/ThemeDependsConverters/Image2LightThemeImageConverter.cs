/*
 * One-way WPF converter that turns an ImageSource into its light-theme variant, but only when the
 * running Visual Studio's major version is above 10; otherwise, and for non-image values, the
 * input is returned unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using DebuggerShared.Services;
using SolvaVex.VisualStudio2012;

namespace DebuggerShared.Themes.ThemeDependsConverters
{
    public class Image2LightThemeImageConverter : IValueConverter
    {
        /// <summary>
        /// Lazy defers building ThemeImageConverter until the first image is converted, so on
        /// version 10 or lower it is never created.
        /// </summary>
        readonly Lazy<ThemeImageConverter> _converter = new Lazy<ThemeImageConverter>(() => new ThemeImageConverter());
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example a version of 11.0 gives 11 > 10 and converts, while 10.0 passes the
            // value through.
            if ( VisualStudioServices.GetVisualStudioVersion().Major > 10 )
            {
                var imageSource = value as ImageSource;
                if ( imageSource != null )
                    return _converter.Value.ConvertToLightTheme( imageSource );
            
                return value;
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings are supported; writing back throws.
            throw new NotImplementedException();
        }
    }
}
