/*
 * Exports the tagger provider that produces InterLineAdornmentTags for parameter annotations in
 * primary code document views; the tagging work is in InterLineHudTaggerProvider, which this class
 * only gives its key.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using DebuggerShared.Hud.InterLine;
using InterLineAdornmentTag = DebuggerShared.Hud.InterLine.InterLineAdornmentTag;

namespace DebuggerShared.Hud.Implementation.Identifier.Parameter
{
    [Export(typeof(IViewTaggerProvider))]
    [Export]
    [ContentType("code")]
    [TagType(typeof(InterLineAdornmentTag))]
    [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
    internal class ParameterHudVisualizationTaggerProvider : InterLineHudTaggerProvider
    {
        /// <summary>
        /// The name passed to the base provider for this tagger.
        /// </summary>
        private const string Key = "ParameterHudTagger";

        public ParameterHudVisualizationTaggerProvider()
            : base(Key)
        {
        }
    }
}
