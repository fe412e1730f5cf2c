/*
 * Reports that a method requires user permission when either the break-state repository or the
 * user-marked pure repository contains it. The side-effect-free invocation obtainer uses this
 * check to mark results that were computed normally as side-effect causing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common.Services;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Hud.Implementation.Precognition
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UserPermissionRequiredMethodRepository : IMethodRepository
    {
        private readonly List<IMethodRepository> _repositories;

        [ImportingConstructor]
        public UserPermissionRequiredMethodRepository(BreakStateAllowedSideEffectsMethodRepository r1, UserMarkedPureMethodRepository r2)
        {
            try {
                _repositories = new List<IMethodRepository> {r1, r2 };
            } catch (Exception e) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public bool Contains(ISymbol s)
        {
            return _repositories.Any(r => r.Contains(s));
        }
    }
}
