/*
 * Creates focus-highlight behaviours whose code ranges come from a function supplied by the
 * caller, and gives each one the ContextClassifierProvider. Because this is a shared MEF export,
 * all importers reuse one factory instance.
 */
using System;
using System.Collections.Generic;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace DebuggerShared.ContextActions
{
    using System.ComponentModel.Composition;
    
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DynamicHighlightCodeBehaviorFactory
    {
        #region instance vars

        readonly ContextClassifierProvider _classifierProvider;

        #endregion

        [ImportingConstructor]
        protected DynamicHighlightCodeBehaviorFactory(ContextClassifierProvider classifierProvider)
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

        public HighlightCodeOnFocusedBehavior Create(Func<IEnumerable<TextSpan>> func)
        {
            // A null function yields no behaviour instead of an exception. Otherwise the delegate
            // itself is passed on, not its result, so it is not run here.
            if (func == null)
            {
                return null;
            }

            return new DynamicHighlightCodeOnFocusedBehavior(func, _classifierProvider);
        }
    }
}
