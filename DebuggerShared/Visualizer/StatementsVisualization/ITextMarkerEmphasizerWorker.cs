/*
 * A worker set up by Initialize that raises TextMarkerRestored when a text marker is restored.
 */
using System;
using Microsoft.VisualStudio.Text.Adornments;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    public interface ITextMarkerEmphasizerWorker
    {
        event EventHandler<EventArgs> TextMarkerRestored;

        void Initialize();
    }
}
