/*
 * Hands out one cancellation token per file path and cancels them when the debugger's state moves
 * on. Entering run mode, entering design mode, or invalidation of cached expression values cancels
 * and drops every stored source. A buffer change cancels only the source for the changed file.
 * Because a cancelled entry is removed, the next GetToken call for that path gets a new,
 * uncancelled token, while holders of the old token still see it cancelled. The class is a shared
 * MEF part, so all importers use the same dictionary.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading;
using DataValueSharedInterfaces;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;

namespace DebuggerShared.Hud
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DebuggerStateCancellationTokenSource
    {
        /// <summary>
        /// Keys are compared with invariant culture ignoring case, so "C:\A.cs" and "c:\a.cs" share
        /// one source.
        /// </summary>
        private readonly Dictionary<string, CancellationTokenSource> _tokens =
            new Dictionary<string, CancellationTokenSource>(StringComparer.InvariantCultureIgnoreCase);

        [ImportingConstructor]
        public DebuggerStateCancellationTokenSource(SafeDebuggerShared.Visualizer.Controller.DebugController debugController, ExpressionEvaluationCache expressionEvaluationCache, BufferChangedListener bufferChangedListener)
        {
            try
            {
                debugController.EnterRunMode += (s, args) => Cancel();
                debugController.EnterDesignMode += (s, args) => Cancel();
                expressionEvaluationCache.ExpressionValuesInvalidated += (s, args) => Cancel();
                bufferChangedListener.BufferChanged += (s, args) => Cancel(args.FilePath);
            }
            catch (System.Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(exception.Message, exception);
            }
        }

        public CancellationToken GetToken(string filePath)
        {
            // A path seen for the first time gets a fresh source, so callers can ask for a token
            // before any event has fired.
            return _tokens.GetOrCreateValue(filePath, _ => new CancellationTokenSource()).Token;
        }

        private void Cancel(string filePath)
        {
            if (_tokens.ContainsKey(filePath))
            {
                _tokens[filePath].Cancel();
                // Removing the entry after cancelling lets a later GetToken for this path start
                // over with an uncancelled token.
                _tokens.Remove(filePath);
            }
        }

        private void Cancel()
        {
            _tokens.ForEach(kvp => kvp.Value.Cancel());
            // Clearing after cancelling means every path gets a fresh source on its next request.
            _tokens.Clear();
        }
    }
}
