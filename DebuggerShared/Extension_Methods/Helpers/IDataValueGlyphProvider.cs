/*
 * Contract returning an Image glyph, given an IGlyphProvider to use for it.
 */
using System.Windows.Controls;
using DebuggerShared.Visualizer.Glyph;

namespace DebuggerShared.Extension_Methods.Helpers
{
    public interface IDataValueGlyphProvider
    {
        Image GetGlyph(IGlyphProvider glyphProvider);
    }
}
