/*
 * Gives the completion broker a completion source for each text buffer. Every source wraps the one
 * strategy handed to the provider. AugmentCompletionSession adds the strategy's set to a session
 * only when that set holds at least one completion.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;

namespace DebuggerShared.UI.CodeEditor
{
    /// <summary>
    /// Gives each buffer of an editor content type a completion source filled by the provider's strategy.
    /// </summary>
    public abstract class EditorCompletionSourceProviderBase : ICompletionSourceProvider
    {
        protected EditorCompletionSourceProviderBase(DefaultEditorCompletionStrategy strategy)
        {
            CompletionStrategy = strategy;
        }

        /// <summary>The strategy filling this provider's completion sets (its owner may tune it).</summary>
        public DefaultEditorCompletionStrategy CompletionStrategy { get; }

        /// <summary>
        /// Creates a new source for each buffer, all sharing CompletionStrategy; textBuffer itself
        /// is not used.
        /// </summary>
        public ICompletionSource TryCreateCompletionSource(ITextBuffer textBuffer)
        {
            return new EditorCompletionSource(CompletionStrategy);
        }

        private sealed class EditorCompletionSource : ICompletionSource
        {
            private readonly DefaultEditorCompletionStrategy _strategy;

            public EditorCompletionSource(DefaultEditorCompletionStrategy strategy)
            {
                _strategy = strategy;
            }

            public void AugmentCompletionSession(ICompletionSession session, IList<CompletionSet> completionSets)
            {
                var completionSet = _strategy.CalculateCompletionItems(session);
                // A null or empty set is left out, so a session with nothing to offer gets no set
                // from this source.
                if (completionSet != null && completionSet.Completions.Count > 0)
                {
                    completionSets.Add(completionSet);
                }
            }

            /// <summary>
            /// There is nothing to release: the source holds only the provider's strategy.
            /// </summary>
            public void Dispose()
            {
            }
        }
    }
}
