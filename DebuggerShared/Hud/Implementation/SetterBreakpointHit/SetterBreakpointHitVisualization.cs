/*
 * Wires the setter-breakpoint hit annotation together by passing its adornment factory, the open
 * text views and its tagger provider to the InterlineVisualization base; it adds no logic.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Visualizer.StatementsVisualization;


namespace DebuggerShared.Hud.Implementation.SetterBreakpointHit
{

    [Export]
    internal class SetterBreakpointHitVisualization : InterlineVisualization
    {
        [ImportingConstructor]
        public SetterBreakpointHitVisualization(SetterBreakpointAdornmentFactory adornmentFactory, OpenTextViewCollection openTextViewCollection, SetterBreakpointTaggerProvider taggerProvider)
            : base(openTextViewCollection, adornmentFactory, taggerProvider)
        {
        }
    }
}
