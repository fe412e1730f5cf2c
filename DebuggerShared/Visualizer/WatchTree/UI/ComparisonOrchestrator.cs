/*
 * Coordinates the comparison window, in which one debugger value, the subject, is compared with
 * candidate values and saved snapshots. ShowComparisonWindow gathers candidates, builds the
 * selector view model and view, and sets the subject as the left side. From then on that view
 * model is the shared state the other members read and edit, and most of them treat a null view
 * model as no window being open. Snapshot saves and deletions, theme changes and operand edits
 * push updates into the operands and raise ComparisonViewModelUpdated. The window closes when the
 * debugger changes mode or when the active code view closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using DebuggerShared.Commands.Compare;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common.UI;
using ProfilingServerShared;
using SafeDebuggerShared.Visualizer.Controller;
using EventArgs = System.EventArgs;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    /// <summary>
    /// The Shared policy gives one instance per MEF container, so every importer sees the same
    /// window state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared), InheritedExport]
    public class ComparisonOrchestrator : INotifyPropertyChanged
    {
        private readonly ComparisonCandidateFinder _comparisonCandidateFinder;
        private readonly DebugController _debugController;
        private readonly SavedSnapshotsManager _savedSnapshotsManager;

        /// <summary>
        /// Preview labels chosen by operand position in GenerateOperandReview.
        /// </summary>
        private const string RestOfOperandsPeviewText = "And with:";
        private const string FirstNonSubjectOperandPreviewText = "With:";

        private IDataValue _leftSide;
        private ComparisonCandidateSelectorViewModel _comparisonWindowViewModel;
        private Action _detachTextViewClosed;

        /// <summary>
        /// Starts with an empty handler, so the event always has at least one subscriber.
        /// </summary>
        public event EventHandler ComparisonViewModelUpdated = (a, b) => { };

        [ImportingConstructor]
        public ComparisonOrchestrator(ComparisonCandidateFinder comparisonCandidateFinder, DebugController debugController,
            SavedSnapshotsManager savedSnapshotsManager,
            IThemingManager themingManager)
        {
            // Wiring failures are logged without showing UI instead of being thrown, so
            // composition goes on; fields assigned before the failure stay set.
            try
            {
                _comparisonCandidateFinder = comparisonCandidateFinder;
                _debugController = debugController;
                _savedSnapshotsManager = savedSnapshotsManager;
                _savedSnapshotsManager.ValueSaved += SavedSnapshotsManagerOnValueSaved;
                _savedSnapshotsManager.ValueDeleted += SavedSnapshotsManagerOnValueDeleted;

                // Entering either design mode or break mode closes the window, so a comparison is
                // closed once debugging stops or the debugger breaks again.
                VisualStudioEvents.DebuggerEnterDesignMode += (sender, args) => CloseComparisonWindow();
                VisualStudioEvents.DebuggerEnterBreakMode += (sender, args) => CloseComparisonWindow();
                // With no window open, ComparisonOperands returns a fresh empty collection, so a
                // theme change then does nothing.
                themingManager.ThemeChanged += (s, e) => ComparisonOperands.ForEach(cop => cop.UpdateError());
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// Removes every candidate with the deleted name, clears the expression of the first
        /// operand that uses that name, and then refreshes all operands.
        /// </summary>
        private void SavedSnapshotsManagerOnValueDeleted(object sender, ValueDeletedEventArgs valueDeletedEventArgs)
        {
            if (_comparisonWindowViewModel != null)
            {
                _comparisonWindowViewModel.Candidates.RemoveWhere(c => c.Name == valueDeletedEventArgs.Name);
            }
            // Only the first matching operand is cleared; the emptied slot can later be refilled
            // by AddComparisonOperand.
            var fisrtOperandByName = ComparisonOperands.FirstOrDefault(o => o.Expression == valueDeletedEventArgs.Name);
            if (fisrtOperandByName != null)
            {
                fisrtOperandByName.Expression = string.Empty;
            }
            ComparisonOperands.ForEach(cop => cop.UpdateOperand());
        }

        /// <summary>
        /// A new snapshot becomes a candidate only while a window is open, but the operands are
        /// refreshed in either case.
        /// </summary>
        private void SavedSnapshotsManagerOnValueSaved(object sender, ValueSavedEventArgs valueSavedEventArgs)
        {
            if (_comparisonWindowViewModel != null)
            {
                _comparisonWindowViewModel.Candidates.Add(valueSavedEventArgs.Value);
            }
            ComparisonOperands.ForEach(cop => cop.UpdateOperand());
        }

        /// <summary>
        /// Removing a Closed handler that was never added has no effect, so this is harmless when
        /// no view was subscribed.
        /// </summary>
        private void CloseComparisonWindow()
        {
            if (_comparisonWindowViewModel != null)
            {
                _comparisonWindowViewModel.CloseAction();
            }

            DetachTextViewClosed();
        }

        private void DetachTextViewClosed()
        {
            if (_detachTextViewClosed != null)
            {
                _detachTextViewClosed();
                _detachTextViewClosed = null;
            }
        }

        private void TextViewOnClosed(object sender, EventArgs eventArgs)
        {
            CloseComparisonWindow();
        }

        /// <summary>
        /// Assigning an equal value is ignored; otherwise ComparisonSubjectName is also notified
        /// because it is derived from this value.
        /// </summary>
        public IDataValue LeftSide
        {
            get { return _leftSide; }
            set
            {
                if (Equals(_leftSide, value)) return;
                _leftSide = value;
                OnPropertyChanged();
                OnPropertyChanged("ComparisonSubjectName");
            }
        }

        /// <summary>
        /// Write-only; every assignment, including null from ClearData, raises
        /// ComparisonViewModelUpdated.
        /// </summary>
        public ComparisonCandidateSelectorViewModel ComparisonWindowViewModel
        {
            set
            {
                _comparisonWindowViewModel = value;
                ComparisonViewModelUpdated.Raise(this);
            }
        }

        /// <summary>
        /// Requires an open window. Reuses the first operand with an empty expression, such as one
        /// cleared by a snapshot deletion, before appending a new one; UpdateOperandsChanged then
        /// relabels and refreshes every operand.
        /// </summary>
        public void AddComparisonOperand(ComparisonCandidate candidate)
        {
            var firstEmptyOperand = _comparisonWindowViewModel.ComparisonOperands.FirstOrDefault(o => o.Expression.IsEmpty());
            if (firstEmptyOperand != null)
            {
                firstEmptyOperand.SelectedCandidate = candidate;
            }
            else
            {
                _comparisonWindowViewModel.AddComparisonOperand(candidate);
                ComparisonViewModelUpdated.Raise(this);
            }
            UpdateOperandsChanged();
        }

        /// <summary>
        /// Delegates to the view model's add command and also requires an open window.
        /// </summary>
        public bool CanAddComparisonOperand(ComparisonCandidate candidate)
        {
            return _comparisonWindowViewModel.AddCommand.CanExecute(candidate);
        }

        public IEnumerable<ComparisonCandidate> AllComparisonCandidates
        {
            get
            {
                return _comparisonWindowViewModel == null 
                    ? Enumerable.Empty<ComparisonCandidate>() 
                    : _comparisonWindowViewModel.Candidates;
            }
        }

        /// <summary>
        /// With no window open, a new empty collection is returned each time, so anything added to
        /// it is lost.
        /// </summary>
        public ObservableCollection<ComparisonOperandViewModel> ComparisonOperands
        {
            get
            {
                return _comparisonWindowViewModel == null 
                    ? new ObservableCollection<ComparisonOperandViewModel>()
                    : _comparisonWindowViewModel.ComparisonOperands;
            }
        }

        public void OnOperandChanged(object sender, EventArgs e)
        {
            UpdateOperandsChanged();
        }

        /// <summary>
        /// Labels are assigned before operands update, and listeners are told afterwards.
        /// </summary>
        public void UpdateOperandsChanged()
        {
            ComparisonOperands.ForEach(o => o.PreviewLable = GenerateOperandReview(o));
            ComparisonOperands.ForEach(o => o.UpdateOperand());
            ComparisonViewModelUpdated.Raise(this);
        }

        /// <summary>
        /// Index 0 is the subject and gets "Compare:", index 1 gets "With:", and any later index,
        /// such as 3, gets "And with:". An operand that is not in the collection has index -1 and
        /// also gets "And with:".
        /// </summary>
        private string GenerateOperandReview(ComparisonOperandViewModel operand)
        {
            switch (ComparisonOperands.IndexOf(operand))
            {
                case 0: return "Compare:";
                case 1: return FirstNonSubjectOperandPreviewText;
                default:return RestOfOperandsPeviewText;
            }
        }

        /// <summary>
        /// Empty when no subject is set, for example after ClearData.
        /// </summary>
        public string ComparisonSubjectName
        {
            get
            {
                if (LeftSide != null)
                {
                    return LeftSide.DisplayName;
                }

                return "";
            }
        }

        #region Implementation of INotifyPropertyChanged

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        /// <summary>
        /// Resetting through the setters raises PropertyChanged and ComparisonViewModelUpdated; the
        /// requery makes bound commands re-check CanExecute against the cleared state.
        /// </summary>
        public void ClearData()
        {
            LeftSide = null;
            ComparisonWindowViewModel = null;
            ComparisonWindowView = null;
            CommandManager.InvalidateRequerySuggested();
        }

        public void ShowComparisonWindow(IDataValue subject, ComparisonCandidate firstOperand)
        {
            var type = subject.GetConcreteType();
            // Saved values whose backing file no longer exists are dropped before candidates are
            // gathered.
            ElviRioSettings.Default.SavedValues.RemoveWhere(sv => !File.Exists(sv.FilePath));
            // Candidates are matched to the subject's concrete type, and no names are excluded.
            var candidates = _comparisonCandidateFinder.GetCandidates(_debugController.GetUpdatedParseData(), type, Enumerable.Empty<string>());
            // The subject is wrapped as a candidate whose value is produced lazily from the given
            // subject.
            var selfCandidate = new ComparisonCandidate(ComparisonCandidateType.LeftSide, subject.DisplayName, subject.GetConcreteType(), new Lazy<IDataValue>(() => subject));
            var viewModel = new ComparisonCandidateSelectorViewModel(new VsSDKExpressionEvaluator(), selfCandidate, this, candidates, _savedSnapshotsManager);
            // The view model must be set before anything reads operands, because
            // ComparisonOperands and the labels depend on it.
            ComparisonWindowViewModel = viewModel;
            ComparisonWindowView = new ComparisonCandidateSelectorView() { DataContext = viewModel, };
            LeftSide = subject;
            if (firstOperand != null)
            {
                // The chosen operand goes into slot 1, right after the subject at slot 0, so the
                // new view model must already hold at least two operands.
                viewModel.ComparisonOperands[1].SelectedCandidate = firstOperand;
            }
            ComparisonWindowView.Show();
            UpdateOperandsChanged();
            // Ties the window's lifetime to the active code view; CloseComparisonWindow removes
            // this handler.
            DetachTextViewClosed();
            var codeView = VisualStudioServices.VsTextManager.GetActiveCodeView();
            if (codeView != null)
            {
                var textView = codeView.GetTextViewHost().TextView;
                textView.Closed += TextViewOnClosed;
                _detachTextViewClosed = () => { textView.Closed -= TextViewOnClosed; };
            }
        }

        public ComparisonCandidateSelectorView ComparisonWindowView { get; set; }
    }
}
