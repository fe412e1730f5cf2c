/*
 * Backs the window where the user picks up to five values to compare against a subject value. It
 * keeps an observable list of operand view models. The first operand is built from the subject,
 * and a second, empty one is added at construction. Relay commands add, remove, compare, clear and
 * close. Adding or removing through a command notifies the ComparisonOrchestrator, which is also
 * subscribed to each operand's OperandChanged event. Comparing opens either a text diff viewer or
 * a modal quick watch window, after clearing orchestrator data and invoking CloseAction, so
 * CloseAction must be set before compare or close runs.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.WatchTree.UI;
using DebuggerShared.Visualizer.WatchTree.UI.ViewModels;
using Fclp.Internals.Extensions;
using ProfilingServerShared;
using SafeDebuggerShared;

namespace DebuggerShared.Commands.Compare
{
    public class ComparisonCandidateSelectorViewModel : ObservableObject
    {
        #region Fields

        /// <summary>
        /// Operand limit enforced by CanAdd; the subject operand counts toward it.
        /// </summary>
        private const int maxComparisonOperands = 5;
        private readonly IExpressionEvaluator _expressionEvaluator;
        private readonly ComparisonCandidate _comparisonSubject;
        private readonly ComparisonOrchestrator _comparisonOrchestrator;
        private readonly SavedSnapshotsManager _savedSnapshotsManager;
        private ObservableCollection<ComparisonCandidate> _candidates;
        private readonly ObservableCollection<ComparisonOperandViewModel> _comparisonOperands;

        /// <summary>
        /// Starts with an empty handler, so raising it never needs a null check.
        /// </summary>
        public event EventHandler OperandChanged = (a, b) => { };

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ComparisonCandidateSelectorViewModel"/> class.
        /// </summary>
        public ComparisonCandidateSelectorViewModel(IExpressionEvaluator expressionEvaluator, ComparisonCandidate comparisonSubject, 
            ComparisonOrchestrator comparisonOrchestrator, IEnumerable<ComparisonCandidate> allCandidates, SavedSnapshotsManager savedSnapshotsManager)
        {
            _expressionEvaluator = expressionEvaluator;
            _comparisonSubject = comparisonSubject;
            _comparisonOrchestrator = comparisonOrchestrator;
            _savedSnapshotsManager = savedSnapshotsManager;
            _candidates = new ObservableCollection<ComparisonCandidate>(allCandidates);
            _comparisonOperands = new ObservableCollection<ComparisonOperandViewModel>();

            // Runs after _candidates is set, because each new operand view model receives the
            // Candidates collection. Both calls bind to the typed public overload, so the
            // orchestrator is not told about these first two operands.
            InitOperands(comparisonSubject);
            AddCommand = new RelayCommand(AddComparisonOperand, CanAdd);
            RemoveCommand = new RelayCommand(RemoveComparisonOperand, CanRemove);
            CompareCommand = new RelayCommand(CompareOperands, CanCompare);
            // Clears orchestrator data but keeps the window open, unlike CloseCommand.
            ClearDataCommand = new RelayCommand(o => _comparisonOrchestrator.ClearData());
            CloseCommand = new RelayCommand(o => ClearDataAndClose());
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the add command.
        /// </summary>
        /// <value>
        /// The add command.
        /// </value>
        public ICommand AddCommand { get; set; }

        /// <summary>
        /// Determines whether the operands can be compared.
        /// </summary>
        private bool CanCompare(object o)
        {
            // Comparison is blocked while any operand is flagged as incompatible with the subject
            // type or has a blank expression.
            return _comparisonOperands.None(op => op.IsNotComperableToSubjectType || op.Expression.IsNullOrWhiteSpace());
        }

        /// <summary>
        /// Gets or sets the compare command.
        /// </summary>
        /// <value>
        /// The compare command.
        /// </value>
        public ICommand CompareCommand { get; set; }

        public RelayCommand ClearDataCommand { get; protected set; }

        public RelayCommand CloseCommand { get; protected set; }

        /// <summary>
        /// Compares the operands.
        /// </summary>
        private void CompareOperands(object o)
        {
            // Exactly two operands that are both strings, or both XNode-derived types, go to the
            // diff viewer. Any other count or mix goes to a quick watch window over every
            // operand's value.
            if (_comparisonOperands.Count == 2 && 
                (_comparisonOperands.All(op => op.SelectedCandidate.TypeSymbol.SpecialType == SpecialType.System_String) 
                || _comparisonOperands.All(op => op.SelectedCandidate.TypeSymbol.IsOrDerivesFrom(typeof(System.Xml.Linq.XNode)))))
            {
                ClearDataAndClose();
                CompareReporter.ShowDiffViewer(_comparisonOperands[0].SelectedCandidate.CandidateValue, _comparisonOperands[1].SelectedCandidate.CandidateValue, _comparisonOperands[0].Expression, _comparisonOperands[1].Expression);
            }
            else
            {
                // The window is built from the first operand's expression and all operand values,
                // then the selector closes, and only then is the window shown modally.
                var window = new QuickWatchWindow(new QuickWatchViewModel(_comparisonOperands.First().Expression, new VsSDKExpressionEvaluator(), 
                    _comparisonOperands.Select(c => c.SelectedCandidate.CandidateValue)));
                ClearDataAndClose();
                window.ShowModal();
            }
        }

        private void ClearDataAndClose()
        {
            _comparisonOrchestrator.ClearData();
            CloseAction();
        }

        /// <summary>
        /// Gets or sets the remove command.
        /// </summary>
        /// <value>
        /// The remove command.
        /// </value>
        public ICommand RemoveCommand { get; set; }
        
        /// <summary>
        /// Determines whether this instance can add the specified o.
        /// </summary>
        /// <param name="o">The candidate to add.</param>
        /// <returns>
        ///   <c>true</c> if this instance can add the specified o; otherwise, <c>false</c>.
        /// </returns>
        private bool CanAdd(object o)
        {
            // With no candidate argument, as from the plain add button, adding stops at five
            // operands.
            if (o == null && _comparisonOperands.Count >= maxComparisonOperands)
            {
                return false;
            }
            // When a candidate is passed and the limit is reached, adding is still allowed if some
            // operand has an empty expression.
            if (_comparisonOperands.None(op => op.Expression.IsEmpty()) && _comparisonOperands.Count >= maxComparisonOperands)
            {
                return false;
            }
            // A non-candidate argument passes. A candidate is refused if an existing operand
            // already shows its shortened internal name.
            return !(o is ComparisonCandidate newCandidate) || _comparisonOperands.None(op => OperandAndValueAreIdentical(newCandidate, op));
        }

        private static bool OperandAndValueAreIdentical(ComparisonCandidate newCandidate, ComparisonOperandViewModel op)
        {
            // Uses the same shortened form of the internal name that operand view models store as
            // their Expression.
            var line = newCandidate.CandidateValue.InternalName;
            return op.Expression.Equals(line.ShortenStringByRemovingDebuggerTypeProxy());
        }

        private void InitOperands(ComparisonCandidate comparisonSubject)
        {
            // The subject becomes operand 0 and is the only one built with isNotSubject false. An
            // empty operand 1 follows, so the window opens with two slots.
            AddComparisonOperand(comparisonSubject);
            AddComparisonOperand(null);
        }

        /// <summary>
        /// Determines whether this instance can remove the specified o.
        /// </summary>
        /// <param name="o">The operand to remove.</param>
        /// <returns>
        ///   <c>true</c> if this instance can remove the specified o; otherwise, <c>false</c>.
        /// </returns>
        private bool CanRemove(object o)
        {
            var operandToRemove = (ComparisonOperandViewModel) o;
            // Allowed only when more than two operands exist and the target is not the subject at
            // index 0. An operand that is not in the list gives index -1 and is refused as well.
            return _comparisonOperands.Count > 2 && _comparisonOperands.IndexOf(operandToRemove) > 0;
        }

        /// <summary>
        /// Adds a new comparison operand.
        /// </summary>
        private void AddComparisonOperand(object o)
        {
            // Command entry point: a non-candidate argument becomes null, which adds an empty
            // operand. The orchestrator is notified only after the operand is in the list.
            AddComparisonOperand(o as ComparisonCandidate);
            _comparisonOrchestrator.UpdateOperandsChanged();
        }

        public void AddComparisonOperand(ComparisonCandidate o)
        {
            // True for every operand except the first one added to an empty list.
            var isNotSubject = !ComparisonOperands.IsEmpty();
            // Candidates already selected by existing operands become this operand's exclusions.
            // Compatibility is judged against the subject's type symbol.
            var operandViewModel = new ComparisonOperandViewModel(_expressionEvaluator, ComparisonOperands.Select(op => op.SelectedCandidate).WhereNotNull(), 
                Candidates, _comparisonSubject.TypeSymbol, _comparisonOrchestrator, _savedSnapshotsManager, null, isNotSubject);
            if (o != null)
            {
                // The operand's SelectedCandidate setter also updates its Expression when the
                // names differ.
                operandViewModel.SelectedCandidate = o;
            }
            ComparisonOperands.Add(operandViewModel);
            // Subscribed after adding, so the orchestrator sees later edits to this operand but
            // not its initial setup.
            operandViewModel.OperandChanged += _comparisonOrchestrator.OnOperandChanged;
            RaisePropertyChanged(nameof(ComparisonOperands));
        }

        /// <summary>
        /// Removes the comparison operand from <see cref="ComparisonOperands"/>.
        /// </summary>
        private void RemoveComparisonOperand(object o)
        {
            var operandToRemove = (ComparisonOperandViewModel) o;
            // Removes by Equals on the view model, then notifies bindings, this view model's
            // OperandChanged listeners and the orchestrator, in that order.
            ComparisonOperands.RemoveWhere(op => op.Equals(operandToRemove));
            RaisePropertyChanged(nameof(ComparisonOperands));
            OperandChanged.Raise(this);
            _comparisonOrchestrator.UpdateOperandsChanged();
        }

        
        /// <summary>
        /// Gets or sets the candidates.
        /// </summary>
        /// <value>
        /// The candidates.
        /// </value>
        public ObservableCollection<ComparisonCandidate> Candidates
        {
            get => _candidates;
            set
            {
                _candidates = value;
                RaisePropertyChanged(nameof(Candidates));
            }
        }

        /// <summary>
        /// Gets the comparison operands.
        /// </summary>
        /// <value>
        /// The comparison operands.
        /// </value>
        public ObservableCollection<ComparisonOperandViewModel> ComparisonOperands => _comparisonOperands;

        public Action CloseAction { get; set; }

        #endregion
    }
}
