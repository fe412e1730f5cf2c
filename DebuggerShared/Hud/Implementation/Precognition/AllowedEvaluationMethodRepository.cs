/*
 * Combines three method repositories into one membership check. A symbol counts as allowed for
 * evaluation when any of the break-state, user-marked or external-annotation repositories contains
 * it. The MEF constructor wires all three sources, while the internal constructor uses only the
 * external-annotations source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common.Services;
using System.ComponentModel.Composition;

namespace DebuggerShared.Hud.Implementation.Precognition
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AllowedEvaluationMethodRepository : IMethodRepository
    {
        private readonly List<IMethodRepository> _repositories;

        [ImportingConstructor]
        public AllowedEvaluationMethodRepository(BreakStateAllowedSideEffectsMethodRepository r1, UserMarkedPureMethodRepository r2, ExternalAnnotationsMethodRepository r3) {
            try {
                _repositories = new List<IMethodRepository> { r1, r2, r3 };
            } catch (Exception e) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        internal AllowedEvaluationMethodRepository(ExternalAnnotationsMethodRepository repository)
        {
            _repositories = new List<IMethodRepository> {repository};
        }

        public bool Contains(ISymbol s)
        {
            // Repositories are asked in list order, and the check stops at the first one that
            // reports the symbol.
            return _repositories.Any(r => r.Contains(s));
        }
    }
}
