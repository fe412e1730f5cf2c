/*
 * Chooses, once at composition, the single imported data tip replacer whose LiteVersion metadata
 * matches the running edition. It falls back to a shared no-op replacer.
 */
using SolvaVex.Infrastructure.Common.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.TextManager.Interop;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace SafeDebuggerShared.Visualizer.DataTip_replacement {
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class DataTipReplacerFactory {
		readonly IDataTipReplacer _dataTipReplacer;

		private static readonly DummyDataTipReplacer Dummy = new DummyDataTipReplacer();

		private class DummyDataTipReplacer : IDataTipReplacer {
			public void ShowDataTip(IVsTextView activeCodeView, DebuggerPosition? location) {
				
			}
		}

		[ImportingConstructor]
		public DataTipReplacerFactory([ImportMany]IEnumerable<Lazy<IDataTipReplacer, IFeatureMetaData>> lazyDataTipReplacerCollection) {
			try {
				// SingleOrDefault throws when two replacers match. That case, and any failure
				// creating the lazy Value, lands in the catch and selects Dummy. No match gives
				// null, which ?? also turns into Dummy.
				_dataTipReplacer = lazyDataTipReplacerCollection
					.SingleOrDefault(c => c.Metadata.LiteVersion == FeatureToggle.IsRunningLiteVersion)?.Value
					?? Dummy;
			} catch (Exception e) {
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
				_dataTipReplacer = Dummy;
			}
		}

		/// <summary>
		/// This always returns the same instance chosen in the constructor and never returns null.
		/// </summary>
		public IDataTipReplacer GetDataTipReplacer() {
			return _dataTipReplacer;
		}
	}
}
