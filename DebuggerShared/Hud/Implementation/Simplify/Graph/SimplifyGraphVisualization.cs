/*
 * Joins the graph adornment factory and manager factory with the open text views into one shared
 * floating visualization.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Hud.Floating;
using DebuggerShared.Services;

namespace DebuggerShared.Hud.Implementation.Simplify.Graph
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class SimplifyGraphVisualization : FloatingVisualization
    {
        [ImportingConstructor]
        public SimplifyGraphVisualization(
            OpenTextViewCollection openTextViewCollection,
            SimplifyGraphAdornmentFactory adornmentFactory,
            SimplifyGraphAdornmentManagerFactory adornmentManagerFactory)
            : base(openTextViewCollection, adornmentFactory, adornmentManagerFactory)
        {
        }

        /// <summary>
        /// Places the graph to the right of its target, centred.
        /// </summary>
        protected override FloatingPositioning FloatingPositioning => FloatingPositioning.RightCentered;
    }
}
