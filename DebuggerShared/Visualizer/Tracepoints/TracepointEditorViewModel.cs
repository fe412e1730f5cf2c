/*
 * Drives the tracepoint editor window and is exported as a MEF part. UpdateViewedBreakpoint loads
 * the breakpoint's message and picks a preview generator. Typed changes to Expression then pass
 * through a throttled Rx pipeline that rebuilds MessagePreview on the UI dispatcher. Approving the
 * edit writes the expression and target settings back through the window controller. Cancelling
 * deletes a breakpoint that was newly created for this edit. Closing drops the generator, so
 * previews come out empty until the next UpdateViewedBreakpoint call.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.UI;
using DebuggerShared.UI.AddSetterBreakpoints;
using DebuggerShared.UI.CodeEditor;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.TracePoints;
using DebuggerShared.Visualizer.TracePoints.Editor;
using DebuggerShared.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Visualizer.Tracepoints
{
    /// <summary>
    /// Shared creation policy gives one instance per container, so the controller subscription and
    /// the preview pipeline built in the constructor exist once and are reused for every breakpoint
    /// edited.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    // ReSharper disable once InconsistentNaming
    public class TracepointEditorViewModel : BreakpointViewModelBase<TracepointInfo>
    {
        #region constants
        /// <summary>
        /// Quiet period after the last Expression change before a preview is computed, so
        /// keystrokes less than 150 ms apart produce a single preview.
        /// </summary>
        private static readonly TimeSpan MessagePreviewUpdateDelay = TimeSpan.FromMilliseconds(150);
        /// <summary>
        /// The name is taken from a lambda so the constructor's filter and the Expression setter
        /// use the same string.
        /// </summary>
        private static readonly string ExpressionPopertyName = Extension_Methods.DotNet_Extensions.GetString.Of(()=>((TracepointEditorViewModel)null).Expression);
        #endregion

        #region members
        private readonly TracepointEditorWindowController _controller;
        private readonly TracepointLexicalScopeAnalyzer _lexicalScopeAnalyzer;
        private readonly EnvDTE90a.Debugger4 _debugger;
        private string _expression;
        private FileLocation _actualLocation;
        /// <summary>
        /// Chosen per breakpoint in UpdateViewedBreakpoint and cleared in OnClosed; while null,
        /// GetMessagePreview returns an empty preview.
        /// </summary>
        private TracepointPreviewGeneratorBase _previewGenerator;
        private RichText _messagePreview;
        private bool _isErrorInCondition;
        private string _conditionErrorText;
        private readonly IRoslynServices _roslyn;
        #endregion

        #region Constructor

        [ImportingConstructor]
        public TracepointEditorViewModel(TracepointEditorWindowController controller, BreakpointLocator breakpointLocator,
                                         TracepointLexicalScopeAnalyzer lexicalScopeAnalyzer, BreakpointOnPropertyHelper helper,
                                         IRoslynServices roslyn, DebuggerShared.Package.INavigationEngine navigationEngine)
            : base(helper, breakpointLocator, navigationEngine)
        {
            // Exceptions are logged without showing the error UI and never leave the constructor,
            // so composing the part does not fail.
            try
            {
                _controller = controller;
                _breakpointLocator = breakpointLocator;
                _lexicalScopeAnalyzer = lexicalScopeAnalyzer;
                _roslyn = roslyn;
                try
                {
                    _controller.CurrentlyEditedBreakpointChanged += OnCurrentlyEditedBreakpointChanged;
                    _debugger = VisualStudioServices.DteDebugger;

                    // Only Expression changes feed the preview; Throttle fires on a timer thread,
                    // so ObserveOnDispatcher moves GetMessagePreview and the MessagePreview
                    // assignment onto the UI thread, and pipeline errors are logged.
                    Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => PropertyChanged += h, h => PropertyChanged -= h)
                        .Where(pattern => pattern.EventArgs.PropertyName == ExpressionPopertyName).Select(pattern => ((TracepointEditorViewModel) pattern.Sender).Expression)
                            .Throttle(MessagePreviewUpdateDelay).ObserveOnDispatcher().Select(GetMessagePreview)
                                .Subscribe(messagePreview => MessagePreview = messagePreview, ErrorNotificationLogger.LogException);
                }
                catch (Exception exception)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(exception.Message, exception);
                }
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exception);
            }
        }
        #endregion

        #region Public Properties
        public string Expression
        {
            get { return _expression; }
            set
            {
                // An equal value returns early, so no PropertyChanged is raised and the throttled
                // preview is not restarted.
                if (value == _expression)
                {
                    return;
                }
                _expression = value;
                RaisePropertyChanged(ExpressionPopertyName);

            }
        }

        /// <summary>
        /// Evaluated on every read, so it follows whether the debugger can evaluate expressions at
        /// that moment.
        /// </summary>
        public bool CanShowIntelliSense => DebuggerShared.Package.VisualizerShared.DebugController.CanEvaluateExpressionsNow();

        public RichText MessagePreview
        {
            get { return _messagePreview; }
            set
            {
                // Static Equals handles a null current or new value, and an equal preview raises
                // no notification.
                if (!Equals(_messagePreview, value))
                {
                    _messagePreview = value;
                    RaisePropertyChanged(Extension_Methods.DotNet_Extensions.GetString.Of(() => MessagePreview));
                }
            }
        }

        private RichText GetMessagePreview(string expression)
        {
            // A string converts to RichText, so with no generator the preview is empty instead of
            // null.
            RichText messagePreview = string.Empty;
            if (_previewGenerator != null)
            {
                messagePreview = _previewGenerator.GetPreviewText(expression);
                foreach (var fragment in messagePreview.Fragments)
                {
                    // Mnemonic support is turned off so underscores in message text show as
                    // written instead of becoming access keys.
                    fragment.SuppressMnemonicsSupport = true;
                }
            }

            return messagePreview;
        }

        public bool IsErrorInCondition
        {
            get
            {
                return _isErrorInCondition;
            }
            set
            {
                // Unlike Expression, there is no equality check here: every assignment raises
                // PropertyChanged.
                _isErrorInCondition = value;
                RaisePropertyChanged("IsErrorInCondition");
            }
        }

        public string ConditionErrorText
        {
            get { return _conditionErrorText; }
            set
            {
                _conditionErrorText = value;
                RaisePropertyChanged("ConditionErrorText");
            }
        }


        protected override void UpdateBreakpointAndClose()
        {
            // The approval is tracked before the confirmation, so it is recorded even when the
            // user declines the setter breakpoint.
            CompositeTelemetryService.Instance.TrackAction(TelemetryAction.FeatureApprovedTracepoint);

            var bp = _controller.CurrentlyEditedBreakpoint;
            var additionalData = (TracepointAdditionalData)bp.AdditionalData;
            // A declined confirmation leaves the breakpoint unchanged, but the window still closes
            // with a true result.
            if (ConfirmCreatingSetterBreakpointIfNonUserCode(bp, additionalData.ClassName))
            {
                UpdateBreakpoint(additionalData);
            }
            OnClosed(true);
        }

        private void UpdateBreakpoint(TracepointAdditionalData additionalData)
        {

            additionalData.BreakpointTargetType = this.SelectedTargetType;
            // True only for a specific-instance target whose kind has the UserCode flag; for
            // example SpecificInstance with UserCode gives true, and AnyInstance gives false.
            additionalData.RemoveOnEnterDesignMode = (SelectedTargetType == BreakpointTargetType.SpecificInstance
                                                      &&
                                                      additionalData.BreakpointKind.HasFlag(BreakpointInfoKind.UserCode));

            _controller.UpdateCurrentlyEditedTracepoint(Expression, additionalData);
        }

        #endregion

        public EditorContentType EditorSpecification => TracepointEditorCSharpType.Instance;

        public override void UpdateViewedBreakpoint(TracepointInfo infoBreakpoint)
        {
            FileLocation actualLocation = infoBreakpoint.ActualLocation;
            // Assumes AdditionalData is a TracepointAdditionalData, since its members are read
            // right below without a null check.
            var additionalData = infoBreakpoint.AdditionalData as TracepointAdditionalData;
            _actualLocation = actualLocation;
            this.IsASetterBreakpoint = additionalData.CanHaveObjectId;//Temporary (at least, until we have full support for all call-types)
            var breakStateData = DebuggerShared.Package.VisualizerShared.DebugController.BreakStateData;
            if (IsASetterBreakpoint)
            {
                // The specific-instance choice is enabled only when an object id is present.
                this.IsSpecificInstanceSelectionEnabled = additionalData.CanHaveObjectId && additionalData.ObjectId != null;
                // An Unknown stored target type falls back to AnyInstance.
                this.SelectedTargetType = additionalData.BreakpointTargetType == BreakpointTargetType.Unknown
                                              ? BreakpointTargetType.AnyInstance
                                              : additionalData.BreakpointTargetType;
                this.ClassName = additionalData.ClassName;
                this.PropertyName = additionalData.PropertyName;
                // Setter breakpoints get a preview generator built from their additional data; all
                // other breakpoints get one built from the source location and the lexical scope
                // analyzer.
                _previewGenerator = new SetterTracepointPreviewGenerator(_debugger, breakStateData, additionalData);
            }
            else
            {
                _previewGenerator = new TracepointPreviewGenerator(_roslyn, _debugger, breakStateData, _lexicalScopeAnalyzer, _actualLocation);
            }
            // Sets the backing field directly and then raises the change itself, so the preview
            // pipeline runs even when the new message equals the previous one.
            this._expression = infoBreakpoint.RawMessage;
            RaisePropertyChanged(ExpressionPopertyName);
            // Bindings re-read MessagePreview now; the preview for the new expression arrives once
            // the throttle delay has passed.
            RaisePropertyChanged(Extension_Methods.DotNet_Extensions.GetString.Of(() => MessagePreview));
        }

        public override BreakpointInfoBase CurrentlyEditedBreakpoint => _controller.CurrentlyEditedBreakpoint;

        protected override void OnCancel()
        {
            // A breakpoint created only for this edit is removed, so cancelling leaves no
            // breakpoint behind.
            if (_controller.IsNewlyCreated)
            {
                _controller.DeleteBreakpoint(_controller.CurrentlyEditedBreakpoint);
            }
            base.OnCancel();
        }

        protected override void OnClosed(bool? result)
        {
            base.OnClosed(result);
            // Runs after the base close; any preview computed after this point is empty.
            this._previewGenerator = null;
        }
    }
}
