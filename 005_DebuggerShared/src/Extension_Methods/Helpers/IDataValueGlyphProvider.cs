/*
 * Contract returning an Image glyph, given an IGlyphProvider to use for it.
 */
using System.Windows.Controls;
using DebuggerShared.Visualizer.Glyph;
using SolvaVex.Infrastructure.Common.DataValue;

namespace DebuggerShared.Extension_Methods.Helpers
{
    public interface IDataValueGlyphProvider
    {
        Image GetGlyph(IGlyphProvider glyphProvider);
    }
}
