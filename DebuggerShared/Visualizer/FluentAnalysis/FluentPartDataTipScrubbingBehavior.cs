/*
 * Drives scrubbing over a fluent (LINQ) part shown in the editor: each scrub step moves the
 * selected item index in either the part's consumed (source) sequence or its produced
 * (destination) sequence, and a data tip is shown for the part. On attach it resolves the
 * orchestrator, the part state, the shared data-tip state and the window factory. It also ties its
 * own disposal to the view model's Disposing event. UpdateIndex makes sure the part is selected,
 * asks FluentPartDataTipSharedState which sequence is active, clamps the new index, maps it to
 * node identifiers through the selected LINQ graph analyzer, and passes the resulting indexes to
 * the orchestrator.
 */
using System;
using System.Windows;
using DebuggerShared.Behaviors;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Hud.Implementation.FluentAnalysis;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    public class FluentPartDataTipScrubbingBehavior : ScrubbingBehaviorWithWindow
    {
        IFluentExpressionOrchestrator _fluentOrchestrator;
        IFluentPartState _fluentPartState;
        private FluentPartDataTipSharedState _fluentPartDataTipSharedState;
        FluentPartDataTipWindowFactory _dataTipPositionCalculator;

        protected override void OnAttached()
        {
            base.OnAttached();
            // Node becomes the part's entire LINQ query. It is null when the DataContext is not a
            // FluentExpressionPartViewModel.
            this.Node = this.AssociatedViewModelPart?.EntireLinqQuery;
            // Services are resolved once here. UpdateIndex and ShowToolTipWindow use them without
            // null checks.
            this._fluentOrchestrator = VisualStudioServices.ComponentModel.GetService<IFluentExpressionOrchestrator>();
            this._fluentPartState = VisualStudioServices.ComponentModel.GetService<IFluentPartState>();
            this._fluentPartDataTipSharedState = VisualStudioServices.ComponentModel.GetService<FluentPartDataTipSharedState>();
            this._dataTipPositionCalculator = VisualStudioServices.ComponentModel.GetService<FluentPartDataTipWindowFactory>();
            if (this.AssociatedViewModel != null)
            {
                // This subscription is removed in DisposeInternal.
                this.AssociatedViewModel.Disposing += AssociatedViewModelOnDisposing;
            }
        }

        private void AssociatedViewModelOnDisposing(object sender, EventArgs eventArgs)
        {
            this.Dispose();
        }

        /// <summary>
        /// Re-read from the DataContext on every access, so this can become null whenever the
        /// DataContext changes.
        /// </summary>
        FluentExpressionPartViewModel AssociatedViewModel => AssociatedObject?.DataContext as FluentExpressionPartViewModel;
        FluentPart AssociatedViewModelPart => AssociatedViewModel?.FluentPart;

        /// <summary>
        /// Does nothing once disposal has begun or while the fluent part state is inactive.
        /// </summary>
        protected override void UpdateIndex(int indexDelta)
        {
            if (this.DisposedOrDisposing)
            {
                return;
            }

            if (!this._fluentPartState.Active)
            {
                return;
            }

            _fluentOrchestrator.UpdateSelectedPartIfNecessary(this.AssociatedViewModelPart);
            // A part that is still not selected after the conditional update is selected
            // explicitly.
            if (!this.AssociatedViewModelPart.IsSelected)
            {
                this._fluentOrchestrator.UpdateSelectedPart(this.AssociatedViewModelPart);
            }

            // The source index is scrubbed only when the shared state names this part and marks
            // its source tree as selected. In every other case the destination index is scrubbed.
            if(this.NeedToUpdateSourceIndex())
            {
                UpdateConsumedIndex(indexDelta);
            }
            else
            {
                UpdateProducedIndex(indexDelta);
            }
        }

        protected override bool ShowToolTipWindow()
        {
            if (this.DisposedOrDisposing)
            {
                return false;
            }


            // The connection's start point (X1, Y1) is converted to screen coordinates and used as
            // the line-left position for placing the window.
            Point windowTopLeftInWindowCoordinates = new Point(this.Connection.X1, this.Connection.Y1);
            var windowLeftTopLinePositionInScreenCoordinates = this.Connection.PointToScreen(windowTopLeftInWindowCoordinates);
            return this._dataTipPositionCalculator.ShowWindow(this.AssociatedViewModelPart, AssociatedObject,
                windowLeftTopLinePositionInScreenCoordinates, this.HandleKeyPressed,
                this.IsEligibleToCloseDataTip, this.OnDataTipClosed);
        }

        /// <summary>
        /// Returns false when another part is recorded or when SourceTreeSelected is null.
        /// </summary>
        private bool NeedToUpdateSourceIndex()
        {
            if (this._fluentPartDataTipSharedState.SelectedPart == this.AssociatedViewModelPart)
            {
                if (this._fluentPartDataTipSharedState.SourceTreeSelected.HasValue)
                {
                    return this._fluentPartDataTipSharedState.SourceTreeSelected.Value;
                }
            }

            return false;
        }

        private void UpdateConsumedIndex(int indexDelta)
        {
            if (this.AssociatedViewModel == null) return;
            if (!this.AssociatedViewModel.IsSelected)
            {
                this._fluentOrchestrator.UpdateSelectedPart(this.AssociatedViewModelPart);
            }

            // Without a known SourceIndex there is nothing to scrub, so no indexes are updated.
            if (this.AssociatedViewModelPart.SourceIndex != null)
            {
                int newIndex = this.CalculateNewSourceIndex(indexDelta);
                var firstConsumedNodeIdentifier =
                    this._fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer()
                        .GetConsumedNodeIdentifier(this.AssociatedViewModelPart.OperationIndex, newIndex);
                // For the first operation, when the consumed node belongs to operator 0, the
                // consumed node's lambda index is passed as both the source and the destination
                // index instead of looking up a destination.
                if (this.AssociatedViewModelPart.OperationIndex == 0 && firstConsumedNodeIdentifier != null && firstConsumedNodeIdentifier.OperatorIndex == 0)
                {
                    this._fluentOrchestrator.UpdateSelectedIndexesForSelectedPart(firstConsumedNodeIdentifier?.IndexInOperatorLambda,
                        firstConsumedNodeIdentifier, firstConsumedNodeIdentifier?.IndexInOperatorLambda);
                    return;
                }

                // Otherwise the first destination produced from the consumed node is looked up. A
                // null consumed node leaves every index argument null.
                NodeIdentifier selectedProducedNodeIdentifier = null;
                if (firstConsumedNodeIdentifier != null)
                {
                    selectedProducedNodeIdentifier =
                        this._fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer()
                            .GetOperationFirstDestinationIdentifier(firstConsumedNodeIdentifier);
                }
                this._fluentOrchestrator.UpdateSelectedIndexesForSelectedPart(firstConsumedNodeIdentifier?.IndexInOperatorLambda,
                    firstConsumedNodeIdentifier, selectedProducedNodeIdentifier?.IndexInOperatorLambda);
            }
        }

        /// <summary>
        /// Example: SourceIndex 3 and delta -5 give -2, which is clamped to 0. For operation 0 with
        /// DestinationCount 4, an index of 6 becomes 3. Otherwise the upper bound comes from the
        /// DestinationCount of the part returned by GetPreviousPart.
        /// </summary>
        private int CalculateNewSourceIndex(int indexDelta)
        {
            int newIndex = this.AssociatedViewModelPart.SourceIndex.Value + indexDelta;
            if (newIndex < 0)
            {
                newIndex = 0;
            }
            if (this.AssociatedViewModelPart.OperationIndex == 0 && this.AssociatedViewModelPart.DestinationCount <= newIndex && this.AssociatedViewModelPart.DestinationCount != null)
            {
                return this.AssociatedViewModelPart.DestinationCount.Value - 1;
            }
            var nextPart = this._fluentPartState.GetPreviousPart(this.AssociatedViewModelPart);
            if (nextPart != null)
            {
                if (nextPart.DestinationCount <= newIndex && nextPart.DestinationCount != null)
                {
                    return nextPart.DestinationCount.Value - 1;
                }
            }

            return newIndex;
        }

        private void UpdateProducedIndex(int indexDelta)
        {
            if (this.AssociatedViewModel == null) return;
            if (!this.AssociatedViewModel.IsSelected)
            {
                this._fluentOrchestrator.UpdateSelectedPart(this.AssociatedViewModelPart);
            }

            // Scrubbing happens only when the part's DestinationCount is known and positive, which
            // keeps the clamped index at 0 or above.
            if (this.AssociatedViewModelPart.DestinationCount != null)
            {
                if (0 < this.AssociatedViewModelPart.DestinationCount)
                {
                    int newIndex = this.CalculateNewDestinationIndex(indexDelta);
                    var nodeIdentifier = this._fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer()
                        .GetProducedNodeIdentifier(this.AssociatedViewModelPart.OperationIndex, newIndex);
                    NodeIdentifier firstSourceIdentifier = null;
                    if (nodeIdentifier != null)
                    {
                        firstSourceIdentifier = this._fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer()
                            .GetOperationFirstSourceIdentifier(nodeIdentifier);
                    }

                    this._fluentOrchestrator.UpdateSelectedIndexesForSelectedPart(firstSourceIdentifier?.IndexInOperatorLambda,
                        nodeIdentifier, nodeIdentifier?.IndexInOperatorLambda);
                }
            }
        }

        /// <summary>
        /// A part with no DestinationIndex yet starts at 0 whatever the delta. Example: index 2,
        /// delta +3 and count 4 give 5, which is clamped to 3.
        /// </summary>
        private int CalculateNewDestinationIndex(int indexDelta)
        {
            if (this.AssociatedViewModelPart.DestinationIndex == null)
            {
                return 0;
            }
            int newIndex = this.AssociatedViewModelPart.DestinationIndex.Value + indexDelta;
            if (newIndex < 0)
            {
                newIndex = 0;
            }
            if (this.AssociatedViewModelPart.DestinationCount != null && this.AssociatedViewModelPart.DestinationCount <= newIndex)
            {
                newIndex = this.AssociatedViewModelPart.DestinationCount.Value - 1;
            }
            return newIndex;
        }

        protected override void DisposeInternal()
        {
            // Unsubscribes before the base disposal runs, so a later Disposing event no longer
            // reaches this behavior.
            if (this.AssociatedViewModel != null)
            {
                this.AssociatedViewModel.Disposing -= AssociatedViewModelOnDisposing;
            }
            base.DisposeInternal();
        }
        
        public FluentPartDataTipScrubbingBehavior()
        {
        }
    }
}
