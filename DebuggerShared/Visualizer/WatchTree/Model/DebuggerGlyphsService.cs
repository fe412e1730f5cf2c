/*
 * Supplies the icons shown beside watch tree nodes and symbols by delegating to an imported glyph
 * provider. A custom expression node gets a dedicated image. Any other node uses its first shown
 * value, which chooses its own glyph when it implements IDataValueGlyphProvider and otherwise gets
 * the provider's default glyph. One shared MEF instance serves both the class export and the
 * interface export.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using DebuggerShared;
using DebuggerShared.Visualizer.Glyph;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Themes;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DebuggerGlyphsService : IDebuggerGlyphsService
    {
        private readonly IGlyphProvider _glyphProvider;
        private readonly IThemingManager _themingManager;

        [ImportingConstructor]
        public DebuggerGlyphsService(IGlyphProvider glyphProvider, IThemingManager themingManager)
        {
            try
            {
                _glyphProvider = glyphProvider;
                _themingManager = themingManager;
            }
            catch (global::System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// Exports this same shared instance under the interface contract, so importers of
        /// IDebuggerGlyphsService get this object and not a second one.
        /// </summary>
        [Export]
        public IDebuggerGlyphsService ExportAsIDebuggerGlyphService => this;

        public Image GetImage(WatchTreeNode node)
        {
            // A node that is not a custom expression must show at least one value, because First
            // throws on an empty sequence.
            return node.IsCustomExpressionNode
                       ? GetCustomExpressionImage()
                       : GetImage(node.GetValuesShownInNode().First());
        }

        public Image GetImage(ISymbol forSymbol)
        {
            return _glyphProvider.GetGlyph(forSymbol);
        }

        private Image GetImage(IDataValue value)
        {
            var provider = value as IDataValueGlyphProvider;
            return provider != null ? 
                provider.GetGlyph(_glyphProvider) :
                _glyphProvider.DefaultGlyph;
        }

        private Image GetCustomExpressionImage()
        {
            return _glyphProvider.GetCustomExpressionImage();
        }
    }
}
