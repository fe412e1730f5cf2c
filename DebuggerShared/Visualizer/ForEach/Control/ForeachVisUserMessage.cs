/*
 * Fixed set of messages the foreach window shows in place of the collection. The private
 * constructor means only these three static instances ever exist.
 */
namespace DebuggerShared.Visualizer.ForEach.Control
{
	public class ForeachVisUserMessage
	{
		public string Message { get; private set; }

		private ForeachVisUserMessage(string message)
		{
			this.Message = message;
		}

		public static readonly ForeachVisUserMessage CannotBeShown = new ForeachVisUserMessage("The collection cannot be displayed.");

		public static readonly ForeachVisUserMessage CannotBeShownBecaseSystemCodeDllIsMissing =
			new ForeachVisUserMessage(
				"The collection cannot be shown because the 'System.Core' dll is not loaded in the debugee.");
		public static readonly ForeachVisUserMessage PressLoadAll =
			new ForeachVisUserMessage(
				"Press \"Load All\" to see the full collection. This may have side effects.");
	}
}
