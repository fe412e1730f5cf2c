/*
 * Decides when the recursion annotation is shown. The base SimpleHudVisualizationController asks
 * GetNodes for targets, and this yields the debugged code context only while the view model
 * reports recursion. Each change of the view model's IsInRecursion calls Initiate, so the base
 * controller runs again when recursion starts or ends.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Recursion
{
    /// <summary>
    /// Shows the recursion depth beside the debugged method while it is in recursion (depth above 1)
    /// and IsRecursionAnnotationEnabled is on.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class RecursionAnnotationHudController : SimpleHudVisualizationController
    {
        private readonly RecursionAnnotationViewModel _viewModel;

        [ImportingConstructor]
        public RecursionAnnotationHudController(OpenTextViewCollection openTextViewCollection, DebugController debugController, DelayedDispatcherActionRunner delayedActionRunner, RecursionAnnotationVisualization visualization, VisualizationCoordinatorFactory visualizationCoordinatorFactory, RecursionAnnotationViewModel viewModel)
          : base(openTextViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            try
            {
                _viewModel = viewModel;
                // Only IsInRecursion changes call Initiate; changes to the view model's other
                // properties are ignored here.
                _viewModel.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == nameof(RecursionAnnotationViewModel.IsInRecursion))
                        Initiate();
                };
            }
            catch (Exception exp)
            {
                // Logged without the error UI and swallowed, so the constructor completes even if
                // wiring fails.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exp);
            }
        }

        protected override string ShouldBeEnabledSettingName()
        {
            return nameof(ElviRioSettings.IsRecursionAnnotationEnabled);
        }

        protected override IEnumerable<SyntaxNodeOrToken> GetNodes(DebuggerBreakParseData parseData)
        {
            // No recursion, or a null DebuggedCodeContext, yields nothing, so there is no target
            // for the annotation.
            if (_viewModel.IsInRecursion && parseData.DebuggedCodeContext != null)
                yield return parseData.DebuggedCodeContext;
        }
    }
}
