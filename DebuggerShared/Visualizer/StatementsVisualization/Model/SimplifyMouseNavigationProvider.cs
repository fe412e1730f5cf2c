/*
 * Exports through MEF the mouse-processor factory for C# document views, ordered before the
 * editor's own mouse processor. Each view gets a SimplifyMouseNavigation created with the
 * provider's current _active value. Processors created before Start are kept in
 * _inactiveNavigations; Start switches them all on and makes every later processor start active.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.ComponentModelHost;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.TextManager.Interop;
using Microsoft.VisualStudio.Utilities;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Visualizer.DataTip_replacement;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    /// <summary>
    /// Order(Before = ...) places this processor ahead of the named built-in one, so its preprocess
    /// handlers run first and can mark wheel events handled.
    /// </summary>
    [Export(typeof(IMouseProcessorProvider)), Name("SimpifyMouseNavigationProvider"), ContentType("CSharp"), TextViewRole(PredefinedTextViewRoles.Document), Order(Before = "VisualStudioMouseProcessor")]
    sealed class SimplifyMouseNavigationProvider : IMouseProcessorProvider
    {
        bool _active = false;
        private readonly CompleteExpressionViewModelRepository _simplifyTracker;
        private readonly IRoslynServices _roslyn;
        private readonly IDataTipReplacer _replacementEngine;
        private SimplifyMouseNavigation _simplifyMouseNavigation;
        private readonly List<SimplifyMouseNavigation> _inactiveNavigations = new List<SimplifyMouseNavigation>();

        [System.ComponentModel.Composition.ImportingConstructor]
        public SimplifyMouseNavigationProvider([Import] CompleteExpressionViewModelRepository simplifyTracker, IRoslynServices roslyn, DataTipReplacerFactory dataTipReplacerFactory)
        {
            // Exceptions are logged and swallowed so MEF composition still succeeds; any field not
            // yet assigned when the failure happened stays null.
            try
            {
                _simplifyTracker = simplifyTracker;
                _roslyn = roslyn;

                _replacementEngine = dataTipReplacerFactory.GetDataTipReplacer();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exception);
            }
        }

        public bool CanWaitForIdle => true;

        public IMouseProcessor GetAssociatedProcessor(IWpfTextView wpfTextView)
        {
            try
            {
                // Only the most recently created processor stays referenced in
                // _simplifyMouseNavigation.
                _simplifyMouseNavigation = new SimplifyMouseNavigation(wpfTextView, _simplifyTracker, _roslyn, _replacementEngine, _active);
                // Processors created while inactive are remembered so that Start can switch them
                // on later.
                if (!_active)
                    _inactiveNavigations.Add(_simplifyMouseNavigation);
                return _simplifyMouseNavigation;
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
                // On failure the error is logged and the view gets null instead of a processor.
                return null;
            }
        }

        public void Start()
        {
            _active = true;
            // Activates every processor created before this call, then clears the list so none is
            // activated twice or kept referenced; a second Start only sets the flag again.
            foreach (var navigation in _inactiveNavigations)
                navigation.Activate();
            _inactiveNavigations.Clear();
        }
    }
}
