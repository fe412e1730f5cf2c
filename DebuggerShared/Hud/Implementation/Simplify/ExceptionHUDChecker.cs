/*
 * Gathers every imported IExceptionHudAware and relays any of their ExceptionHudUpdated events as
 * a single ExceptionHUDStateChanged event, which the view model repository turns into a full
 * refresh. It also answers whether any of them is showing an exception over a given syntax node.
 */
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    [Export]
    class ExceptionHUDChecker
    {
        private readonly IEnumerable<IExceptionHudAware> _exceptionHudAwares;

        public event EventHandler ExceptionHUDStateChanged;

        [ImportingConstructor]
        public ExceptionHUDChecker([ImportMany] IEnumerable<IExceptionHudAware> exceptionHudAwares)
        {
            try
            {
                _exceptionHudAwares = exceptionHudAwares;
                foreach (var exceptionHudAware in exceptionHudAwares)
                {
                    exceptionHudAware.ExceptionHudUpdated += (a, b) =>
                    {
                        Update();
                    };
                }
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        private void Update()
        {
            ExceptionHUDStateChanged.RaiseEventSafely();
        }

        internal bool ShowingExceptionHudOn(SyntaxNode expressionBeingVisualized)
        {
            // True as soon as one source reports the node, and false when no sources were
            // imported.
            return _exceptionHudAwares.Any(hudAware => hudAware.IsShowingExceptionOverNode(expressionBeingVisualized));
        }
    }
}
