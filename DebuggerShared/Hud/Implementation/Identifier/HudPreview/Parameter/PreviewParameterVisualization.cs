/*
 * Exports an interline visualization for preview parameters that takes all its behavior from
 * InterlineVisualization, set up with the preview parameter adornment factory and tagger provider.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;

namespace DebuggerShared.Hud.Implementation.Identifier.HudPreview.Parameter
{
    [Export]
    internal class PreviewParameterVisualization : InterlineVisualization
    {
        [ImportingConstructor]
        public PreviewParameterVisualization(PreviewParameterAdornmentFactory adornmentFactory, OpenTextViewCollection openTextViewCollection, PreviewParameterHudVisualizationTaggerProvider taggerProvider)
            : base(openTextViewCollection, adornmentFactory, taggerProvider)
        {
        }
    }
}
