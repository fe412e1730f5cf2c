/*
 * Wraps the visualizers that the debug visualizer service returns for one data value and exposes
 * them as commands, with the first one as the default.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using JetBrains.Annotations;
using ProfilingServerShared;
using static DebuggerShared.Package.VisualizerShared;

namespace DebuggerShared.Services.DebugVisualizers {
    public class DebuggerVisualizationSource : ObservableObject
    {
        private readonly DebuggerVisualization _defaultVisualization;
        private readonly IEnumerable<DebuggerVisualization> _allVisualizations;

        public DebuggerVisualizationSource(IDataValue valueToVisualize)
        {
            // ToList evaluates the service result once, so HasVisualizers, the command list and
            // the default all work from the same snapshot.
            _allVisualizations = DebugController.DebugVisualizerService.GetVisualizers(valueToVisualize).ToList();
            // This is null when the list is empty, so DefaultCommand is null too.
            _defaultVisualization = _allVisualizations.FirstOrDefault();
        }

        public bool HasVisualizers { get { return _allVisualizations.Any(); } }

        [UsedImplicitly]
        public IEnumerable<ICommand> AllVisualizationCommands { get { return _allVisualizations.Cast<ICommand>(); } }

        [UsedImplicitly]
        public ICommand DefaultCommand { get { return _defaultVisualization; } }
    }
}
