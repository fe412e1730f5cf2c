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
        private readonly DefaultEditorCompletionStrategy _strategy;

        protected EditorCompletionSourceProviderBase(DefaultEditorCompletionStrategy strategy)
        {
            _strategy = strategy;
        }

        public ICompletionSource TryCreateCompletionSource(ITextBuffer textBuffer)
        {
            return new EditorCompletionSource(_strategy);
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
                if (completionSet != null && completionSet.Completions.Count > 0)
                {
                    completionSets.Add(completionSet);
                }
            }

            public void Dispose()
            {
            }
        }
    }
}
