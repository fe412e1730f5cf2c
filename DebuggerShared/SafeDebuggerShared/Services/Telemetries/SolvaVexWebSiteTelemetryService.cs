/*
 * Reports user actions to the product web site as one comma-separated string holding machine id,
 * action number, context number and user identifier. It posts through an IWebRequest, which is
 * injected or defaults to LicenseWebRequest. Only the two context-taking TrackAction overloads
 * send anything.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using DebuggerShared;
using DebuggerShared.Services.License.Impl;
using DebuggerShared.Services.License.Infra;
using SafeDebuggerShared.Helpers.License;

namespace SafeDebuggerShared.Services.Telemetries {
	public class SolvaVexWebSiteTelemetryService : ITelemetryService {
		readonly IWebRequest _serverComm;

		public SolvaVexWebSiteTelemetryService(IWebRequest serverComm) {
			_serverComm = serverComm;
		}

		public SolvaVexWebSiteTelemetryService() : this(new LicenseWebRequest()) {
		}

		public void TrackAction(TelemetryAction action) {
			// With no context given, UnknownContext is sent.
			TrackAction(action, DebuggerShared.Visualizer.Factory.SolvaVexContext.UnknownContext);
		}

		public void TrackAction(TelemetryAction action, DebuggerShared.Visualizer.Factory.SolvaVexContext context) {
			// Enums are written as their integer values. For example, an action with value 5 and a
			// context with value 2 produce "<machineId>,5,2,<identifier>".
			var requestUri = string.Format("{0},{1},{2},{3}",
				LicenseAndTrialData.Instance.MachineId,
				(int) action,
				(int) context,
				ElviRioSettings.Default.ElviRioIdentifier);
			// This call cannot be cancelled. The formatted string is passed as the second argument
			// to Post.
			_serverComm.Post("AnonymousUsage/Index", requestUri, CancellationToken.None);
		}

		public void TrackAction(TelemetryAction action, IDictionary<string, string> properties) {
		}

		public void TrackException(Exception ex) {
		}

		public void TrackException(Exception ex, string userSuppliedComment, string logPath) {
		}
	}
}
