/*
 * Models one operand row in the comparison selector: its expression text, the candidate it
 * resolves to, and whether that value can be compared with the subject's type. Setting Expression
 * either selects a saved-value candidate with the same name, or evaluates the text and wraps the
 * result as a watch-expression candidate. It then updates the error state, raises OperandChanged
 * and refreshes bindings. SelectedCandidate and Expression update each other, and the setters'
 * checks for differing values end that exchange. Candidates rebuilds the combo box items on every
 * read, filtered by the exclusion list.
 */
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.WatchTree.UI;
using Fclp.Internals.Extensions;
using ProfilingServerShared;

namespace DebuggerShared.Commands.Compare
{
    public class ComparisonOperandViewModel : ObservableObject
    {
        #region Errors

        private const string nullErrorMessage = "This value is null and cannot be used in a comparison.";

        /// <summary>
        /// These parts form the incompatible-types message. For example, subject type Order and
        /// candidate type Customer give "Cannot compare a Order to a Customer because they do not
        /// derive from the same base class."
        /// </summary>
        private readonly string _firstErrorText = $"Cannot compare a ";
        private readonly string _secondErrorText = " to a ";
        private readonly string _thirdErrorText = " because they do not derive from the same base class.";
        
        #endregion

        #region Private Fields
        private ComparisonCandidate _selectedCandidate;
        private readonly IExpressionEvaluator _expressionEvaluator;
        private readonly IEnumerable<ComparisonCandidate> _allCandidates;
        private readonly ITypeSymbol _subjecTypeSymbol;
        private readonly ComparisonOrchestrator _comparisonOrchestrator;
        private readonly SavedSnapshotsManager _savedSnapshotsManager;
        private string _expression;
        private bool _isNotSubject;
        private bool _isNotComperableToSubjectType;
        private string _errorMessage;
        private string _previewLable;
        #endregion

        /// <summary>
        /// Candidates chosen by other operands. Their names are filtered out of Candidates unless a
        /// name equals this operand's Expression.
        /// </summary>
        public IEnumerable<ComparisonCandidate> CandidatesToExclude { get; set; }
        #region CTOR

        public ComparisonOperandViewModel(IExpressionEvaluator expressionEvaluator, IEnumerable<ComparisonCandidate> candidatesToExclude,
            IEnumerable<ComparisonCandidate> allCandidates, ITypeSymbol subjecTypeSymbol,
            ComparisonOrchestrator comparisonOrchestrator, SavedSnapshotsManager savedSnapshotsManager, ComparisonCandidate selectedCandidate = null, bool isNotSubject = true)
        {
            IsNotSubject = isNotSubject;
            _allCandidates = allCandidates;
            SaveCommand = new RelayCommand(Save, CanSave);
            _subjecTypeSymbol = subjecTypeSymbol;
            _comparisonOrchestrator = comparisonOrchestrator;
            _savedSnapshotsManager = savedSnapshotsManager;
            _expressionEvaluator = expressionEvaluator;
            CandidatesToExclude = candidatesToExclude;
            // SelectedCandidate is set first and may already set Expression through its setter, in
            // which case the next assignment matches and skips ChangeOperand. With no candidate,
            // _expression still starts as null, so assigning the empty string runs ChangeOperand,
            // which calls the evaluator unless a saved value matches.
            SelectedCandidate = selectedCandidate;
            Expression = SelectedCandidate != null ? SelectedCandidate.CandidateValue.InternalName.ShortenStringByRemovingDebuggerTypeProxy() : string.Empty;
            
        }
        #endregion

        #region CanSave

        private bool CanSave(object o)
        {
            // Offered only when no saved value in the settings already has this candidate's name,
            // and the value is a DebugValue, the type Save casts to.
            return ElviRioSettings.Default.SavedValues.None(sv => sv.Name == SelectedCandidate.Name) && SelectedCandidate.CandidateValue is DebugValue;
        }

        #endregion

        #region UpdateOperand

        public void UpdateOperand()
        {
            // Raising the change makes bindings re-read the Candidates getter, which rebuilds the
            // filtered list.
            RaisePropertyChanged(nameof(Candidates));
        }

        #endregion

        #region Save

        private void Save(object o)
        {
            _savedSnapshotsManager.ShowSaveValueWindow((DebugValue)SelectedCandidate.CandidateValue, _comparisonOrchestrator);
        }

        #endregion

        #region SelectedCandidate

        public ComparisonCandidate SelectedCandidate
        {
            get => _selectedCandidate;
            set
            {
                _selectedCandidate = value;
                // Compares the raw internal name with Expression. When shortening changes the
                // name, the Expression setter still runs, but it skips ChangeOperand if the
                // shortened text already matches.
                if (value != null && value.CandidateValue.InternalName != Expression)
                {
                    Expression = value.CandidateValue.InternalName.ShortenStringByRemovingDebuggerTypeProxy();
                }
                RaisePropertyChanged(nameof(SelectedCandidate));
            }
        }

        #endregion

        #region PreviewLable

        public string PreviewLable
        {
            get => _previewLable;
            set
            {
                _previewLable = value;
                RaisePropertyChanged(nameof(PreviewLable));
            }
        }

        #endregion

        #region Candidates

        public ObservableCollection<CodeEditorComboBoxItemViewModel> Candidates
        {
            get
            {
                // An item is kept if its name equals the current expression or no excluded
                // candidate has that name, so the operand's own selection stays listed.
                var candidates =
                    _allCandidates.Where(c => c.Name.Equals(Expression) || CandidatesToExclude.None(cte => cte.Name.Equals(c.Name))).Select(cc => new ComparisonCandidateComboBoxItemViewModel(_savedSnapshotsManager)
                    {
                        Name = cc.Name,
                        ComparisonCandidateType = cc.ComparisonCandidateType
                    }).ToList();
                // For each excluded name that starts with "this.", watch-expression items named by
                // the rest are dropped. For example, excluding "this.Total" removes an item named
                // "Total".
                foreach (var exp in CandidatesToExclude)
                {
                    RemoveFields(candidates, exp.Name);
                }
                return new ObservableCollection<CodeEditorComboBoxItemViewModel>(candidates);
            }
        }

        private void RemoveFields(List<ComparisonCandidateComboBoxItemViewModel> candidates, string expressions)
        {
            if (expressions.StartsWith("this."))
                candidates.RemoveWhere(c => c.ComparisonCandidateType == ComparisonCandidateType.WatchExpression && expressions == "this." + c.Name);
        }

        #endregion

        #region IsNotSubject
        public bool IsNotSubject 
        { 
            get => _isNotSubject;
            set
            {
                _isNotSubject = value;
                RaisePropertyChanged(nameof(IsNotSubject));
            }
        }
        #endregion

        #region Expression

        public string Expression
        {
            get => _expression;
            set
            {
                // The error is cleared on every assignment, even an unchanged one, while
                // ChangeOperand runs only when the text differs.
                ErrorMessage = string.Empty;
                if (_expression != value)
                {
                    ChangeOperand(value);
                }
            }
        }

        private void ChangeOperand(string newExpression)
        {
            // Stored first so that the SelectedCandidate setter, which compares against
            // Expression, sees the new text.
            _expression = newExpression;
            
            // A saved value whose name matches exactly takes priority over evaluating the text.
            var candidate = _allCandidates.FirstOrDefault(c => c.Name.Equals(newExpression) && c.ComparisonCandidateType == ComparisonCandidateType.SavedValue);
            if (candidate != null) 
            {
                try
                {
                    SelectedCandidate = candidate;
                    IsNotComperableToSubjectType = false;
                }
                catch (System.IO.FileNotFoundException)
                {
                    // Set through the backing field with an InvalidDataValue as its value, so the
                    // following UpdateError flags the operand and shows that value's text.
                    _selectedCandidate = new ComparisonCandidate(ComparisonCandidateType.SavedValue, candidate.Name, null, new Lazy<IDataValue>(() => new InvalidDataValue(SelectedCandidate.Name, "This saved value has been deleted and no longer exist", candidate.Name, false, false, false)));
                    UpdateError();
                }
            }
            else
            {
                // The evaluator is called only when nothing is selected or the selected
                // candidate's shortened name differs from the new text. This avoids re-evaluating
                // when the change came from SelectedCandidate.
                var selectedCandidateValue = SelectedCandidate == null ? string.Empty : SelectedCandidate.CandidateValue.InternalName.ShortenStringByRemovingDebuggerTypeProxy();
                if (SelectedCandidate == null || !selectedCandidateValue.Equals(_expression))
                {
                    var newValue = _expressionEvaluator.EvaluateExpression(_expression, true);
                    // The already-evaluated value is wrapped in a Lazy and typed by its concrete
                    // type.
                    SelectedCandidate = new ComparisonCandidate(ComparisonCandidateType.WatchExpression, _expression, newValue.GetConcreteType(), new Lazy<IDataValue>(() => newValue));
                }
                // Blank text is never flagged as incompatible; the selector's CanCompare still
                // blocks it.
                if (Expression.IsNullOrWhiteSpace())
                {
                    IsNotComperableToSubjectType = false;
                }
                else
                {
                    UpdateError();
                }
            }
            // Raised on both paths of every effective change; the selector subscribes the
            // orchestrator to it.
            OperandChanged(this, null);
            RaisePropertyChanged(nameof(Expression));
            RaisePropertyChanged(nameof(ShouldShowToolTip));
        }

        public void UpdateError()
        {
            // The checks run in order: invalid value, then null value, then type compatibility.
            // The first two set their message and return early.
            if (SelectedCandidate.CandidateValue is InvalidDataValue)
            {
                IsNotComperableToSubjectType = true;
                ErrorMessage = SelectedCandidate.CandidateValue.ToString();
                return;
            }
            if (SelectedCandidate.CandidateValue.IsNull)
            {
                IsNotComperableToSubjectType = true;
                ErrorMessage = nullErrorMessage;
                return;
            }
            IsNotComperableToSubjectType =
                !ComparisonCandidateFinder.AreTypesComparable(_subjecTypeSymbol, SelectedCandidate.TypeSymbol);
            // A comparable type leaves the message null, whereas the Expression setter resets it
            // to an empty string.
            ErrorMessage = IsNotComperableToSubjectType ? GenerateErrorMessageForNotComperableTypes() : null;
        }

        /// <summary>
        /// Raised after each ChangeOperand so the tooltip follows the expression text.
        /// </summary>
        public bool ShouldShowToolTip => !_expression.IsEmpty();

        private string GenerateErrorMessageForNotComperableTypes()
        {
            return $"{_firstErrorText}{_subjecTypeSymbol.Name}{_secondErrorText}{SelectedCandidate.TypeSymbol.Name}{_thirdErrorText}";
        }

        #endregion

        #region ErrorMessage

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged(nameof(ErrorMessage));
            }
        }

        #endregion

        #region IsNotComperableToSubjectType

        public bool IsNotComperableToSubjectType
        {
            get => _isNotComperableToSubjectType;
            set
            {
                _isNotComperableToSubjectType = value;
                RaisePropertyChanged(nameof(IsNotComperableToSubjectType));
            }
        }

        #endregion

        #region SaveCommand

        public ICommand SaveCommand { get; set; }

        #endregion

        /// <summary>
        /// Starts with an empty handler so ChangeOperand can invoke it directly.
        /// </summary>
        public event EventHandler OperandChanged = (a, b) => { };
    }
}
