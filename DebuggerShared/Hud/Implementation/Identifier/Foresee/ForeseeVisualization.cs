/*
 * Binds the Foresee adornment factory and tagger provider to the open text views through the base
 * interline visualization, for import by ForeseeHudController.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;

namespace DebuggerShared.Hud.Implementation.Identifier.Foresee
{

    [Export]
    internal class ForeseeVisualization : InterlineVisualization
    {
        [ImportingConstructor]
        public ForeseeVisualization(ForeseeAdornmentFactory adornmentFactory, OpenTextViewCollection openTextViewCollection,ForeseeHudVisualizationTaggerProvider taggerProvider)
            : base(openTextViewCollection, adornmentFactory, taggerProvider)
        {
        }

    }
}
