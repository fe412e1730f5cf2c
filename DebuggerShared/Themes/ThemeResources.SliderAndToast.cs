/*
 * Theme resource keys for slider and toast visuals, grouped in two classes that each carry their
 * own category GUID. Each name appears as a pair of keys, one of type BackgroundColor and one of
 * type BackgroundBrush, so XAML can look up either the raw color or a brush for the same theme
 * entry. Every key is built on first read from its category, name and type and cached in a static
 * field, so later reads return the same instance.
 */
using System;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes {
    public class ThemeResourcesSlider {
        /// <summary>
        /// All slider keys use this category; the theme must define its entries under it for
        /// lookups to resolve.
        /// </summary>
        public static readonly Guid Category = new Guid( "e6c9ca49-df6a-42ab-a91b-df40cb95a615" );

        /// <summary>
        /// Null until the matching property is first read.
        /// </summary>
        private static ThemeResourceKey _SliderThumbBackgroundColorKey;
        private static ThemeResourceKey _SliderThumbBackgroundBrushKey;

        public static ThemeResourceKey SliderThumbBackgroundColorKey {
            // The ?? operator builds the key only when the field is still null and stores it, so
            // each later read returns the cached key.
            get { return _SliderThumbBackgroundColorKey ?? ( _SliderThumbBackgroundColorKey = new ThemeResourceKey( Category, "SliderThumbBackground", ThemeResourceKeyType.BackgroundColor ) ); }
        }

        public static ThemeResourceKey SliderThumbBackgroundBrushKey {
            // Same name as the color key above; only the key type differs, which selects the brush
            // rather than the color of that entry.
            get { return _SliderThumbBackgroundBrushKey ?? ( _SliderThumbBackgroundBrushKey = new ThemeResourceKey( Category, "SliderThumbBackground", ThemeResourceKeyType.BackgroundBrush ) ); }
        }

        private static ThemeResourceKey _SliderThumbStrokeColorKey;
        private static ThemeResourceKey _SliderThumbStrokeBrushKey;

        public static ThemeResourceKey SliderThumbStrokeColorKey {
            // Stroke entries also use the BackgroundColor and BackgroundBrush key types, so the
            // theme must declare them as background values under the name SliderThumbStroke.
            get { return _SliderThumbStrokeColorKey ?? ( _SliderThumbStrokeColorKey = new ThemeResourceKey( Category, "SliderThumbStroke", ThemeResourceKeyType.BackgroundColor ) ); }
        }

        public static ThemeResourceKey SliderThumbStrokeBrushKey {
            get { return _SliderThumbStrokeBrushKey ?? ( _SliderThumbStrokeBrushKey = new ThemeResourceKey( Category, "SliderThumbStroke", ThemeResourceKeyType.BackgroundBrush ) ); }
        }

        private static ThemeResourceKey _SliderTrackBackgroundColorKey;
        private static ThemeResourceKey _SliderTrackBackgroundBrushKey;

        public static ThemeResourceKey SliderTrackBackgroundColorKey {
            // Key for the slider track fill color, built and cached on first read like the others.
            get { return _SliderTrackBackgroundColorKey ?? ( _SliderTrackBackgroundColorKey = new ThemeResourceKey( Category, "SliderTrackBackground", ThemeResourceKeyType.BackgroundColor ) ); }
        }

        public static ThemeResourceKey SliderTrackBackgroundBrushKey {
            // Brush form of the track fill entry, sharing the SliderTrackBackground name with the
            // color key.
            get { return _SliderTrackBackgroundBrushKey ?? ( _SliderTrackBackgroundBrushKey = new ThemeResourceKey( Category, "SliderTrackBackground", ThemeResourceKeyType.BackgroundBrush ) ); }
        }

        private static ThemeResourceKey _SliderTrackBorderColorKey;
        private static ThemeResourceKey _SliderTrackBorderBrushKey;

        public static ThemeResourceKey SliderTrackBorderColorKey {
            // Track border entries likewise use background key types under the name
            // SliderTrackBorder.
            get { return _SliderTrackBorderColorKey ?? ( _SliderTrackBorderColorKey = new ThemeResourceKey( Category, "SliderTrackBorder", ThemeResourceKeyType.BackgroundColor ) ); }
        }

        public static ThemeResourceKey SliderTrackBorderBrushKey {
            get { return _SliderTrackBorderBrushKey ?? ( _SliderTrackBorderBrushKey = new ThemeResourceKey( Category, "SliderTrackBorder", ThemeResourceKeyType.BackgroundBrush ) ); }
        }
    }

    public class ThemeResourcesToast {
        /// <summary>
        /// All toast keys use this separate category, so slider and toast entries with the same
        /// name would not collide.
        /// </summary>
        public static readonly Guid Category = new Guid( "905c07c0-5131-4c00-9466-345238d65ba9" );

        private static ThemeResourceKey _ToastBackgroundColorKey;
        private static ThemeResourceKey _ToastBackgroundBrushKey;

        public static ThemeResourceKey ToastBackgroundColorKey {
            // Cached on first read like the slider keys; the color and brush variants share the
            // name ToastBackground.
            get { return _ToastBackgroundColorKey ?? ( _ToastBackgroundColorKey = new ThemeResourceKey( Category, "ToastBackground", ThemeResourceKeyType.BackgroundColor ) ); }
        }

        public static ThemeResourceKey ToastBackgroundBrushKey {
            get { return _ToastBackgroundBrushKey ?? ( _ToastBackgroundBrushKey = new ThemeResourceKey( Category, "ToastBackground", ThemeResourceKeyType.BackgroundBrush ) ); }
        }

        private static ThemeResourceKey _ToastBorderBrushColorKey;
        private static ThemeResourceKey _ToastBorderBrushBrushKey;

        public static ThemeResourceKey ToastBorderBrushColorKey {
            // The entry name itself ends in Brush, so the property names repeat it; the color
            // variant still uses the BackgroundColor type.
            get { return _ToastBorderBrushColorKey ?? ( _ToastBorderBrushColorKey = new ThemeResourceKey( Category, "ToastBorderBrush", ThemeResourceKeyType.BackgroundColor ) ); }
        }

        public static ThemeResourceKey ToastBorderBrushBrushKey {
            // Brush variant of the ToastBorderBrush entry, using the BackgroundBrush type.
            get { return _ToastBorderBrushBrushKey ?? ( _ToastBorderBrushBrushKey = new ThemeResourceKey( Category, "ToastBorderBrush", ThemeResourceKeyType.BackgroundBrush ) ); }
        }
    }
}
