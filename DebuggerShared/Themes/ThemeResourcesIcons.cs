/*
 * Supplies a fixed set of Visual Studio theme resource keys, all in one category, so WPF drawing
 * code can look up theme-dependent colors and brushes. Every public property follows the same lazy
 * pattern: it returns its private static backing field if that field is already set; otherwise it
 * builds a ThemeResourceKey from Category, a resource name and a key type, stores it and returns
 * it. Keys come in pairs that share one resource name, one typed BackgroundColor and one
 * BackgroundBrush, so callers can pick either form of the same themed entry. No call order is
 * needed, because any property may be read first. The only shared state is the cached static
 * fields plus the Category GUID.
 */
using System;
using System.ComponentModel;
using Microsoft.VisualStudio.PlatformUI;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Themes
{
    /// <summary>
    /// Has only static members, so callers reach it through the type name and never need an
    /// instance. Each private field declared above caches exactly one key and stays null until its
    /// matching property is first read.
    /// </summary>
    public class ThemeResourcesIcons
    {
        /// <summary>
        ///     DrawingBrushesColorsTransparentColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBrushesColorsTransparentColorKey;

        /// <summary>
        ///     DrawingBrushesColorsTransparentBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBrushesColorsTransparentBrushKey;

        /// <summary>
        ///     DrawingBrushesUnstarredColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBrushesUnstarredColorKey;

        /// <summary>
        ///     DrawingBrushesUnstarredBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBrushesUnstarredBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsTransparentColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsTransparentColorKey;

        /// <summary>
        ///     DrawingBurshesColorsTransparentBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsTransparentBrushKey;

        /// <summary>
        ///     DrawingBrushesStarredColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBrushesStarredColorKey;

        /// <summary>
        ///     DrawingBrushesStarredBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBrushesStarredBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsAquaBlueColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsAquaBlueColorKey;

        /// <summary>
        ///     DrawingBurshesColorsAquaBlueBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsAquaBlueBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsBlackColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsBlackColorKey;

        /// <summary>
        ///     DrawingBurshesColorsBlackBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsBlackBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsBlueColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsBlueColorKey;

        /// <summary>
        ///     DrawingBurshesColorsBlueBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsBlueBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsBluePurpleColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsBluePurpleColorKey;

        /// <summary>
        ///     DrawingBurshesColorsBluePurpleBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsBluePurpleBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsBrownColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsBrownColorKey;

        /// <summary>
        ///     DrawingBurshesColorsBrownBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsBrownBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsCyanColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsCyanColorKey;

        /// <summary>
        ///     DrawingBurshesColorsCyanBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsCyanBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsDarkBlueColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsDarkBlueColorKey;

        /// <summary>
        ///     DrawingBurshesColorsDarkBlueBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsDarkBlueBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsDarkCyanColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsDarkCyanColorKey;

        /// <summary>
        ///     DrawingBurshesColorsDarkCyanBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsDarkCyanBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsDarkGrayColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsDarkGrayColorKey;

        /// <summary>
        ///     DrawingBurshesColorsDarkGrayBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsDarkGrayBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsDarkGreenColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsDarkGreenColorKey;

        /// <summary>
        ///     DrawingBurshesColorsDarkGreenBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsDarkGreenBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsDarkOrangeColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsDarkOrangeColorKey;

        /// <summary>
        ///     DrawingBurshesColorsDarkOrangeBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsDarkOrangeBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsDarkPurpleColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsDarkPurpleColorKey;

        /// <summary>
        ///     DrawingBurshesColorsDarkPurpleBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsDarkPurpleBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsGrassGreenColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsGrassGreenColorKey;

        /// <summary>
        ///     DrawingBurshesColorsGrassGreenBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsGrassGreenBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsGrayColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsGrayColorKey;

        /// <summary>
        ///     DrawingBurshesColorsGrayBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsGrayBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsGreenColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsGreenColorKey;

        /// <summary>
        ///     DrawingBurshesColorsGreenBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsGreenBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsLightBlueColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightBlueColorKey;

        /// <summary>
        ///     DrawingBurshesColorsLightBlueBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightBlueBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsLightBluePurpleColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightBluePurpleColorKey;

        /// <summary>
        ///     DrawingBurshesColorsLightBluePurpleBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightBluePurpleBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsLightBrownColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightBrownColorKey;

        /// <summary>
        ///     DrawingBurshesColorsLightBrownBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightBrownBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsLightDarkGrayColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightDarkGrayColorKey;

        /// <summary>
        ///     DrawingBurshesColorsLightDarkGrayBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightDarkGrayBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsLightGrayColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightGrayColorKey;

        /// <summary>
        ///     DrawingBurshesColorsLightGrayBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightGrayBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsLightGreenColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightGreenColorKey;

        /// <summary>
        ///     DrawingBurshesColorsLightGreenBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightGreenBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsLightOrangeColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightOrangeColorKey;

        /// <summary>
        ///     DrawingBurshesColorsLightOrangeBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightOrangeBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsLightPurpleColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightPurpleColorKey;

        /// <summary>
        ///     DrawingBurshesColorsLightPurpleBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightPurpleBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsLightRoyalBlueColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightRoyalBlueColorKey;

        /// <summary>
        ///     DrawingBurshesColorsLightRoyalBlueBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsLightRoyalBlueBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsMustardColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsMustardColorKey;

        /// <summary>
        ///     DrawingBurshesColorsMustardBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsMustardBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsMustardDarkColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsMustardDarkColorKey;

        /// <summary>
        ///     DrawingBurshesColorsMustardDarkBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsMustardDarkBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsNavyBlueColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsNavyBlueColorKey;

        /// <summary>
        ///     DrawingBurshesColorsNavyBlueBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsNavyBlueBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsOrangeColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsOrangeColorKey;

        /// <summary>
        ///     DrawingBurshesColorsOrangeBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsOrangeBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsPinkColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsPinkColorKey;

        /// <summary>
        ///     DrawingBurshesColorsPinkBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsPinkBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsPurpleColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsPurpleColorKey;

        /// <summary>
        ///     DrawingBurshesColorsPurpleBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsPurpleBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsRedColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsRedColorKey;

        /// <summary>
        ///     DrawingBurshesColorsRedBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsRedBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsRoyalBlueColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsRoyalBlueColorKey;

        /// <summary>
        ///     DrawingBurshesColorsRoyalBlueBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsRoyalBlueBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsSilverGrayColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsSilverGrayColorKey;

        /// <summary>
        ///     DrawingBurshesColorsSilverGrayBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsSilverGrayBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsTruelBlueColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsTruelBlueColorKey;

        /// <summary>
        ///     DrawingBurshesColorsTruelBlueBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsTruelBlueBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsTwineColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsTwineColorKey;

        /// <summary>
        ///     DrawingBurshesColorsTwineBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsTwineBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsWhiteColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsWhiteColorKey;

        /// <summary>
        ///     DrawingBurshesColorsWhiteBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsWhiteBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsWhiteGrayColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsWhiteGrayColorKey;

        /// <summary>
        ///     DrawingBurshesColorsWhiteGrayBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsWhiteGrayBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsDarkColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsDarkColorKey;

        /// <summary>
        ///     DrawingBurshesColorsDarkBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsDarkBrushKey;

        /// <summary>
        ///     DrawingBurshesColorsYellowColorKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsYellowColorKey;

        /// <summary>
        ///     DrawingBurshesColorsYellowBrushKey
        /// </summary>
        private static ThemeResourceKey _DrawingBurshesColorsYellowBrushKey;
        /// <summary>
        /// Every key in this type is built with this GUID as its category, so a lookup only finds
        /// theme entries filed under the same category, and changing it retargets all 86 keys at
        /// once. It is assigned during type initialization, which completes before any property
        /// body can run.
        /// </summary>
        public static readonly Guid Category = new Guid("bdae9f86-90e0-4f65-86bd-c38d6d5b11d2");

        /// <summary>
        /// On the first read the field is null, so the right side of ?? runs. It builds the key,
        /// the assignment stores it in the field, and the assignment's value is what gets returned.
        /// Later reads return that same instance.
        /// </summary>
        public static ThemeResourceKey DrawingBrushesColorsTransparentColorKey
            => _DrawingBrushesColorsTransparentColorKey ??
               (_DrawingBrushesColorsTransparentColorKey = new ThemeResourceKey(Category,
                   "DrawingBrushesColorsTransparent",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Uses the same name string as the color key just above and differs only in requesting
        /// BackgroundBrush, so both resolve the same themed entry, one as a color and one as a
        /// brush.
        /// </summary>
        public static ThemeResourceKey DrawingBrushesColorsTransparentBrushKey
            => _DrawingBrushesColorsTransparentBrushKey ??
               (_DrawingBrushesColorsTransparentBrushKey = new ThemeResourceKey(Category,
                   "DrawingBrushesColorsTransparent",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// The string DrawingBrushesUnstarred is matched exactly, together with Category and the
        /// key type. Editing the string makes this key refer to a different entry even though the
        /// property name stays the same.
        /// </summary>
        public static ThemeResourceKey DrawingBrushesUnstarredColorKey
            => _DrawingBrushesUnstarredColorKey ??
               (_DrawingBrushesUnstarredColorKey = new ThemeResourceKey(Category,
                   "DrawingBrushesUnstarred",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush half of the Unstarred pair. Its cached instance is never cleared, so every read
        /// returns the same reference for the life of the process.
        /// </summary>
        public static ThemeResourceKey DrawingBrushesUnstarredBrushKey
            => _DrawingBrushesUnstarredBrushKey ??
               (_DrawingBrushesUnstarredBrushKey = new ThemeResourceKey(Category,
                   "DrawingBrushesUnstarred",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Uses the name DrawingBurshesColorsTransparent, a different string from the
        /// DrawingBrushesColorsTransparent used above. The two Transparent pairs are therefore
        /// separate keys and can resolve to separate values.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsTransparentColorKey
            => _DrawingBurshesColorsTransparentColorKey ??
               (_DrawingBurshesColorsTransparentColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsTransparent",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush form of the Bursh-spelled Transparent entry. Choosing this property or
        /// DrawingBrushesColorsTransparentBrushKey decides which of the two names is looked up.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsTransparentBrushKey
            => _DrawingBurshesColorsTransparentBrushKey ??
               (_DrawingBurshesColorsTransparentBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsTransparent",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color form of the Starred entry, the counterpart to the Unstarred pair above. The two
        /// pairs differ only in the name string passed to the key.
        /// </summary>
        public static ThemeResourceKey DrawingBrushesStarredColorKey
            => _DrawingBrushesStarredColorKey ??
               (_DrawingBrushesStarredColorKey = new ThemeResourceKey(Category,
                   "DrawingBrushesStarred",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Returns the brush-typed key for DrawingBrushesStarred. Like every property here, it
        /// takes no arguments and has no side effect beyond filling its own backing field once.
        /// </summary>
        public static ThemeResourceKey DrawingBrushesStarredBrushKey
            => _DrawingBrushesStarredBrushKey ??
               (_DrawingBrushesStarredBrushKey = new ThemeResourceKey(Category,
                   "DrawingBrushesStarred",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Example trace: the first read finds the field null, creates a key with Category,
        /// "DrawingBurshesColorsAquaBlue" and BackgroundColor, stores it and returns it. A second
        /// read skips construction and returns the stored key.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsAquaBlueColorKey
            => _DrawingBurshesColorsAquaBlueColorKey ??
               (_DrawingBurshesColorsAquaBlueColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsAquaBlue",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush counterpart of AquaBlue. It has its own backing field, so reading the color key
        /// does not create this one, and the reverse holds too.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsAquaBlueBrushKey
            => _DrawingBurshesColorsAquaBlueBrushKey ??
               (_DrawingBurshesColorsAquaBlueBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsAquaBlue",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for the Black entry. As with the other Bursh-named keys, the resource name
        /// equals the property name minus the ColorKey suffix.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsBlackColorKey
            => _DrawingBurshesColorsBlackColorKey ??
               (_DrawingBurshesColorsBlackColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsBlack",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for the same Black entry. It is built from an identical category and name, so
        /// the color and the brush stay tied to one themed definition.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsBlackBrushKey
            => _DrawingBurshesColorsBlackBrushKey ??
               (_DrawingBurshesColorsBlackBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsBlack",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Blue color key. Renaming this property would not change the lookup, because only the
        /// string and key type passed to the constructor decide which entry it targets.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsBlueColorKey
            => _DrawingBurshesColorsBlueColorKey ??
               (_DrawingBurshesColorsBlueColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsBlue",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush form of Blue. It is separate from the BluePurple, DarkBlue, LightBlue and other
        /// keys whose names merely contain Blue, because the whole name must match.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsBlueBrushKey
            => _DrawingBurshesColorsBlueBrushKey ??
               (_DrawingBurshesColorsBlueBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsBlue",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for BluePurple. The name is a distinct string from LightBluePurple further
        /// down, so the two never share a value through this type.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsBluePurpleColorKey
            => _DrawingBurshesColorsBluePurpleColorKey ??
               (_DrawingBurshesColorsBluePurpleColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsBluePurple",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for BluePurple, built with BackgroundBrush. Code that needs a Brush rather
        /// than a Color should use this member instead of the color key.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsBluePurpleBrushKey
            => _DrawingBurshesColorsBluePurpleBrushKey ??
               (_DrawingBurshesColorsBluePurpleBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsBluePurple",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for Brown. The backing field is static, so one instance serves every caller in
        /// the process once it has been created.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsBrownColorKey
            => _DrawingBurshesColorsBrownColorKey ??
               (_DrawingBurshesColorsBrownColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsBrown",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for Brown. It is lazily created on first access and never replaced, matching
        /// the color key above.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsBrownBrushKey
            => _DrawingBurshesColorsBrownBrushKey ??
               (_DrawingBurshesColorsBrownBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsBrown",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for Cyan. Its name string is shared with the brush key that follows and
        /// differs from DarkCyan's.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsCyanColorKey
            => _DrawingBurshesColorsCyanColorKey ??
               (_DrawingBurshesColorsCyanColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsCyan",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for Cyan. It differs from the color key only in ThemeResourceKeyType, so both
        /// must keep the same name string to stay a pair.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsCyanBrushKey
            => _DrawingBurshesColorsCyanBrushKey ??
               (_DrawingBurshesColorsCyanBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsCyan",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for DarkBlue. Example: reading it twice constructs one ThemeResourceKey; the
        /// second read finds the field non-null and returns it without calling the constructor.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsDarkBlueColorKey
            => _DrawingBurshesColorsDarkBlueColorKey ??
               (_DrawingBurshesColorsDarkBlueColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsDarkBlue",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for DarkBlue. Nothing else in this type reads or writes its backing field, so
        /// the only way to fill it is this getter.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsDarkBlueBrushKey
            => _DrawingBurshesColorsDarkBlueBrushKey ??
               (_DrawingBurshesColorsDarkBlueBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsDarkBlue",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for DarkCyan. It is a separate entry from Cyan, because the name passed in is
        /// the full "DrawingBurshesColorsDarkCyan" string.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsDarkCyanColorKey
            => _DrawingBurshesColorsDarkCyanColorKey ??
               (_DrawingBurshesColorsDarkCyanColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsDarkCyan",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for DarkCyan. It returns the same cached instance on every read after the
        /// first.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsDarkCyanBrushKey
            => _DrawingBurshesColorsDarkCyanBrushKey ??
               (_DrawingBurshesColorsDarkCyanBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsDarkCyan",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for DarkGray. It differs from LightDarkGray, whose name contains this one's
        /// suffix but is matched as a whole, different string.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsDarkGrayColorKey
            => _DrawingBurshesColorsDarkGrayColorKey ??
               (_DrawingBurshesColorsDarkGrayColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsDarkGray",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for DarkGray, requesting BackgroundBrush under the same category and name as
        /// the color key above.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsDarkGrayBrushKey
            => _DrawingBurshesColorsDarkGrayBrushKey ??
               (_DrawingBurshesColorsDarkGrayBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsDarkGray",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for DarkGreen. Only BackgroundColor and BackgroundBrush key types appear in
        /// this type, so no foreground variants exist for any entry.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsDarkGreenColorKey
            => _DrawingBurshesColorsDarkGreenColorKey ??
               (_DrawingBurshesColorsDarkGreenColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsDarkGreen",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for DarkGreen. Its backing field stays null until this getter first runs, so
        /// merely loading the type builds no keys.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsDarkGreenBrushKey
            => _DrawingBurshesColorsDarkGreenBrushKey ??
               (_DrawingBurshesColorsDarkGreenBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsDarkGreen",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for DarkOrange. It is separate from Orange and LightOrange because each uses
        /// its own full name string.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsDarkOrangeColorKey
            => _DrawingBurshesColorsDarkOrangeColorKey ??
               (_DrawingBurshesColorsDarkOrangeColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsDarkOrange",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for DarkOrange. It pairs with the color key above through the identical name
        /// "DrawingBurshesColorsDarkOrange".
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsDarkOrangeBrushKey
            => _DrawingBurshesColorsDarkOrangeBrushKey ??
               (_DrawingBurshesColorsDarkOrangeBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsDarkOrange",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for DarkPurple. The first read constructs and caches it; every later read is a
        /// field load followed by a non-null check.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsDarkPurpleColorKey
            => _DrawingBurshesColorsDarkPurpleColorKey ??
               (_DrawingBurshesColorsDarkPurpleColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsDarkPurple",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for DarkPurple. Changing either the name or the key type here would make it
        /// stop matching its color partner's entry.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsDarkPurpleBrushKey
            => _DrawingBurshesColorsDarkPurpleBrushKey ??
               (_DrawingBurshesColorsDarkPurpleBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsDarkPurple",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for GrassGreen. It is distinct from Green, DarkGreen and LightGreen, since
        /// lookups compare whole names rather than prefixes or suffixes.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsGrassGreenColorKey
            => _DrawingBurshesColorsGrassGreenColorKey ??
               (_DrawingBurshesColorsGrassGreenColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsGrassGreen",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for GrassGreen. It follows the same cache-on-first-use pattern, with a backing
        /// field of its own.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsGrassGreenBrushKey
            => _DrawingBurshesColorsGrassGreenBrushKey ??
               (_DrawingBurshesColorsGrassGreenBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsGrassGreen",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for Gray. Several other keys include Gray in their names (DarkGray, LightGray,
        /// LightDarkGray, SilverGray, WhiteGray), but each is a separate entry.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsGrayColorKey
            => _DrawingBurshesColorsGrayColorKey ??
               (_DrawingBurshesColorsGrayColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsGray",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for Gray. It shares Category and name with the color key above, so both always
        /// describe the same themed entry.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsGrayBrushKey
            => _DrawingBurshesColorsGrayBrushKey ??
               (_DrawingBurshesColorsGrayBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsGray",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for Green. As a public static property, it can be referenced from anywhere the
        /// type is visible without creating an instance.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsGreenColorKey
            => _DrawingBurshesColorsGreenColorKey ??
               (_DrawingBurshesColorsGreenColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsGreen",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for Green. After the first read the reference is fixed, so callers comparing
        /// keys by reference see a stable value.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsGreenBrushKey
            => _DrawingBurshesColorsGreenBrushKey ??
               (_DrawingBurshesColorsGreenBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsGreen",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for LightBlue. Its name string is separate from LightBluePurple and
        /// LightRoyalBlue despite the shared prefix.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightBlueColorKey
            => _DrawingBurshesColorsLightBlueColorKey ??
               (_DrawingBurshesColorsLightBlueColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightBlue",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for LightBlue. It is built only when first read and then kept in its own
        /// static field.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightBlueBrushKey
            => _DrawingBurshesColorsLightBlueBrushKey ??
               (_DrawingBurshesColorsLightBlueBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightBlue",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for LightBluePurple. The longer name is matched exactly, so it does not fall
        /// back to LightBlue or BluePurple.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightBluePurpleColorKey
            => _DrawingBurshesColorsLightBluePurpleColorKey ??
               (_DrawingBurshesColorsLightBluePurpleColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightBluePurple",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for LightBluePurple, using BackgroundBrush with the same name as its color
        /// partner above.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightBluePurpleBrushKey
            => _DrawingBurshesColorsLightBluePurpleBrushKey ??
               (_DrawingBurshesColorsLightBluePurpleBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightBluePurple",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for LightBrown. It is independent of the Brown pair; the two keys are separate
        /// objects with separate names.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightBrownColorKey
            => _DrawingBurshesColorsLightBrownColorKey ??
               (_DrawingBurshesColorsLightBrownColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightBrown",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for LightBrown. Reading it has no effect on the color key's backing field.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightBrownBrushKey
            => _DrawingBurshesColorsLightBrownBrushKey ??
               (_DrawingBurshesColorsLightBrownBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightBrown",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for LightDarkGray. The name is taken as it stands and is matched whole, so it
        /// is its own entry apart from both LightGray and DarkGray.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightDarkGrayColorKey
            => _DrawingBurshesColorsLightDarkGrayColorKey ??
               (_DrawingBurshesColorsLightDarkGrayColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightDarkGray",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for LightDarkGray. Keep its name identical to the color key's so the pair
        /// continues to point at one entry.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightDarkGrayBrushKey
            => _DrawingBurshesColorsLightDarkGrayBrushKey ??
               (_DrawingBurshesColorsLightDarkGrayBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightDarkGray",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for LightGray. Example trace: with the field null, the getter builds a key
        /// named "DrawingBurshesColorsLightGray" of type BackgroundColor, stores it and returns it.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightGrayColorKey
            => _DrawingBurshesColorsLightGrayColorKey ??
               (_DrawingBurshesColorsLightGrayColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightGray",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for LightGray. It is the BackgroundBrush form of the same category and name as
        /// the color key just above.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightGrayBrushKey
            => _DrawingBurshesColorsLightGrayBrushKey ??
               (_DrawingBurshesColorsLightGrayBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightGray",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for LightGreen. It is created on demand and then reused by every later caller.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightGreenColorKey
            => _DrawingBurshesColorsLightGreenColorKey ??
               (_DrawingBurshesColorsLightGreenColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightGreen",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for LightGreen. The ?? operator ensures the constructor runs only while the
        /// field is still null.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightGreenBrushKey
            => _DrawingBurshesColorsLightGreenBrushKey ??
               (_DrawingBurshesColorsLightGreenBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightGreen",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for LightOrange. It is a separate entry from Orange and DarkOrange because the
        /// full name string differs.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightOrangeColorKey
            => _DrawingBurshesColorsLightOrangeColorKey ??
               (_DrawingBurshesColorsLightOrangeColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightOrange",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for LightOrange. It pairs with the color key above by sharing its exact name.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightOrangeBrushKey
            => _DrawingBurshesColorsLightOrangeBrushKey ??
               (_DrawingBurshesColorsLightOrangeBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightOrange",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for LightPurple. It is distinct from Purple, DarkPurple, BluePurple and
        /// LightBluePurple, each of which supplies its own name.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightPurpleColorKey
            => _DrawingBurshesColorsLightPurpleColorKey ??
               (_DrawingBurshesColorsLightPurpleColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightPurple",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for LightPurple. Like its partner, it stays cached for the rest of the process
        /// once created.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightPurpleBrushKey
            => _DrawingBurshesColorsLightPurpleBrushKey ??
               (_DrawingBurshesColorsLightPurpleBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightPurple",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for LightRoyalBlue. It is separate from RoyalBlue because lookups use the
        /// whole string.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightRoyalBlueColorKey
            => _DrawingBurshesColorsLightRoyalBlueColorKey ??
               (_DrawingBurshesColorsLightRoyalBlueColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightRoyalBlue",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for LightRoyalBlue. It has the same name and category as the color key above
        /// and only the key type differs.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsLightRoyalBlueBrushKey
            => _DrawingBurshesColorsLightRoyalBlueBrushKey ??
               (_DrawingBurshesColorsLightRoyalBlueBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsLightRoyalBlue",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for Mustard. It is distinct from MustardDark below, whose name extends this
        /// one but is a different string.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsMustardColorKey
            => _DrawingBurshesColorsMustardColorKey ??
               (_DrawingBurshesColorsMustardColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsMustard",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for Mustard. Reading it the first time fills only its own backing field,
        /// leaving the color key untouched.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsMustardBrushKey
            => _DrawingBurshesColorsMustardBrushKey ??
               (_DrawingBurshesColorsMustardBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsMustard",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for MustardDark. Here Dark comes after the base name, unlike the Dark-prefixed
        /// keys, and the string is matched exactly as written.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsMustardDarkColorKey
            => _DrawingBurshesColorsMustardDarkColorKey ??
               (_DrawingBurshesColorsMustardDarkColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsMustardDark",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for MustardDark, built from the same name as its color partner with
        /// BackgroundBrush.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsMustardDarkBrushKey
            => _DrawingBurshesColorsMustardDarkBrushKey ??
               (_DrawingBurshesColorsMustardDarkBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsMustardDark",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for NavyBlue. It follows the shared pattern: a null check, construction on
        /// first use, then the cached instance.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsNavyBlueColorKey
            => _DrawingBurshesColorsNavyBlueColorKey ??
               (_DrawingBurshesColorsNavyBlueColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsNavyBlue",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for NavyBlue. It keeps the same name as the color key so the two resolve the
        /// same themed entry.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsNavyBlueBrushKey
            => _DrawingBurshesColorsNavyBlueBrushKey ??
               (_DrawingBurshesColorsNavyBlueBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsNavyBlue",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for Orange. The plain name without a Light or Dark prefix is its own entry in
        /// the category.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsOrangeColorKey
            => _DrawingBurshesColorsOrangeColorKey ??
               (_DrawingBurshesColorsOrangeColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsOrange",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for Orange. After the first read it always returns the identical object.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsOrangeBrushKey
            => _DrawingBurshesColorsOrangeBrushKey ??
               (_DrawingBurshesColorsOrangeBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsOrange",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for Pink. Only the name string and key type distinguish it from its neighbors;
        /// Category is common to every key here.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsPinkColorKey
            => _DrawingBurshesColorsPinkColorKey ??
               (_DrawingBurshesColorsPinkColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsPink",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for Pink, created lazily and stored in a field that nothing else assigns.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsPinkBrushKey
            => _DrawingBurshesColorsPinkBrushKey ??
               (_DrawingBurshesColorsPinkBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsPink",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for Purple. It is independent of the several other keys whose names contain
        /// Purple.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsPurpleColorKey
            => _DrawingBurshesColorsPurpleColorKey ??
               (_DrawingBurshesColorsPurpleColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsPurple",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for Purple. It is the BackgroundBrush partner of the color key above, with an
        /// identical name.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsPurpleBrushKey
            => _DrawingBurshesColorsPurpleBrushKey ??
               (_DrawingBurshesColorsPurpleBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsPurple",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for Red. Example: if two callers read it in sequence, the first builds and
        /// stores the key and the second gets that same reference back.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsRedColorKey
            => _DrawingBurshesColorsRedColorKey ??
               (_DrawingBurshesColorsRedColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsRed",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for Red. It shares category and name with the color key, so switching between
        /// them changes only whether a color or a brush is requested.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsRedBrushKey
            => _DrawingBurshesColorsRedBrushKey ??
               (_DrawingBurshesColorsRedBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsRed",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for RoyalBlue. It is separate from LightRoyalBlue because the two names are
        /// different strings.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsRoyalBlueColorKey
            => _DrawingBurshesColorsRoyalBlueColorKey ??
               (_DrawingBurshesColorsRoyalBlueColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsRoyalBlue",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for RoyalBlue. It is constructed on first access and cached in its own static
        /// field.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsRoyalBlueBrushKey
            => _DrawingBurshesColorsRoyalBlueBrushKey ??
               (_DrawingBurshesColorsRoyalBlueBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsRoyalBlue",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for SilverGray, one of the Gray-named entries. It is matched by its full name
        /// only.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsSilverGrayColorKey
            => _DrawingBurshesColorsSilverGrayColorKey ??
               (_DrawingBurshesColorsSilverGrayColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsSilverGray",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for SilverGray. Keep its name string in step with the color key's so both
        /// target one entry.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsSilverGrayBrushKey
            => _DrawingBurshesColorsSilverGrayBrushKey ??
               (_DrawingBurshesColorsSilverGrayBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsSilverGray",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for TruelBlue. The string passed in is exactly
        /// "DrawingBurshesColorsTruelBlue", and the lookup uses that exact text.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsTruelBlueColorKey
            => _DrawingBurshesColorsTruelBlueColorKey ??
               (_DrawingBurshesColorsTruelBlueColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsTruelBlue",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for TruelBlue, with the same name as the color key above and the
        /// BackgroundBrush type.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsTruelBlueBrushKey
            => _DrawingBurshesColorsTruelBlueBrushKey ??
               (_DrawingBurshesColorsTruelBlueBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsTruelBlue",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for Twine. Like every getter here, it never returns null, because a missing
        /// value is created before it is returned.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsTwineColorKey
            => _DrawingBurshesColorsTwineColorKey ??
               (_DrawingBurshesColorsTwineColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsTwine",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for Twine. It is cached after the first read and reused from then on.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsTwineBrushKey
            => _DrawingBurshesColorsTwineBrushKey ??
               (_DrawingBurshesColorsTwineBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsTwine",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for White. It is separate from WhiteGray below, whose name is a longer,
        /// different string.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsWhiteColorKey
            => _DrawingBurshesColorsWhiteColorKey ??
               (_DrawingBurshesColorsWhiteColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsWhite",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for White. It pairs with the color key above through the shared name and
        /// Category.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsWhiteBrushKey
            => _DrawingBurshesColorsWhiteBrushKey ??
               (_DrawingBurshesColorsWhiteBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsWhite",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for WhiteGray. The whole name is matched, so it resolves independently of both
        /// White and Gray.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsWhiteGrayColorKey
            => _DrawingBurshesColorsWhiteGrayColorKey ??
               (_DrawingBurshesColorsWhiteGrayColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsWhiteGray",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for WhiteGray. Its backing field is filled only by this getter, on its first
        /// call.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsWhiteGrayBrushKey
            => _DrawingBurshesColorsWhiteGrayBrushKey ??
               (_DrawingBurshesColorsWhiteGrayBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsWhiteGray",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for the entry named just DrawingBurshesColorsDark. It is not a prefix of the
        /// DarkBlue, DarkGray and other keys, since lookups match whole names.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsDarkColorKey
            => _DrawingBurshesColorsDarkColorKey ??
               (_DrawingBurshesColorsDarkColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsDark",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for the Dark entry. It has the same name as the color key above and differs
        /// only in requesting BackgroundBrush.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsDarkBrushKey
            => _DrawingBurshesColorsDarkBrushKey ??
               (_DrawingBurshesColorsDarkBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsDark",
                   ThemeResourceKeyType.BackgroundBrush));

        /// <summary>
        /// Color key for Yellow. It follows the same lazy pattern as every other property, with its
        /// own backing field and the shared Category.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsYellowColorKey
            => _DrawingBurshesColorsYellowColorKey ??
               (_DrawingBurshesColorsYellowColorKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsYellow",
                   ThemeResourceKeyType.BackgroundColor));

        /// <summary>
        /// Brush key for Yellow. Once created, it is kept and returned unchanged for every later
        /// read, like the other 85 keys in this type.
        /// </summary>
        public static ThemeResourceKey DrawingBurshesColorsYellowBrushKey
            => _DrawingBurshesColorsYellowBrushKey ??
               (_DrawingBurshesColorsYellowBrushKey = new ThemeResourceKey(Category,
                   "DrawingBurshesColorsYellow",
                   ThemeResourceKeyType.BackgroundBrush));
    }
}
