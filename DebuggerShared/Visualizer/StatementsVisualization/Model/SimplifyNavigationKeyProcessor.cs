/*
 * Handles keyboard input in a text view for the expression visualizations. Key-down events go into
 * _keySubject, are cut into 50 ms windows, and only the last key of each window is kept. If Alt
 * was held, the repository shows numeric shortcuts, and the neighbours of the active visualization
 * get ▲/▼ prefixes. A 200 ms dispatcher timer and loss of focus hide the shortcuts once Alt is up.
 * Escape and the arrow keys act on the active view model directly, and closing the view detaches
 * the handlers, the timer and the subscription.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text.Editor;
using Subject = System.Reactive.Subjects.Subject<System.Windows.Input.KeyEventArgs>;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    internal class SimplifyNavigationKeyProcessor : KeyProcessor
    {
        static readonly TimeSpan KeyUpdateDelay = TimeSpan.FromMilliseconds(50);
        private readonly IWpfTextView _wpfTextView;
        private readonly CompleteExpressionViewModelRepository _repository;
        private readonly System.Windows.Threading.DispatcherTimer _keyUpdateTimer;
        private readonly IDisposable _observation;
        readonly Subject _keySubject=new Subject();
        public SimplifyNavigationKeyProcessor(IWpfTextView wpfTextView, CompleteExpressionViewModelRepository repository)
        {
            _wpfTextView = wpfTextView;
            _repository = repository;
            _wpfTextView.LostAggregateFocus += OnLostAggregateFocus;
            _wpfTextView.Closed += OnTextViewClosed;
            // Each window closes when a fresh 50 ms interval first ticks. LastOrDefaultAsync
            // yields the window's last key, or null when the window was empty, and the null check
            // drops empty windows, so a burst of key repeats gives at most one call per window.
            _observation=_keySubject.Window(()=>Observable.Interval(KeyUpdateDelay))
                                    .SelectMany(x=>x.LastOrDefaultAsync())
                                    .Where(x=>x!=null)
                                    .ObserveOnDispatcher()
                                    .Subscribe(ShowSimplifyNumbers);
            // Polls every 200 ms at Input priority on the view's dispatcher, so the shortcuts are
            // hidden from the live key state whichever key events arrived.
            _keyUpdateTimer = new System.Windows.Threading.DispatcherTimer(TimeSpan.FromMilliseconds(200), System.Windows.Threading.DispatcherPriority.Input, OnCheckKeyState, _wpfTextView.VisualElement.Dispatcher);
            _keyUpdateTimer.Start();
        }

        private void OnTextViewClosed(object sender, EventArgs e)
        {
            try
            {
                // Detaches everything the constructor attached: both view events, the timer tick
                // and the Rx subscription.
                _wpfTextView.Closed -= OnTextViewClosed;
                _wpfTextView.LostAggregateFocus -= OnLostAggregateFocus;
                _keyUpdateTimer.Tick -= OnCheckKeyState;
                _keyUpdateTimer.Stop();
                _observation.Dispose();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("OnTextViewClosed", exception);
            }
        }

        private void OnCheckKeyState(object sender, EventArgs e)
        {
            // Both Alt keys must be up; while either one is held, the shortcuts stay visible.
            if (Keyboard.IsKeyUp(Key.LeftAlt) && Keyboard.IsKeyUp(Key.RightAlt))
            {
                _repository.UpdateNumericShortcuts(false);
            }
        }

        private CompleteExpressionViewModel FindShownVMInTheSameSameLine(System.Collections.Generic.IEnumerable<CompleteExpressionViewModel> viewModels, CompleteExpressionViewModel vm)
        {
            // Picks the first model whose expression starts on the same line as vm and already has
            // a shortcut; vm itself qualifies only if it has one, and null comes back when none
            // does.
            return viewModels.FirstOrDefault(model => model.ExpressionBeingVisualized.GetStartLocation().Line == vm.ExpressionBeingVisualized.GetStartLocation().Line && model.NumericShortcut!=null);
        }

        

        public void OnLostAggregateFocus(object sender, EventArgs e)
        {
            _repository.UpdateNumericShortcuts(false);
        }

        /// <summary>
        /// True, so the key handlers are called even for events that another handler already marked
        /// handled.
        /// </summary>
        public override bool IsInterestedInHandledEvents
        {
            get { return true; }
        }

        public override void KeyUp(KeyEventArgs args)
        {
            try
            {
                HandleIt(args);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("", exception);
            }
        }

        

        public override void PreviewKeyUp(KeyEventArgs args)
        {
            try
            {
                HandleIt(args);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("", exception);
            }
        }

        public override void PreviewKeyDown(KeyEventArgs args)
        {
            try
            {
                _keySubject.OnNext(args);
                HandleIt(args);

            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("", exception);
            }
        }

        void HandleIt(KeyEventArgs args)
        {


            // Only key-down events act; KeyUp and PreviewKeyUp pass key-up events here, and those
            // return at this point.
            if (args.IsUp)
            {
                return;
            }
            var simplifyVM = _repository.ActiveVisualizationViewModel;
            if (simplifyVM != null)
            {
                // Escape toggles expansion whether or not the visualization has focus; the arrow
                // keys act only while it is in focus.
                if (args.Key == Key.Escape)
                {
                    simplifyVM.ToggleExpandedCommand.Execute(null);
                }
                else if (simplifyVM.IsInFocus)
                {
                    // The event is marked handled only for arrow keys, so all other keys still
                    // reach the editor.
                    args.Handled = NavigateWithinStatement(args, simplifyVM);
                }
            }
        }

        private void ShowSimplifyNumbers(KeyEventArgs args)
        {
            if (IsAltHeld(args))
            {

                HandleAltPerssed(args);
            }
        }

        private void HandleAltPerssed(KeyEventArgs args)
        {
            // The neighbours are decorated after UpdateNumericShortcuts(true), so the prefixes are
            // added to whatever shortcuts that call left.
            args.Handled = true;
            _repository.UpdateNumericShortcuts(true);
            if (_repository.ActiveVisualizationViewModel != null)
            {
                UpdatePredecessorAndSuccessor();
            }
        }

        private void UpdatePredecessorAndSuccessor()
        {
            var activeVisualizationViewModel = _repository.ActiveVisualizationViewModel;
            if (activeVisualizationViewModel == null)
            {
                return;
            }
            // Neighbours are searched among the visible view models, skipping any that are
            // disabled or have no initialized expression data.
            var predecessorVM = _repository.GetVisibleViewModels().GetPredecessor(activeVisualizationViewModel, vm => vm.IsEnabled && vm.IsExpressionDataInitialized);
            if (predecessorVM != null)
            {
                // A neighbour without its own shortcut is replaced by a model on the same line
                // that has one; if there is none, nothing is marked.
                if (predecessorVM.NumericShortcut == null)
                {
                    predecessorVM = FindShownVMInTheSameSameLine(_repository.GetVisibleViewModels(), predecessorVM);
                }
                if (predecessorVM != null)
                {
                    // A shortcut "3" becomes "▲ 3"; if the predecessor and the successor resolve
                    // to the same model, it ends up as "▼ ▲ 3".
                    predecessorVM.NumericShortcut = "▲ " + predecessorVM.NumericShortcut;
                }
            }
            var successorVM = _repository.GetVisibleViewModels().GetSuccessor(activeVisualizationViewModel, vm => vm.IsEnabled && vm.IsExpressionDataInitialized);
            if (successorVM != null)
            {
                if (successorVM.NumericShortcut == null)
                {
                    successorVM = FindShownVMInTheSameSameLine(_repository.GetVisibleViewModels(), successorVM);
                }
                if (successorVM != null)
                {
                    successorVM.NumericShortcut = "▼ " + successorVM.NumericShortcut;
                }
            }
        }

        /// <summary>
        /// Returns true for the four arrow keys after running the matching command, and false for
        /// any other key.
        /// </summary>
        private bool NavigateWithinStatement(KeyEventArgs args, CompleteExpressionViewModel simplifyVM)
        {
            switch (args.Key)
            {
                case Key.Up:
                    ExecuteNavigationCommand(simplifyVM.GoUpCommand);
                    return true;
                case Key.Down:
                    ExecuteNavigationCommand(simplifyVM.GoDownCommand);
                    return true;
                case Key.Left:
                    ExecuteNavigationCommand(simplifyVM.GoLeftCommand);
                    return true;
                case Key.Right:
                    ExecuteNavigationCommand(simplifyVM.GoRightCommand);
                    return true;
                default:
                    return false;
            }
        }

        private static bool IsAltAndControlTheOnlyModifiersHeld(KeyEventArgs args)
        {
            // Logs the three checks before returning; true only when Alt and Ctrl are down and
            // Shift is not.
            SolvaVex.Infrastructure.Common.Services.Logger.SolvaVex.Info($"Is it {IsAltHeld(args)} && {IsCtrlHeld(args)} && {!IsShiftHeld(args)}");
            return IsAltHeld(args) && IsCtrlHeld(args) && !IsShiftHeld(args);
        }

        private static bool IsAltHeld(KeyEventArgs args)
        {
            // Reads the keyboard state carried by the event and accepts either the left or the
            // right key.
            return args.KeyboardDevice.IsKeyDown(Key.LeftAlt) || args.KeyboardDevice.IsKeyDown(Key.RightAlt);
        }

        private static bool IsShiftHeld(KeyEventArgs args)
        {
            return args.KeyboardDevice.IsKeyDown(Key.LeftShift) || args.KeyboardDevice.IsKeyDown(Key.RightShift);
        }

        private static bool IsCtrlHeld(KeyEventArgs args)
        {
            return args.KeyboardDevice.IsKeyDown(Key.LeftCtrl) || args.KeyboardDevice.IsKeyDown(Key.RightCtrl);
        }

        private void ExecuteNavigationCommand(ICommand command)
        {
            command.Execute(null);
            // Each keyboard navigation step adds one to a usage counter in the settings object;
            // the settings are not saved here.
            ElviRioSettings.Default.UsedKeyboardToNavigateSimplifyCount++;
        }
    }
}
