/*
 * Turns mouse input in an editor view into navigation of the expression visualizations. Each mouse
 * move is packed into a MousePosData and pushed into _mouseMovementSubject. One subscription,
 * throttled to 50 ms and limited to Ctrl+Shift moves, asks each visible view model to navigate to
 * the expression under the mouse; on hosts below major version 12, another, throttled to 150 ms,
 * opens a data tip. Mouse down syncs the active view model's focus flag, and Shift+wheel pages it
 * up or down. Every handler returns at once until _active is set.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Visualizer.DataTip_replacement;
using Microsoft.VisualStudio.Shell;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    class SimplifyMouseNavigation : MouseProcessorBase
    {
        /// <summary>
        /// Checked first by every handler; false until the constructor argument or Activate sets
        /// it, and never cleared here.
        /// </summary>
        bool _active;
        static readonly TimeSpan MouseMovementUpdateDelay = TimeSpan.FromMilliseconds(150);
        private readonly IWpfTextView _view;
        private readonly CompleteExpressionViewModelRepository _simplifyTracker;
        private readonly IRoslynServices _roslyn;
        /// <summary>
        /// Throttle passes on only the last move after a pause, so a continuous drag produces no
        /// calls until the mouse rests.
        /// </summary>
        readonly System.Reactive.Subjects.Subject<MousePosData> _mouseMovementSubject = new System.Reactive.Subjects.Subject<MousePosData>();
        private int _currentDelta;
        private IVsTextView _viewAdapter;
        private readonly IDataTipReplacer _replacementEngine;

        internal SimplifyMouseNavigation(IWpfTextView view, CompleteExpressionViewModelRepository simplifyTracker, IRoslynServices roslyn, IDataTipReplacer replacementEngine, bool active)
        {
            // May be null here; OnGotAggregateFocus retries the lookup, and the mouse handlers
            // return early while it stays null.
            _viewAdapter = VisualStudioServices.VsEditorAdaptersFactoryService.GetViewAdapter(view);

            _view = view;
            _view.GotAggregateFocus += OnGotAggregateFocus;

            _simplifyTracker = simplifyTracker;
            _roslyn = roslyn;
            _replacementEngine = replacementEngine;
            _active = active;
            

            // VS2012 has no DataTip events so we assume that it is just routing
            if (VisualStudioServices.GetVisualStudioVersion().Major < 12)
            {
                // Throttle emits on a timer thread, so ObserveOnDispatcher moves the call back to
                // the dispatcher of the constructing thread before view objects are touched.
                _mouseMovementSubject.Throttle(MouseMovementUpdateDelay).ObserveOnDispatcher().Subscribe(OpenDataTipWorkaroundForVS2012);
            }

            // The navigation flag is captured when the move happens and filtered before
            // throttling; RespondToSimplifyNavigation checks the live modifiers again because the
            // keys may be released within the 50 ms.
            _mouseMovementSubject.Where(e=>e.OnNavigationMode).Throttle(TimeSpan.FromMilliseconds(50)).ObserveOnDispatcher().Subscribe(RespondToSimplifyNavigation);
        }

        public void Activate()
        {
            _active = true;
        }

        private void OnGotAggregateFocus(object sender, EventArgs eventArgs)
        {
            _viewAdapter = _viewAdapter ?? VisualStudioServices.VsEditorAdaptersFactoryService.GetViewAdapter(_view);
        }

        struct MousePosData
        {
            public DebuggerPosition DocPosition { get; set; }
            public Point MousePosition { get; set; }
            public SyntaxTree SyntaxTree { get; set; }
            public bool OnNavigationMode { get; set; }
        }

        private void OpenDataTipWorkaroundForVS2012(MousePosData mouseMove)
        {
            
            if (!_active)
            {
                return;
            }
            try
            {
                var interLineAdormentManager =
                    (InterLineAdornmentManager)
                        _view.Properties.GetProperty(typeof (InterLineAdornmentManager));


                Point mousePosition = mouseMove.MousePosition;

                var textPosition = mouseMove.DocPosition;


                var viewLine = _view.TextViewLines.FirstOrDefault(l => l.GetLineNumberOneBased() == textPosition.Line);
                if (viewLine == null)
                {
                    return;
                }
                // Bottom and TextHeight are in document coordinates while the mouse point is
                // relative to the view, so ViewportTop is subtracted: with Bottom 300, TextHeight
                // 15 and ViewportTop 100, only Y from 185 to 200 passes.
                if (mousePosition.Y < viewLine.Bottom - viewLine.TextHeight - _view.ViewportTop || mousePosition.Y > viewLine.Bottom - _view.ViewportTop)
                {
                    return;
                }
                    // The data tip opens only when the adornment manager lists an adorned line
                    // whose LineNumber equals the document line minus one.
                    if (interLineAdormentManager.GetAdornedLines().Any(l => l.LineNumber == (textPosition.Line - 1)))
                    {
                        _replacementEngine.ShowDataTip(_viewAdapter, textPosition);

                    }
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Mouse", exception);
            }
        }
        
        public override void PreprocessMouseMove(MouseEventArgs e)
        {
            if (!_active)
            {
                return;
            }
            try
            {
                if (_viewAdapter == null)
                {
                    return;
                }

                var mousePosition = e.GetPosition(_view.VisualElement);
                // A null position or a failed parse means nothing is pushed, but the move still
                // reaches the base processor.
                var docPosition = _viewAdapter.GetMousePosition();
                var syntaxTree = _roslyn.ParseCodeFromView(_viewAdapter);
                if (syntaxTree != null && docPosition != null)
                {
                    _mouseMovementSubject.OnNext(new MousePosData()
                                                     {
                                                         DocPosition = docPosition.Value,
                                                         MousePosition = mousePosition,
                                                         SyntaxTree = syntaxTree,
                                                         OnNavigationMode = IsInNavigationMode()
                                                     });
                }

                base.PreprocessMouseMove(e);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Mouse", exception);
            }
        }

        private void RespondToSimplifyNavigation(MousePosData mouseMove)
        {
            if (!_active)
            {
                return;
            }
            var position = mouseMove.SyntaxTree.GetPosition(mouseMove.DocPosition);
            // Re-checks Ctrl+Shift against the live keyboard and skips navigation while
            // HudVisualizationControllerBase reports that one of its controls is being used.
            if (IsInNavigationMode() && !DebuggerShared.Hud.HudVisualizationControllerBase.IsInteractingWithSolvaVexControl())
            {
                foreach (var expressionForDataTip in _simplifyTracker.GetVisibleViewModels())
                {
                    expressionForDataTip.NavigateToExpressionUnderMouse(position);
                }
            }
        }

        /// <summary>
        /// True only for exactly Ctrl+Shift among Alt, Ctrl and Shift: Ctrl+Shift+Alt or Ctrl alone
        /// both give false, and other modifier keys are not considered.
        /// </summary>
        static bool IsInNavigationMode()
        {
            return (Keyboard.Modifiers & (ModifierKeys.Alt | ModifierKeys.Control | ModifierKeys.Shift)) == (ModifierKeys.Control | ModifierKeys.Shift);
        }

        public override void PostprocessMouseDown(MouseButtonEventArgs e)
        {
            if (!_active)
            {
                return;
            }
            try
            {
                if (_simplifyTracker.ActiveVisualizationViewModel != null)
                {
                    var isInteractingWithSolvaVexControl = DebuggerShared.Hud.HudVisualizationControllerBase.IsInteractingWithSolvaVexControl();
                    // Focus is set to whether HudVisualizationControllerBase reports interaction
                    // with its control, and an update is requested only when that value actually
                    // changes.
                    if (_simplifyTracker.ActiveVisualizationViewModel.IsInFocus != isInteractingWithSolvaVexControl)
                    {
                        _simplifyTracker.ActiveVisualizationViewModel.IsInFocus = isInteractingWithSolvaVexControl;
                        _simplifyTracker.RequestUpdate();
                    }
                }
                base.PostprocessMouseDown(e);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Mouse", exception);
            }
        }
        

        public override void PreprocessMouseWheel(MouseWheelEventArgs e)
        {
            if (!_active)
            {
                return;
            }
            try
            {
                if (_viewAdapter == null)
                {
                    return;
                }

                // Only Shift+wheel is intercepted; without Shift the event is left untouched.
                if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
                {
                    return;
                }

                _currentDelta += e.Delta;
                // Integer division truncates toward zero, so with 120-unit notches the first notch
                // gives page 0 and the second (240) gives page 1, leaving 60. Scrolling the other
                // way gives -1 and leaves -60, and each call runs at most one command, whatever
                // the page count.
                var page = _currentDelta / 180;
                var simplifyVm = _simplifyTracker.ActiveVisualizationViewModel;
                if (page != 0 && simplifyVm != null)
                {
                    _currentDelta -= page * 180;
                    if (page < 0)
                    {
                        simplifyVm.GoDownCommand.Execute(null);
                    }
                    else
                    {
                        simplifyVm.GoUpCommand.Execute(null);
                    }
                }
                // The event is marked handled whenever a visualization is active, even when the
                // accumulated delta is below a page, so the editor does not scroll as well.
                if (simplifyVm != null)
                {
                    e.Handled = true;
                }
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Mouse", exception);
            }
        }
    }
}
