/*
 * Supplies WPF images for debug values, Roslyn symbols, attribute flags and custom expressions,
 * and builds completions carrying a symbol's glyph. The version-specific variant lets a caller
 * pick the implementation that matches the running Visual Studio version.
 */
using System;
using System.Windows.Controls;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.Language.Intellisense;

namespace DebuggerShared.Visualizer.Glyph
{
    public interface IGlyphProvider
    {
        Image DefaultGlyph { get; }

        Image GetGlyph(DebugValue value);

        Image GetGlyph(ISymbol symbol);

        Image GetGlyph(enum_DBG_ATTRIB_FLAGS flags);

        Image GetCustomExpressionImage();

        Completion CreateCompletionWithGlyph(ISymbol symbol);
    }

    public interface IGlyphProviderVSSpecific:IGlyphProvider
    {
        bool SupportsVisualStudioVersion(Version version);
    }
}
