using System.Collections.Generic;

namespace DebuggerShared.Hud
{
    /// <summary>
    /// The per-view side of a HUD visualization: one payload (tag, adornment) per target.
    /// </summary>
    public interface ITextViewVisualization<TPayload>
    {
        void Visualize(IEnumerable<KeyValuePair<VisualizationTarget, TPayload>> targets);
        void Clear(IEnumerable<VisualizationTarget> targets);
        void ClearAll();
    }
}
