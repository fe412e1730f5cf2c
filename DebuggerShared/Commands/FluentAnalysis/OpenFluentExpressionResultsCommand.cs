/*
 * Shows or hides the tool window that holds fluent expression results, depending on whether the
 * part in the command's context is selected. The class is exported both as
 * IFluentPartResultsViewerDispatcher and as itself, with one shared instance. Every show, hide and
 * visibility check goes through GetFluentExpressionResultsViewToolWindow, which subscribes once to
 * each new window's hide event and binds the shared view model as the window's DataContext. Start
 * must run before UI-context changes are tracked: it watches design mode, empty solution and no
 * solution, and when the observer matches, any visible window is hidden. When the window itself
 * raises its hide event, this class raises its own OnHide.
 */
namespace DebuggerShared.Commands.FluentAnalysis
{
    using System;
    using System.ComponentModel.Composition;
    using System.Windows;
    using SolvaVex.Infrastructure.Common.Services;
    using DebuggerShared.Hud.Implementation.FluentAnalysis;
    using DebuggerShared.Services;
    using DebuggerShared.Services.ErrorNotification;
    using SafeDebuggerShared.Services.Telemetries;
    using DebuggerShared.Services.ToolWindows;
    using DebuggerShared.Visualizer.FluentAnalysis;
    using Microsoft.VisualStudio;
    using SolvaVex.Infrastructure.Common.Events;

    [Export(typeof(IFluentPartResultsViewerDispatcher)),
     Export,
     PartCreationPolicy(CreationPolicy.Shared)]
    internal class OpenFluentExpressionResultsCommand : OzCommand<OpenFluentFlowPartContextData>, IFluentPartResultsViewerDispatcher, IStartable
    {
        private readonly FluentExpressionResultsViewModel _fluentExpressionResultsViewModel;
        private VSCmdUiContextObserver _cmdUiContextObserver;
        /// <summary>
        /// Set true by ShowResults and false by HideResult and by the UI-context match handler.
        /// </summary>
        private bool _toolWindowCanBeVisibleFlag;
        /// <summary>
        /// The window instance whose OnHide is already subscribed, so repeated lookups add no
        /// duplicate handlers and a new window instance gets its own subscription.
        /// </summary>
        private FluentExpressionResultsToolWindow _hideSubscribedToolWindow;
        public event EventHandler OnHide;

        [ImportingConstructor]
        public OpenFluentExpressionResultsCommand(FluentExpressionResultsViewModel fluentExpressionResultsViewModel)
        {
            try
            {
                _fluentExpressionResultsViewModel = fluentExpressionResultsViewModel;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
                // Sometimes an exception occurs in the constructor, for some reason we aren't sure yet
            }
        }

        public override TelemetryAction GetTelemetryAction(OpenFluentFlowPartContextData partContext)
        {
            return TelemetryAction.FeatureExploreFluentStatement;
        }

        protected override bool CanExecuteImpl(OpenFluentFlowPartContextData partContext)
        {
            return true;
        }

        protected override void ExecuteImpl(OpenFluentFlowPartContextData partContext)
        {
            if (!CanExecuteImpl(partContext))
            {
                return;
            }

            // A null context, a null part or an unselected part all take the hide branch, because
            // the null-conditional chain yields null and only true counts.
            if (partContext?.Part?.IsSelected == true)
            {
                ((IFluentPartResultsViewerDispatcher) this).ShowResults();
            }
            else
            {
                ((IFluentPartResultsViewerDispatcher) this).HideResult();
            }
        }

        void IFluentPartResultsViewerDispatcher.ShowResults()
        {
            var toolWindow = this.GetFluentExpressionResultsViewToolWindow();

            // The view model is marked active before the frame is shown, and ShowNoActivate shows
            // the window without giving it focus.
            _fluentExpressionResultsViewModel.Active = true;
            toolWindow.WindowFrame.ShowNoActivate();

            _toolWindowCanBeVisibleFlag = true;
        }

        void IFluentPartResultsViewerDispatcher.HideResult()
        {
            var toolWindow = this.GetFluentExpressionResultsViewToolWindow();
            toolWindow.WindowFrame.Hide();

            _toolWindowCanBeVisibleFlag = false;
        }

        bool IFluentPartResultsViewerDispatcher.IsVisible
        {
            get
            {
                var window = this.GetFluentExpressionResultsViewToolWindow();
                // IVsWindowFrame.IsVisible returns an HRESULT, and 0 (S_OK) means visible; a null
                // window or frame gives false.
                return window?.WindowFrame?.IsVisible() == 0;
            }
        }

        private IToolWindowPane<FluentExpressionResultsView> GetFluentExpressionResultsViewToolWindow()
        {
            var toolWindow = ToolWindowFactory.GetToolWindow<FluentExpressionResultsView>() as FluentExpressionResultsToolWindow;

            if (toolWindow != null && !ReferenceEquals(toolWindow, _hideSubscribedToolWindow))
            {
                // The handler passes through CreateWeakHandler together with the lambda that
                // detaches it from this window's OnHide.
                toolWindow.OnHide += this.CreateWeakHandler(new EventHandler(this.ToolWindow_Hide), h => toolWindow.OnHide -= h);
                _hideSubscribedToolWindow = toolWindow;
            }

            // The shared view model is assigned only when the window holds a different
            // DataContext, so repeated lookups leave the binding unchanged.
            if (toolWindow.ContentControl.DataContext != _fluentExpressionResultsViewModel)
            {
                toolWindow.ContentControl.DataContext = _fluentExpressionResultsViewModel;
            }

            return toolWindow;
        }

        private void ToolWindow_Hide(object sender, EventArgs e)
        {
            this.OnHide?.Invoke(this, EventArgs.Empty);
        }

        public bool CanWaitForIdle => true;
        public void Start()
        {
            // Matching any of these three contexts (design mode, empty solution, no solution)
            // calls OnVisualStudioEventMatchToCriteria.
            _cmdUiContextObserver = new VSCmdUiContextObserver(
                                            VSConstants.UICONTEXT_DesignMode, 
                                            VSConstants.UICONTEXT_EmptySolution, 
                                            VSConstants.UICONTEXT_NoSolution);

            _cmdUiContextObserver.OnMatch += this.OnVisualStudioEventMatchToCriteria;
        }

        private void OnVisualStudioEventMatchToCriteria(object sender, EventArgs eventArgs)
        {
            _toolWindowCanBeVisibleFlag = false;
            this.HideToolWindowIfVisible();
        }

        private void HideToolWindowIfVisible()
        {
            // Existence is checked first, so the lookup below runs only for a window that already
            // exists.
            if (!ToolWindowFactory.ToolWindowExists<FluentExpressionResultsToolWindow>())
                return;

            var window = this.GetFluentExpressionResultsViewToolWindow();
            if (window?.WindowFrame?.IsVisible() == 0)
            {
                ((IFluentPartResultsViewerDispatcher) this).HideResult();
            }
        }
    }
}
