/*
 * Registers a tagger provider for primary code documents that produces inter-line adornment tags;
 * it is exported both as IViewTaggerProvider and under its own type.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;
using InterLineAdornmentTag = DebuggerShared.Hud.InterLine.InterLineAdornmentTag;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    /// <summary>
    /// The inter-line tags that hold the counters under LINQ operators.
    /// </summary>
    [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [TagType(typeof(InterLineAdornmentTag))]
    [ContentType("code")]
    internal class FluentExpressionPartAdornmentTaggerProvider : InterLineHudTaggerProvider
    {
        /// <summary>
        /// Passed to the base constructor as this provider's key.
        /// </summary>
        private const string Key = "FluentExpressionPart";

        public FluentExpressionPartAdornmentTaggerProvider() : base(Key)
        {
        }
    }
}
