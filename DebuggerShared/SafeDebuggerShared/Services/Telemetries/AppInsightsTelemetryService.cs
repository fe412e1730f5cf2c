/*
 * Sends user actions and exceptions to Application Insights and mirrors each action into local
 * usage statistics and the log. The constructor writes the production key and two initializers
 * into the process-wide active configuration before creating the client, so the client picks them
 * up. All TrackAction overloads end in the dictionary overload. Every Track method catches its own
 * exceptions and logs a warning instead of passing the failure to the caller. The context
 * initializer stamps each telemetry item with user, version, session and machine details.
 */
using System;
using System.Collections.Generic;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using DebuggerShared;
using DebuggerShared.Services.Usage;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace SafeDebuggerShared.Services.Telemetries {
	internal class AppInsightsTelemetryService : ITelemetryService {
		const string SolvaVexDevInsightsResourceKey = "<dev-instrumentation-key>";
		const string SolvaVexProductionInsightsResourceKey = "<production-instrumentation-key>";


		private TelemetryClient _telemetry;

		/// <summary>
		/// If any step here throws, _telemetry stays null. Later Track calls then fail inside their
		/// try blocks and only log a warning.
		/// </summary>
		public AppInsightsTelemetryService() {
			try {
				// TelemetryConfiguration.Active is shared across the process, so this key and the
				// initializers below apply to every TelemetryClient built from it.
				TelemetryConfiguration.Active.InstrumentationKey = SolvaVexProductionInsightsResourceKey;
				TelemetryConfiguration.Active.TelemetryInitializers.Add(new SolvaVexContextInitializer());
				TelemetryConfiguration.Active.TelemetryInitializers.Add(new SolvaVexTelemetryInitializer());
				_telemetry = new TelemetryClient();
			} catch (Exception ex) {
				Logger.SolvaVex.Warn(ex);
			}
		}

		public void TrackAction(TelemetryAction action) {
			TrackAction(action, (IDictionary<string, string>)null);
		}

		public void TrackAction(TelemetryAction action, DebuggerShared.Visualizer.Factory.SolvaVexContext context) {
			// The context is sent as a single "Context" property holding its ToString() text.
			TrackAction(action, new Dictionary<string, string> { ["Context"] = context.ToString() });
		}

		public void TrackAction(TelemetryAction action, IDictionary<string, string> properties) {
			try {
				// Local usage statistics and the log entry come before the remote event, so they
				// are still recorded when sending fails.
				UsageStatisticsProvider.Track(action);
				Logger.SolvaVex.Info("User performed action: " + action);
				_telemetry.TrackEvent(action.ToString(), properties, null);
			} catch (Exception ex) {
				Logger.SolvaVex.Warn("Telemetry failed: " + ex, ex);
			}
		}

		public void TrackException(Exception ex) {
			try {
				_telemetry.TrackException(ex, null, null);
			} catch (Exception inner) {
				Logger.SolvaVex.Warn("Telemetry failed: " + inner, inner);
			}
		}

		public void TrackException(Exception ex, string userSuppliedComment, string logPath) {
			try {
				_telemetry.TrackException(ex, new Dictionary<string, string> {
					["User Comment"] = userSuppliedComment,
					["Log Path"] = logPath
				}, null);
			} catch (Exception inner) {
				Logger.SolvaVex.Warn("Telemetry failed: " + inner, inner);
			}
		}

		class SolvaVexContextInitializer : ITelemetryInitializer {
			/// <summary>
			/// Runs for each telemetry item before it is sent.
			/// </summary>
			public void Initialize(ITelemetry telemetry) {
				var context = telemetry.Context;
				context.User.AccountId = ElviRioSettings.Default.ErrorReportUserEmail;
				context.User.Id = ElviRioSettings.Default.ElviRioIdentifier.ToString();
				context.Component.Version = Consts.VersionNumeric;
				context.Session.Id = MachineDetails.SessionId.ToString();
				foreach (var kvp in MachineDetails.GetMachineDetails()) {
					// Keys already present are kept, so machine details only fill gaps and never
					// overwrite a property of the same name.
					if (!context.Properties.ContainsKey(kvp.Key))
						context.Properties.Add(kvp);
				}
			}
		}

		class SolvaVexTelemetryInitializer : ITelemetryInitializer {
			public void Initialize(ITelemetry telemetry) {
			}
		}
	}
}
