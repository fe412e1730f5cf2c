/*
 * WPF code-behind for the pinned-values panel. It re-evaluates the watch controls it contains when
 * asked to, and if the panel is hidden it defers that work until the panel becomes visible again.
 * The _refreshRequired flag carries a deferred request from NotifyRefreshRequired to the
 * visibility handler. Keyboard focus entering or leaving the panel starts or stops _thief, and
 * when a debugging session ends the view model's values are turned into placeholders.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.WatchTree.UI;

namespace DebuggerShared.Visualizer.Pinned.Control
{
    /// <summary>
    /// Interaction logic for PinnedControl.xaml
    /// </summary>
    public partial class PinnedControl
    {
        private readonly SolvaVex.Infrastructure.Common.UI.KeystrokeThief _thief;
        /// <summary>
        /// Set when a refresh is requested while the panel is hidden. It is cleared only after a
        /// queued re-evaluation has reloaded every child, so an early return or an exception leaves
        /// it set for the next time the panel is shown.
        /// </summary>
        private bool _refreshRequired;
        private readonly PinnedViewModel _viewModel;

        public PinnedControl(PinnedViewModel viewModel)
        {
            // _thief is created before InitializeComponent, so it already exists if focus arrives
            // while the XAML is loading.
            _thief =
                new SolvaVex.Infrastructure.Common.UI.KeystrokeThief(VisualStudioServices.OleComponentManager);
            InitializeComponent();
            DataContext = viewModel;
            ThemingHack.SetUnthemedScrollbars(this);
            // Hidden panels do not re-evaluate, so becoming visible is the moment when pending
            // work is replayed.
            IsVisibleChanged += OnIsVisibleChanged;
            _viewModel = viewModel;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs args)
        {
            // NewValue is true when the control has just become visible; a plain visibility change
            // with nothing pending does nothing.
            if ((bool) args.NewValue && _refreshRequired)
            {
                ReevaluatePinnedValues();
            }
        }

        public void NotifyRefreshRequired()
        {
            // A visible panel refreshes at once; a hidden one only records the request, so
            // repeated requests while hidden lead to a single re-evaluation later.
            if (IsVisible)
            {
                ReevaluatePinnedValues();
            }
            else
            {
                _refreshRequired = true;
            }
        }

        private void ReevaluatePinnedValues()
        {
            // When the debugger cannot evaluate expressions, this returns without queuing anything
            // and without touching _refreshRequired.
            if (!VisualizerShared.DebugController.CanEvaluateExpressionsNow())
                return;

            // The work is queued at Input priority on the UI thread rather than run inline, so it
            // executes after the current call returns.
            Dispatcher.BeginInvoke(DispatcherPriority.Input,
                new Action(() =>
                           {
                               try
                               {
                                   // Finds every GenericWatchControl in this panel's visual tree
                                   // and skips any whose Model is null.
                                   var children = SolvaVex.Infrastructure.Common.UI.Utils.VisualTreeHelpers
                                                      .FindVisualChildren<GenericWatchControl>(this, true)
                                                      .Where(gwc => gwc.Model != null);
                                   // If any child is in serialization mode, the whole batch is
                                   // skipped; no child is reloaded and the flag stays set.
                                   if (children.Any(gwc => gwc.Model.IsInSerializationMode))
                                   {
                                       return;
                                   }
                                   foreach (
                                       GenericWatchControl child in children)
                                   {
                                       //Can be null after disconnecting
                                       child.Model.ReevaluateVariablesAndReload(false);
                                   }
                                   _refreshRequired = false;
                               }
                               catch (Exception ex)
                               {
                                   // Failures are logged without showing the error UI, and
                                   // _refreshRequired is left unchanged.
                                   ErrorNotificationLogger
                                                    .LogErrorWithoutShowingErrorNotificationUI(
                                                        "Could not updated pinned tips", ex);
                               }
                           }));
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // IsKeyboardFocusWithin is checked together with IsStealing, so StartStealing is
            // called at most once while focus stays inside the panel.
            if (IsKeyboardFocusWithin && (!_thief.IsStealing))
            {
                _thief.StartStealing();
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            // Any loss of keyboard focus stops stealing if it is running.
            if (_thief.IsStealing)
            {
                _thief.StopStealing();
            }
        }

        private void PinnedControl_OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the routed event handled stops the right-button-up from bubbling further up
            // the element tree.
            e.Handled = true;
        }

        public void OnDebuggingSessionEnded()
        {
            _viewModel.TurnValuesToPlaceholders();
        }
    }
}
