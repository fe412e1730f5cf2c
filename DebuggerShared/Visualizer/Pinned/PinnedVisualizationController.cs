/*
 * A single shared MEF part that owns every pinned container, keyed by container id, with each key
 * mapped to a PinnedVisualization. Values are re-evaluated through WatchTree before being pinned,
 * and when the debugger reports dirty expressions every container is told to re-evaluate.
 * Break-state changes show all containers; entering design mode hides them and notifies them.
 * Removing the last value of a container removes the container itself.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DataValueSharedInterfaces;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Pinned.Control;
using DebuggerShared.Visualizer.WatchTree.Model;
using EnvDTE;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.Pinned
{
    /// <summary>
    /// Shared creation means every importer receives this same instance, so _pinnedContainers is
    /// common to all of them.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class PinnedVisualizationController : IVisualizationController
    {
        private readonly Dictionary<string, PinnedVisualization> _pinnedContainers =
            new Dictionary<string, PinnedVisualization>();

        public PinnedVisualizationController()
        {
            // The controller subscribes to the static DebuggerExpressionsDirty event when it is
            // constructed.
            VisualStudioEvents.DebuggerExpressionsDirty += OnVisualStudioEventsOnDebuggerExpressionsDirty;
        }

        private void OnVisualStudioEventsOnDebuggerExpressionsDirty(object sender, System.EventArgs e)
        {
            NotifyReevaluationRequired();
        }

        private void NotifyReevaluationRequired()
        {
            foreach (PinnedVisualization pinnedVisualization in _pinnedContainers.Values)
            {
                pinnedVisualization.NotifyReevaluationRequires();
            }
        }

        public void AddValue(IDataValue data, string containerId)
        {
            // The value is re-evaluated first, so a null returned by RevaluateVariable also ends
            // in ArgumentNullException.
            data = WatchTree.Model.WatchTree.RevaluateVariable(data);

            if (data == null)
                throw new System.ArgumentNullException("data");

            // This is a deferred LINQ query over the dictionary, so it reflects the containers
            // present when PinnedVisualization enumerates it, not when it was built.
            IEnumerable<PinnedControl> openedPinnedControls =
                _pinnedContainers.Values.Select(v => v.Control);

            var container = _pinnedContainers.GetOrCreateValue(containerId,
                _ => new PinnedVisualization(this, openedPinnedControls));

            // The id is written again even when the container already existed.
            container.ViewModel.ContainerId = containerId;

            // Each added value becomes its own single-element row.
            container.ViewModel.Values.Add(new[] {data});

            container.Draw();
        }

        public void RemoveValue(IDataValue data, string containerId)
        {
            if (data == null)
                throw new System.ArgumentNullException("data");

            // The Dictionary indexer throws KeyNotFoundException for an unknown containerId.
            PinnedVisualization pinned = _pinnedContainers[containerId];

            // remove the value from the list.
            pinned.ViewModel.RemoveValue(data);

            // if the list is empty now ...
            if (!pinned.ViewModel.Values.Any())
            {
                RemoveContainer(containerId);
            }
        }

        public void RemoveContainer(string containerId)
        {
            // The visualization is cleared before its entry is dropped; an unknown id throws at
            // the indexer.
            _pinnedContainers[containerId].Clear();
            _pinnedContainers.Remove(containerId);
        }

        public bool IsDataValuePinned(IDataValue dataValue)
        {
            // Checks whether any container holds a row with a value of the same InternalName.
            return
                _pinnedContainers.Select(pc => pc.Value.ViewModel)
                    .Any(viewModel => viewModel.HasValue(dataValue));
        }

        // -- Visualization Controller

        public void OnBreakStateChanged(DebuggerBreakStateData newState)
        {
            foreach (var pinned in _pinnedContainers.Values)
            {
                pinned.Show();
            }
        }

        public void OnEnterDesignMode(dbgEventReason reason)
        {
            foreach (PinnedVisualization pinned in _pinnedContainers.Values)
            {
                pinned.Hide();
                // Each container is hidden before it is told that design mode has been entered.
                pinned.OnEnterDesignMode();
            }
        }

        public void OnEnterRunMode(dbgEventReason reason)
        {
        }

        public void OnBufferChanged(string filePath)
        {
        }

        public void OnBufferChangedDelayed()
        {
        }
    }
}
