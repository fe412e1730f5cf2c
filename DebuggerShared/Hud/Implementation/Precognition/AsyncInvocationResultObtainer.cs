/*
 * Runs invocation-result lookups on a WPF dispatcher at ApplicationIdle priority by wrapping
 * another obtainer, which does the actual evaluation. It adds cancellation through the token it is
 * given.
 */
#region Imports

using System.Threading;
using System.Windows.Threading;
using DebuggerShared.Helpers.Simplify;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;

#endregion

namespace DebuggerShared.Hud.Implementation.Precognition
{
    internal class AsyncInvocationResultObtainer : IInvocationResultObtainer
    {
        private readonly Dispatcher _dispatcher;
        private readonly CancellationToken _token;
        private readonly IInvocationResultObtainer _other;

        public AsyncInvocationResultObtainer(Dispatcher dispatcher, CancellationToken token, IInvocationResultObtainer other)
        {
            _other = other;
            _dispatcher = dispatcher;
            _token = token;
        }

        public virtual IDataValue GetInvocationReturnValue(SemanticModel model, ISymbol s, SyntaxNode n)
        {
            // Dispatcher.Invoke blocks the caller until the delegate finishes on the dispatcher
            // thread. The token is passed to Invoke and is checked again inside the delegate, so a
            // cancellation made while the call waits in the queue stops it before the wrapped
            // obtainer runs.
            return _dispatcher.Invoke(() => { 
                _token.ThrowIfCancellationRequested();
                return _other.GetInvocationReturnValue(model, s, n); 
            }, DispatcherPriority.ApplicationIdle, _token);
        }
    }
}
