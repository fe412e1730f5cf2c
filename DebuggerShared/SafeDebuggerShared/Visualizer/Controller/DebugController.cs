/*
 * Tracks the Visual Studio debugger's state for the visualizer as a single shared MEF part. The
 * constructor subscribes to debugger events. From then on, break mode moves the current break
 * state to the previous slot and rebuilds the current one with its parse data. Run mode clears the
 * current state, and design mode also clears the previous state and the loaded-process map.
 * Processes are recorded by id as they load. Capability checks and engine queries look them up
 * there by the DTE's current process id.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using EnvDTE;
using JetBrains.Annotations;
using Microsoft.VisualStudio.PlatformUI;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller.ModuleResolver;
using static SolvaVex.Infrastructure.Common.Consts;
using SolvaVex.Infrastructure.Common.Services;

namespace SafeDebuggerShared.Visualizer.Controller {
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class DebugController {
		/// <summary>
		/// Maps process id to its wrapper. It is filled on process load and emptied on design mode,
		/// and writes happen under lock(this).
		/// </summary>
		readonly Dictionary<int, DebugProcess> _loadedProcesses;

		[ImportingConstructor]
		public DebugController(ICurrentStackFrameFinder currentStackFrameFinder, IDebugVisualizerService debugVisualizerService,
			DebuggerShared.Visualizer.BreakStateDataBuilder breakStateBuilder, DebuggerShared.Visualizer.ParseDataBuilder parseDataBuilder) {
			// Errors are logged rather than thrown so MEF still gets an instance. Fields assigned
			// after a failing step stay null.
			try {
				_loadedProcesses = new Dictionary<int, DebugProcess> ();
				_breakStateBuilder = breakStateBuilder;
				_parseDataBuilder = parseDataBuilder;
				CurrentStackFrameFinder = currentStackFrameFinder;
				DebugVisualizerService = debugVisualizerService;
				SubscribeToVSEvents ();
			} catch (Exception e) {
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI ("Error in MEF ctor", e);
			}
		}

		public event EventHandler ExpressionReevaluationRequired;

		public ICurrentStackFrameFinder CurrentStackFrameFinder { get; private set; }

		void SubscribeToVSEvents() {
			VisualStudioEvents.DebuggerContextChanged += (a, b) => OnDebuggerContextChanged ();
			// The state is preserved before the rebuild, so PreservePreviousBreakState still sees
			// the state held until now as current and moves it to _previousBreakState.
			VisualStudioEvents.DebuggerEnterBreakMode += (a, b) => {
				PreservePreviousBreakState ();
				OnDebuggerContextChanged ();
			};
			VisualStudioEvents.DebuggerEnterDesignMode += DebuggerEvents_OnEnterDesignMode;
			VisualStudioEvents.DebuggerEnterRunMode += DebuggerEvents_DebuggerEnterRunMode;
			VisualStudioEvents.DebuggerModeChanged += DebuggerEvents_OnModeChanged;
			VisualStudioEvents.DebuggerProcessLoaded += DebuggerEvents_ProcessLoaded;
			VisualStudioEvents.DebuggerExpressionsDirty += DebuggerEvents_ExpressionsDirty;
		}

		void DebuggerEvents_ExpressionsDirty(object sender, ExpressionsDirtyEventArgs e) {
			// Mode transitions are skipped here, since entering break mode already raises
			// ExpressionReevaluationRequired through RecreateBreakStateData.
			if (e.CausedByModeTransition)
				return;
			ExpressionReevaluationRequired.RaiseEvent (this, EventArgs.Empty);
		}

		public bool CanEvaluateExpressionsNow() {
			// Both are set only when a break state could be built, and both are cleared on run and
			// design mode.
			return _currentBreakState != null && _currentParseData != null;
		}

		DebuggerBreakStateData _currentBreakState;
		DebuggerBreakParseData _currentParseData;

		public DebuggerBreakStateData BreakStateData { get { return _currentBreakState; } }
		public bool CurrentStateReachedBySteppingOut { get; private set; }

		/// <summary>
		/// This is true until the first break after a session starts preserves a state.
		/// OnDebuggingSessionEnded resets it.
		/// </summary>
		public bool IsFirstBreakStateSinceStartedDebugging { get { return _previousBreakState == null; } }

		/// <summary>
		/// The empty default handlers let these events be invoked directly without a null check.
		/// </summary>
		public event EventHandler<DebuggerBreakStateData> BreakStateChanged = (a, b) => { };
		public event EventHandler<DebugModeChangedEventArgs> EnterRunMode = (a, b) => { };
		public event EventHandler<DebugModeChangedEventArgs> EnterDesignMode = (a, b) => { };

		DebuggerBreakStateData _previousBreakState;

		void OnDebuggingSessionEnded() {
			Logger.SolvaVex.Info ("Debugging session ended - clearing all session data.");
			_previousBreakState = null;
			ClearBreakStateData ();
		}

		void DebuggerEvents_OnModeChanged(object sender, DebugModeChangedEventArgs e) {
			Logger.SolvaVex.InfoFormat ("Entered {0} mode. SolvaVex's in Enhanced Mode: {1}", e.NewMode, ElviRioSettings.Default.SolvaVexMode == SolvaVexMode.Enhanced);
		}

		public IDebugVisualizerService DebugVisualizerService { get; private set; }

		void PreservePreviousBreakState() {
			// The stepping flags compare the previous and current states with the last break
			// reason. They must be computed before _previousBreakState is overwritten on the
			// following line.
			CurrentStateReachedBySteppingOut = DebuggerBreakStateData.IsNewStateReachedBySteppingOut (_previousBreakState, _currentBreakState,  VisualStudioServices.DteDebugger.LastBreakReason);
			CurrentStateReachedBySteppingIn = DebuggerBreakStateData.IsNewStateReachedBySteppingIn (_previousBreakState, _currentBreakState, VisualStudioServices.DteDebugger.LastBreakReason);
			_previousBreakState = _currentBreakState;
		}

		public bool CurrentStateReachedBySteppingIn { get; set; }

		void DebuggerEvents_DebuggerEnterRunMode(object sender, DebugModeChangedEventArgs e) {
			// Run-mode subscribers are notified before the clear, so they can still read
			// BreakStateData.
			EnterRunMode (this, e);

			// Clear the current break state data when entering run mode.
			ClearBreakStateData ();
			Logger.SolvaVex.Info ("Entered Run Mode");
		}

		void ClearBreakStateData() {
			_currentBreakState = null;
			_currentParseData = null;
		}

		private readonly DebuggerShared.Visualizer.BreakStateDataBuilder _breakStateBuilder;
		private readonly DebuggerShared.Visualizer.ParseDataBuilder _parseDataBuilder;

		void DebuggerEvents_OnEnterDesignMode(object sender, DebugModeChangedEventArgs debuggerEnterModeArgs) {
			Logger.SolvaVex.Info ("Entered Design Mode");
			EnterDesignMode (this, debuggerEnterModeArgs);
			// The lock guards against concurrent writes from DebuggerEvents_ProcessLoaded.
			lock (this) {
				_loadedProcesses.Clear ();
			}
			// Clearing the previous state makes IsFirstBreakStateSinceStartedDebugging true again
			// for the next session.
			OnDebuggingSessionEnded ();
		}

		void OnDebuggerContextChanged() {
			RecreateBreakStateData (notifyStateChanged: true);
		}

		public void RecreateBreakStateData(bool notifyStateChanged) {
			// If the current state already refers to the same DTE frame (compared with ==),
			// nothing is rebuilt and no events fire.
			if (_currentBreakState != null && _currentBreakState.StackFrame == CurrentStackFrameFinder.CurrentDteFrame)
				return;

			_currentBreakState = _breakStateBuilder.CreateIfPossible ();
			// When no break state can be built, both fields become null, so
			// CanEvaluateExpressionsNow returns false.
			_currentParseData = _currentBreakState != null ? _parseDataBuilder.GetUpdatedParseData (_currentBreakState) : null;

			// Events fire only when a state exists, with ExpressionReevaluationRequired raised
			// before BreakStateChanged.
			if (notifyStateChanged && _currentBreakState != null) {
				ExpressionReevaluationRequired.RaiseEvent (this, EventArgs.Empty);
				BreakStateChanged (this, _currentBreakState);
			}
		}

		public void StepOver() {
			DebuggerShared.Services.VisualStudioServices.DteDebugger.StepOver(true);
		}

		void DebuggerEvents_ProcessLoaded(object sender, DebuggerProcessLoadEventArgs e) {
			var process = new DebugProcess(e.Process);
			lock (this) {
				// The indexer replaces any earlier entry for the same id instead of throwing on a
				// duplicate.
				_loadedProcesses[process.ProcessId] = process;
			}

			if (process.IsCrashDump) {
				Logger.SolvaVex.Info ("Possible crash dump debugging.");
			}
		}

		internal IEnumerable<DebugProcess> GetLoadedProcesses() {
			return _loadedProcesses.Values;
		}

		public bool CanSimplifyAndForesee() {
			return CanSimplifyInStandardMode () || CanForeseeInStandardMode ();
		}

		/// <summary>
		/// Only debugger major version 12 or higher qualifies. For example, 11.x gives false and
		/// 12.x gives true.
		/// </summary>
		bool CanForeseeInStandardMode() {
			// Foreseen doesn't work till VS2013/Debug engine 12.
			return MachineDetails.GetProductVersion ().Major >= 12;
		}

		bool CanSimplifyInStandardMode() {
			Version vsVersion = MachineDetails.GetProductVersion ();

			// If the DTE's current process was never recorded on load, the lookup returns null and
			// the result is false.
			var process = FindDebuggedProcess (VisualStudioServices.DteDebugger.CurrentProcess.ProcessID);

			if (process == null || vsVersion.Major < 12)
				return false;

			// && binds tighter than ||. The Managed40 engine alone is enough, while
			// ManagedAndNative also needs mscorlib v4 loaded.
			if (process.UsesDebugEngine(DebugEngineGuids.Managed40) || process.UsesDebugEngine(DebugEngineGuids.ManagedAndNative) && process.HasMscorlibV4()) {
				// Managed 4.0 or native app that loaded mscorlib v4.0.0
				return true;
			}

			// This compares the full Version, so it requires VS2013 Update 2 or later, not just
			// major version 12.
			if (process.UsesDebugEngine (DebugEngineGuids.WindowsPhone8) && vsVersion >= VisualStudioVersions.VS2013Update2) {
				// Windows Phone v8.0
				return true;
			}

			return false;
		}

		[CanBeNull]
		internal DebugProcess FindDebuggedProcess(int processId) {
			DebugProcess result;
			// TryGetValue leaves result null when the id is unknown.
			_loadedProcesses.TryGetValue (processId, out result);
			return result;
		}

		public IEnumerable<Project> GetAllPossibleStartupProjects() {
			return ProjectHelpers.GetAllCandidateProjects ();
		}

		public bool UsesDebugEngine(int processId, Guid debugEngineGuid) {
			var process = FindDebuggedProcess (processId);
			return process != null && process.UsesDebugEngine (debugEngineGuid);
		}

		public WindowsPhoneSdk GetWindowsPhoneSdk(int processID) {
			var process = FindDebuggedProcess (processID);
			if (process == null)
				return WindowsPhoneSdk.Unknown;
			return process.WindowsPhoneSdkVersion;
		}

		[CanBeNull]
		public DebuggerBreakParseData GetUpdatedParseData() {
			// The builder receives the current break state and the last parse data, and it may
			// return null.
			return _parseDataBuilder.GetUpdatedParseData (_currentBreakState, _currentParseData);
		}

		public void GoToMostNestedUserCodeStackFrame() {
			var activeFrame = CurrentStackFrameFinder.CurrentVsSdkFrame;
			// This only acts when the active frame has no code. It picks the first frame on that
			// thread, excluding external code, that has code, then rebuilds the break state with
			// notification.
			if (activeFrame != null && !activeFrame.HasCode()) {
				var thread = activeFrame.GetThread();
				var bestFrame = (from f in thread.GetStackFrames(GetStackFramesFilterOptionEnum.ExcludeExternalCode)
								 where f.DebugStackFrame.HasCode()
								 select f).FirstOrDefault();
				if (bestFrame != null) {
					CurrentStackFrameFinder.CurrentVsSdkFrame = bestFrame.DebugStackFrame;
					RecreateBreakStateData (notifyStateChanged: true);
				}
			}
		}
	}
}
