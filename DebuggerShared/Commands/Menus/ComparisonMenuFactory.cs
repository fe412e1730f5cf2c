/*
 * Turns a value into a list of comparison menu items. CompareContextData carries the expression
 * text, a deferred value getter, the value's Roslyn type symbol and a list of exceptions.
 * ComparisonMenuFactory passes fresh parse data from the debug controller to the candidate finder
 * to get the candidates that fit that type. It wraps each candidate, together with one shared
 * subject, in a ComparisonContextData and builds a menu item from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Compare;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using ProfilingServerShared;
using Exception = System.Exception;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Commands.Menus
{
    public class CompareContextData : ContextData
    {
        public CompareContextData(SolvaVexContext solvaVexContext) : base(solvaVexContext)
        {
        }

        public string ExpressionText { get; set; }

        /// <summary>
        /// Deferred so that the value is only evaluated when a comparison item needs it.
        /// </summary>
        public Func<IDataValue> GetValue { get; set; }

        public Microsoft.CodeAnalysis.ITypeSymbol SymbolType { get; set; }

        public IEnumerable<string> Exceptions { get; set; }
    }

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ComparisonMenuFactory : MenuFactory<CompareContextData>
    {
        readonly DebugController _debugController;
        readonly ComparisonCandidateMenuItemBuilder _comparisonCandidate;
        readonly ComparisonCandidateFinder _comparisonCandidateFinder;

        [ImportingConstructor]
        public ComparisonMenuFactory(DebugController debugController, ComparisonCandidateFinder comparisonCandidateFinder, ComparisonCandidateMenuItemBuilder comparisonCandidate)
        {
            try
            {
                _debugController = debugController;
                _comparisonCandidate = comparisonCandidate;
                _comparisonCandidateFinder = comparisonCandidateFinder;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// One "Compare With" item per candidate the break state offers for the value's type; none when
        /// the value can't be evaluated (no context).
        /// </summary>
        public IEnumerable<MenuItemViewModel> GetMenuItems(CompareContextData context)
        {
            if (context == null)
            {
                return Enumerable.Empty<MenuItemViewModel>();
            }
            // Every candidate item shares this one Lazy, so the getter runs at most once, on first
            // access, however many items are built. A null getter makes this constructor throw.
            var subject = new Lazy<IDataValue>(context.GetValue);
            // Candidates are fetched at once, but Select defers each Build until the caller
            // enumerates, and a second enumeration builds the items again.
            return _comparisonCandidateFinder.GetCandidates(_debugController.GetUpdatedParseData(), context.SymbolType, context.Exceptions)
                .Select(candidate => _comparisonCandidate.Build(new ComparisonContextData(context.SolvaVexContext, context.ExpressionText, subject, candidate)));
        }
    }
}
