/*
 * Creates focus-highlight behaviours for the range of a single syntax node. Each one gets the
 * ContextClassifierProvider that MEF supplies to this one shared instance.
 */
using System;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using System.ComponentModel.Composition;
namespace DebuggerShared.ContextActions
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SingleSpanHighlightCodeBehaviorFactory : IBehaviorFactory
    {
        #region instance vars

        readonly ContextClassifierProvider _classifierProvider;

        #endregion

        [ImportingConstructor]
        protected SingleSpanHighlightCodeBehaviorFactory(ContextClassifierProvider classifierProvider)
        {
            try
            {
                _classifierProvider = classifierProvider;
            }
            catch (Exception exc)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exc);
            }
        }

        public HighlightCodeOnFocusedBehavior Create(SyntaxNode node)
        {
            // A null node yields no behaviour.
            if (node == null)
            {
                return null;
            }

            // A Roslyn node's Span leaves out its leading and trailing trivia, so the comments and
            // whitespace around the node are not highlighted.
            return new SingleSpanHighlightCodeOnFocusedBehavior(node.Span, _classifierProvider);
        }
    }
}
