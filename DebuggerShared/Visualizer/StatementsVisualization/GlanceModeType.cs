/*
 * Glance display setting. NotSet is 0, so an unassigned field reads NotSet.
 */
namespace DebuggerShared.Visualizer.StatementsVisualization
{
	public enum GlanceModeType
	{
		NotSet,
		ShowAll,
		ShowOne,
		Hide,
		Important = ShowAll
	}
}
