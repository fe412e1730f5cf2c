/*
 * Shows a hover highlight on one fluent part at a time through the base HUD controller. Highlight
 * clears everything, remembers the part and pushes its target. ClearAnnotation forgets the part
 * and clears. A theme change uses the remembered part to draw the same highlight again, while any
 * HUD update from the base class drops it. For a part at operation index 0, the whole syntax node
 * becomes the target instead of the part's own name-and-parameters target.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Suspendables;
using SolvaVex.Infrastructure.Common.Events;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis.Hover
{
    /// <summary>
    /// Exported as its own type and as IHighlightColorizer with a shared policy, so both imports
    /// reach the one remembered part.
    /// </summary>
    [Export]
    [Export(typeof(IHighlightColorizer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExpressionHoverController : HudVisualizationControllerBase, IHighlightColorizer
    {
        /// <summary>
        /// The last part passed to Highlight, or null after ClearAnnotation. OnThemeChanged reads
        /// it to redraw.
        /// </summary>
        private FluentPart _lastPartToHighlight;
        [ImportingConstructor]
        public FluentExpressionHoverController(OpenTextViewCollection textViewCollection, DebugController debugController, DelayedDispatcherActionRunner delayedActionRunner, FluentExpressionHoverVisualization selectedexpressionColorVisualization, IThemingManager themingManager, VisualizationCoordinatorFactory visualizationCoordinatorFactory) 
            : base(textViewCollection, debugController, delayedActionRunner, selectedexpressionColorVisualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            try
            {
                themingManager.ThemeChanged += OnThemeChanged;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }
        public void Highlight(FluentPart partToHighlight)
        {
            ClearAll();
            _lastPartToHighlight = partToHighlight;
            HighlightInternal(_lastPartToHighlight);
        }

        public void ClearAnnotation()
        {
            _lastPartToHighlight = null;
            ClearAll();
        }

        /// <summary>
        /// A HUD update from the base class removes the hover highlight and forgets the part
        /// instead of recomputing it.
        /// </summary>
        protected override void InitiateHudUpdate()
        {
            ClearAnnotation();
        }

        /// <summary>
        /// Draws the remembered part again after clearing. With a null part, everything simply
        /// stays cleared.
        /// </summary>
        private void OnThemeChanged(object? sender, ThemeChangedEventArgs e)
        {
            ClearAll();
            HighlightInternal(_lastPartToHighlight);
        }

        private void HighlightInternal(FluentPart partToHighlight)
        {
            // A null part yields an empty sequence, so UpdateCurrentTargets receives an empty set.
            var enumerable = (partToHighlight?.Yield() ?? Enumerable.Empty<FluentPart>()).Select(p =>
            {
                if (p.OperationIndex == 0)
                {
                    // For the index-0 part the target is widened to the whole node. If
                    // SyntaxNodeOrToken holds a token, AsNode returns null and the part's own
                    // target is used instead.
                    var node = p.InvocationNameAndParametersVisualizationTarget.SyntaxNodeOrToken.AsNode();
                    if (node != null)
                    {
                        return new VisualizationTarget(node);
                    }
                }

                return p.InvocationNameAndParametersVisualizationTarget;
            });
            
            var updatedTargets = System.Collections.Immutable.ImmutableHashSet.ToImmutableHashSet(enumerable);

            UpdateCurrentTargets(updatedTargets);
        }
    }
}
