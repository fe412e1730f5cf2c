/*
 * ForeseeManager reads the compiler's hidden foreach locals (CS$5$..., CS$6$..., CS$7$...) of the
 * current frame inside a using block over one of these switchers, one per Visual Studio version
 * (CreateLanguageSwitcher picks it). A switcher holds the debugged process while the locals are
 * read and lets it go on Dispose. The expression evaluator is Visual Studio's own (a host piece, not
 * rebuilt here): the 2013 evaluator already lists those locals, and the 2015 one hides them, which is
 * why ForeseeManager.GetIteration reports 2015 unsupported before it gets here.
 */
using System;
using Microsoft.VisualStudio.Debugger;

namespace DebuggerShared.Visualizer.Foresee {
	abstract class LanguageServiceSwitcher : IDisposable {
		protected LanguageServiceSwitcher(DkmProcess process) {
			Process = process;
		}

		protected DkmProcess Process { get; private set; }

		public void Dispose() {
			Process = null;
		}
	}

	class LanguageServiceSwitcher2013 : LanguageServiceSwitcher {
		public LanguageServiceSwitcher2013(DkmProcess process) : base(process) { }
	}

	class LanguageServiceSwitcher2015 : LanguageServiceSwitcher {
		public LanguageServiceSwitcher2015(DkmProcess process) : base(process) { }
	}
}
