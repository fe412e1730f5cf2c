using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace DebuggerShared.Hud.Implementation
{
    /// <summary>
    /// Acts like a regular ResourceDictionary but makes sure the source is loaded only once
    /// </summary>
    public class SharedResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Local member of the source uri
        /// </summary>
        private Uri _sourceUri;

        /// <summary>
        /// Gets or sets the source uri for this resource dictionary.
        /// </summary>
        /// <value>The source.</value>
        public new Uri Source
        {
            get
            {
                if (IsInDesignMode) return base.Source;

                return _sourceUri;
            }

            set
            {
                if (IsInDesignMode)
                {
                    try
                    {
                        _sourceUri = new Uri(value.OriginalString);
                    }
                    catch
                        // ReSharper disable EmptyGeneralCatchClause
                    {
                        // ReSharper restore EmptyGeneralCatchClause
                    }

                    return;
                }

                try
                {
                    _sourceUri = new Uri(value.OriginalString, UriKind.RelativeOrAbsolute);
                }
                catch
                    // ReSharper disable EmptyGeneralCatchClause
                {
                    // ReSharper restore EmptyGeneralCatchClause
                }


                // If it hasn't been loaded, then load it and cache it
                if (!SharedDictionaries.ContainsKey(value))
                {
                    base.Source = value;
                    SharedDictionaries.Add(value, this);
                }
                    // If it has been loaded before, then get it from the cache
                else
                {
                    MergedDictionaries.Add(SharedDictionaries[value]);
                }
            }
        }

        /// <summary>
        /// Check if we're in the designer
        /// </summary>
        private static bool IsInDesignMode
        {
            get
            {
                var prop = DependencyPropertyDescriptor
                    .FromProperty(DesignerProperties.IsInDesignModeProperty, typeof (DependencyObject));

                return (bool) prop.Metadata.DefaultValue;
            }
        }

        /// <summary>
        /// Internal cache of loaded dictionaries 
        /// </summary>
        private static readonly Dictionary<Uri, ResourceDictionary> SharedDictionaries =
            new Dictionary<Uri, ResourceDictionary>();
    }
}
