/*
 * Two WPF value converters for the add-in's XAML. The first fills a label's format string with a
 * command's key shortcut, or drops the placeholder when the command has none. The second is a
 * markup extension. When the XAML loads, it looks up another converter by resource key on the root
 * element and hands that converter to the binding. It also caches the converter and forwards
 * Convert calls to it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.WatchTree.UI.Converters
{
    [ValueConversion(typeof(uint), typeof(string))]
    public class FormatStringWithToolbarCommandBinding : IValueConverter
    {
        /// <summary>
        /// The bound value is a format string whose {0} is filled, and the converter parameter is
        /// the command id. For example, "Star {0}" with shortcut Ctrl+S gives "Star (Ctrl+S)". With
        /// no shortcut it gives "Star ", which is trimmed to "Star".
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var resultStr = string.Empty;
            var commandId = System.Convert.ToInt32(parameter);
            var valueAsStr = (string)value;
            var bindings = default(string);
            try
            {
                // An InvalidOperationException here is logged and treated as having no shortcut,
                // so the label still renders without one.
                bindings = Package.SolvaVexCommands.GetPrettyBindings(commandId, false);
            }
            catch (InvalidOperationException ex)
            {
                Logger.SolvaVex.Warn("Failed to get the pretty key binding for: " + commandId, ex);
            }
            if (!string.IsNullOrEmpty(bindings))
            {
                resultStr = string.Format(valueAsStr, "(" + bindings + ")");
            }
            else
            {
                resultStr = string.Format(valueAsStr, "").Trim();
            }
            return resultStr;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The conversion is one-way; binding back to the source is not supported.
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Very simple converter, this class only exists for organizational purposes.
    /// Enables replacing the converted a different value inside XAML.
    /// For example if we want to show a special button inside a certain column, we create a ProxyConverter class and use it in our column definition.
    /// </summary>
    public class ProxyToDynamicConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// The converter is set by the first ProvideValue call that finds it, and every later call
        /// reuses it. Convert returns null until that has happened.
        /// </summary>
        private IValueConverter _converter;

        public object DynamicConverterKey { get; set; }
        public object Convert(object value, Type targetType, object parameter,
        System.Globalization.CultureInfo culture)
        {
            if (_converter != null)
                return _converter.Convert(value, targetType, parameter, culture);

            return null;
        }
        public object ConvertBack(object value, Type targetType, object
        parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        [NotNull]
        public override object ProvideValue([NotNull] IServiceProvider serviceProvider)
        {
            // Resolution happens once; after that, calls return the cached converter whatever
            // their root element is.
            if (_converter == null)
            {
                var service = serviceProvider.GetService(typeof(System.Xaml.IRootObjectProvider)) as System.Xaml.IRootObjectProvider;

                if (service == null)
                    return null;

                var element = service.RootObject as FrameworkElement;

                if (element == null)
                    return null;

                // The resource is found through the root element's resource lookup, and a null
                // result stays null. The direct cast throws if the key names an object that is not
                // an IValueConverter.
                var converter = (IValueConverter)element.TryFindResource(DynamicConverterKey);
                _converter = converter;
            }

            return _converter;
        }
    }
}
