/*
 * Forwards debugger and editor events to every imported visualization controller. The constructor
 * stores the controllers and hands them to each coordinator initializer. Start hooks the debug
 * controller's break, run and design mode events and the buffer listener's change event. Each
 * forward calls every controller inside its own try block, so one controller's exception is logged
 * and the rest still get the event. Buffer changes are passed on at once, and again through a
 * debounce timer once edits pause.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using DebuggerShared.Visualizer.Suspendables;
using SolvaVex.Infrastructure.Common.Services;
using EnvDTE;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Visualizer.Controller
{
    /// <summary>
    /// <para> Manager of Visualization controllers, Controllers notification about important events. </para>
    /// Make sure to include this type in the containing Package's ProvideMEFAutoLoadAttribute
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VisualizationControllersManager : IStartable
    {
        /// <summary>
        /// The quiet period before OnBufferChangedDelayed: edits at 0, 200 and 400 ms produce one
        /// delayed call at about 900 ms.
        /// </summary>
        private const int BufferChangedDelayMs = 500;

        private readonly DebugController _debugController;
        private readonly BufferChangedListener _bufferChangedListener;
        private readonly IEnumerable<IVisualizationController> _controllers;

        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher of the thread that created it, here the
        /// thread running the constructor.
        /// </summary>
        private readonly DispatcherTimer _bufferChangedTimer;

        [ImportingConstructor]
        public VisualizationControllersManager(DebugController debugController, 
            BufferChangedListener bufferChangedListener, 
            ExpressionEvaluationCache evaluationCache,
            [ImportMany] IEnumerable<IVisualizationCoordinatorInitializer> visualizationCoordinatorInitializerCollection,
            [ImportMany] IEnumerable<IVisualizationController> controllers)
        {
            // Failures are logged without the error UI instead of escaping MEF composition; any
            // field after the failing step stays unset.
            try
            {
                _debugController = debugController;
                _bufferChangedListener = bufferChangedListener;
                _controllers = controllers;
                _bufferChangedTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(BufferChangedDelayMs) };
                _bufferChangedTimer.Tick += (s, args) =>
                {
                    _bufferChangedTimer.Stop(); // Called only once. Restart explicitly if required.
                    OnBufferChangedDelayed();
                };

                // Every initializer receives the same controller sequence that the manager later
                // notifies.
                foreach (IVisualizationCoordinatorInitializer visualizationCoordinatorInitializer in visualizationCoordinatorInitializerCollection)
                {
                    visualizationCoordinatorInitializer.Initialize(controllers);
                }
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public void Start()
        {
            // Every call adds one more handler to each of the four events, so calling Start twice
            // delivers each event twice.
            _debugController.BreakStateChanged += (s, bs) => OnBreakStateChanged(bs);
            _debugController.EnterRunMode += (s, args) => OnEnterRunMode(args.Reason);
            _debugController.EnterDesignMode += (s, args) => OnEnterDesignMode(args.Reason);
            _bufferChangedListener.BufferChanged += (s, args) => OnBufferChanged(args.FilePath);
        }

        public bool CanWaitForIdle
        {
            get { return false; }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void OnBreakStateChanged(DebuggerBreakStateData state)
        {
            // A new break state cancels any pending delayed buffer notification.
            _bufferChangedTimer.Stop();
            foreach (IVisualizationController controller in _controllers)
            {
                try
                {
                    controller.OnBreakStateChanged(state);
                }
                catch (Exception ex)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("A visualizer threw an exception OnBreakStateChanged.\n" + ex, ex);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void OnEnterDesignMode(dbgEventReason reason)
        {
            // Mode changes leave the timer alone, so a pending delayed buffer notification still
            // fires.
            foreach (IVisualizationController controller in _controllers)
            {
                try
                {
                    controller.OnEnterDesignMode(reason);
                }
                catch (Exception ex)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("A visualizer threw an exception OnEnterDesignMode.\n" + ex, ex);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void OnEnterRunMode(dbgEventReason reason)
        {
            foreach (IVisualizationController controller in _controllers)
            {
                try
                {
                    controller.OnEnterRunMode(reason);
                }
                catch (Exception ex)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("A visualizer threw an exception OnEnterRunMode.\n" + ex, ex);
                }
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void OnBufferChanged(string filePath)
        {
            foreach (IVisualizationController controller in _controllers)
            {
                try
                {
                    controller.OnBufferChanged(filePath);
                }
                catch (Exception ex)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("A visualizer threw an exception OnBufferChanged.\n" + ex, ex);
                }
            }

            // Stop followed by Start restarts the 500 ms interval, so each further change pushes
            // the delayed call back.
            _bufferChangedTimer.Stop();
            _bufferChangedTimer.Start();
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void OnBufferChangedDelayed()
        {
            // Runs on the timer's dispatcher after the Tick handler has stopped the timer, so it
            // fires once per quiet period.
            foreach (IVisualizationController controller in _controllers)
            {
                try
                {
                    controller.OnBufferChangedDelayed();
                }
                catch (Exception ex)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("A visualizer threw an exception OnBufferChangedDelayed.\n" + ex, ex);
                }
            }
        }
    }
}
