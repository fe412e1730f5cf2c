/*
 * Registers the editor tagger provider that produces InterLineAdornmentTag tags for code in
 * primary document views. Exporting it under its own type as well lets ForeseeVisualization import
 * it directly.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using DebuggerShared.Hud.InterLine;
using InterLineAdornmentTag = DebuggerShared.Hud.InterLine.InterLineAdornmentTag;

namespace DebuggerShared.Hud.Implementation.Identifier.Foresee
{
    [Export(typeof(IViewTaggerProvider))]
    [Export]
    [ContentType("code")]
    [TagType(typeof(InterLineAdornmentTag))]
    [TextViewRole(PredefinedTextViewRoles.PrimaryDocument)]
    internal class ForeseeHudVisualizationTaggerProvider : InterLineHudTaggerProvider
    {
        /// <summary>
        /// Passed to the base as this tagger's key.
        /// </summary>
        private const string Key = "ForeseeHudTagger";

        public ForeseeHudVisualizationTaggerProvider()
            : base(Key)
        {
        }
    }
}
