/*
 * Places the fluent exception annotation in the editor while debugging. Annotate clears the
 * current targets, looks for the first part flagged with SelectedIndexThrowException and, if there
 * is one, builds a single target from the syntax node at the debugger position. It then hands that
 * one-item set to the base controller. Any HUD update the base controller starts clears
 * everything, so callers must call Annotate again afterwards. The adornment factory finds the part
 * it shows with the same predicate, so the flag must not change between Annotate and view
 * creation.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition;
using DebuggerShared.Hud.InterLine;
using Task = System.Threading.Tasks.Task;


namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    [Export(typeof(IFluentExceptionAnnotator))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExceptionHudController : HudVisualizationControllerBase, IFluentExceptionAnnotator
    {
        private readonly IFluentPartState _fluentPartState;

        [ImportingConstructor]
        public FluentExceptionHudController(
            OpenTextViewCollection openTextViewCollection,
            SafeDebuggerShared.Visualizer.Controller.DebugController debugController,
            IFluentPartState fluentPartState,
            DelayedDispatcherActionRunner delayedActionRunner,
            FluentExceptionFloatingVisualization visualization,
            VisualizationCoordinatorFactory visualizationCoordinatorFactory
            )
            : base(openTextViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            try
            {
                _fluentPartState = fluentPartState;

                // The starred items are looked up under the simple Name of the nested Grouping
                // type.
                Type type = typeof(GALTEZA.EnumerableWrapperExtensions.LookupWrapper<,>.Grouping);
                var starItems = DebuggerShared.ElviRioSettings.Default.GetStarredItemsUniqueIDs(type.Name);
                // An empty collection is seeded with "Key" and "Count", so by default those two
                // members of a grouping are starred; a non-empty collection is left as it is.
                if (!starItems.Any())
                {
                    starItems.Add("Key");
                    starItems.Add("Count");
                }
            }
            catch (Exception e)
            {
                DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public void Annotate()
        {
            // Clearing first means that when no part is flagged, nothing stays on screen.
            ClearAll();
            FluentPart fluentPart = _fluentPartState.Parts.FirstOrDefault(p => p.SelectedIndexThrowException);
            if (fluentPart == null) return;
            VisualizationTarget target = CreateNewVisualizationTarget(fluentPart);
            // The base controller receives exactly one target, so any earlier target is replaced.
            UpdateCurrentTargets(ImmutableHashSet.Create(target));
        }

        protected override void InitiateHudUpdate()
        {
            ClearAll();
        }

        public void ClearAnnotation() => ClearAll();

        private VisualizationTarget CreateNewVisualizationTarget(FluentPart partWithException)
        {
            var parseData = _debugController.GetUpdatedParseData();
            SyntaxNode root = parseData.SyntaxTree.GetRoot();
            // The parse data is refreshed first so the position matches the current tree. With
            // findInsideTrivia and getInnermostNodeForTie both false, the result is the outermost
            // node whose span covers the debugger position.
            SyntaxNode statement = root.FindNode(new Microsoft.CodeAnalysis.Text.TextSpan(parseData.DebuggerPostion, 0), false, false);
            return new VisualizationTarget(statement);
        }
    }
}
