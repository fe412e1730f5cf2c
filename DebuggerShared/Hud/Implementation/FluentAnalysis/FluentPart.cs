/*
 * Holds the observable state of one step in a chained query: the syntax it came from, the editor
 * targets used to draw it, highlight and pin flags, its evaluation result, exception details and
 * the position it currently points to. Every mutable property goes through Set so that bound views
 * get change notification. The three position properties can only be written through
 * UpdateLocation, which also marks the step as calculated and raises LocationChanged once all the
 * values are in place. UpdateTimeOut and UpdateError reuse it to clear the position before they
 * record the failure, and Refresh asks listeners to re-read everything.
 */
using System;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.FluentAnalysis;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    public class FluentPart : ObservableObject
    {
        /// <summary>
        /// Raised only at the end of UpdateLocation, including the calls made from UpdateTimeOut
        /// and UpdateError, so handlers see the new indices and node together.
        /// </summary>
        public event EventHandler LocationChanged;
        private bool _isHighlighted;
        private bool _isHighlightedFromSelectedToPinned;
        private bool _isSelectedFromSelectedToPinned;
        private bool _isPinned;
        private bool _isSelected;
        private int? _destinationCount;
        /// <summary>
        /// Starts as Empty and stays that way until one of the Update methods runs.
        /// </summary>
        private FluentPartEvaluation _evaluation = FluentPartEvaluation.Empty;
        private bool _selectedIndexThrowException;
        private int? _sourceIndex;
        private int? _destinationIndex;
        private FluentPartReachability _reachability;
        private string _exceptionFullName;
        private string _exceptionMessage;
        private bool _canNavigateBack;
        private NodeIdentifier _selectedNodeIdentifier;

        /// <summary>
        /// isComprehensionSyntax is stored as IsTransformedSyntax; every other flag starts false.
        /// </summary>
        public FluentPart(int operationIndex, InvocationExpressionSyntax buildGraphNode, InvocationExpressionSyntax entireLinqQuery, SyntaxNode originalLinqQuery, bool isComprehensionSyntax, bool invocationThrowException)
        {
            OperationIndex = operationIndex;
            BuildGraphNode = buildGraphNode;
            EntireLinqQuery = entireLinqQuery;
            OriginalLinqQuery = originalLinqQuery;
            InvocationThrowException = invocationThrowException;
            IsTransformedSyntax = isComprehensionSyntax;
        }

        /// <summary>
        /// The navigation helpers find neighbours by looking for OperationIndex plus or minus one,
        /// so a gap in the numbering makes those lookups return null.
        /// </summary>
        public int OperationIndex { get; }
        public InvocationExpressionSyntax BuildGraphNode { get; set; }
        public InvocationExpressionSyntax EntireLinqQuery { get; set; }
        public SyntaxNode OriginalLinqQuery { get; set; }

        public string OperationName { get; internal set; }

        /// <summary>
        /// The GetPart helpers match parts by this target, or by its syntax node, so it acts as the
        /// part's identity in lookups.
        /// </summary>
        public VisualizationTarget OriginalPartVisualizationTargetWithEndTextSpan { get; internal set; }

        public VisualizationTarget PartVisualizationTargetWithEndTextSpan { get; internal set; }
        public VisualizationTarget InvocationNameAndParametersVisualizationTarget { get; internal set; }
        public VisualizationTarget InvocationNameVisualizationTarget { get; internal set; }
        public VisualizationTarget QueryClauseVisualizationTarget { get; internal set; }
        public VisualizationTarget ExceptionVisualizationTarget { get; set; }
        public bool InvocationThrowException { get; private set; }
        public bool IsTransformedSyntax { get; private set; }

        #region Highlight properties

        public bool IsSelected
        {
            get { return _isSelected; }
            // Every setter passes Set an expression naming the property, and that expression
            // supplies the name used for change notification.
            set { Set(ref _isSelected, value, () => IsSelected); }
        }

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set { Set(ref _isHighlighted, value, () => IsHighlighted); }
        }

        public bool IsHighlightedFromHoveredToPinned
        {
            get { return _isHighlightedFromSelectedToPinned; }
            set { Set(ref _isHighlightedFromSelectedToPinned, value, () => IsHighlightedFromHoveredToPinned); }
        }

        public bool IsPartFromSelectedToPinned
        {
            get { return _isSelectedFromSelectedToPinned; }
            set { Set(ref _isSelectedFromSelectedToPinned, value, () => IsPartFromSelectedToPinned); }
        }

        public bool IsPinned
        {
            get { return _isPinned; }
            set { Set(ref _isPinned, value, () => IsPinned); }
        }

        #endregion

        public int? DestinationCount
        {
            get { return _destinationCount; }
            set { Set(ref _destinationCount, value, () => DestinationCount); }
        }


        public FluentPartEvaluation Evaluation
        {
            get { return _evaluation; }
            set { Set(ref _evaluation, value, () => Evaluation); }
        }

        public bool SelectedIndexThrowException
        {
            get
            {
                return _selectedIndexThrowException;
            }
            set
            {
                Set(ref _selectedIndexThrowException, value, () => SelectedIndexThrowException);
            }
        }

        public string ExceptionFullName
        {
            get
            {
                return _exceptionFullName;
            }
            set
            {
                Set(ref _exceptionFullName, value, () => ExceptionFullName);
            }
        }

        public string ExceptionMessage
        {
            get
            {
                return _exceptionMessage;
            }
            set
            {
                Set(ref _exceptionMessage, value, () => ExceptionMessage);
            }
        }

        public NodeIdentifier SelectedNodeIdentifier
        {
            get
            {
                return _selectedNodeIdentifier;
            }
            // This setter and the setters of the two indices are private, so these three values
            // change only through UpdateLocation.
            private set
            {
                Set(ref _selectedNodeIdentifier, value, () => SelectedNodeIdentifier);
            }
        }

        public int? SourceIndex
        {
            get
            {
                return _sourceIndex;
            }
            private set
            {
                Set(ref _sourceIndex, value, () => SourceIndex);
            }
        }

        public int? DestinationIndex
        {
            get
            {
                return _destinationIndex;
            }
            private set
            {
                Set(ref _destinationIndex, value, () => DestinationIndex);
            }
        }

        public FluentPartReachability Reachability
        {
            get
            {
                return _reachability;
            }
            set
            {
                Set(ref _reachability, value, () => Reachability);
            }
        }

        public bool CanNavigateBack
        {
            get
            {
                return _canNavigateBack;
            }
            set
            {
                Set(ref _canNavigateBack, value, () => CanNavigateBack);
            }
        }

        /// <summary>
        /// UpdateLocation has to run first because it sets Evaluation to Calculated; assigning
        /// TimeOut afterwards is what leaves the timeout visible, and swapping the two lines would
        /// show a calculated step with no position.
        /// </summary>
        public void UpdateTimeOut()
        {
            UpdateLocation(null, null, null);
            Evaluation = FluentPartEvaluation.TimeOut;
        }

        /// <summary>
        /// Uses the same order as UpdateTimeOut: the position is cleared and LocationChanged fires,
        /// and then the Calculated evaluation is replaced by an Error that carries errorMessage.
        /// </summary>
        public void UpdateError(string errorMessage)
        {
            UpdateLocation(null, null, null);
            Evaluation = new FluentPartEvaluation(FluentPartEvaluationType.Error, errorMessage);
        }

        public void UpdateLocation(int? sourceIndex, NodeIdentifier selectedNodeIdentifier, int? destinationIndex)
        {
            // Every call marks the step as calculated, even when all the arguments are null, which
            // is why callers recording a failure overwrite Evaluation afterwards.
            Evaluation = new FluentPartEvaluation(FluentPartEvaluationType.Calculated, null);
            SourceIndex = sourceIndex;
            SelectedNodeIdentifier = selectedNodeIdentifier;

            DestinationIndex = destinationIndex;
            // Raised last so that handlers read the new SourceIndex, SelectedNodeIdentifier and
            // DestinationIndex together; the null-conditional skips it when there are no
            // subscribers.
            LocationChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Returns null when no node is selected; otherwise the object returned by Clone is cast
        /// back with as.
        /// </summary>
        public NodeIdentifier CopyPosition() => SelectedNodeIdentifier?.Clone() as NodeIdentifier;

        public void Refresh()
        {
            // An empty property name tells INotifyPropertyChanged listeners that every property
            // may have changed, so bound views re-read all values at once.
            RaisePropertyChanged(String.Empty);
        }
    }
}
