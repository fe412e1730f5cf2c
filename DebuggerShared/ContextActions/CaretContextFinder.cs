/*
 * Builds a description of the code under the editor caret and publishes it as ContextCreated once
 * the caret has stayed put for 500 ms. Caret moves and debugger mode changes cancel the pending
 * run, store the newest position and view in shared fields, raise ContextDestroyed and restart the
 * timer. When the timer fires, the stored values are turned into CaretContextData using Roslyn
 * parsing, the semantic model and the debugger's latest parse data. Opening or closing the
 * tracepoint editor, and callers of ForceUpdate, rebuild at once from the stored values. Errors
 * are logged without showing UI.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.QuickActions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.UI.AddSetterBreakpoints;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Tracepoints;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using Microsoft.VisualStudio.TextManager.Interop;
using SafeDebuggerShared.Visualizer.Controller;
using TextSpan = Microsoft.CodeAnalysis.Text.TextSpan;
using VariableDeclaratorSyntax = Microsoft.CodeAnalysis.CSharp.Syntax.VariableDeclaratorSyntax;

namespace DebuggerShared.ContextActions
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class CaretContextFinder
    {
        private readonly DebugController _debugController;
        private readonly IVsProperties _vsProperties;
        private readonly IRoslynServices _roslyn;
        private readonly CompleteExpressionViewModelRepository _simplifyRepo;
        private readonly DelayedActionRunner _actionRunner;
        /// <summary>
        /// Newest caret position and view, written by ScheduleDelayedUpdate and read by the timer
        /// callback and ForceUpdate; the view stays null until the first caret or mode event, so
        /// ForceUpdate does nothing before then.
        /// </summary>
        private DebuggerPosition _lastSeenCaretLocation;
        private IVsTextView _lastSeenCaretView;

        [ImportingConstructor]
        public CaretContextFinder(DebugController debugController, TracepointEditorWindowController controller,
            IVsProperties vsProperties, IRoslynServices roslyn, CompleteExpressionViewModelRepository simplifyRepo)
        {
            try
            {
                _debugController = debugController;
                _vsProperties = vsProperties;
                _roslyn = roslyn;
                _simplifyRepo = simplifyRepo;
                VisualStudioEvents.CaretPositionChanged += OnCaretPositionChanged;
                VisualStudioEvents.DebuggerModeChanged += OnDebuggerModeChanged;
                VisualStudioEvents.PreviewDebuggerEnterDesignMode += OnPreviewEnterDesignMode;
                // One 500 ms runner is reused; ScheduleDelayedUpdate cancels it before each Run,
                // so a burst of caret moves leads to a single update after the caret settles.
                _actionRunner = DelayedActionRunner.Run(TimeSpan.FromMilliseconds(500), OnIntervalPassed);
                controller.EditorClosed += OnEditorClosed;
                controller.EditorOpened += OnEditorOpened;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        private void OnPreviewEnterDesignMode(object sender, DebugModeChangedEventArgs e)
        {
            try
            {
                // Drops any scheduled update and tells subscribers to remove whatever the last
                // context produced.
                _actionRunner.Cancel();
                ContextDestroyed(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("caret", ex);
            }
        }

        private void OnEditorClosed(object sender, BreakpointEditorChangedEventArgs<TracepointInfo> breakpointEditorChangedEventArgs)
        {
            ForceUpdate();
        }

        private void OnEditorOpened(object sender, EventArgs eventArgs)
        {
            ForceUpdate();
        }

        /// <summary>
        /// Both events start with an empty delegate, so they can be raised without a null check
        /// even when nobody subscribes.
        /// </summary>
        public event EventHandler<CaretContextChangedEventArgs> ContextCreated = delegate { };
        public event EventHandler<EventArgs> ContextDestroyed = delegate { };

        private void OnIntervalPassed()
        {
            // The update is skipped when context actions are turned off in settings or when the
            // stored view is no longer the active code view, so a caret left in another window
            // produces no context.
            if (_lastSeenCaretView != null && ElviRioSettings.Default.IsContextActionsEnabled &&
                _lastSeenCaretView == VisualStudioServices.VsTextManager.GetActiveCodeView())
            {
                UpdateContext(_lastSeenCaretLocation, _lastSeenCaretView);
            }
        }

        private void OnCaretPositionChanged(object sender, CaretPositionEventArgs e)
        {
            ScheduleDelayedUpdate(e.NewPosition, e.View);
        }

        private void ScheduleDelayedUpdate(DebuggerPosition caretPosition, IVsTextView caretView)
        {
            // The pending run is cancelled before the position is overwritten, and
            // ContextDestroyed is raised at once, so old actions disappear during the 500 ms wait
            // rather than after it.
            _actionRunner.Cancel();
            _lastSeenCaretLocation = caretPosition;
            _lastSeenCaretView = caretView;
            ContextDestroyed(this, EventArgs.Empty);
            _actionRunner.Run();
        }

        private void OnDebuggerModeChanged(object sender, DebugModeChangedEventArgs e)
        {
            var view = VisualStudioServices.VsTextManager.GetActiveCodeView();
            if (view != null)
            {
                // Uses the start of the current selection as the caret position, so a mode change
                // re-evaluates the context even when the caret has not moved.
                var caretPosition = view.GetSelection().GetBeginLocation();
                ScheduleDelayedUpdate(caretPosition, view);
            }
        }

        private void UpdateContext(DebuggerPosition caretPos, IVsTextView view)
        {
            try
            {
                var debuggerBreakParseData = _debugController.GetUpdatedParseData();
                UpdateBasedOnCaretPosition(debuggerBreakParseData, caretPos, view);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in UpdateContext", ex);
            }
        }

        /// <summary>
        /// Rebuilds synchronously from the stored position, skipping the delay, the settings check
        /// and the active-view check that the timer path applies.
        /// </summary>
        public void ForceUpdate()
        {
            if (_lastSeenCaretView != null)
            {
                UpdateContext(_lastSeenCaretLocation, _lastSeenCaretView);
            }
        }

        private void UpdateBasedOnCaretPosition(DebuggerBreakParseData parseData, DebuggerPosition caretPos, IVsTextView view)
        {
            var document = _roslyn.ParseCodeFromView(view);
            var linePosition = new LinePosition(caretPos.Line - 1, caretPos.Column - 1);

            if (document != null)
            {
                // No context is built or raised while the simplify view is open.
                if (!_simplifyRepo.IsSimplifyOpen())
                {
                    int caretPosition = document.GetPosition(linePosition);
                    var node = document.GetRoot().FindNodeWithoutTrivia(new TextSpan(caretPosition, 0));
                    var expression = CompleteExpressionFinder.GetCompleteExpressionAt(document, caretPosition);

                    CaretContextData data = new CaretContextData
                    {
                        VisualStudioVersion = _vsProperties.Version,
                        Mode = VisualStudioServices.DteDebugger.CurrentMode,
                        CaretLocation = caretPos,
                        CurrentFileFullPath = view.GetFullPath(),
                        CurrentFileSyntaxTree = document,
                        NodeUnderCaret = node,
                        ExpressionUnderCaret = expression,
                        SemanticModel = _roslyn.GetSemanticModel(document),
                        ExpressionText = ExpressionUnderCaretObtainHelper.GetExpressionText(document, caretPosition, expression)
                    };
                    if (node != null)
                    {
                        data.IsInsideExecutableBlock = IsInsideExecutableBlock(node);
                    }

                    // Debugger-specific fields are filled only when the debugger's parse data
                    // belongs to the same file as the editor document; otherwise they keep their
                    // defaults.
                    if (parseData != null && document.FilePath.IsSameFileName(parseData.SyntaxTree.FilePath))
                    {
                        // True only when a next statement exists and the caret lies within its
                        // code range.
                        data.CaretOnCurrentInstruction = parseData.NextStatementToExecute != null &&
                                                         caretPos.IsInside(parseData.NextStatementToExecute.GetCodeRange());
                        data.CaretInDebuggedContext = parseData.IsInsideDebuggedContext(caretPos);
                        data.DebuggerPosition = parseData.DebuggerPostion;
                        data.SymbolsAvailableAtDebuggerPosition = parseData.SymbolsAvailableAtDebuggerPosition;
                    }

                    if (data.SemanticModel != null)
                    {
                        if (data.ExpressionUnderCaret != null)
                        {
                            data.SymbolUnderCaret = data.SemanticModel.GetSymbolInfo(data.ExpressionUnderCaret).Symbol;
                            data.SymbolTypeUnderCaret = data.SemanticModel.GetTypeInfo(data.ExpressionUnderCaret).Type;
                        }

                        // A declarator or parameter under the caret overrides the symbol and type
                        // taken from the expression, because these checks run afterwards; here the
                        // type comes from the declared symbol instead of GetTypeInfo.
                        if (node is VariableDeclaratorSyntax declarator)
                        {
                            data.SymbolUnderCaret = data.SemanticModel.GetDeclaredSymbol(declarator);
                            data.SymbolTypeUnderCaret = data.SymbolUnderCaret.GetTypeSymbol();
                        }

                        if (node is ParameterSyntax param)
                        {
                            data.SymbolUnderCaret = data.SemanticModel.GetDeclaredSymbol(param);
                            data.SymbolTypeUnderCaret = data.SymbolUnderCaret.GetTypeSymbol();
                        }

                    }

                    // Taken from the helper's current selection, not from the view passed in, and
                    // stored with whitespace normalized.
                    data.TextSelection =
                        CodeFormattingHelper.GetWhitespaceNormalizedCode(ExpressionUnderCaretObtainHelper.GetSelection());
                    ContextCreated(this, new CaretContextChangedEventArgs(data));
                }
            }
        }

        /// <summary>
        /// Walks from the node up through its ancestors, stepping out of trivia, and is true when
        /// any of them is an executable context.
        /// </summary>
        static bool IsInsideExecutableBlock(SyntaxNode node)
        {
            return node.AncestorsAndSelf(true).Any(n => n.IsExecutableContext());
        }
    }
}
