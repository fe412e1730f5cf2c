/*
 * Highlights identifiers in the debugger HUD preview file. HUD option changes and a return to
 * design mode both run the same refresh, which calls ClearAll and then Initiate. When
 * InitiateHudUpdate runs with the preview tab open, it parses the preview file. It then takes
 * every identifier inside the file's first if statement and passes them to UpdateCurrentTargets.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Dialogs.Options;
using DebuggerShared.Visualizer.Suspendables;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Hud.Implementation.Identifier.HudPreview.Colorizer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PreviewSimplifyColorizerController : HudVisualizationControllerBase
    {
        /// <summary>
        /// Supplies parsed syntax trees for the preview file and is assigned once in the
        /// constructor.
        /// </summary>
        private readonly IRoslynServices _roslyn;


        [ImportingConstructor]
        public PreviewSimplifyColorizerController(OpenTextViewCollection textViewCollection,
                                                  DebugController debugController,
                                                  DelayedDispatcherActionRunner delayedActionRunner,
                                                  PreviewSimplifyColorizerVisualization visualization,
                                                  IThemingManager themingManager,
                                                  VisualizationCoordinatorFactory visualizationCoordinatorFactory,
                                                  IRoslynServices roslyn)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            try
            {
                _roslyn = roslyn;
                try
                {
                    // Option changes are throttled by 120 ms, so a burst of edits within that
                    // window causes one refresh after the last edit. They are delivered on the
                    // dispatcher so the redraw runs on the UI thread. A failure here is only
                    // logged.
                    Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => HudOptionsViewModel.HudOptions.PropertyChanged += h,
                                                                                                       h => HudOptionsViewModel.HudOptions.PropertyChanged -= h).Throttle(TimeSpan.FromMilliseconds(120)).ObserveOnDispatcher().Subscribe(pattern => HudOptions_PropertyChanged(this, pattern.EventArgs));
                }
                catch (Exception ex)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(ex.Message, ex);
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        private void HudOptions_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateVisualization();
        }

        protected override void AfterEnterDesignMode(dbgEventReason reason)
        {
            UpdateVisualization();
        }

        private void UpdateVisualization()
        {
            // Clearing first removes highlights from the previous parse, so only the targets found
            // by the next pass remain.
            ClearAll();
            Initiate();
        }

        protected override void InitiateHudUpdate()
        {
            // While the preview tab is closed, the current targets are left as they are.
            if (!HudOptionPreviewViewModel.PreviewTabIsOpened)
            {
                return;
            }
            UpdateCurrentTargets(GetTargets());
        }

        protected ImmutableHashSet<VisualizationTarget> GetTargets()
        {
            return GetParameterNodes().Select(s => new VisualizationTarget(s)).ToImmutableHashSet();
        }

        private System.Collections.Generic.IEnumerable<SyntaxNode> GetParameterNodes()
        {
            var filePath = HudOptionPreviewViewModel.PreviewFileFullName;
            // With no preview file selected there are no targets, and the file system is not
            // touched.
            if(string.IsNullOrWhiteSpace(filePath))
            {
                return Enumerable.Empty<SyntaxNode>();
            }
            // When the Roslyn service returns null, the file is read and parsed directly, and the
            // path is kept on the tree.
            var tree = _roslyn.ParseCodeFromFile(filePath) ?? CSharpSyntaxTree.ParseText(File.ReadAllText(filePath),path: filePath);
            // Only the first if statement in document order is used, and every identifier inside
            // it, in the condition and the body alike, becomes a target. For example, if
            // (thisIsTrue) Foo(); gives thisIsTrue and Foo.
            return tree.GetRoot().DescendantNodes().OfType<IfStatementSyntax>().First().DescendantNodes().OfType<IdentifierNameSyntax>();
        }
    }
}
