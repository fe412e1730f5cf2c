/*
 * Provides the shared lifecycle for controllers that choose which syntax nodes a HUD visualization
 * marks while debugging. Debugger mode changes, buffer edits and setting changes either clear
 * everything or call Initiate, which runs the subclass's InitiateHudUpdate only while IsEnabled
 * holds. UpdateCurrentTargets claims the nodes with a coordinator, keeps those it may visualize
 * and redraws only the difference from the previous set. DelayedDispatcherActionRunner runs
 * actions once after a delay and can drop any still pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using EnvDTE;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.Infrastructure.Common.UI.Utils;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud
{
    public abstract class HudVisualizationControllerBase : IVisualizationController
    {
        protected readonly DebugController _debugController;
        protected readonly IHudVisualization _visualization;
        readonly IVisualizationCoordinator _visualizationCoordinator;
        /// <summary>
        /// Targets currently shown; the set is always replaced by a new one, never modified in
        /// place.
        /// </summary>
        ImmutableHashSet<VisualizationTarget> _targets = ImmutableHashSet<VisualizationTarget>.Empty;
        /// <summary>
        /// Releases this controller's coordinator claims. It starts as a dummy so ClearAll and
        /// UpdateCurrentTargets can dispose it unconditionally.
        /// </summary>
        IDisposable _accupiedNodes = Disposable.Dummy;

        protected HudVisualizationControllerBase(OpenTextViewCollection textViewCollection, DebugController debugController, DelayedDispatcherActionRunner delayedActionRunner, IHudVisualization visualization, IVisualizationCoordinator visualizationCoordinator)
        {
            // Failures are logged as a critical load failure instead of thrown, which leaves any
            // field set after the failing step null.
            try
            {
                textViewCollection.ViewCreated += OnTextViewCreated;
                _debugController = debugController;
                _visualization = visualization;
                _visualizationCoordinator = visualizationCoordinator;

                RegisterToSettingsChanged();
            }
            catch (Exception e)
            {
                var exception = new SolvaVexCriticalLoadFailureException("Exception in HudVisualizationControllerBase constructor", e);
                ErrorNotificationLogger.LogException(exception);
            }
        }

        protected abstract void InitiateHudUpdate();

        protected bool IsEnabled
        {
            get
            {
                var settingName = ShouldBeEnabledSettingName();
                // No setting name means always enabled; otherwise the named boolean setting
                // decides.
                return settingName == null||(bool)ElviRioSettings.Default[settingName];
            }
        }

        protected IVisualizationCoordinator VisualizationCoordinator => _visualizationCoordinator;

        internal ImmutableHashSet<VisualizationTarget> Targets
        {
            get { return _targets; }
            private set
            {
                _targets = value;
            }
        }

        public virtual void OnBreakStateChanged(DebuggerBreakStateData newState)
        {
            Initiate();
        }

        public void OnEnterDesignMode(dbgEventReason reason)
        {
            ClearAll();
            AfterEnterDesignMode(reason);
        }

        protected virtual void AfterEnterDesignMode(dbgEventReason reason)
        {
        }

        public void OnEnterRunMode(dbgEventReason reason)
        {
            // Stepping keeps the current HUD on screen; any other resume clears it.
            if (reason != dbgEventReason.dbgEventReasonStep)
            {
                ClearAll();
            }
        }

        public void OnBufferChanged(string filePath)
        {
            // Clears for any buffer, whatever filePath names. OnBufferChangedDelayed rebuilds
            // afterwards, and only while debugging.
            ClearAll();
        }

        public virtual void OnBufferChangedDelayed()
        {
            if (IsEnabled && IsDebugging())
            {
                Initiate();
            }
        }

        public void ClearAll()
        {
            // With no targets held there is nothing to clear, so the visualization and the claims
            // are left alone.
            if (_targets.IsEmpty)
                return;

            _targets = ImmutableHashSet<VisualizationTarget>.Empty;
            _visualization.ClearAll();
            _accupiedNodes.Dispose();
        }

        protected VisualizationTarget CreateTarget(SyntaxNodeOrToken node) => new VisualizationTarget(node,
            GetTextBounds(node));

        protected void UpdateCurrentTargets(ImmutableHashSet<VisualizationTarget> newTargets)
        {
            // Previous claims are released before new ones are taken. Every new target is claimed,
            // including any that CanVisualize then rejects. Only the difference is drawn: old
            // {A,B} with valid {B,C} clears A, visualizes C and leaves B as it is.
            if (IsEnabled)
            {
                _accupiedNodes.Dispose();

                _accupiedNodes = Disposable.Combine(newTargets.Select(t =>
                    _visualizationCoordinator.MarkAsVisualized(this, t.SyntaxNodeOrToken.AsNode())).ToArray());

                var validTargets = ImmutableHashSet.ToImmutableHashSet(from t in newTargets
                                                                       where _visualizationCoordinator.CanVisualize(this, t.SyntaxNodeOrToken.AsNode())
                                                                       select t);

                _visualization.Clear(Targets.Except(validTargets));
                _visualization.Visualize(validTargets.Except(Targets));

                Targets = validTargets;
            }
            else
                Targets = newTargets;

            // Raised whether or not anything was drawn. When disabled, the targets are only
            // stored, without claims or drawing.
            OnHudUpdated();
        }

        protected virtual TextSpan GetTextBounds(SyntaxNodeOrToken n) => n.Span;

        protected virtual string ShouldBeEnabledSettingName()
        {
            return null;
        }

        protected void Initiate()
        {
            if (IsEnabled)
            {
                // Any exception from the subclass is logged without a notification and the HUD is
                // cleared, so no half-updated targets stay on screen.
                try
                {
                    InitiateHudUpdate();
                }
                catch (Exception e)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("HUD failed", e);
                    ClearAll();
                }
            }
        }

        static bool IsDebugging() => VisualStudioServices.DteDebugger.CurrentMode != dbgDebugMode.dbgDesignMode;

        protected virtual void OnTextViewCreated(object sender, TextViewCreatedEventArgs args)
        {
            var fileName = args.TextView.GetFileName();

            if (fileName == null)
                return;

            // Targets already held for the file just opened are drawn in the new view; views
            // without a file name were skipped above.
            var affectedTargets = _targets.Where(t => t.SyntaxNodeOrToken.SyntaxTree.FilePath.IsSameFileName(fileName)).ToImmutableHashSet();

            if (affectedTargets.Any())
                _visualization.Visualize(affectedTargets);
        }

        void RegisterToSettingsChanged()
        {
            Action<ElviRioSettings, PropertyChangedEventArgs> handler = (s, args) =>
                    {
                        // A change to SimplifyBoxesShouldBeAboveLine or to this controller's
                        // enable setting clears and rebuilds; the rebuild draws nothing if the
                        // controller is now disabled. When ShouldBeEnabledSettingName returns
                        // null, a notification with a null property name also matches.
                        if (args.PropertyName == nameof(ElviRioSettings.SimplifyBoxesShouldBeAboveLine) || args.PropertyName == ShouldBeEnabledSettingName())
                        {
                            ClearAll();
                            Initiate();
                        }
                    };

            ElviRioSettings.Default.PropertyChanged += (s, args) => handler.Invoke((ElviRioSettings)s,
                args);
        }

        public event EventHandler HudUpdated;

        protected void OnHudUpdated()
        {
            HudUpdated?.Invoke(this, EventArgs.Empty);
        }

        public bool IsControllingInterlineVisualization => _visualization is InterlineVisualization;

        /// <summary>
        /// Walks up from the element under the mouse and from the keyboard focus. An element counts
        /// when its type is defined in this same assembly.
        /// </summary>
        public static bool IsInteractingWithSolvaVexControl() =>
            (Mouse.DirectlyOver as DependencyObject).GetSelfAndParents().Any(IsSolvaVexUIControl)
            ||
           (Keyboard.FocusedElement as DependencyObject).GetSelfAndParents().Any(IsSolvaVexUIControl);

        private static bool IsSolvaVexUIControl(DependencyObject e) => e != null && e.GetType().Assembly == Assembly.GetExecutingAssembly();
    }



    /// <summary>
    /// NonShared gives each importer its own instance, so ClearPendingActions only cancels actions
    /// queued on that instance.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class DelayedDispatcherActionRunner
    {
        private readonly Dictionary<DispatcherTimer, EventHandler> _actions = new Dictionary<DispatcherTimer, EventHandler>();

        public void QueueAction(TimeSpan delay, Action action)
        {
            var timer = new DispatcherTimer { Interval = delay };
            // Runs on the first tick only: the timer is stopped, unhooked and removed before the
            // action runs, so even a throwing action leaves no entry behind. Each call gets its
            // own timer, so two calls with the same delay both run.
            EventHandler eventHandler = (s, e) =>
            {
                timer.IsEnabled = false;
                timer.Tick -= _actions[timer];
                _actions.Remove(timer);
                action();
            };

            _actions[timer] = eventHandler;
            timer.Tick += eventHandler;
            timer.Start();
        }


        public void ClearPendingActions()
        {
            // Stops and unhooks every pending timer so none of their actions runs.
            foreach (var action in _actions)
            {
                action.Key.IsEnabled = false;
                action.Key.Tick -= action.Value;
            }
            _actions.Clear();
        }
    }

}
