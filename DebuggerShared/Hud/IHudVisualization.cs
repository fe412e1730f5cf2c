using System.Collections.Generic;

namespace DebuggerShared.Hud
{
    /// <summary>
    /// What a HUD controller draws through: it shows, clears or wipes its targets in every open view.
    /// </summary>
    public interface IHudVisualization
    {
        void Visualize(IEnumerable<VisualizationTarget> targets);
        void Clear(IEnumerable<VisualizationTarget> targets);
        void ClearAll();
    }
}
