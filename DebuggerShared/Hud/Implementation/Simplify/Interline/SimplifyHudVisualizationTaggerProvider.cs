/*
 * Exports an inter-line adornment tagger provider for code in primary document views, keyed
 * SimplifyTaggerProvider, via the shared InterLineHudTaggerProvider base.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;
using InterLineAdornmentTag = DebuggerShared.Hud.InterLine.InterLineAdornmentTag;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.Simplify.Interline
{
    [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [TagType(typeof(InterLineAdornmentTag))]
    [ContentType("code")]
    class SimplifyHudVisualizationTaggerProvider : InterLineHudTaggerProvider
    {
        private const string Key = "SimplifyTaggerProvider";
        /// <summary>
        /// No ImportingConstructor is given, so MEF uses this parameterless one.
        /// </summary>
        public SimplifyHudVisualizationTaggerProvider() : base(Key)
        {
        }
    }
}
