/*
 * Gives UI code the active Visual Studio theme and its colors and fonts. Callers read CurrentTheme
 * and subscribe to ThemeChanged to redraw when the theme switches. Colors are looked up by item
 * name and returned as nullable, so a caller needs its own fallback when the name is not found.
 * Font size and family take no item name.
 */
using System;
using System.Windows.Media;

namespace DebuggerShared.Themes
{
    public interface IThemingManager
    {
        /// <summary>
        /// Gets the current theme.
        /// </summary>
        VsTheme CurrentTheme { get; }

        /// <summary>
        /// Occurs when theme has changed
        /// </summary>
        event EventHandler<ThemeChangedEventArgs> ThemeChanged;

        /// <summary>
        /// Gets the item's background.
        /// </summary>
        /// <param name="coloredItem">The colored item.</param>
        /// <returns>A Color representing the item's background or null if not found</returns>
        Color? GetVisualStudioItemBackground(string coloredItem);

        /// <summary>
        /// Gets the item's foreground.
        /// </summary>
        /// <param name="coloredItem">The colored item.</param>
        /// <returns>A Color representing the item's foreground or null if not found</returns>
        Color? GetVisualStudioItemForeground(string coloredItem);

        /// <summary>
        /// Gets the item's font size.
        /// </summary>
        short GetVisualStudioItemFontSize();

        /// <summary>
        /// Gets the item's font family.
        /// </summary>
        string GetVisualStudioItemFontFamily();
    }
}
