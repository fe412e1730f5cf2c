/*
 * Base for the states that put one fluent operator part's results into the source, projection and
 * destination watch trees. It holds the shared view model and a single pending deferred-selection
 * action. It also turns a fluent part's source or destination index, or the graph analyzer's first
 * produced or consumed node, into a consumed or produced selection. Subclasses decide how results
 * are laid out, how a selection is applied and when the view is not ready. A deferred request is
 * stored and replays only when SetSelectionDifferedExecution is invoked and the state is ready.
 */
using System;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.FluentAnalysis;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.Common.Services;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    internal abstract class OperationResultsBaseState
    {
        private readonly FluentExpressionResultsViewModel _expressionResultsViewModel;
        /// <summary>
        /// One-element array holding the missing-value marker, used by subclasses to blank a watch
        /// control.
        /// </summary>
        protected readonly IDataValue[] EmptyDataValueForeWatchControl = new[] { MissingDataValue.Instance };

        protected OperationResultsBaseState(FluentExpressionResultsViewModel expressionResultsViewModel)
        {
            // The view model is needed by every member, so it is checked once here.
            if (expressionResultsViewModel == null) throw new ArgumentNullException(nameof(expressionResultsViewModel));
            _expressionResultsViewModel = expressionResultsViewModel;
        }

        protected FluentExpressionResultsViewModel ExpressionResultsViewModel
        {
            get { return _expressionResultsViewModel; }
        }

        public abstract void ShowResults();

        /// <summary>
        /// The destination index takes precedence, and the source index is used only when the
        /// destination index is null.
        /// </summary>
        public virtual void UpdateSelectionBySelectedPart()
        {
            if (ExpressionResultsViewModel.SelectedPart.DestinationIndex != null)
            {
                SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel,
                    ExpressionResultsViewModel.SelectedPart.DestinationIndex.Value);
            }
            else if (ExpressionResultsViewModel.SelectedPart.SourceIndex != null)
            {
                SelectNode(ExpressionResultsViewModel.SourceTreeViewModel,
                    ExpressionResultsViewModel.SelectedPart.SourceIndex.Value);
            }
        }

        public abstract void ClearData();

        public abstract void OnProjectedNodeSelected(object node);

        internal abstract NavigationVisualizationInfo GetConsumedNavigationInfo();

        public abstract void OnSourceNodeSelected(object node);

        internal abstract NavigationVisualizationInfo GetProducedNavigationInfo();

        public abstract void OnDestinationNodeSelected(object node);

        /// <summary>
        /// After a search in the source tree, the part's source index is reapplied if there is one.
        /// Otherwise SetSelection picks the best available target.
        /// </summary>
        public void UpdateAfterSourceTreeSearchEnded()
        {
            if (ExpressionResultsViewModel?.SelectedPart?.SourceIndex != null)
            {
                var consumedIndex = ExpressionResultsViewModel.SelectedPart.SourceIndex.Value;
                SetConsumedSelection(consumedIndex);
            }
            else
            {
                SetSelection(ExpressionResultsViewModel?.SelectedPart);
            }
        }

        public void UpdateAfterProjectionTreeSearchEnded()
        {
            // The projection index comes from the selected node identifier. The base
            // UpdateProjectionNodeSelected does nothing, so only subclasses that override it
            // react.
            if (ExpressionResultsViewModel?.SelectedPart?.SelectedNodeIdentifier != null)
            {
                var projectionIndex = ExpressionResultsViewModel.SelectedPart.SelectedNodeIdentifier.IndexInOperatorLambda;
                UpdateProjectionNodeSelected(projectionIndex);
            }
            else
            {
                SetSelection(ExpressionResultsViewModel?.SelectedPart);

            }
        }

        public void UpdateAfterDestinationTreeSearchEnded()
        {
            if (ExpressionResultsViewModel?.SelectedPart?.DestinationIndex != null)
            {
                var producedIndex = ExpressionResultsViewModel.SelectedPart.DestinationIndex.Value;
                SetProducedSelection(producedIndex);
            }
            else
            {
                SetSelection(ExpressionResultsViewModel?.SelectedPart);
            }
        }

        protected abstract void SetConsumedSelectionInternal(int consumedIndex, NavigationVisualizationInfo navigationInfo = null);
        protected abstract void SetProducedSelectionInternal(int producedIndex, NavigationVisualizationInfo navigationInfo = null);

        /// <summary>
        /// Holds at most one pending selection. Each new request replaces the previous one, so only
        /// the latest survives until it runs.
        /// </summary>
        private Action _setSelectionDifferedExecution = () => { };
        public Action SetSelectionDifferedExecution => _setSelectionDifferedExecution;

        protected abstract bool ShouldDifferedSelection();

        /// <summary>
        /// Empty by default, for states that have no projection tree.
        /// </summary>
        protected virtual void UpdateProjectionNodeSelected(int? projectionIndex)
        {

        }

        internal void SetProducedSelection(int producedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            // When the view is not ready, the request is stored instead of applied. The stored
            // action checks readiness again when invoked and stays pending if still not ready;
            // once it runs, it clears itself.
            if (ShouldDifferedSelection())
            {
                _setSelectionDifferedExecution = () =>
                {
                    if (ShouldDifferedSelection())
                        return;
                    _setSelectionDifferedExecution = () => { };
                    SetProducedSelectionInternal(producedIndex, navigationInfo);
                };
                return;
            }
            // An immediate selection also drops any earlier pending request, so a stale deferred
            // selection cannot overwrite it later.
            _setSelectionDifferedExecution = () => { };
            SetProducedSelectionInternal(producedIndex, navigationInfo);
        }

        /// <summary>
        /// Maps a clicked node to its position among the root's children, or null when no part is
        /// selected or the node is of another type.
        /// </summary>
        protected int? GetNodeIndex(object node)
        {
            if (ExpressionResultsViewModel.SelectedPart == null)
                return null;

            if (node is ExpressionTreeNode expressionTreeNode)
                return expressionTreeNode.IndexWithinRoot;

            return null;
        }


        protected void HighlightNodes(WatchTree.Model.WatchTree watchTree, params int[] indexes)
        {
            // Trees without a root or children are skipped rather than treated as an error.
            if(watchTree?.Root?.Children == null)
                return;
            var index = 0;
            foreach (var expressionTreeNode in watchTree.Root.Children)
            {
                // Children are matched by position. For example, indexes {1} on three children
                // highlights the second and unhighlights the others, and an empty indexes list
                // unhighlights all. The flag is written only when it changes.
                if (indexes.Contains(index))
                {
                    if (!expressionTreeNode.IsHighlighted)
                        expressionTreeNode.IsHighlighted = true;
                }
                else if (expressionTreeNode.IsHighlighted)
                {
                    expressionTreeNode.IsHighlighted = false;
                }
                index++;
            }
        }

        protected void SelectNode(WatchTree.Model.WatchTree watchTree, int? index)
        {
            if(watchTree?.Root?.Children == null)
                return;
            if (index.HasValue)
            {
                // Only the child at position index is asked to be selected. An index past the last
                // child matches nothing and changes no selection. A null index clears the tree's
                // selection.
                watchTree.Root.Children.Where((item, i) => i == index.Value).ForEach(epxNode => watchTree.RaiseShouldBeSelected(epxNode, false));
            }
            else
            {
                watchTree.RaiseClearSelection();
            }
        }

        internal void SetSelection(FluentPart fluentPart)
        {
            // Precedence: destination index, then source index, then the graph analyzer's first
            // produced node, then its first consumed node. If none exists, nothing is selected.
            if (fluentPart == null)
                return;
            if (fluentPart.DestinationIndex != null)
            {
                SetProducedSelection(fluentPart.DestinationIndex.Value);
            }
            else if (fluentPart.SourceIndex != null)
            {
                SetConsumedSelection(fluentPart.SourceIndex.Value);
            }
            else
            {
                var firstProducedNodeIdentifier =
                    ExpressionResultsViewModel.GraphAnalyzer.GetFirstProducedNodeIdentifier(
                        fluentPart.OperationIndex);
                if (firstProducedNodeIdentifier != null)
                {
                    SetProducedSelection(firstProducedNodeIdentifier.IndexInOperatorLambda);
                }
                else
                {
                    var firstConsumedNodeIdentifier =
                        ExpressionResultsViewModel.GraphAnalyzer.GetFirstConsumedNodeIdentifier(
                            fluentPart.OperationIndex);
                    if (firstConsumedNodeIdentifier != null)
                    {
                        SetConsumedSelection(firstConsumedNodeIdentifier.IndexInOperatorLambda);
                    }
                }
            }
        }

        internal void SetConsumedSelection(int consumedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            if (ShouldDifferedSelection())
            {
                _setSelectionDifferedExecution = () =>
                    {
                        if (ShouldDifferedSelection())
                            return;
                        _setSelectionDifferedExecution = () => { };
                        SetConsumedSelectionInternal(consumedIndex, @navigationInfo);
                    };
                return;
            }
            _setSelectionDifferedExecution = () => { };
            SetConsumedSelectionInternal(consumedIndex, @navigationInfo);
        }

        /// <summary>
        /// Chooses how a column value is drawn. Only a first data member of concrete type bool
        /// gives BooleanRedGreen. Values without data members, or with any other member type, are
        /// drawn normally.
        /// </summary>
        protected SpecializedDataValue GetSpecializedDataValue(IDataValue valueShownInColumn)
        {
            var concreteType = valueShownInColumn.GetConcreteType();

            var rootElementType = concreteType.GetTypesOfItemsInIEnumerable();

            if (valueShownInColumn.HasDataMembers)
            {
                var columnElementsType = valueShownInColumn.DataMembers[0].GetConcreteType();
                if (columnElementsType.Is(typeof(bool)))
                {
                    return SpecializedDataValue.BooleanRedGreen;
                }
            }

            return SpecializedDataValue.Normal;
        }
    }
}
