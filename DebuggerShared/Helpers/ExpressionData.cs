/*
 * Carries a single optional Level value for an expression, which is null until it is assigned.
 */
namespace DebuggerShared.Helpers
{
	public class ExpressionData
	{
		public int? Level { get; set; }
	}
}
