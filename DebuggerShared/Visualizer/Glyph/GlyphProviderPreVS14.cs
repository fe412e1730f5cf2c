/*
 * Supplies glyph images for symbols, debugger attribute flags and debug values, for Visual Studio
 * versions below 14. Each image source comes from the injected IGlyphService and is wrapped in a
 * new Image on every call. The exception is DefaultGlyph, which is created once and then reused.
 * When no type member matches a debug value, the default field glyph is used instead.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using ProfilingServerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Services.ErrorNotification;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.Language.Intellisense;
using DTE = EnvDTE.DTE;


namespace DebuggerShared.Visualizer.Glyph
{
    [Export(typeof(IGlyphProviderVSSpecific))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class GlyphProviderPreVS14 : IGlyphProviderVSSpecific
    {
        private readonly IGlyphService _glyphService;
        private Image _defaultGlyph;

        [ImportingConstructor]
        public GlyphProviderPreVS14(IGlyphService glyphService)
        {
            try
            {
                _glyphService = glyphService;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public bool SupportsVisualStudioVersion(System.Version version)
        {
            // Accepts any version whose major number is below 14, so 12.0 is accepted and 14.0 is
            // not.
            return version.Major < 14;
        }

        private Image GetImage(IDataValue value)
        {
            // Uses the value's own glyph when the value provides one and returns non-null, and
            // falls back to the default glyph otherwise.
            return (value as IDataValueGlyphProvider)?.GetGlyph(this) ?? DefaultGlyph;
        }

        public Image GetGlyph(ISymbol symbol)
        {
            // PreVS14 doesn't use ImageSource. Instead we should use an Image with it's intrinsic Source.
            return new Image() { Source = _glyphService.GetGlyph(symbol) };
        }

        public Image GetGlyph(enum_DBG_ATTRIB_FLAGS flags)
        {
            // PreVS14 doesn't use ImageSource. Instead we should use an Image with it's intrinsic Source.
            return new Image() { Source = _glyphService.GetGlyph(flags) };
        }

        public Image GetCustomExpressionImage()
        {
            return new Image() { Source = _glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupMethod, StandardGlyphItem.GlyphItemPublic) };
        }

        public Completion CreateCompletionWithGlyph(ISymbol symbol)
        {
            // Only the icon of the completion is set here.
            var completion = new Completion();
            completion.IconSource = _glyphService.GetGlyph(symbol);
            return completion;
        }


        /// <summary>
        /// Created on first read and cached, so every caller gets the same Image instance.
        /// </summary>
        public Image DefaultGlyph => _defaultGlyph ?? (_defaultGlyph = new Image() { Source = _glyphService.GetGlyph(StandardGlyphGroup.GlyphGroupField, StandardGlyphItem.GlyphItemPublic) });

        public Image GetGlyph(DebugValue value)
        {
            var parent = value.Parent;
            // A value with no parent, or a parent whose declared type cannot be resolved, ends up
            // with the default glyph.
            var containingType = parent?.GetDeclaredType();

            // Matches the member by its name against the value's display name, and takes the first
            // match if several members share that name.
            var prop = containingType?.GetMembers().FirstOrDefault(m => m.Name == value.DisplayName);
            return prop == null ? DefaultGlyph : new Image() { Source = _glyphService.GetGlyph(prop) };
        }
    }
}
