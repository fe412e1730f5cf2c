/*
 * A Menu whose change handler for keyboard focus does nothing, so the base Menu logic does not run
 * when focus moves in or out.
 */
using System.Windows.Controls;

namespace DebuggerShared.Visualizer.ContextActions
{
	public class MenuWithNoMenuMode : Menu
	{
		protected override void OnIsKeyboardFocusWithinChanged(System.Windows.DependencyPropertyChangedEventArgs e) 
		{
		}
	}
}
