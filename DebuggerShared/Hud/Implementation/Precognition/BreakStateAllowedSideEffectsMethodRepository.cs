/*
 * Remembers, by documentation comment ID, the methods added as allowed to have side effects, and
 * forgets them all whenever the debugger's break state changes. The clearing only happens after
 * Start has subscribed to BreakStateChanged; until then, entries persist. Add and Contains both
 * key on GetDocumentationCommentId, so overloads are told apart by their signature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.Infrastructure.Common.Services;
using System.ComponentModel.Composition;
using DebugController = SafeDebuggerShared.Visualizer.Controller.DebugController;

namespace DebuggerShared.Hud.Implementation.Precognition {
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BreakStateAllowedSideEffectsMethodRepository : IStartable, IMethodRepository {
        private readonly DebugController _debugController;
        /// <summary>
        /// Keyed by ID string rather than by symbol, so a symbol from a later compilation still
        /// matches the same method.
        /// </summary>
        private readonly HashSet<string> _methods = new HashSet<string>();

        [ImportingConstructor]
        public BreakStateAllowedSideEffectsMethodRepository(DebugController debugController) {
            try {
                _debugController = debugController;
            } catch (Exception e) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public void Start() {
            _debugController.BreakStateChanged += (s, args) => _methods.Clear();
        }

        public bool CanWaitForIdle
        {
            get { return true; }
        }

        public void Add(ISymbol s) {
            _methods.Add(s.GetDocumentationCommentId());
        }

        public bool Contains(ISymbol s) {
            return _methods.Contains(s.GetDocumentationCommentId());
        }
    }
}
