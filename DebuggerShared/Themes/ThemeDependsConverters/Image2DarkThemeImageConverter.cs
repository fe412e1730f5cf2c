/*
 * One-way WPF converter that turns an ImageSource into its dark-theme variant through
 * ThemeImageConverter; any other value, null included, is returned as it is.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using SolvaVex.VisualStudio2012;

namespace DebuggerShared.Themes.ThemeDependsConverters
{
    public class Image2DarkThemeImageConverter : IValueConverter
    {
        /// <summary>
        /// One ThemeImageConverter is created per converter instance and reused for every
        /// conversion.
        /// </summary>
        readonly ThemeImageConverter _converter = new ThemeImageConverter();
        public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
        {
            var imageSource = value as ImageSource;
            if ( imageSource != null )
                return _converter.ConvertToDarkTheme( imageSource );

            return value;
        }

        public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
        {
            // Only one-way bindings are supported; a binding that writes back throws here.
            throw new NotImplementedException();
        }
    }
}
