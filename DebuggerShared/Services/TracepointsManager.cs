/*
 * Maintains the tracepoint side of the breakpoint store. It turns edits into debugger breakpoints
 * that log a message and continue, mirrors added and deleted breakpoints into _breakpoints, and
 * routes tracepoint messages from the debugger to the tracepoints tool window.
 * AddOrUpdateTracepoint reads its result from _breakpoints right after the service call, so it
 * depends on OnBreakpointAdded having recorded the breakpoint by then. Each write takes a new
 * revision number, which ties a logged message back to its tracepoint.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.UI;
using DebuggerShared.Visualizer.Exceptions;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Shell.Interop;
using DebuggerShared.Visualizer.Tracepoints;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Services.ToolWindows;
using DebuggerShared.Themes;
using DebuggerShared.UI.AddSetterBreakpoints;
using SolvaVex.Infrastructure.Common;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Runtime.Versioning;
using SolvaVex.Infrastructure.Common.Services;
using static DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger;

namespace DebuggerShared.Services
{
	[PartCreationPolicy(CreationPolicy.Shared), Export]
	public class TracepointsManager : BreakpointsManagerBase<TracepointInfo>
	{
		private const string TracepointMarker = "SolvaVexTracepoint";

		private readonly TracepointsWindowViewModel _tracepointLogViewer;
		/// <summary>
		/// Set once the tool window's DataContext has been assigned, so later messages skip the
		/// lookup.
		/// </summary>
		private bool _toolWindowInitialized;
		private StringInternPool _stringInternMechanism;
		/// <summary>
		/// Revision counter for this instance. The post-increment gives the first write 0, the next
		/// 1, and so on.
		/// </summary>
		private int _lastTracepointRevisionNumber;
		public event EventHandler<TracepointHitEventArgs> TracepointHitEvent;

		[ImportingConstructor]
		public TracepointsManager(BreakpointsService service, BreakpointOnPropertyHelper helper,
			BreakpointLocator locator, StatusBarIndicatorModel statusBarIndicatorModel, IRoslynServices roslynServices, IThemingManager themingManager) : base(TracepointMarker, service, helper, roslynServices)
		{
			// An empty handler keeps TracepointHitEvent non-null, so OnDebuggerMessage can raise
			// it without a null check.
			TracepointHitEvent += delegate {  };
			try
			{
				new ExceptionFrameNavigator(new NavigateToFileCommandHandler(VisualStudioServices.Dte));
				_tracepointLogViewer = new TracepointsWindowViewModel(this, statusBarIndicatorModel, themingManager, roslynServices);
				_stringInternMechanism=new StringInternPool();
				VisualStudioEvents.DebuggerMessage += OnDebuggerMessage;
				VisualStudioEvents.BeginShutdown += OnVisualStudioBeginShutdown;
			}
			catch (global::System.Exception e)
			{
				LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
			}
		}

		

		public TracepointInfo AddTracepoint([NotNull] BreakpointLocation location,
			[NotNull] TracepointAdditionalData additionalData, string message, bool isNewlyCreated)
		{
			if (location == null)
			{
				throw new ArgumentNullException(nameof(location));
			}
			if (additionalData == null)
			{
				throw new ArgumentNullException(nameof(additionalData));
			}
			// An existing tracepoint at this location lends its Guid and target type, so the call
			// updates it instead of adding a second one.
			TracepointInfo existingTracepoint = GetBreakpointOnLocation(location);

			EvaluateAdditionalData(existingTracepoint, additionalData);

			// A new tracepoint uses the message as given. Otherwise the message is appended to the
			// existing raw message, so "a" plus "b" gives "a b".
			var tracepointRawMessage = isNewlyCreated ? message : ComposeTracepointRawMessage(existingTracepoint, message);
			var guid = existingTracepoint != null ? existingTracepoint.Identifier.Guid : Guid.NewGuid();
			return AddOrUpdateTracepoint(guid, location, additionalData, tracepointRawMessage);
		}

		public TracepointInfo AddOrUpdateTracepoint(Guid guid, BreakpointLocation location, TracepointAdditionalData additionalData, string message)
		{
			var identifier = new BreakpointIdentifier(Tag, guid);
			// The revision number is written into the additional data before the message
			// expression embeds it.
			additionalData.RevisionNumber = _lastTracepointRevisionNumber++;


			// BreakWhenHit false makes the breakpoint log and continue instead of stopping.
			var breakpointInfo = new DebuggerBreakpointInfo(identifier)
			{
				Location = location, AdditionalData = additionalData,
				Message = DebuggerExpressionGenerator.GetExpression(additionalData.RevisionNumber, message),
				Condition = ComposeCondition(additionalData), BreakWhenHit = false, Enabled = true
			};

			Service.AddOrUpdateBreakpoint(breakpointInfo);
			return _breakpoints[identifier];
		}

		public void DeleteAllTracepoints()
		{
			// Only alive entries are deleted. They are copied with ToArray, so the loop does not
			// run over _breakpoints itself, which OnBreakpointDeleted changes.
			var tracepoints = _breakpoints.Where(entry => entry.Value.IsAlive).ToArray();
			foreach (var entry in tracepoints)
			{
				var breakpoint = entry.Value;
				Service.DeleteBreakpoint(breakpoint.Identifier);
			}
		}

		public TracepointInfo GetTracepointInfo(int revisionNumber)
		{
			// Returns null when no stored tracepoint has that revision. The cast assumes each
			// stored info carries TracepointAdditionalData.
			return _breakpoints.Values.FirstOrDefault(tracepoint => ((TracepointAdditionalData)tracepoint.AdditionalData).RevisionNumber == revisionNumber);

		}

		public TracepointInfo GetTracepointOnLine(string filePath, int line)
		{
			// Matches on the resolved location rather than the requested one, comparing file names
			// with IsSameFileName and the line exactly. The first match wins.
			return _breakpoints.Values.FirstOrDefault(
				tracepoint =>
					tracepoint.IsAlive &&
					tracepoint.ActualLocation != null &&
					tracepoint.ActualLocation.FilePath.IsSameFileName(filePath) &&
					tracepoint.ActualLocation.Location.Line == line);
		}

		protected override bool BreakpointPredicate(TracepointInfo breakpoint, BreakpointLocation location)
		{
			// Tracepoints that are no longer alive never match a location.
			return base.BreakpointPredicate(breakpoint, location) && breakpoint.IsAlive;
		}

		public override void OnBreakpointAdded(DebuggerBreakpointInfo bp)
		{
			var tracepoint = BuildInfo(bp);
			TracepointInfo oldTracepoint;
			// A stored identifier means an update: the new info replaces the old one, the old one
			// is marked not alive so holders can tell it is stale, and the update event carries
			// both.
			if (_breakpoints.TryGetValue(bp.Identifier, out oldTracepoint))
			{
				_breakpoints[tracepoint.Identifier] = tracepoint;
				oldTracepoint.IsAlive = false;
				RaiseUpdated(tracepoint, oldTracepoint);
			}
			else
			{
				_breakpoints[tracepoint.Identifier] = tracepoint;
				RaiseAdded(tracepoint);
			}
		}

		

		public override void OnBreakpointDeleted(DebuggerBreakpointInfo bp)
		{
			TracepointInfo value;
			// Unknown identifiers are ignored, so a repeated delete does nothing.
			if (!_breakpoints.TryGetValue(bp.Identifier, out value))
			{
				return;
			}

			_breakpoints.Remove(bp.Identifier);
			value.IsAlive = false;
			RaiseDeleted(value);
		}

		protected override TracepointInfo BuildInfo(DebuggerBreakpointInfo bp)
		{
			// Each built info starts alive, and its raw message is recovered from the debugger
			// message by DebuggerExpressionGenerator.
			return new TracepointInfo(bp.Identifier)
			{
				Location = bp.Location,
				ActualLocation = bp.ActualLocation,
				AdditionalData = bp.AdditionalData,
				IsAlive = true,
				RawMessage = DebuggerExpressionGenerator.ConvertParsedMessageToRawMessage(bp.Message),
				Condition = bp.Condition,
				Enabled = bp.Enabled
			};
		}

		private void InitializeToolWindow()
		{
			if (_toolWindowInitialized)
			{
				return;
			}

			var tracepointsControl = ToolWindowFactory.GetToolWindow<TracepointsControl>().ContentControl;

			if (!(tracepointsControl.DataContext is TracepointsWindowViewModel))
			{
				// Attaches the shared view model and forces a layout pass so the control shows it.
				tracepointsControl.DataContext = _tracepointLogViewer;
				tracepointsControl.UpdateLayout();
				_toolWindowInitialized = true;
			}
		}

		private void OnDebuggerMessage(object sender, DebuggerMessageEventArgs e)
		{
			var message = e.Message;
			// Debugger messages that are not tracepoint messages are ignored.
			if (!DebuggerExpressionGenerator.IsTracepointMessage(message))
			{
				return;
			}

			// On a tracepoint message the tool window is found or created and listening is started
			// before the hit event is raised.
			InitializeToolWindow();
			_tracepointLogViewer.StartListeningToTracepointMessages();

			var tracepointMessage = new TracepointDisplayMessage(message, e.ThreadId, e.ProcessId, this);
			TracepointHitEvent(this, new TracepointHitEventArgs(tracepointMessage));
		}



		private void OnVisualStudioBeginShutdown(object sender, global::System.EventArgs e)
		{
			// Unsubscribes from both static events at shutdown so the event source no longer holds
			// this manager.
			VisualStudioEvents.DebuggerMessage -= OnDebuggerMessage;
			VisualStudioEvents.BeginShutdown -= OnVisualStudioBeginShutdown;
		}

		private void EvaluateAdditionalData(TracepointInfo existingTracepoint, TracepointAdditionalData additionalData)
		{
			// Only the target type is carried over from an existing tracepoint, and every other
			// field comes from the caller.
			if(existingTracepoint ==null){return;}
			var data = existingTracepoint.AdditionalData as TracepointAdditionalData;
			if (data == null)
			{
				return;
			}
			additionalData.BreakpointTargetType = data.BreakpointTargetType;
		}

		private string ComposeTracepointRawMessage(TracepointInfo existingTracepoint, string message)
		{
			// Missing or empty parts are dropped, so no leading or doubled spaces appear, and two
			// empty parts give an empty string.
			var sb=new global::System.Collections.Generic.List<string>();
			if (existingTracepoint != null && !string.IsNullOrEmpty(existingTracepoint.RawMessage))
			{
				sb.Add(existingTracepoint.RawMessage);
			}
			if (!string.IsNullOrEmpty(message))
			{
				sb.Add(message);
			}

			return string.Join(" ", sb);
		}

		public string InternString(string valueToIntern)
		{
			// One intern pool is shared by all callers until ClearStringInternMechanism empties
			// it.
			return _stringInternMechanism.Intern(valueToIntern);
		}

		public void ClearStringInternMechanism()
		{
			_stringInternMechanism.Clear();
		}
	}
}
